using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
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
        public static readonly string[] settingsFilePaths = { ESDWebServiceSettings.LOCALDBFOLDERPATH, ESDWebServiceSettings.LOCALDBFOLDERPATH_TEMPLATE };

        public SettingsFilesBackup()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ESDWebServiceSettings.LOCALDBFOLDERPATH));
            foreach (string settingsFilePath in settingsFilePaths)
            {
                if (File.Exists(settingsFilePath))
                {
                    File.Copy(settingsFilePath, settingsFilePath + ".testbackup", true);
                }
            }
        }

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

    // Runs the built program as a process, on a port of its own, with stdin held open
    public class ServiceTests : IClassFixture<SettingsFilesBackup>, IDisposable
    {
        private const string USER = "admin";
        private const string PASSWORD = "s3cr3tPw";
        private static readonly string CREDENTIALS = Convert.ToBase64String(Encoding.UTF8.GetBytes(USER + ":" + PASSWORD));

        private readonly int port;
        private Process serviceProcess;

        public ServiceTests()
        {
            TcpListener portListener = new TcpListener(IPAddress.Loopback, 0);
            portListener.Start();
            port = ((IPEndPoint)portListener.LocalEndpoint).Port;
            portListener.Stop();
        }

        public void Dispose()
        {
            if (serviceProcess != null && !serviceProcess.HasExited)
            {
                serviceProcess.Kill();
                serviceProcess.WaitForExit();
            }
        }

        private void writeSettingsDatabase(string databasePath, string requireAuthentication)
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
                }
            }
        }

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
            writeSettingsDatabase(ESDWebServiceSettings.LOCALDBFOLDERPATH, requireAuthentication);
            startProcess();
        }

        private void startProcess()
        {
            serviceProcess = new Process { StartInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NetsuiteWebservice.exe") + "\"") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true } };
            ManualResetEventSlim listening = new ManualResetEventSlim();
            serviceProcess.OutputDataReceived += (sender, line) => { if (line.Data != null && line.Data.Contains("initialised and listing for HTTP requests on http://localhost:" + port + "/esd")) listening.Set(); };
            serviceProcess.Start();
            serviceProcess.BeginOutputReadLine();
            Assert.True(listening.Wait(TimeSpan.FromSeconds(60)), "the service did not start");
        }

        private HttpResponseMessage send(HttpMethod method, string path, Dictionary<string, string> headers, string body = null)
        {
            HttpRequestMessage request = new HttpRequestMessage(method, "http://localhost:" + port + "/" + path);
            foreach (KeyValuePair<string, string> header in headers)
            {
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            if (body != null)
            {
                request.Content = new StringContent(body, Encoding.UTF8, "application/x-www-form-urlencoded");
            }
            using (HttpClient client = new HttpClient())
            {
                return client.SendAsync(request).Result;
            }
        }

        private JObject getJson(HttpMethod method, string path, Dictionary<string, string> headers, string body = null)
        {
            HttpResponseMessage response = send(method, path, headers, body);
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
            File.Delete(ESDWebServiceSettings.LOCALDBFOLDERPATH);
            writeSettingsDatabase(ESDWebServiceSettings.LOCALDBFOLDERPATH_TEMPLATE, "N");
            startProcess();

            Assert.True(File.Exists(ESDWebServiceSettings.LOCALDBFOLDERPATH));
            JObject status = getJson(HttpMethod.Get, "esd/data/webservice_status", noHeaders());
            Assert.Equal(1, (int)status["resultStatus"]);
        }

        [Fact]
        public void StatusChecksCredentialsWhenAuthenticationIsRequired()
        {
            startService("Y");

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
            Assert.Equal(9, (int)getJson(HttpMethod.Get, "ui/auth", header("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("other:" + PASSWORD))))["resultStatus"]);
        }

        [Fact]
        public void SettingsPageNeedsTheLoginCookie()
        {
            startService("N");

            string settingsPage = send(HttpMethod.Get, "ui/settings", header("Cookie", "netsuitea=" + Uri.EscapeDataString(CREDENTIALS))).Content.ReadAsStringAsync().Result;
            Assert.Contains("id=\"settingsForm\"", settingsPage);
            Assert.Contains("name=\"hostPort\" value=\"" + port + "\"", settingsPage);
            Assert.Contains("value=\"ACCOUNT&lt;1&gt;\"", settingsPage);
            Assert.DoesNotContain(PASSWORD, settingsPage);

            string pageWithoutLogin = send(HttpMethod.Get, "ui/settings", header("Cookie", "netsuitea=" + Uri.EscapeDataString("Og=="))).Content.ReadAsStringAsync().Result;
            Assert.Contains("id=\"loginForm\"", pageWithoutLogin);
        }

        [Fact]
        public void SavingSettingsWritesTheDatabaseAndKeepsABlankPassword()
        {
            startService("N");
            string settingsForm = "hostURL=http%3A%2F%2Flocalhost&hostPort=" + port + "&userName=" + USER + "&requireAuthentication=N&logDateFormat=yyyy-MM-dd&webServiceSystemCurrencyCode=NZD"
                + "&webServiceNetsuiteURLDomain=http%3A%2F%2Flocalhost%3A1%2Fns&webServiceNetsuiteAPIVersion=2021_1&webServiceNetsuiteConsumerKey=ck&webServiceNetsuiteToken=tk&webServiceNetsuiteConsumerSecret=&webServiceNetsuiteTokenSecret=";

            Assert.Equal(9, (int)getJson(HttpMethod.Post, "ui/settings", noHeaders(), settingsForm + "&webServiceNetsuiteAccount=A0&password=")["resultStatus"]);
            Assert.Equal(1, (int)getJson(HttpMethod.Post, "ui/settings", header("Cookie", "netsuitea=" + Uri.EscapeDataString(CREDENTIALS)), settingsForm + "&webServiceNetsuiteAccount=A1&password=newSecret")["resultStatus"]);
            Assert.Equal("A1", readSetting("WebServiceNetsuiteAccount"));
            Assert.Equal("newSecret", readSetting("WebServicePass"));

            string newCredentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(USER + ":newSecret"));
            Assert.Equal(1, (int)getJson(HttpMethod.Post, "ui/settings", header("Authorization", "Basic " + newCredentials), settingsForm + "&webServiceNetsuiteAccount=A2&password=")["resultStatus"]);
            Assert.Equal("A2", readSetting("WebServiceNetsuiteAccount"));
            Assert.Equal("NZD", readSetting("SystemCurrencyCode"));
            Assert.Equal("newSecret", readSetting("WebServicePass"));
        }

        [Fact]
        public void AssetsAreServedByExactName()
        {
            startService("N");

            HttpResponseMessage asset = send(HttpMethod.Get, "ui/assets/ui.css", noHeaders());
            Assert.Equal(HttpStatusCode.OK, asset.StatusCode);
            Assert.Equal("text/css", asset.Content.Headers.ContentType.MediaType);
            Assert.Equal(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ui", "assets", "ui.css")), asset.Content.ReadAsStringAsync().Result);
            Assert.Equal(HttpStatusCode.NotFound, send(HttpMethod.Get, "ui/assets/UI.css", noHeaders()).StatusCode);
        }
    }
}
