/*
 * Holds the service's runtime configuration in static fields, seeded with built-in defaults and
 * overwritten from a single-row settings table in a local SQLite file. loadWebServiceSettings must
 * succeed before the runner builds its host. saveWebServiceSettings writes an edited row back and
 * then calls loadWebServiceSettings so the statics match the database. createWebServiceDatabase
 * provides that file by copying a template. The other helpers turn loaded values into what
 * requests need: a Basic authentication value to compare with incoming headers, and header and
 * tokenPassport text for outgoing SOAP calls.
 */
using EcommerceStandardsDocuments;
using System;
using System.Text;
using System.Data.SQLite;
using System.IO;

namespace NetsuiteWebservice
{
    public class ESDWebServiceSettings
    {
        /// <summary>
        /// Kept as a string for concatenation into the base address; loading passes it through
        /// Convert.ToInt32, so a stored "08083" becomes "8083".
        /// </summary>
        public static string WEBSERVICE_PORT = "8083";
        public static string WEBSERVICE_URL = "http://localhost";
        /// <summary>
        /// Endpoint paths are readonly and, unlike the fields around them, are never read from the
        /// database.
        /// </summary>
        public static readonly string WEBSERVICE_URL_DIRECTORY = "esd";
        public static readonly string WEBSERVICE_UI_URL_DIRECTORY = "ui";
        public static string WEBSERVICE_DATE_LOG_FORMAT = "dd/MM/yyyy HH:mm:ss";
        public const string WEB_SERVICE_COOKIE_NAME = "netsuitea";
        
        public static string WEB_SERVICE_NETSUITE_URL_DOMAIN = "https://suitetalk.api.netsuite.com/services/NetSuitePort_2021_1";

        /// <summary>
        /// Both files sit in the machine-wide application data folder; the template is the source
        /// that createWebServiceDatabase copies.
        /// </summary>
        public static readonly string LOCALDBFOLDERPATH = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/" + "SyviRa" + "/" + "NetsuiteWebservice" + "/" + "app.db3";
        public static readonly string LOCALDBFOLDERPATH_TEMPLATE = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/" + "SyviRa" + "/" + "NetsuiteWebservice" + "/" + "app_template.db3";
        public static string WEBSERVICE_LOGIN_USER_NAME = "";
        static string WEBSERVICE_LOGIN_PASSWORD = "";
        public static bool WEBSERVICE_REQUIRES_AUTHENTICATION = false;
        public static string WEB_SERVICE_NETSUITE_ACCOUNT = "";
        public static string WEB_SERVICE_NETSUITE_API_VERSION = "2021_1"; //must be formatted 2021_1
        public static string WEB_SERVICE_NETSUITE_CONSUMER_KEY = "";
        public static string WEB_SERVICE_NETSUITE_CONSUMER_SECRET = "";
        public static string WEB_SERVICE_NETSUITE_TOKEN = "";
        public static string WEB_SERVICE_NETSUITE_TOKEN_SECRET = "";
        public static string SYSTEM_CURRENCY_CODE = "AUD";

        /// <summary>
        /// Rebuilds what a client sends in an Authorization header, "Basic " plus Base64 of
        /// user:password, and compares whole strings exactly. For user a and password b the
        /// expected value is "Basic YTpi". A lower-case scheme, extra spaces or a null argument
        /// give false. Bytes come from the platform default encoding, so non-ASCII credentials
        /// match only if the client encoded them the same way.
        /// </summary>
        public static bool checkRequestCredentials(string encodedHTTPRequestCredentials)
        {
            string base64EncodedWebServiceCredentials = "Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(WEBSERVICE_LOGIN_USER_NAME + ":" + WEBSERVICE_LOGIN_PASSWORD));

            return base64EncodedWebServiceCredentials == encodedHTTPRequestCredentials;
        }

        /// <summary>
        /// Header lines are separated by \n, and the action is wrapped in double quotes as SOAP 1.1
        /// expects.
        /// </summary>
        public static string getWebServiceNetsuiteHeaders(string soapAction)
        {
            return ("Accept-Encoding: gzip,deflate\nContent-Type: text/xml;charset=UTF-8\nSOAPAction: \"" + soapAction + "\"");
        }

        /// <summary>
        /// The element's namespace is built from the API version, which is why that value must use
        /// the underscore form. Account, consumer key and token are inserted directly. The nonce,
        /// timestamp and signature elements hold literal expression text rather than values
        /// computed here; the consumer and token secrets appear only inside that signature text.
        /// </summary>
        public static string getWebServiceNetsuiteSOAPRequestCredentials()
        {
            return (@"<platformCore:tokenPassport xmlns:platformCore=""urn:core_" + WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"">
                    <platformCore:account>" + WEB_SERVICE_NETSUITE_ACCOUNT + @"</platformCore:account>
                    <platformCore:consumerKey>" + WEB_SERVICE_NETSUITE_CONSUMER_KEY + @"</platformCore:consumerKey>
                    <platformCore:token>" + WEB_SERVICE_NETSUITE_TOKEN + @"</platformCore:token>
                    <platformCore:nonce>',nonce,'</platformCore:nonce>
                    <platformCore:timestamp>',SUBSTRING(datetimenow_utc_unix,'0',INDEXOF(CALC(datetimenow_utc_unix,'/1000'),'.')),'</platformCore:timestamp>
                    <platformCore:signature algorithm=""HMAC_SHA256"">',HASH_MAC(CONCAT(ENCODE('" + WEB_SERVICE_NETSUITE_ACCOUNT + @"','URL'),'&',ENCODE('" + WEB_SERVICE_NETSUITE_CONSUMER_KEY + @"','URL'),'&',ENCODE('" + WEB_SERVICE_NETSUITE_TOKEN + @"','URL'),'&',nonce,'&',SUBSTRING(datetimenow_utc_unix,'0',INDEXOF(CALC(datetimenow_utc_unix,'/1000'),'.'))),CONCAT(ENCODE('" + WEB_SERVICE_NETSUITE_CONSUMER_SECRET + @"','URL'),'&',ENCODE('" + WEB_SERVICE_NETSUITE_TOKEN_SECRET + @"','URL')),'SHA256'),'</platformCore:signature>
                </platformCore:tokenPassport>");
        }

        /// <summary>
        /// Returns true only if a row was read and every column converted. Columns are cast
        /// straight to string, so a NULL column throws; the catch rolls back and returns false, but
        /// fields assigned before the failing column keep their new values. A missing settings
        /// table or an unopenable file also ends in false, logged to the console.
        /// </summary>
        public static bool loadWebServiceSettings()
        {
            bool success = false;

            Console.WriteLine("Loading application settings from its database at: " + LOCALDBFOLDERPATH);
            try
            {
                SQLiteConnection conn = new SQLiteConnection("Data Source=" + LOCALDBFOLDERPATH);
                conn.Open();
                SQLiteTransaction sqlite_trans = conn.BeginTransaction();

                try
                {
                    SQLiteCommand sqlite_cmd = new SQLiteCommand(conn);
                    sqlite_cmd.CommandText = @"SELECT
                            WebServicePort,
                            WebServiceURL,
                            WebServiceUser,
                            WebServicePass,
                            RequireAuthentication,
                            WebServiceLogDateFormat,
                            WebServiceNetsuiteURL,
                            WebServiceNetsuiteAPIVersion,
                            WebServiceNetsuiteAccount,
                            WebServiceNetsuiteConsumerKey,
                            WebServiceNetsuiteConsumerSecret,
                            WebServiceNetsuiteToken,
                            WebServiceNetsuiteTokenSecret,
                            SystemCurrencyCode
                        FROM settings 
                        LIMIT 1";

                    SQLiteDataReader dr = sqlite_cmd.ExecuteReader();

                    if (dr.Read())
                    {
                        WEBSERVICE_PORT = Convert.ToInt32(dr["WebServicePort"]).ToString();
                        WEBSERVICE_URL = (string)dr["WebServiceURL"];
                        WEBSERVICE_LOGIN_USER_NAME = (string)dr["WebServiceUser"];
                        WEBSERVICE_LOGIN_PASSWORD = (string)dr["WebServicePass"];
                        // Authentication is switched on only by exactly "Y"; "y" or "Yes" leave it
                        // off.
                        WEBSERVICE_REQUIRES_AUTHENTICATION = ((string)dr["RequireAuthentication"] == "Y");
                        WEBSERVICE_DATE_LOG_FORMAT = (string)dr["WebServiceLogDateFormat"];
                        WEB_SERVICE_NETSUITE_URL_DOMAIN = (string)dr["WebServiceNetsuiteURL"];
                        WEB_SERVICE_NETSUITE_API_VERSION = (string)dr["WebServiceNetsuiteAPIVersion"];
                        WEB_SERVICE_NETSUITE_ACCOUNT = (string)dr["WebServiceNetsuiteAccount"];
                        WEB_SERVICE_NETSUITE_CONSUMER_KEY = (string)dr["WebServiceNetsuiteConsumerKey"];
                        WEB_SERVICE_NETSUITE_CONSUMER_SECRET = (string)dr["WebServiceNetsuiteConsumerSecret"];
                        WEB_SERVICE_NETSUITE_TOKEN = (string)dr["WebServiceNetsuiteToken"];
                        WEB_SERVICE_NETSUITE_TOKEN_SECRET = (string)dr["WebServiceNetsuiteTokenSecret"];
                        SYSTEM_CURRENCY_CODE = (string)dr["SystemCurrencyCode"];

                        success = true;
                    }
                    else
                    {
                        Console.WriteLine("Unable to find app settings data in database.");
                    }
                    dr.Close();
                    dr = null;
                    sqlite_trans.Commit();
                }
                catch (Exception ex)
                {
                    sqlite_trans.Rollback();
                    Console.WriteLine("Unable to load app settings from database. Error: " + ex.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unable to connect to and load app settings from database. Error: " + ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Reports the outcome in an ESDocument. resultStatus is 1 when the update and reload both
        /// succeed, 7 when the update or reload fails, and 4 when the database cannot be opened. A
        /// blank password, consumer secret or token secret leaves that stored value unchanged.
        /// </summary>
        public static ESDocument saveWebServiceSettings(string hostURL, string hostPort, string userName, string password, string requireAuthentication, string logDateFormat, string webServiceNetsuiteAccount, string webServiceSystemCurrencyCode, string webServiceNetsuiteURLDomain, string webServiceNetsuiteAPIVersion, string webServiceNetsuiteConsumerKey, string webServiceNetsuiteConsumerSecret, string webServiceNetsuiteToken, string webServiceNetsuiteTokenSecret)
        {
            ESDocument resultESDoc = new ESDocument(3, ESDWebServiceConstants.getESDocumentMessage(1001, 3));

            int rowsAffected = 0;

            Console.WriteLine("Saving application settings from its database at: " + LOCALDBFOLDERPATH);
            try
            {
                SQLiteConnection conn = new SQLiteConnection("Data Source=" + LOCALDBFOLDERPATH);
                conn.Open();
                try
                {
                    SQLiteCommand sqlite_cmd = new SQLiteCommand(conn);
                    // There is no WHERE clause, so every row is updated; success is reported only
                    // when exactly one row changed. The three secret columns are appended only for
                    // non-blank values.
                    sqlite_cmd.CommandText = @"UPDATE settings
                         SET WebServicePort = ?,
                            WebServiceURL = ?,
                            WebServiceUser = ?,
                            RequireAuthentication = ?,
                            WebServiceLogDateFormat = ?,
                            WebServiceNetsuiteAccount = ?,
                            SystemCurrencyCode = ?,
                            WebServiceNetsuiteURL = ?,
                            WebServiceNetsuiteAPIVersion = ?,
                            WebServiceNetsuiteConsumerKey = ?,
                            WebServiceNetsuiteToken = ?" +

                           ((!string.IsNullOrWhiteSpace(webServiceNetsuiteConsumerSecret)) ? ",WebServiceNetsuiteConsumerSecret =? " : "") +
                            ((!string.IsNullOrWhiteSpace(password)) ? ",WebServicePass = ? " : "") +
                            ((!string.IsNullOrWhiteSpace(webServiceNetsuiteTokenSecret)) ? ",WebServiceNetsuiteTokenSecret =? " : "");

                    // The placeholders are positional "?", so values bind in the order they are
                    // added, and that order must match the SET list above.
                    sqlite_cmd.Parameters.AddWithValue("@param1", hostPort);
                    sqlite_cmd.Parameters.AddWithValue("@param2", hostURL);
                    sqlite_cmd.Parameters.AddWithValue("@param3", userName);
                    sqlite_cmd.Parameters.AddWithValue("@param4", requireAuthentication);
                    sqlite_cmd.Parameters.AddWithValue("@param5", logDateFormat);
                    sqlite_cmd.Parameters.AddWithValue("@param6", webServiceNetsuiteAccount);
                    sqlite_cmd.Parameters.AddWithValue("@param7", webServiceSystemCurrencyCode);
                    sqlite_cmd.Parameters.AddWithValue("@param8", webServiceNetsuiteURLDomain);
                    sqlite_cmd.Parameters.AddWithValue("@param9", webServiceNetsuiteAPIVersion);
                    sqlite_cmd.Parameters.AddWithValue("@param10", webServiceNetsuiteConsumerKey);
                    sqlite_cmd.Parameters.AddWithValue("@param11", webServiceNetsuiteToken);
                    // Example: with a password but blank consumer and token secrets, only
                    // ",WebServicePass = ?" is appended, and the password is added as @param12,
                    // the twelfth value.
                    int paramCount = 12;

                    if (!string.IsNullOrWhiteSpace(webServiceNetsuiteConsumerSecret))
                    {
                        sqlite_cmd.Parameters.AddWithValue("@param12", webServiceNetsuiteConsumerSecret);
                        paramCount++;
                    }

                    if (!string.IsNullOrWhiteSpace(password))
                    {
                        sqlite_cmd.Parameters.AddWithValue("@param" + paramCount, password);
                        paramCount++;
                    }

                    if (!string.IsNullOrWhiteSpace(webServiceNetsuiteTokenSecret))
                    {
                        sqlite_cmd.Parameters.AddWithValue("@param" + paramCount, webServiceNetsuiteTokenSecret);
                    }

                    rowsAffected = sqlite_cmd.ExecuteNonQuery();
                    if (rowsAffected == 1)
                    {
                        // Releases this connection before loadWebServiceSettings opens its own to
                        // the same file; the Close in finally then does nothing.
                        conn.Close();

                        // Reloading refreshes values read per call, such as the credentials
                        // checked by checkRequestCredentials. The host's address and binding stay
                        // as they were when it opened.
                        if (loadWebServiceSettings())
                        {
                            resultESDoc.message = "Settings successfully updated.";
                            resultESDoc.resultStatus = 1;
                        }
                        else
                        {
                            resultESDoc.message = "Settings have been updated, however unable to reload settings within the windows service. Restart service to have changes loaded.";
                            resultESDoc.resultStatus = 7;
                        }
                    }
                    else
                    {
                        // Reached when the settings table holds no rows or more than one.
                        resultESDoc.message = "Unable to save app settings in database. Unable to find settings to save.";
                        resultESDoc.resultStatus = 7;
                    }
                }
                catch (Exception ex)
                {
                    resultESDoc.message = "Unable to save app settings in database. Error: " + ex.Message;
                    resultESDoc.resultStatus = 7;
                    Console.WriteLine(resultESDoc.message);
                }
                finally
                {
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                resultESDoc.message = "Unable to connect to and save app settings in database. Error: " + ex.Message;
                resultESDoc.resultStatus = 4;
                Console.WriteLine(resultESDoc.message);
            }

            return resultESDoc;
        }

        /// <summary>
        /// File.Copy does not overwrite. An existing database is kept and false is returned, as
        /// happens when the template or folder is missing.
        /// </summary>
        public static bool createWebServiceDatabase()
        {
            try
            {
                File.Copy(LOCALDBFOLDERPATH_TEMPLATE, LOCALDBFOLDERPATH);
                return true;
            }
            catch
            {

            }
            return false;
        }
    }
}
