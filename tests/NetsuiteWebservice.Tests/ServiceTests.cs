/*
 * Runs the built NetsuiteWebservice.exe under mono and calls its HTTP endpoints. Each answer is a
 * gzip-compressed JSON object whose resultStatus is 1 on success; the tests also expect 9 for
 * failed credentials and 10 for a bad matcher. Every start first writes the settings SQLite
 * database from app_template.sql, then waits for the service's startup line naming that port. The
 * data tests also start NetsuiteStandIn.exe on its own port with sample-data.json, sometimes
 * extended, and point the service's NetSuite settings at it. They compute the expected records
 * from the same JSON. The class fixture guards the machine's settings files, and each test
 * instance has its own ports, temp file and processes.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using Newtonsoft.Json.Linq;
using Xunit;

namespace NetsuiteWebservice.Tests
{
    // Keeps the settings files of this machine, which the tests overwrite, and puts them back afterwards
    public class SettingsFilesBackup : IDisposable
    {
        /// <summary>
        /// The live settings database and its template, both overwritten by the tests.
        /// </summary>
        public static readonly string[] settingsFilePaths = { ESDWebServiceSettings.LOCALDBFOLDERPATH, ESDWebServiceSettings.LOCALDBFOLDERPATH_TEMPLATE };

        public SettingsFilesBackup()
        {
            // The folder must exist before any test writes the live database into it.
            Directory.CreateDirectory(Path.GetDirectoryName(ESDWebServiceSettings.LOCALDBFOLDERPATH));
            foreach (string settingsFilePath in settingsFilePaths)
            {
                if (File.Exists(settingsFilePath))
                {
                    // Copies with overwrite, so a backup left by an earlier run is replaced rather
                    // than failing the copy.
                    File.Copy(settingsFilePath, settingsFilePath + ".testbackup", true);
                }
            }
        }

        /// <summary>
        /// Runs once after all tests of the class. Each settings file the tests wrote is deleted,
        /// then the backup, if any, is moved back. A file that did not exist before the tests stays
        /// absent.
        /// </summary>
        public void Dispose()
        {
            foreach (string settingsFilePath in settingsFilePaths)
            {
                File.Delete(settingsFilePath);
                if (File.Exists(settingsFilePath + ".testbackup"))
                {
                    File.Move(settingsFilePath + ".testbackup", settingsFilePath);
                }
            }
        }
    }

    // Runs the built program as a process, on a port of its own, with stdin held open; the data jobs run
    // against the NetSuite stand-in, started on a port of its own with the sample data or the test's data
    public class ServiceTests : IClassFixture<SettingsFilesBackup>, IDisposable
    {
        private const string USER = "admin";
        private const string PASSWORD = "s3cr3tPw";
        /// <summary>
        /// Basic-auth token for USER and PASSWORD, used in Authorization headers and, URL-escaped,
        /// in the netsuitea cookie.
        /// </summary>
        private static readonly string CREDENTIALS = Convert.ToBase64String(Encoding.UTF8.GetBytes(USER + ":" + PASSWORD));

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets fresh ports for the service
        /// and for NetsuiteStandIn.
        /// </summary>
        private readonly int port = freePort();
        private readonly int standInPort = freePort();
        private readonly string standInDataPath = Path.GetTempFileName();
        private Process serviceProcess;
        private Process standInProcess;

        /// <summary>
        /// Binding to port 0 lets the operating system pick a free loopback port, which is read
        /// back and released for the program to take.
        /// </summary>
        private static int freePort()
        {
            TcpListener portListener = new TcpListener(IPAddress.Loopback, 0);
            portListener.Start();
            int freePortNumber = ((IPEndPoint)portListener.LocalEndpoint).Port;
            portListener.Stop();
            return freePortNumber;
        }

        /// <summary>
        /// Runs after each test. It kills whichever process is still running and waits for it, so
        /// the next test's ports and database files are free, then removes the temp data file.
        /// </summary>
        public void Dispose()
        {
            foreach (Process process in new Process[] { serviceProcess, standInProcess })
            {
                if (process != null && !process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit();
                }
            }
            File.Delete(standInDataPath);
        }

        /// <summary>
        /// Rebuilds the database from scratch: it deletes the old file, runs the template SQL, then
        /// sets port, user, password, the authentication flag and account. "ACCOUNT&lt;1&gt;" holds
        /// angle brackets so the settings page can be checked for HTML escaping. The ? placeholders
        /// are filled by position, in the order the parameters are added.
        /// </summary>
        private void writeSettingsDatabase(string databasePath, string requireAuthentication, params string[] netsuiteSettings)
        {
            File.Delete(databasePath);
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + databasePath))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand(connection))
                {
                    command.CommandText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app_template.sql"));
                    command.ExecuteNonQuery();
                    command.CommandText = "UPDATE settings SET WebServicePort = ?, WebServiceUser = ?, WebServicePass = ?, RequireAuthentication = ?, WebServiceNetsuiteAccount = ?";
                    command.Parameters.AddWithValue("@param1", port);
                    command.Parameters.AddWithValue("@param2", USER);
                    command.Parameters.AddWithValue("@param3", PASSWORD);
                    command.Parameters.AddWithValue("@param4", requireAuthentication);
                    command.Parameters.AddWithValue("@param5", "ACCOUNT<1>");
                    command.ExecuteNonQuery();
                    // When given, netsuiteSettings must be six values in column order: URL,
                    // account, consumer key, consumer secret, token, token secret.
                    if (netsuiteSettings.Length > 0)
                    {
                        command.CommandText = "UPDATE settings SET WebServiceNetsuiteURL = ?, WebServiceNetsuiteAccount = ?, WebServiceNetsuiteConsumerKey = ?, WebServiceNetsuiteConsumerSecret = ?, WebServiceNetsuiteToken = ?, WebServiceNetsuiteTokenSecret = ?";
                        // Clears the five parameters of the first update, so positions 1 to 6
                        // belong only to the NetSuite values.
                        command.Parameters.Clear();
                        for (int i = 0; i < netsuiteSettings.Length; i++)
                        {
                            command.Parameters.AddWithValue("@param" + (i + 1), netsuiteSettings[i]);
                        }
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Reads one column of the live settings row as text. A null or DBNull becomes "" through
        /// Convert.ToString.
        /// </summary>
        private static string readSetting(string columnName)
        {
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + ESDWebServiceSettings.LOCALDBFOLDERPATH))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand("SELECT " + columnName + " FROM settings", connection))
                {
                    return Convert.ToString(command.ExecuteScalar());
                }
            }
        }

        private void startService(string requireAuthentication)
        {
            // The database is written before the start, so startProcess can wait for the line
            // naming the port just written.
            writeSettingsDatabase(ESDWebServiceSettings.LOCALDBFOLDERPATH, requireAuthentication);
            startProcess();
        }

        private void startProcess()
        {
            serviceProcess = startProgram("NetsuiteWebservice.exe", "", "initialised and listing for HTTP requests on http://localhost:" + port + "/esd");
        }

        private static Process startProgram(string programFileName, string arguments, string startedLine)
        {
            // Output is redirected and read line by line in the background, so the handler can set
            // the event when startedLine appears. Stdin is redirected and never closed. The caller
            // blocks up to 60 seconds and fails the test if the line never comes.
            Process process = new Process { StartInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, programFileName) + "\" " + arguments) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true } };
            ManualResetEventSlim listening = new ManualResetEventSlim();
            process.OutputDataReceived += (sender, line) => { if (line.Data != null && line.Data.Contains(startedLine)) listening.Set(); };
            process.Start();
            process.BeginOutputReadLine();
            Assert.True(listening.Wait(TimeSpan.FromSeconds(60)), programFileName + " did not start");
            return process;
        }

        private static JObject sampleData()
        {
            // Read fresh on each call, so a test may change its copy without affecting others.
            return JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample-data.json")));
        }

        // Starts the stand-in with the data, then the service with its NetSuite settings pointing at it
        private void startServiceWithStandIn(JObject data, string tokenSecret = null)
        {
            // NetsuiteStandIn gets its port and the data file path as arguments. The service's
            // NetSuite settings are then taken from the same data, so both sides agree on account,
            // keys and tokens. A given tokenSecret replaces only the secret the service signs
            // with.
            File.WriteAllText(standInDataPath, data.ToString());
            standInProcess = startProgram("NetsuiteStandIn.exe", standInPort + " \"" + standInDataPath + "\"", "listening on http://localhost:" + standInPort + "/");
            writeSettingsDatabase(ESDWebServiceSettings.LOCALDBFOLDERPATH, "N", "http://localhost:" + standInPort + "/services/NetSuitePort_2021_1", (string)data["account"], (string)data["consumerKey"], (string)data["consumerSecret"], (string)data["tokenId"], tokenSecret ?? (string)data["tokenSecret"]);
            startProcess();
        }

        private JObject getData(string pathAndQuery)
        {
            // No headers are sent; the service was started with RequireAuthentication "N".
            return getJson(HttpMethod.Get, "esd/data/" + pathAndQuery, noHeaders());
        }

        /// <summary>
        /// Single throws on zero or several matches, so ambiguous sample data fails the test
        /// instead of picking a record.
        /// </summary>
        private static JObject record(IEnumerable<JToken> records, string fieldName, string fieldValue)
        {
            return records.Cast<JObject>().Single(candidate => (string)candidate[fieldName] == fieldValue);
        }

        /// <summary>
        /// Searches the units of every units type for the unit id. A price per sale unit divided by
        /// this rate gives the price per base unit, e.g. 24 for a box of rate 12 gives 2.
        /// </summary>
        private static decimal conversionRate(JObject data, string unitID)
        {
            return (decimal)record(data["unitsTypes"].SelectMany(unitsType => unitsType["uomList"]), "internalId", unitID)["conversionRate"];
        }

        private HttpResponseMessage send(HttpMethod method, string path, Dictionary<string, string> headers, string body = null, string contentType = "application/x-www-form-urlencoded")
        {
            HttpRequestMessage request = new HttpRequestMessage(method, "http://localhost:" + port + "/" + path);
            foreach (KeyValuePair<string, string> header in headers)
            {
                // TryAddWithoutValidation keeps Authorization and Cookie values exactly as built.
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            if (body != null)
            {
                request.Content = new StringContent(body, Encoding.UTF8, contentType);
            }
            using (HttpClient client = new HttpClient())
            {
                // A new HttpClient per call, waited on synchronously. The default handler does not
                // decompress, so getJson sees the raw gzip body.
                return client.SendAsync(request).Result;
            }
        }

        private JObject getJson(HttpMethod method, string path, Dictionary<string, string> headers, string body = null, string contentType = "application/x-www-form-urlencoded")
        {
            HttpResponseMessage response = send(method, path, headers, body, contentType);
            // Fails unless the answer is gzip-encoded, then decompresses the stream itself before
            // parsing.
            Assert.Contains("gzip", response.Content.Headers.ContentEncoding);
            using (StreamReader reader = new StreamReader(new GZipStream(response.Content.ReadAsStreamAsync().Result, CompressionMode.Decompress)))
            {
                return JObject.Parse(reader.ReadToEnd());
            }
        }

        private static Dictionary<string, string> header(string name, string value)
        {
            return new Dictionary<string, string> { { name, value } };
        }

        private static Dictionary<string, string> noHeaders()
        {
            return new Dictionary<string, string>();
        }

        [Fact]
        public void StartCreatesTheDatabaseFromItsTemplateAndAnswersStatus()
        {
            // Only the template exists at start; reading the account afterwards from the live path
            // shows the service made the live database from the template.
            File.Delete(ESDWebServiceSettings.LOCALDBFOLDERPATH);
            writeSettingsDatabase(ESDWebServiceSettings.LOCALDBFOLDERPATH_TEMPLATE, "N");
            startProcess();

            Assert.Equal("ACCOUNT<1>", readSetting("WebServiceNetsuiteAccount"));
            JObject status = getJson(HttpMethod.Get, "esd/data/webservice_status", noHeaders());
            Assert.Equal(1, (int)status["resultStatus"]);
        }

        [Fact]
        public void StatusChecksCredentialsWhenAuthenticationIsRequired()
        {
            startService("Y");

            // With authentication required, a wrong password and a missing header both give 9, and
            // only the right pair gives 1.
            Assert.Equal(9, (int)getJson(HttpMethod.Get, "esd/data/webservice_status", header("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(USER + ":wrong"))))["resultStatus"]);
            Assert.Equal(9, (int)getJson(HttpMethod.Get, "esd/data/webservice_status", noHeaders())["resultStatus"]);
            Assert.Equal(1, (int)getJson(HttpMethod.Get, "esd/data/webservice_status", header("Authorization", "Basic " + CREDENTIALS))["resultStatus"]);
        }

        [Fact]
        public void LoginPageAndLoginCheck()
        {
            startService("N");

            HttpResponseMessage loginPage = send(HttpMethod.Get, "ui/login", noHeaders());
            Assert.Equal("text/html", loginPage.Content.Headers.ContentType.MediaType);
            Assert.Contains("id=\"loginForm\"", loginPage.Content.ReadAsStringAsync().Result);
            Assert.Equal(1, (int)getJson(HttpMethod.Get, "ui/auth", header("Authorization", "Basic " + CREDENTIALS))["resultStatus"]);
            // A right password with another user name still fails.
            Assert.Equal(9, (int)getJson(HttpMethod.Get, "ui/auth", header("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("other:" + PASSWORD))))["resultStatus"]);
        }

        [Fact]
        public void SettingsPageNeedsTheLoginCookie()
        {
            startService("N");

            // The cookie carries the same Base64 credentials, URL-escaped. The page must show the
            // port and the account with < and > escaped, and must not contain the password.
            string settingsPage = send(HttpMethod.Get, "ui/settings", header("Cookie", "netsuitea=" + Uri.EscapeDataString(CREDENTIALS))).Content.ReadAsStringAsync().Result;
            Assert.Contains("id=\"settingsForm\"", settingsPage);
            Assert.Contains("name=\"hostPort\" value=\"" + port + "\"", settingsPage);
            Assert.Contains("value=\"ACCOUNT&lt;1&gt;\"", settingsPage);
            Assert.DoesNotContain(PASSWORD, settingsPage);

            // A cookie without the right credentials gets the login form instead of the settings
            // form.
            string pageWithoutLogin = send(HttpMethod.Get, "ui/settings", header("Cookie", "netsuitea=" + Uri.EscapeDataString("Og=="))).Content.ReadAsStringAsync().Result;
            Assert.Contains("id=\"loginForm\"", pageWithoutLogin);
        }

        [Fact]
        public void SavingSettingsWritesTheDatabaseAndKeepsABlankPassword()
        {
            startService("N");
            string settingsForm = "hostURL=http%3A%2F%2Flocalhost&hostPort=" + port + "&userName=" + USER + "&requireAuthentication=N&logDateFormat=yyyy-MM-dd&webServiceSystemCurrencyCode=NZD"
                + "&webServiceNetsuiteURLDomain=http%3A%2F%2Flocalhost%3A1%2Fns&webServiceNetsuiteAPIVersion=2021_1&webServiceNetsuiteConsumerKey=ck&webServiceNetsuiteToken=tk&webServiceNetsuiteConsumerSecret=&webServiceNetsuiteTokenSecret=";

            // A post without cookie or Authorization header is refused with 9, and nothing is
            // written.
            Assert.Equal(9, (int)getJson(HttpMethod.Post, "ui/settings", noHeaders(), settingsForm + "&webServiceNetsuiteAccount=A0&password=")["resultStatus"]);
            Assert.Equal(1, (int)getJson(HttpMethod.Post, "ui/settings", header("Cookie", "netsuitea=" + Uri.EscapeDataString(CREDENTIALS)), settingsForm + "&webServiceNetsuiteAccount=A1&password=newSecret")["resultStatus"]);
            Assert.Equal("A1", readSetting("WebServiceNetsuiteAccount"));
            // Stored exactly as posted.
            Assert.Equal("newSecret", readSetting("WebServicePass"));

            string newCredentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(USER + ":newSecret"));
            // The new password now authenticates. A blank password field keeps the stored one,
            // while the other fields, here account and currency code, are still saved.
            Assert.Equal(1, (int)getJson(HttpMethod.Post, "ui/settings", header("Authorization", "Basic " + newCredentials), settingsForm + "&webServiceNetsuiteAccount=A2&password=")["resultStatus"]);
            Assert.Equal("A2", readSetting("WebServiceNetsuiteAccount"));
            Assert.Equal("NZD", readSetting("SystemCurrencyCode"));
            Assert.Equal("newSecret", readSetting("WebServicePass"));

            // A plain text body whose content type names its charset is read as the form too
            Assert.Equal(1, (int)getJson(HttpMethod.Post, "ui/settings", header("Authorization", "Basic " + newCredentials), settingsForm + "&webServiceNetsuiteAccount=A3&password=", "text/plain")["resultStatus"]);
            Assert.Equal("A3", readSetting("WebServiceNetsuiteAccount"));
        }

        [Fact]
        public void AFaultAnswersAnErrorStatusAndTheServiceGoesOn()
        {
            startService("N");

            // A JSON body can't be bound to the settings page's Stream parameter, so WCF answers a fault
            Assert.Equal(HttpStatusCode.InternalServerError, send(HttpMethod.Post, "ui/settings", noHeaders(), "{\"userName\":\"x\"}", "application/json").StatusCode);
            // The status call still answers 1 after the fault, so the service kept running.
            Assert.Equal(1, (int)getJson(HttpMethod.Get, "esd/data/webservice_status", noHeaders())["resultStatus"]);
        }

        [Fact]
        public void AssetsAreServedByExactName()
        {
            startService("N");

            HttpResponseMessage asset = send(HttpMethod.Get, "ui/assets/ui.css", noHeaders());
            Assert.Equal(HttpStatusCode.OK, asset.StatusCode);
            Assert.Equal("text/css", asset.Content.Headers.ContentType.MediaType);
            // The body must match the file in the output folder byte for byte as text, with a
            // text/css type.
            Assert.Equal(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ui", "assets", "ui.css")), asset.Content.ReadAsStringAsync().Result);
            // A name differing only in case is not found.
            Assert.Equal(HttpStatusCode.NotFound, send(HttpMethod.Get, "ui/assets/UI.css", noHeaders()).StatusCode);
        }

        [Fact]
        public void PriceLevelsLeaveOutInactiveLevelsAndMatchedContractLevels()
        {
            JObject data = sampleData();
            startServiceWithStandIn(data);
            JToken[] activeLevels = data["priceLevels"].Where(priceLevel => !(bool)priceLevel["isInactive"]).ToArray();

            JObject allLevels = getData("price_levels");
            Assert.Equal(1, (int)allLevels["resultStatus"]);
            // "-BASE" comes first, then the active levels in the order of the data.
            Assert.Equal(new[] { "-BASE" }.Concat(activeLevels.Select(priceLevel => (string)priceLevel["internalId"])), allLevels["dataRecords"].Select(priceLevel => (string)priceLevel["keyPriceLevelID"]));
            // The lower-case "^contract" still removes the levels whose names start with
            // "Contract", so the matcher is expected to ignore case.
            JObject nonContractLevels = getData("price_levels?contract_price_levels_matcher_regex=" + Uri.EscapeDataString("^contract"));
            Assert.Equal(new[] { "-BASE" }.Concat(activeLevels.Where(priceLevel => !((string)priceLevel["name"]).StartsWith("Contract")).Select(priceLevel => (string)priceLevel["internalId"])), nonContractLevels["dataRecords"].Select(priceLevel => (string)priceLevel["keyPriceLevelID"]));
        }

        [Fact]
        public void UnitPricingDividesPricesBySaleUnitRatesAndLeavesOutMatchedContractLevels()
        {
            JObject data = sampleData();
            startServiceWithStandIn(data);
            JObject hammer = record(data["items"], "itemId", "HAMMER");
            JObject hammerOnlinePrice = hammer["pricing"].Cast<JObject>().First(price => (string)price["priceLevel"] == "2" && (decimal)price["minimumQuantity"] == 0);
            string contractLevelID = (string)record(data["priceLevels"], "name", "Contract Acme")["internalId"];

            JObject unitPricing = getData("price_level_unit_pricing");
            Assert.Equal(1, (int)unitPricing["resultStatus"]);
            JToken[] hammerPrices = unitPricing["dataRecords"].Where(price => (string)price["keyProductID"] == (string)hammer["internalId"]).ToArray();
            // The level-2 price for quantity 0 is divided by the rate of its sale unit. Without a
            // matcher the contract level's price is still present.
            Assert.Equal((decimal)hammerOnlinePrice["unitPrice"] / conversionRate(data, (string)hammerOnlinePrice["saleUnit"]), (decimal)record(hammerPrices, "keyPriceLevelID", "2")["price"]);
            Assert.Contains(hammerPrices, price => (string)price["keyPriceLevelID"] == contractLevelID);
            // The price search asks for inventory items only: the service item gets its base price on each level
            JObject delivery = record(data["items"], "itemId", "DELIVERY");
            // DELIVERY has no pricing rows in this answer, so level 2 shows its basePrice
            // undivided.
            Assert.Equal((decimal)delivery["basePrice"], (decimal)record(unitPricing["dataRecords"].Where(price => (string)price["keyProductID"] == (string)delivery["internalId"]), "keyPriceLevelID", "2")["price"]);

            JObject nonContractPricing = getData("price_level_unit_pricing?contract_price_levels_matcher_regex=" + Uri.EscapeDataString("^Contract"));
            Assert.Equal(1, (int)nonContractPricing["resultStatus"]);
            Assert.DoesNotContain(nonContractPricing["dataRecords"], price => (string)price["keyPriceLevelID"] == contractLevelID);
        }

        [Fact]
        public void QuantityPricingHoldsTheQuantityBreaksInBaseUnits()
        {
            JObject data = sampleData();
            startServiceWithStandIn(data);
            // Expected rows: active, online inventory items with pricing, and only the rows with
            // minimumQuantity above 1. Quantity is multiplied and price divided by the sale unit
            // rate, e.g. 5 boxes of rate 12 at 24 give quantity 60 at price 2. Order must match
            // too.
            var expectedBreaks = data["items"].Where(item => !(bool)item["isInactive"] && (bool)item["isOnline"] && (string)item["type"] == "_inventoryItem" && item["pricing"] != null)
                .SelectMany(item => item["pricing"].Where(price => (decimal)price["minimumQuantity"] > 1).Select(price => ((string)item["internalId"], (string)price["priceLevel"], (decimal)price["minimumQuantity"] * conversionRate(data, (string)price["saleUnit"]), (decimal)price["unitPrice"] / conversionRate(data, (string)price["saleUnit"]))));

            JObject quantityPricing = getData("price_level_quantity_pricing");
            Assert.Equal(1, (int)quantityPricing["resultStatus"]);
            Assert.Equal(expectedBreaks, quantityPricing["dataRecords"].Select(price => ((string)price["keyProductID"], (string)price["keyPriceLevelID"], (decimal)price["quantity"], (decimal)price["price"])));
        }

        [Fact]
        public void CustomerAccountPricingHoldsCustomPricesAndContractPriceGroups()
        {
            JObject data = sampleData();
            startServiceWithStandIn(data);
            JObject acme = record(data["customers"], "companyName", "Acme Builders");
            JObject acmeCustomPrice = record(acme["itemPricing"], "level", "-1");
            JObject brightHomes = record(data["customers"], "companyName", "Bright Homes");
            JObject brightHomesCustomPrice = record(brightHomes["itemPricing"], "level", "-1");
            string contractLevelID = (string)record(data["priceLevels"], "name", "Contract Acme")["internalId"];
            JObject hammer = record(data["items"], "itemId", "HAMMER");
            JObject hammerContractPrice = record(hammer["pricing"], "priceLevel", contractLevelID);

            JObject accountPricing = getData("price_customer_account_pricing?contract_price_levels_matcher_regex=" + Uri.EscapeDataString("^Contract"));
            Assert.Equal(1, (int)accountPricing["resultStatus"]);
            JToken[] prices = accountPricing["dataRecords"].ToArray();
            JToken acmePrice = prices.Single(price => (string)price["keyAccountID"] == (string)acme["internalId"] && (string)price["keyProductID"] == (string)acmeCustomPrice["item"]);
            Assert.Equal((decimal)acmeCustomPrice["price"], (decimal)acmePrice["price"]);
            // The reference id is "IP-" followed by the custom level "-1".
            Assert.Equal("IP--1", (string)acmePrice["referenceID"]);
            // The custom price is lower than the price of the account's group pricing level, so it stays
            Assert.Equal((decimal)brightHomesCustomPrice["price"], (decimal)prices.Single(price => (string)price["keyAccountID"] == (string)brightHomes["internalId"] && (string)price["keyProductID"] == (string)brightHomesCustomPrice["item"])["price"]);
            // No row may belong to a customer who is inactive or has no access.
            Assert.DoesNotContain(prices, price => data["customers"].Any(customer => ((bool)customer["isInactive"] || !(bool)customer["giveAccess"]) && (string)customer["internalId"] == (string)price["keyAccountID"]));

            // The contract level's group holds the accounts on that level and the level's prices
            Assert.Equal(data["customers"].Where(customer => !(bool)customer["isInactive"] && (bool)customer["giveAccess"] && (string)customer["priceLevel"] == contractLevelID).Select(customer => (string)customer["internalId"]), accountPricing["priceGroups"]["PG-PL-" + contractLevelID].Select(accountID => (string)accountID));
            // The group's hammer price is the contract level price per base unit.
            Assert.Equal((decimal)hammerContractPrice["unitPrice"] / conversionRate(data, (string)hammerContractPrice["saleUnit"]), (decimal)prices.Single(price => (string)price["keyPriceGroupID"] == "PG-PL-" + contractLevelID && (string)price["keyProductID"] == (string)hammer["internalId"])["price"]);
        }

        [Fact]
        public void CustomerAccountPricingFollowsThePagesOfTheCustomerSearch()
        {
            JObject data = sampleData();
            // 120 extra customers, ids 5000 to 5119, each with custom price 10+i on item "101".
            for (int i = 0; i < 120; i++)
            {
                ((JArray)data["customers"]).Add(new JObject { ["internalId"] = (5000 + i).ToString(), ["isInactive"] = false, ["giveAccess"] = true, ["itemPricing"] = new JArray(new JObject { ["item"] = "101", ["level"] = "-1", ["price"] = 10 + i }) });
            }
            startServiceWithStandIn(data);

            JObject accountPricing = getData("price_customer_account_pricing");
            Assert.Equal(1, (int)accountPricing["resultStatus"]);
            // All 120 must appear in order with their prices, which needs more than one page of
            // the customer search. Group rows have no keyAccountID, hence the ?? "".
            Assert.Equal(Enumerable.Range(0, 120).Select(i => ((5000 + i).ToString(), (decimal)(10 + i))), accountPricing["dataRecords"].Where(price => ((string)price["keyAccountID"] ?? "").StartsWith("5")).Select(price => ((string)price["keyAccountID"], (decimal)price["price"])));
        }

        [Fact]
        public void SellUnitsHoldTheirRatesAndTheBaseUnitOfTheirType()
        {
            JObject data = sampleData();
            startServiceWithStandIn(data);
            // Expected per unit: id, name, "Y" or "N" for baseUnit, its rate as baseQuantity, and,
            // for units that are not the base, the base unit of the same type as parent. The bool
            // true reads as the string "True", which record matches.
            var expectedUnits = data["unitsTypes"].SelectMany(unitsType => unitsType["uomList"].Select(unit => ((string)unit["internalId"], (string)unit["unitName"], (bool)unit["baseUnit"] ? "Y" : "N", (decimal)unit["conversionRate"], (bool)unit["baseUnit"] ? null : (string)record(unitsType["uomList"], "baseUnit", "True")["internalId"])));

            JObject sellUnits = getData("sell_units");
            Assert.Equal(1, (int)sellUnits["resultStatus"]);
            Assert.Equal(expectedUnits, sellUnits["dataRecords"].Select(unit => ((string)unit["keySellUnitID"], (string)unit["sellUnitLabel"], (string)unit["isBaseUnit"], (decimal)unit["baseQuantity"], (string)unit["keySellUnitParentID"])));
        }

        [Fact]
        public void ProductSellUnitsHoldTheActiveOnlineItemsWithTheUnitsOfTheirType()
        {
            JObject data = sampleData();
            startServiceWithStandIn(data);
            // Each active online item is expected with its units type's base unit and the ids of
            // all that type's units, in list order.
            var expectedProducts = data["items"].Where(item => !(bool)item["isInactive"] && (bool)item["isOnline"]).Select(item =>
            {
                JToken units = record(data["unitsTypes"], "internalId", (string)item["unitsType"])["uomList"];
                return ((string)item["internalId"], (string)item["itemId"], (string)record(units, "baseUnit", "True")["internalId"], String.Join(",", units.Select(unit => (string)unit["internalId"])));
            });

            JObject products = getData("product_sell_units");
            Assert.Equal(1, (int)products["resultStatus"]);
            Assert.Equal(expectedProducts, products["dataRecords"].Select(product => ((string)product["keyProductID"], (string)product["productCode"], (string)product["keySellUnitID"], String.Join(",", product["sellUnits"].Select(unit => (string)unit["keySellUnitID"])))));
        }

        [Fact]
        public void CategoriesHoldTheirParentCodeAndProducts()
        {
            JObject data = sampleData();
            startServiceWithStandIn(data);
            JObject tools = record(data["classifications"], "name", "Hardware : Tools");
            JObject cables = record(data["classifications"], "name", "Hardware : Cables & Wire");

            JObject categories = getData("categories");
            Assert.Equal(1, (int)categories["resultStatus"]);
            JObject toolsCategory = record(categories["dataRecords"], "keyCategoryID", (string)tools["internalId"]);
            Assert.Equal((string)record(data["classifications"], "name", "Hardware")["internalId"], (string)toolsCategory["keyCategoryParentID"]);
            Assert.Equal((string)tools["externalId"], (string)toolsCategory["categoryCode"]);
            // Only the last segment of "Hardware : Tools" is the name; the segment before it gives
            // the parent.
            Assert.Equal("Tools", (string)toolsCategory["name"]);
            Assert.Equal(data["items"].Where(item => !(bool)item["isInactive"] && (string)item["class"] == (string)tools["internalId"]).Select(item => (string)item["internalId"]), toolsCategory["keyProductIDs"].Select(productID => (string)productID));
            // Without an external id the code is the internal id
            JObject cablesCategory = record(categories["dataRecords"], "keyCategoryID", (string)cables["internalId"]);
            Assert.Equal((string)cables["internalId"], (string)cablesCategory["categoryCode"]);
            // "Hardware : Cables & Wire" is expected as the meta title "Hardware-Cables-and-Wire".
            Assert.Equal("Hardware-Cables-and-Wire", (string)cablesCategory["metaTitle"]);
            // The total counts every active classification, not only those with products.
            Assert.Equal(data["classifications"].Count(classification => !(bool)classification["isInactive"]), (int)categories["totalDataRecords"]);
        }

        [Fact]
        public void ProductCombinationsHoldTheMatrixFieldsAndTheValuesOfEachChild()
        {
            JObject data = sampleData();
            startServiceWithStandIn(data);
            JObject[] matrixFields = data["itemCustomFields"].Cast<JObject>().Where(customField => (bool?)customField["itemMatrix"] == true).ToArray();
            // The profile id joins each matrix field id with a trailing "-", e.g. fields 10 and 11
            // give "10-11-".
            string profileID = String.Concat(matrixFields.Select(customField => (string)customField["internalId"] + "-"));
            JObject colours = record(data["customLists"], "internalId", (string)matrixFields[0]["selectRecordType"]);
            JObject child = record(data["items"], "itemId", "TSHIRT-BLUE-M");

            JObject combinations = getData("product_combinations");
            Assert.Equal(1, (int)combinations["resultStatus"]);
            JObject profile = record(combinations["combinationProfiles"], "keyComboProfileID", profileID);
            Assert.Equal(matrixFields.Select(customField => (string)customField["name"]), profile["combinationFields"].Select(combinationField => (string)combinationField["fieldName"]));
            Assert.Equal(colours["customValueList"].Where(customValue => !(bool)customValue["isInactive"]).Select(customValue => (string)customValue["value"]), profile["combinationFields"][0]["fieldValues"].Select(fieldValue => (string)fieldValue));
            JObject parent = record(combinations["dataRecords"], "keyProductID", (string)child["parent"]);
            // For each matrix field, a child holds the pair [profile id + field id, that plus "-"
            // + its first value], e.g. "10-11-10" and "10-11-10-<value>".
            Assert.Equal(matrixFields.Select(customField => new[] { profileID + customField["internalId"], profileID + customField["internalId"] + "-" + child["customFields"][(string)customField["internalId"]][0] }), record(parent["productCombinations"], "keyProductID", (string)child["internalId"])["fieldValueCombinations"].ToObject<string[][]>());
        }

        [Fact]
        public void AWrongTokenSecretAnswersTheFaultOfNetsuite()
        {
            // The service signs with a secret that differs from the one in the data.
            startServiceWithStandIn(sampleData(), "wrong-token-secret");

            JObject priceLevels = getData("price_levels");
            Assert.NotEqual(1, (int)priceLevels["resultStatus"]);
            // The failure carries NetSuite's own fault text in the message.
            Assert.Contains("Invalid login attempt.", (string)priceLevels["message"]);
        }

        [Fact]
        public void AnInvalidMatcherOrAStoppedNetsuiteAnswerAFailure()
        {
            startServiceWithStandIn(sampleData());
            // "(Contract" is not a valid regular expression, and the answer is status 10.
            Assert.Equal(10, (int)getData("price_levels?contract_price_levels_matcher_regex=" + Uri.EscapeDataString("(Contract"))["resultStatus"]);

            standInProcess.Kill();
            standInProcess.WaitForExit();
            Stopwatch stopwatch = Stopwatch.StartNew();
            Assert.NotEqual(1, (int)getData("categories")["resultStatus"]);
            // With NetsuiteStandIn killed, the call must still answer, and within 60 seconds.
            Assert.True(stopwatch.Elapsed < TimeSpan.FromSeconds(60), "the job answered after its timeout");
        }
    }
}
