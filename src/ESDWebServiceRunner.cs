/*
 * Hosts the web service in a console process: startApp loads settings from the local database,
 * builds a ServiceHost on the configured URL and port, and opens two endpoints that each get a
 * binding from getWebserviceBinding. That method turns a size-limited WebHttpBinding into a
 * CustomBinding whose message encoder is wrapped in a gzip element and given
 * WebServiceContentTypeMapper. The mapper decides which request bodies reach operations raw and
 * which are parsed as JSON. Settings must load before the host is built, because the base address
 * comes from ESDWebServiceSettings.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Xml;

namespace NetsuiteWebservice
{
    public class ESDWebServiceRunner
    {
        /// <summary>
        /// Waits for the enter key both after a successful start and after a failure, so the
        /// console stays open to show the log line.
        /// </summary>
        public static void startApp()
        {
            Console.WriteLine(DateTime.Now.ToString(ESDWebServiceSettings.WEBSERVICE_DATE_LOG_FORMAT) + " Creating ESD Web Service");

            ServiceHost webService = null;

            try
            {
                //Load web service settings from the local database and validate that all required settings have been found.
                if (!ESDWebServiceSettings.loadWebServiceSettings())
                {
                    // Throwing sends a missing or unreadable settings row to the catch below, so
                    // the service never listens on the built-in default address.
                    throw new Exception("Aborting startup since application settings could not be loaded.");
                }

                //Create a URI to serve as the base address.
                Uri httpUrl = new Uri(ESDWebServiceSettings.WEBSERVICE_URL + ":" + ESDWebServiceSettings.WEBSERVICE_PORT);

                //Create ServiceHost
                Type serviceType = typeof(ESDWebServiceController);
                Type serviceTypeForUI = typeof(ESDWebServiceUIController);

                webService = new ServiceHost(serviceType, httpUrl);

                //Add a service endpoint
                webService.AddServiceEndpoint(typeof(IESDWebServiceEndPoints), getWebserviceBinding(), ESDWebServiceSettings.WEBSERVICE_URL_DIRECTORY).Behaviors.Add(new WebHttpBehavior());
                // Each endpoint gets its own binding instance; WebHttpBehavior dispatches by HTTP
                // verb and URI template. With the defaults the contracts sit under /esd and /ui.
                webService.AddServiceEndpoint(typeof(IESDWebServiceUIEndPoints), getWebserviceBinding(), ESDWebServiceSettings.WEBSERVICE_UI_URL_DIRECTORY).Behaviors.Add(new WebHttpBehavior());

                //Enable metadata publishin
                webService.Description.Behaviors.Add(new ServiceMetadataBehavior { HttpGetEnabled = true });

                //Increase MaxItemsInObjectGraph attribute value to 999999999 to fix the 65536 limit error
                ((ServiceBehaviorAttribute)webService.Description.Behaviors[typeof(ServiceBehaviorAttribute)]).MaxItemsInObjectGraph = 999999999;

                //Start the service
                webService.Open();

                Console.WriteLine(DateTime.Now.ToString(ESDWebServiceSettings.WEBSERVICE_DATE_LOG_FORMAT) + " ESD Web Service initialised and listing for HTTP requests on " + ESDWebServiceSettings.WEBSERVICE_URL + ":" + ESDWebServiceSettings.WEBSERVICE_PORT + "/" + ESDWebServiceSettings.WEBSERVICE_URL_DIRECTORY);

                Console.WriteLine("Press enter key to quit");
                // Blocking here keeps startApp from returning while the opened host serves
                // requests on its own threads.
                Console.ReadLine();
            }
            catch(Exception ex)
            {
                webService = null;
                Console.WriteLine(DateTime.Now.ToString(ESDWebServiceSettings.WEBSERVICE_DATE_LOG_FORMAT) + " ESD Web Service could not be started due to an error: " + ex.Message);
                Console.WriteLine("Press enter key to quit");
                Console.ReadLine();
            }
        }
        
        /// <summary>
        /// In buffered mode WCF requires MaxBufferSize to equal MaxReceivedMessageSize, which is
        /// why both are 65536 bytes. String values are limited to 8192 characters.
        /// </summary>
        private static Binding getWebserviceBinding()
        {
            WebHttpBinding webHttpBinding = new WebHttpBinding
            {
                MaxReceivedMessageSize = 65536,
                MaxBufferSize = 65536,
                MaxBufferPoolSize = 524288,
                
                ReaderQuotas = new XmlDictionaryReaderQuotas
                {
                    MaxArrayLength = 16384,
                    MaxStringContentLength = 8192,
                    MaxBytesPerRead = 4096,
                    MaxDepth = 32,
                    MaxNameTableCharCount = 16384
                }
            };


            CustomBinding cb = new CustomBinding(webHttpBinding);

            // Converting to a CustomBinding exposes the elements for editing in place. The encoder
            // is replaced by a gzip element built around it, and the transport gets the same
            // receive and pool limits set again.
            for (int i = 0; i < cb.Elements.Count; i++)
            {
                if (cb.Elements[i] is WebMessageEncodingBindingElement)
                {
                    WebMessageEncodingBindingElement webEncodingBinding = (WebMessageEncodingBindingElement)cb.Elements[i];
                    webEncodingBinding.ContentTypeMapper = new WebServiceContentTypeMapper();
                    webEncodingBinding.ReaderQuotas.MaxStringContentLength = 8192;

                    cb.Elements[i] = new GZipMessageEncodingBindingElement(webEncodingBinding);
                }
                else if (cb.Elements[i] is TransportBindingElement)
                {
                    ((TransportBindingElement)cb.Elements[i]).MaxReceivedMessageSize = 65536;
                    ((TransportBindingElement)cb.Elements[i]).MaxBufferPoolSize = 524288;
                }
            }

            return cb;
        }
    }

    public class WebServiceContentTypeMapper : WebContentTypeMapper
    {
        public override WebContentFormat GetMessageFormatForContentType(string contentType)
        {
            // Trims and lower-cases, then matches by prefix, so "Text/XML; charset=utf-8" counts
            // as text/xml; a null content type would throw on Trim.
            if (contentType.Trim().ToLower().StartsWith("text/plain"))
            {
                // Raw hands the body to the operation unparsed, as a stream.
                return WebContentFormat.Raw;
            }
            else if (contentType.Trim().ToLower().StartsWith("text/xml"))
            {
                return WebContentFormat.Raw;
            }
            else if (contentType.Trim().ToLower().StartsWith("application/xml"))
            {
                return WebContentFormat.Raw;
            }
            else if (contentType.Trim().ToLower().StartsWith("application/x-www-form-urlencoded"))
            {
                return WebContentFormat.Raw;
            }
            // Anything not listed above, including application/json, is parsed as JSON.
            return WebContentFormat.Json;
        }
    }
}
