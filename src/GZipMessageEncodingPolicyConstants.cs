/*
 * Holds the three strings that name a GZip message-encoding policy element: its local name, its
 * XML namespace and its prefix.
 */
using System.Web;
using System.Net.Http;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.ServiceModel.Channels;
using System.Net.Http.Headers;
using System.Collections.Concurrent;
using System.Data.SQLite;
using System.Data.Entity;
using CommonServiceLocator;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Configuration;
using System.ServiceModel.Security;


namespace NetsuiteWebservice {
   internal static class GZipMessageEncodingPolicyConstants
{
    public const string GZipEncodingName = "GZipEncoding";
    /// <summary>
    /// Namespace URI that qualifies the name above; the element's identity rests on this pair.
    /// </summary>
    public const string GZipEncodingNamespace = "http://schemas.microsoft.com/ws/06/2004/mspolicy/netgzip1";
    /// <summary>
    /// Short alias bound to that namespace.
    /// </summary>
    public const string GZipEncodingPrefix = "gzip";
}
}
