/*
 * Serves the admin pages and their assets and saves the settings form, all inside a running web
 * operation, because every method reads the request or sets the response through
 * WebOperationContext.Current. Pages are text files whose {{name}} placeholders getUIWebPage fills
 * in. The settings page and the save both check credentials: the page accepts only the login
 * cookie checked by checkUIRequestCredentials, while the save also accepts an Authorization
 * header. Saving parses the posted body into named fields and hands them all to the settings
 * class, which stores them and gives back the ESDocument that is returned.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.ServiceModel.Web;
using System.Text;
using System.Web;

using EcommerceStandardsDocuments;

using Newtonsoft.Json.Linq;

namespace NetsuiteWebservice
{
    /// <summary>
    /// Serves the admin web pages (login, settings) and their assets out of the ui folder beside the program, and saves the settings form.
    /// </summary>
    public class ESDWebServiceUIController
    {
        /// <summary>
        /// Resolved from the application base directory, not the working directory, so the pages
        /// are found however the program is started.
        /// </summary>
        public static readonly string UI_FOLDER_PATH = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ui");

        public static Stream getUIWebPageLogin()
        {
            // An empty value map leaves only the {{cookieName}} placeholder filled.
            return getUIWebPage("login.html", new Dictionary<string, string>());
        }

        public static Stream getUIWebPageSettings()
        {
            // Without a valid login cookie the login page is served at the same URL in place of
            // the settings page, with no redirect status.
            if (!checkUIRequestCredentials())
            {
                return getUIWebPageLogin();
            }

            // Password and secrets are left blank: saving keeps the stored ones when they are blank
            return getUIWebPage("settings.html", new Dictionary<string, string>
            {
                { "hostURL", ESDWebServiceSettings.WEBSERVICE_URL },
                { "hostPort", ESDWebServiceSettings.WEBSERVICE_PORT },
                { "userName", ESDWebServiceSettings.WEBSERVICE_LOGIN_USER_NAME },
                { "requireAuthenticationY", ESDWebServiceSettings.WEBSERVICE_REQUIRES_AUTHENTICATION ? "selected" : "" },
                { "requireAuthenticationN", ESDWebServiceSettings.WEBSERVICE_REQUIRES_AUTHENTICATION ? "" : "selected" },
                { "logDateFormat", ESDWebServiceSettings.WEBSERVICE_DATE_LOG_FORMAT },
                { "webServiceNetsuiteAccount", ESDWebServiceSettings.WEB_SERVICE_NETSUITE_ACCOUNT },
                { "webServiceSystemCurrencyCode", ESDWebServiceSettings.SYSTEM_CURRENCY_CODE },
                { "webServiceNetsuiteURLDomain", ESDWebServiceSettings.WEB_SERVICE_NETSUITE_URL_DOMAIN },
                { "webServiceNetsuiteAPIVersion", ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION },
                { "webServiceNetsuiteConsumerKey", ESDWebServiceSettings.WEB_SERVICE_NETSUITE_CONSUMER_KEY },
                { "webServiceNetsuiteToken", ESDWebServiceSettings.WEB_SERVICE_NETSUITE_TOKEN }
            });
        }

        /// <summary>
        /// Fields absent from the body reach saveWebServiceSettings as null; the ESDocument it
        /// returns is both logged and sent back.
        /// </summary>
        public static ESDocument saveUISettings(Stream requestBody)
        {
            ESDWebServiceConstants.outputConsoleMessage(1001, 1, "");

            // Either a valid login cookie (the browser form) or a valid Authorization header is
            // enough; only when both fail is status 9 returned.
            if (!checkUIRequestCredentials() && !ESDWebServiceSettings.checkRequestCredentials(WebOperationContext.Current.IncomingRequest.Headers[HttpRequestHeader.Authorization]))
            {
                ESDWebServiceConstants.outputConsoleMessage(1001, 2, ESDWebServiceConstants.getESDocumentMessage(1001, 9));
                return new ESDocument(9, ESDWebServiceConstants.getESDocumentMessage(1001, 9));
            }

            // The whole body is read as UTF-8 text before its format is chosen.
            string requestBodyText = new StreamReader(requestBody, Encoding.UTF8).ReadToEnd();
            NameValueCollection settingsFields = new NameValueCollection();

            // A body starting with { is read as a JSON object, anything else as form-urlencoded
            // text, e.g. hostPort=8080&userName=x gives the fields hostPort and userName.
            if (requestBodyText.TrimStart().StartsWith("{"))
            {
                foreach (JProperty settingsField in JObject.Parse(requestBodyText).Properties())
                {
                    // Each JSON value is turned into text, so a number 8080 arrives as "8080".
                    settingsFields[settingsField.Name] = settingsField.Value.ToString();
                }
            }
            else
            {
                settingsFields = HttpUtility.ParseQueryString(requestBodyText);
            }

            ESDocument resultESDocument = ESDWebServiceSettings.saveWebServiceSettings(settingsFields["hostURL"], settingsFields["hostPort"], settingsFields["userName"], settingsFields["password"], settingsFields["requireAuthentication"], settingsFields["logDateFormat"], settingsFields["webServiceNetsuiteAccount"], settingsFields["webServiceSystemCurrencyCode"], settingsFields["webServiceNetsuiteURLDomain"], settingsFields["webServiceNetsuiteAPIVersion"], settingsFields["webServiceNetsuiteConsumerKey"], settingsFields["webServiceNetsuiteConsumerSecret"], settingsFields["webServiceNetsuiteToken"], settingsFields["webServiceNetsuiteTokenSecret"]);

            ESDWebServiceConstants.outputConsoleMessage(1001, 2, resultESDocument.message);

            return resultESDocument;
        }

        /// <summary>
        /// Only a file directly inside ui/assets whose name equals fileName exactly, case included,
        /// is served; no match gives status 404 with an empty body.
        /// </summary>
        public static Stream getUIAssetFile(string fileName)
        {
            string assetFilePath = null;
            foreach (string filePath in Directory.GetFiles(Path.Combine(UI_FOLDER_PATH, "assets")))
            {
                if (Path.GetFileName(filePath) == fileName)
                {
                    assetFilePath = filePath;
                    break;
                }
            }

            if (assetFilePath == null)
            {
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.NotFound;
                return new MemoryStream();
            }

            // The extension is matched without regard to case; any type other than .css and .js is
            // sent as application/octet-stream.
            switch (Path.GetExtension(assetFilePath).ToLower())
            {
                case ".css":
                    WebOperationContext.Current.OutgoingResponse.ContentType = "text/css";
                    break;
                case ".js":
                    WebOperationContext.Current.OutgoingResponse.ContentType = "application/javascript";
                    break;
                default:
                    WebOperationContext.Current.OutgoingResponse.ContentType = "application/octet-stream";
                    break;
            }

            return new MemoryStream(File.ReadAllBytes(assetFilePath));
        }

        // The login page stores the Basic credentials it checked in the cookie named WEB_SERVICE_COOKIE_NAME
        private static bool checkUIRequestCredentials()
        {
            // A request with no Cookie header is treated as having no cookies.
            string requestCookies = WebOperationContext.Current.IncomingRequest.Headers[HttpRequestHeader.Cookie] ?? "";

            foreach (string requestCookie in requestCookies.Split(';'))
            {
                // Split at the first = only, so = characters inside the value, such as Base64
                // padding, stay in it.
                string[] cookieNameValue = requestCookie.Split(new char[] { '=' }, 2);

                // The first cookie with the configured name decides; later cookies with the same
                // name are not looked at.
                if (cookieNameValue.Length == 2 && cookieNameValue[0].Trim() == ESDWebServiceSettings.WEB_SERVICE_COOKIE_NAME)
                {
                    // The value is unescaped and given the Basic scheme so it is checked exactly
                    // like an Authorization header.
                    return ESDWebServiceSettings.checkRequestCredentials("Basic " + Uri.UnescapeDataString(cookieNameValue[1].Trim()));
                }
            }

            return false;
        }

        // Fills the page's {{name}} placeholders with HTML-encoded values
        private static Stream getUIWebPage(string pageFileName, Dictionary<string, string> pageValues)
        {
            // {{cookieName}} is filled on every page, before the other values and without HTML
            // encoding.
            string pageText = File.ReadAllText(Path.Combine(UI_FOLDER_PATH, pageFileName)).Replace("{{cookieName}}", ESDWebServiceSettings.WEB_SERVICE_COOKIE_NAME);

            foreach (KeyValuePair<string, string> pageValue in pageValues)
            {
                // Values are HTML-encoded so a quote or angle bracket in a setting cannot break
                // the markup; placeholders with no entry stay in the page as they are.
                pageText = pageText.Replace("{{" + pageValue.Key + "}}", WebUtility.HtmlEncode(pageValue.Value));
            }

            WebOperationContext.Current.OutgoingResponse.ContentType = "text/html; charset=utf-8";
            return new MemoryStream(Encoding.UTF8.GetBytes(pageText));
        }
    }
}
