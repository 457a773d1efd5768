/*
 * Maps the numeric endpoint codes used across the service to display names, and builds from them
 * the result-status messages and console log lines that the UI controller and the web request code
 * report with. getEndpointName underlies the other two methods, so a code missing from the table
 * still gives readable text.
 */
using System;
using System.Collections.Generic;

namespace NetsuiteWebservice
{
    public class ESDWebServiceConstants
    {
        /// <summary>
        /// Compared with the reply's Content-Encoding header by the GZip message encoder to decide
        /// whether a reply is compressed.
        /// </summary>
        public const string ESD_ENDPOINT_RESPONSE_COMPRESSION_GZIP = "gzip";
        public const string ESD_ENDPOINT_CONTENT_TYPE_JSON = "application/json; charset=utf-8";
        public const string ESD_ENDPOINT_FAILURE_JSON = "{\"resultStatus\":10,\"message\":\"{0}\"}";

        // Names of the endpoints by the code that the controller and settings pass in
        private static readonly Dictionary<int, string> ENDPOINT_NAMES = new Dictionary<int, string>
        {
            { 1, "Admin UI" },
            { 10, "Admin Login" },
            { 21, "Price Levels" },
            { 22, "Price Level Pricing" },
            { 23, "Customer Account Pricing" },
            { 24, "Customer Account Product Prices" },
            { 26, "Product Sell Units" },
            { 32, "Sell Units" },
            { 33, "Categories" },
            { 34, "Product Combinations" },
            { 37, "Web Service Status" },
            { 1001, "Settings" }
        };

        /// <summary>
        /// Unknown codes fall back to a generic label, e.g. code 7 gives "Endpoint 7", so callers
        /// never get null.
        /// </summary>
        public static string getEndpointName(int endpointCode)
        {
            string endpointName;
            return ENDPOINT_NAMES.TryGetValue(endpointCode, out endpointName) ? endpointName : "Endpoint " + endpointCode;
        }

        /// <summary>
        /// Only statuses 1, 3, 9 and 10 have fixed wording; any other, e.g. 7 for code 1001, gives
        /// "Settings: the request ended with result status 7.".
        /// </summary>
        public static string getESDocumentMessage(int endpointCode, int resultStatus)
        {
            string endpointName = getEndpointName(endpointCode);

            switch (resultStatus)
            {
                case 1:
                    return endpointName + ": the request was completed successfully.";
                case 3:
                    return endpointName + ": the request has not been completed.";
                case 9:
                    return endpointName + ": authentication failed, the user name or password given is not valid.";
                case 10:
                    return endpointName + ": an exception occurred while processing the request.";
                default:
                    return endpointName + ": the request ended with result status " + resultStatus + ".";
            }
        }

        // messageType 1: started, 2: finished with the message given, 5: a detail message
        public static void outputConsoleMessage(int endpointCode, int messageType, string message)
        {
            // Type 1 ignores message, type 2 appends it after "finished. ", and every other type
            // prints message alone.
            string messageText = (messageType == 1 ? "started" : (messageType == 2 ? "finished. " + message : message));

            // A line reads as the local time in the configured log date format, the endpoint name,
            // a colon and the text, e.g. "... Settings: started".
            Console.WriteLine(DateTime.Now.ToString(ESDWebServiceSettings.WEBSERVICE_DATE_LOG_FORMAT) + " " + getEndpointName(endpointCode) + ": " + messageText);
        }
    }
}
