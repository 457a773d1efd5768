// NetSuite stand-in: a plain replacement for the NetSuite SuiteTalk (SOAP) web services, which can't be
// reached here. It is not NetSuite. It answers the calls NetsuiteWebservice makes (search,
// searchMoreWithId, getCustomizationId and getList) from the records of a JSON data file, in the shapes
// the service's paths read, and answers a SOAP fault to a token passport that doesn't match the
// account, consumer key/secret and token id/secret of that file.
// Usage: mono NetsuiteStandIn.exe PORT DATA_FILE
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

using Newtonsoft.Json.Linq;

namespace NetsuiteStandIn
{
    public class Program
    {
        private const string API_VERSION = "2021_1";
        private static readonly XNamespace soapenv = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
        private static readonly XNamespace platformMsgs = "urn:messages_" + API_VERSION + ".platform.webservices.netsuite.com";
        private static readonly XNamespace platformCore = "urn:core_" + API_VERSION + ".platform.webservices.netsuite.com";
        private static readonly XNamespace platformCommon = "urn:common_" + API_VERSION + ".platform.webservices.netsuite.com";
        private static readonly XNamespace listAcct = "urn:accounting_" + API_VERSION + ".lists.webservices.netsuite.com";
        private static readonly XNamespace listRel = "urn:relationships_" + API_VERSION + ".lists.webservices.netsuite.com";
        private static readonly XNamespace setupCustom = "urn:customization_" + API_VERSION + ".setup.webservices.netsuite.com";
        // Search columns that select a record: their searchValue carries the record's internalId
        private static readonly string[] SELECT_COLUMNS = { "internalId", "pricingGroup", "unitsType", "saleUnit", "class", "parent", "priceLevel", "currency" };

        private static JObject data;
        private static readonly Dictionary<string, Tuple<List<XElement>, int>> searches = new Dictionary<string, Tuple<List<XElement>, int>>();

        public static void Main(string[] args)
        {
            data = JObject.Parse(File.ReadAllText(args[1]));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("NetSuite stand-in listening on http://localhost:" + args[0] + "/ with the data of " + args[1]);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    XElement answer;
                    try
                    {
                        answer = answerRequest(XDocument.Load(context.Request.InputStream));
                    }
                    catch (Exception ex)
                    {
                        context.Response.StatusCode = 500;
                        answer = new XElement(soapenv + "Fault", new XElement("faultcode", "soapenv:Server.userException"), new XElement("faultstring", ex.Message));
                    }

                    XElement envelope = new XElement(soapenv + "Envelope",
                        new XAttribute(XNamespace.Xmlns + "soapenv", soapenv), new XAttribute(XNamespace.Xmlns + "xsi", xsi),
                        new XAttribute(XNamespace.Xmlns + "platformCore", platformCore), new XAttribute(XNamespace.Xmlns + "platformCommon", platformCommon),
                        new XAttribute(XNamespace.Xmlns + "listAcct", listAcct), new XAttribute(XNamespace.Xmlns + "listRel", listRel),
                        new XAttribute(XNamespace.Xmlns + "setupCustom", setupCustom),
                        new XElement(soapenv + "Body", answer));
                    byte[] answerBytes = Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting));

                    context.Response.ContentType = "text/xml; charset=utf-8";
                    Stream output = context.Response.OutputStream;
                    if ((context.Request.Headers["Accept-Encoding"] ?? "").Contains("gzip"))
                    {
                        context.Response.AddHeader("Content-Encoding", "gzip");
                        output = new GZipStream(output, CompressionMode.Compress);
                    }
                    output.Write(answerBytes, 0, answerBytes.Length);
                    output.Close();
                    context.Response.Close();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Unable to answer a request: " + ex.Message);
                }
            }
        }

        private static XElement answerRequest(XDocument request)
        {
            checkTokenPassport(request.Root.Descendants().FirstOrDefault(element => element.Name.LocalName == "tokenPassport") ?? new XElement("tokenPassport"));

            XElement operation = child(child(request.Root, "Body"), null);
            switch (operation.Name.LocalName)
            {
                case "search":
                    return searchResponse("searchResponse", startSearch(child(operation, "searchRecord"), int.Parse(text(request.Root, "pageSize", "1000"))), 1);
                case "searchMoreWithId":
                    return searchResponse("searchMoreWithIdResponse", text(operation, "searchId", ""), int.Parse(text(operation, "pageIndex", "1")));
                case "getCustomizationId":
                    IEnumerable<JObject> customFields = records(child(operation, "customizationType").Attribute("getCustomizationType").Value + "s").Where(customField => text(operation, "includeInactives", "false") == "true" || !(bool)(customField["isInactive"] ?? false));
                    return new XElement(platformMsgs + "getCustomizationIdResponse", new XAttribute("xmlns", platformMsgs.NamespaceName),
                        new XElement(platformCore + "getCustomizationIdResult", status(), new XElement(platformCore + "totalRecords", customFields.Count()),
                            new XElement(platformCore + "customizationRefList", customFields.Select(customField => new XElement(platformCore + "customizationRef",
                                new XAttribute("internalId", value(customField["internalId"])), new XElement(platformCore + "name", value(customField["name"])))))));
                case "getList":
                    return new XElement(platformMsgs + "getListResponse", new XAttribute("xmlns", platformMsgs.NamespaceName),
                        new XElement(platformMsgs + "readResponseList", status(), operation.Elements().Select(baseRef => new XElement(platformMsgs + "readResponse", status(),
                            records((string)baseRef.Attribute("type") + "s").Where(customField => (string)customField["internalId"] == (string)baseRef.Attribute("internalId")).Select(customField =>
                                new XElement(platformMsgs + "record", new XAttribute("internalId", value(customField["internalId"])), new XAttribute(xsi + "type", "setupCustom:ItemCustomField"),
                                    new XElement(setupCustom + "label", value(customField["name"])), fields(setupCustom, customField, "itemMatrix"),
                                    customField["selectRecordType"] == null ? null : new XElement(setupCustom + "selectRecordType", new XAttribute("internalId", value(customField["selectRecordType"])))))))));
            }
            throw new Exception("The operation " + operation.Name.LocalName + " is not supported.");
        }

        // The signature is Base64(HMAC-SHA256(account&consumerKey&token&nonce&timestamp, consumerSecret&tokenSecret)), each part URL-encoded
        private static void checkTokenPassport(XElement tokenPassport)
        {
            string account = text(tokenPassport, "account", ""), consumerKey = text(tokenPassport, "consumerKey", ""), token = text(tokenPassport, "token", "");
            string signedText = Uri.EscapeDataString(account) + "&" + Uri.EscapeDataString(consumerKey) + "&" + Uri.EscapeDataString(token) + "&" + text(tokenPassport, "nonce", "") + "&" + text(tokenPassport, "timestamp", "");
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(Uri.EscapeDataString((string)data["consumerSecret"]) + "&" + Uri.EscapeDataString((string)data["tokenSecret"]))))
            {
                string signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(signedText)));
                if (account != (string)data["account"] || consumerKey != (string)data["consumerKey"] || token != (string)data["tokenId"] || text(tokenPassport, "signature", "") != signature)
                {
                    throw new Exception("Invalid login attempt.");
                }
            }
        }

        // Runs a search on the data file's records and keeps its rendered records for the pages that follow
        private static string startSearch(XElement searchRecord, int pageSize)
        {
            string searchType = ((string)searchRecord.Attribute(xsi + "type")).Split(':').Last().Trim();
            XElement criteria = searchType.EndsWith("Advanced") ? child(child(searchRecord, "criteria"), "basic") : searchRecord;
            XElement columns = child(searchRecord, "columns");
            List<XElement> results;

            switch (searchType)
            {
                case "PriceLevelSearchBasic":
                    results = matching("priceLevels", criteria).Select(priceLevel => record(priceLevel, "listAcct:PriceLevel", fields(listAcct, priceLevel, "name", "isInactive"))).ToList();
                    break;
                case "UnitsTypeSearchBasic":
                    results = matching("unitsTypes", criteria).Select(unitsType => record(unitsType, "listAcct:UnitsType", fields(listAcct, unitsType, "name", "isInactive"),
                        new XElement(listAcct + "uomList", unitsType["uomList"].Select(uom => new XElement(listAcct + "uom", fields(listAcct, uom, "internalId", "unitName", "conversionRate", "baseUnit")))))).ToList();
                    break;
                case "CustomerSearchBasic":
                    results = matching("customers", criteria).Select(customer => record(customer, "listRel:Customer", fields(listRel, customer, "companyName", "isInactive", "giveAccess"),
                        customer["priceLevel"] == null ? null : new XElement(listRel + "priceLevel", new XAttribute("internalId", value(customer["priceLevel"]))),
                        new XElement(listRel + "itemPricingList", (customer["itemPricing"] ?? new JArray()).Select(itemPricing => new XElement(listRel + "itemPricing",
                            new XElement(listRel + "item", new XAttribute("internalId", value(itemPricing["item"]))), new XElement(listRel + "level", new XAttribute("internalId", value(itemPricing["level"]))), fields(listRel, itemPricing, "price")))),
                        new XElement(listRel + "groupPricingList", (customer["groupPricing"] ?? new JArray()).Select(groupPricing => new XElement(listRel + "groupPricing",
                            new XElement(listRel + "group", new XAttribute("internalId", value(groupPricing["group"]))), new XElement(listRel + "level", new XAttribute("internalId", value(groupPricing["level"])))))))).ToList();
                    break;
                case "CustomListSearchBasic":
                    results = matching("customLists", criteria).Select(customList => record(customList, "setupCustom:CustomList", fields(setupCustom, customList, "name", "isInactive"),
                        new XElement(setupCustom + "customValueList", customList["customValueList"].Select(customValue => new XElement(setupCustom + "customValue", fields(setupCustom, customValue, "valueId", "value", "isInactive")))))).ToList();
                    break;
                case "ClassificationSearchAdvanced":
                    results = matching("classifications", criteria).Select(classification => searchRow(columns, classification, null)).ToList();
                    break;
                case "ItemSearchAdvanced":
                    // A pricing join gives one row per price of the item
                    bool pricingJoin = child(columns, "pricingJoin") != null;
                    results = matching("items", criteria).SelectMany(item => (pricingJoin && item["pricing"] != null ? item["pricing"].Cast<JObject>() : new JObject[] { null }).Select(price => searchRow(columns, item, price))).ToList();
                    break;
                default:
                    throw new Exception("The search " + searchType + " is not supported.");
            }

            string searchId = "WEBSERVICES_" + data["account"] + "_" + Guid.NewGuid().ToString("N");
            searches[searchId] = new Tuple<List<XElement>, int>(results, pageSize);
            return searchId;
        }

        private static XElement searchResponse(string responseName, string searchId, int pageIndex)
        {
            Tuple<List<XElement>, int> search;
            if (!searches.TryGetValue(searchId, out search))
            {
                throw new Exception("The search id " + searchId + " is unknown.");
            }

            List<XElement> results = search.Item1;
            int pageSize = search.Item2;
            return new XElement(platformMsgs + responseName, new XAttribute("xmlns", platformMsgs.NamespaceName),
                new XElement(platformCore + "searchResult", status(),
                    new XElement(platformCore + "totalRecords", results.Count),
                    new XElement(platformCore + "pageSize", pageSize),
                    new XElement(platformCore + "totalPages", Math.Max(1, (results.Count + pageSize - 1) / pageSize)),
                    new XElement(platformCore + "pageIndex", pageIndex),
                    new XElement(platformCore + "searchId", searchId),
                    new XElement(platformCore + (results.Any(result => result.Name.LocalName == "searchRow") ? "searchRowList" : "recordList"), results.Skip((pageIndex - 1) * pageSize).Take(pageSize))));
        }

        // Keeps the records whose field matches one of the searchValues of each criterion (a missing field is false)
        private static IEnumerable<JObject> matching(string recordsName, XElement criteria)
        {
            return records(recordsName).Where(record => criteria.Elements().All(criterion => criterion.Elements().Where(element => element.Name.LocalName == "searchValue")
                .Any(searchValue => searchValue.Value.Trim().ToLower() == value(record[criterion.Name.LocalName] ?? false).ToLower())));
        }

        // A row of the requested columns that have a value, per join: basic from the record, pricingJoin from the price
        private static XElement searchRow(XElement columns, JObject record, JObject price)
        {
            XElement searchRow = new XElement(platformCore + "searchRow", new XAttribute(xsi + "type", columns.Attribute(xsi + "type").Value));
            foreach (XElement joinColumns in columns.Elements())
            {
                JObject source = (joinColumns.Name.LocalName == "basic" ? record : (joinColumns.Name.LocalName == "pricingJoin" ? price : null));
                XElement join = new XElement(listAcct + joinColumns.Name.LocalName);
                foreach (XElement column in (source != null ? joinColumns.Elements() : new XElement[0]))
                {
                    string columnName = column.Name.LocalName;
                    if (columnName == "customFieldList")
                    {
                        XElement customFieldList = new XElement(platformCommon + columnName, column.Elements().Where(customField => source["customFields"]?[(string)customField.Attribute("internalId")] != null).Select(customField =>
                            new XElement(platformCore + "customField", new XAttribute("internalId", customField.Attribute("internalId").Value),
                                source["customFields"][customField.Attribute("internalId").Value].Select(customValue => new XElement(platformCore + "searchValue", new XAttribute("internalId", value(customValue)))))));
                        join.Add(customFieldList.HasElements ? customFieldList : null);
                        continue;
                    }

                    JToken columnValue = (columnName == "nameNoHierarchy" ? ((string)source["name"]).Split(new string[] { " : " }, StringSplitOptions.None).Last() : source[columnName]);
                    if (columnValue != null && value(columnValue) != "")
                    {
                        join.Add(new XElement(platformCommon + columnName, new XElement(platformCore + "searchValue",
                            SELECT_COLUMNS.Contains(columnName) || columnName == "externalId" ? (object)new XAttribute(columnName == "externalId" ? "externalId" : "internalId", value(columnValue)) : value(columnValue))));
                    }
                }
                searchRow.Add(join.HasElements ? join : null);
            }
            return searchRow;
        }

        private static XElement record(JToken source, string type, params object[] content)
        {
            return new XElement(platformCore + "record", new XAttribute("internalId", value(source["internalId"])), new XAttribute(xsi + "type", type), content);
        }

        private static IEnumerable<XElement> fields(XNamespace fieldNamespace, JToken source, params string[] fieldNames)
        {
            return fieldNames.Where(fieldName => source[fieldName] != null).Select(fieldName => new XElement(fieldNamespace + fieldName, value(source[fieldName]))).ToList();
        }

        private static IEnumerable<JObject> records(string recordsName)
        {
            return (data[recordsName] ?? new JArray()).Cast<JObject>();
        }

        private static XElement status()
        {
            return new XElement(platformCore + "status", new XAttribute("isSuccess", "true"));
        }

        private static string value(JToken token)
        {
            return (token.Type == JTokenType.Boolean ? ((bool)token ? "true" : "false") : (string)token);
        }

        private static XElement child(XElement parent, string localName)
        {
            return parent.Elements().FirstOrDefault(element => localName == null || element.Name.LocalName == localName);
        }

        private static string text(XElement parent, string localName, string defaultText)
        {
            XElement element = parent.Descendants().FirstOrDefault(descendant => descendant.Name.LocalName == localName);
            return (element != null ? element.Value.Trim() : defaultText);
        }
    }
}
