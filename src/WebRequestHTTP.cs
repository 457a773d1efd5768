/*
 * Calls a remote web service for one endpoint and turns its answer into JSON tokens, reporting
 * every outcome as a result status and message instead of throwing. Request parameters are copied
 * from the caller's base and given a fresh nonce and the current Unix time in milliseconds before
 * the body and URL parameter expressions are evaluated, so those expressions can read nonce and
 * datetimenow_utc_unix by path. The parameters used are handed back through requestParams, so the
 * caller can evaluate record set paths with getRecordSetPaths against the same values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NetsuiteWebservice
{
    public class WebRequestHTTP
    {
        /// <summary>
        /// Lets one record set path setting hold several paths, e.g. a.b--UNION--c.d.
        /// </summary>
        public const string RECORD_SET_PATHS_SEPARATOR = "--UNION--";
        private const string NONCE_CHARACTERS = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        // Sends the evaluated request body to the web service and returns its answer as JSON documents
        public static WebResultHTTPResponse getExportDataFromWebService(int endpointCode, string webServiceURL, int requestTimeoutSeconds, string requestBodyExpression, string requestHeaders, string requestURLParamsExpression, string requestMethod, string responseDataFormat, int pageNumber, JObject requestParamsBase, out List<JToken> jsonDataDocuments, out JObject requestParams)
        {
            jsonDataDocuments = null;
            // Deep-cloned so adding the nonce and the time never changes the caller's base object.
            requestParams = (requestParamsBase != null ? (JObject)requestParamsBase.DeepClone() : new JObject());
            // 20 characters from letters and digits, new on every call.
            requestParams["nonce"] = createNonce(20);
            requestParams["datetimenow_utc_unix"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();

            try
            {
                string requestBody = UtilsDataParserWebServiceJSON.evaluateJSONExpression(requestBodyExpression, requestParams, 0, 0, pageNumber);
                // The evaluated URL parameters are appended directly to the URL, so they carry
                // their own ? and separators.
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(webServiceURL + UtilsDataParserWebServiceJSON.evaluateJSONExpression(requestURLParamsExpression ?? "", requestParams, 0, 0, pageNumber));
                webRequest.Method = requestMethod;
                // Seconds to milliseconds for both the connection and the stream reads, e.g. 30
                // gives 30000.
                webRequest.Timeout = requestTimeoutSeconds * 1000;
                webRequest.ReadWriteTimeout = requestTimeoutSeconds * 1000;
                // Lets compressed answers be read as plain text below.
                webRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

                // One header per line as Name: Value; trimming drops a trailing \r from CRLF text,
                // and a line with no colon, or one starting with a colon, is skipped.
                foreach (string headerLine in (requestHeaders ?? "").Split('\n'))
                {
                    int separatorIndex = headerLine.IndexOf(':');
                    if (separatorIndex > 0)
                    {
                        string headerName = headerLine.Substring(0, separatorIndex).Trim();
                        string headerValue = headerLine.Substring(separatorIndex + 1).Trim();

                        // HttpWebRequest refuses Content-Type through its Headers collection, so
                        // it is set through its property.
                        if (headerName.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                        {
                            webRequest.ContentType = headerValue;
                        }
                        else
                        {
                            webRequest.Headers[headerName] = headerValue;
                        }
                    }
                }

                // A GET never sends a body, and an empty evaluated body is not sent either.
                if (!String.IsNullOrEmpty(requestBody) && requestMethod != "GET")
                {
                    byte[] requestBodyBytes = Encoding.UTF8.GetBytes(requestBody);
                    using (Stream requestStream = webRequest.GetRequestStream())
                    {
                        requestStream.Write(requestBodyBytes, 0, requestBodyBytes.Length);
                    }
                }

                HttpWebResponse webResponse;
                try
                {
                    webResponse = (HttpWebResponse)webRequest.GetResponse();
                }
                catch (WebException ex)
                {
                    // An error status still has a body worth reading, such as a SOAP fault; only a
                    // failure with no response at all, like a timeout or a refused connection,
                    // goes on to the WebException handler.
                    if (ex.Response == null)
                    {
                        throw;
                    }
                    webResponse = (HttpWebResponse)ex.Response;
                }

                string responseText;
                int responseStatusCode;
                using (webResponse)
                using (StreamReader responseReader = new StreamReader(webResponse.GetResponseStream()))
                {
                    responseText = responseReader.ReadToEnd();
                    responseStatusCode = (int)webResponse.StatusCode;
                }

                // A status of 400 or more gives result 7, with the entity-decoded SOAP faultstring
                // added when the body has one.
                if (responseStatusCode >= 400)
                {
                    Match faultMatch = Regex.Match(responseText, "<faultstring[^>]*>(.*?)</faultstring>", RegexOptions.Singleline);
                    return new WebResultHTTPResponse(7, ESDWebServiceConstants.getEndpointName(endpointCode) + ": the web service answered HTTP status " + responseStatusCode + (faultMatch.Success ? " with the fault: " + WebUtility.HtmlDecode(faultMatch.Groups[1].Value) : "."));
                }

                // XML answers go through Newtonsoft's XML-to-JSON conversion, where attributes
                // become @ names and the text beside them #text.
                if (responseDataFormat == "XML")
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(responseText);
                    responseText = JsonConvert.SerializeXmlNode(xmlDocument);
                }

                // DateParseHandling.None keeps date-like strings as text so they reach the field
                // expressions unchanged; the answer becomes the single document of the list.
                jsonDataDocuments = new List<JToken> { JsonConvert.DeserializeObject<JToken>(responseText, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }) };
                return new WebResultHTTPResponse(1, "");
            }
            catch (WebException ex)
            {
                // Connection failures and timeouts give result 4.
                return new WebResultHTTPResponse(4, ESDWebServiceConstants.getEndpointName(endpointCode) + ": unable to connect to the web service at " + webServiceURL + ". Error: " + ex.Message);
            }
            catch (Exception ex)
            {
                // Anything else, such as malformed XML or JSON, gives result 10 with
                // jsonDataDocuments left null.
                return new WebResultHTTPResponse(10, ESDWebServiceConstants.getEndpointName(endpointCode) + ": unable to read the answer of the web service at " + webServiceURL + ". Error: " + ex.Message);
            }
        }

        public static List<string> getRecordSetPaths(string recordSetPathsExpression, JObject requestParams, int pageNumber)
        {
            // A null expression yields an empty list.
            string recordSetPaths = UtilsDataParserWebServiceJSON.evaluateJSONExpression(recordSetPathsExpression, requestParams, 0, 0, pageNumber) ?? "";

            List<string> recordSetPathsList = new List<string>();
            // Pieces are trimmed and empty ones dropped, e.g. "a.b --UNION-- --UNION-- c.d" gives
            // a.b and c.d.
            foreach (string recordSetPath in recordSetPaths.Split(new string[] { RECORD_SET_PATHS_SEPARATOR }, StringSplitOptions.None))
            {
                if (recordSetPath.Trim().Length > 0)
                {
                    recordSetPathsList.Add(recordSetPath.Trim());
                }
            }

            return recordSetPathsList;
        }

        private static string createNonce(int length)
        {
            byte[] randomBytes = new byte[length];
            using (RandomNumberGenerator randomNumberGenerator = RandomNumberGenerator.Create())
            {
                randomNumberGenerator.GetBytes(randomBytes);
            }

            char[] nonceCharacters = new char[length];
            for (int i = 0; i < length; i++)
            {
                // Each random byte picks a character by remainder, e.g. byte 200 gives index 200 %
                // 62 = 14, the letter O.
                nonceCharacters[i] = NONCE_CHARACTERS[randomBytes[i] % NONCE_CHARACTERS.Length];
            }

            return new string(nonceCharacters);
        }
    }
}
