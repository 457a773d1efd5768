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
        private static readonly XNamespace SOAPENV = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace XSI = "http://www.w3.org/2001/XMLSchema-instance";
        private static readonly XNamespace PLATFORM_MSGS = "urn:messages_" + API_VERSION + ".platform.webservices.netsuite.com";
        private static readonly XNamespace PLATFORM_CORE = "urn:core_" + API_VERSION + ".platform.webservices.netsuite.com";
        private static readonly XNamespace PLATFORM_COMMON = "urn:common_" + API_VERSION + ".platform.webservices.netsuite.com";
        private static readonly XNamespace LIST_ACCT = "urn:accounting_" + API_VERSION + ".lists.webservices.netsuite.com";
        private static readonly XNamespace LIST_REL = "urn:relationships_" + API_VERSION + ".lists.webservices.netsuite.com";
        private static readonly XNamespace SETUP_CUSTOM = "urn:customization_" + API_VERSION + ".setup.webservices.netsuite.com";
        // Search columns that select a record: their searchValue carries the record's internalId
        private static readonly string[] SELECT_COLUMNS = { "internalId", "pricingGroup", "unitsType", "saleUnit", "class", "parent", "priceLevel", "currency" };

        private static JObject DATA;
        private static readonly Dictionary<string, Tuple<List<XElement>, int>> SEARCHES = new Dictionary<string, Tuple<List<XElement>, int>>();

        public static void Main(string[] args)
        {
            DATA = JObject.Parse(File.ReadAllText(args[1]));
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
                        // Every failure, a bad login included, gets the same fault code with only
                        // the exception message; NetSuite adds a typed fault detail, such as an
                        // invalid credentials fault.
                        answer = new XElement(SOAPENV + "Fault", new XElement("faultcode", "soapenv:Server.userException"), new XElement("faultstring", ex.Message));
                    }

                    XElement envelope = new XElement(SOAPENV + "Envelope",
                        new XAttribute(XNamespace.Xmlns + "soapenv", SOAPENV), new XAttribute(XNamespace.Xmlns + "xsi", XSI),
                        new XAttribute(XNamespace.Xmlns + "platformCore", PLATFORM_CORE), new XAttribute(XNamespace.Xmlns + "platformCommon", PLATFORM_COMMON),
                        new XAttribute(XNamespace.Xmlns + "listAcct", LIST_ACCT), new XAttribute(XNamespace.Xmlns + "listRel", LIST_REL),
                        new XAttribute(XNamespace.Xmlns + "setupCustom", SETUP_CUSTOM),
                        new XElement(SOAPENV + "Body", answer));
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
                    XElement customizationRefList = new XElement(PLATFORM_CORE + "customizationRefList");
                    foreach (JObject customField in records(child(operation, "customizationType").Attribute("getCustomizationType").Value + "s"))
                    {
                        if (text(operation, "includeInactives", "false") == "true" || !(bool)(customField["isInactive"] ?? false))
                        {
                            XElement customizationRef = new XElement(PLATFORM_CORE + "customizationRef", new XAttribute("internalId", value(customField["internalId"])), new XElement(PLATFORM_CORE + "name", value(customField["name"])));
                            customizationRefList.Add(customizationRef);
                        }
                    }
                    XElement customizationIdResult = new XElement(PLATFORM_CORE + "getCustomizationIdResult", status(), new XElement(PLATFORM_CORE + "totalRecords", customizationRefList.Elements().Count()), customizationRefList);
                    return new XElement(PLATFORM_MSGS + "getCustomizationIdResponse", new XAttribute("xmlns", PLATFORM_MSGS.NamespaceName), customizationIdResult);
                case "getList":
                    XElement readResponseList = new XElement(PLATFORM_MSGS + "readResponseList", status());
                    foreach (XElement baseRef in operation.Elements())
                    {
                        // Every match is rendered as an ItemCustomField whatever type was asked
                        // for, and an internalId with no record gives an empty readResponse whose
                        // status still says success; NetSuite returns the record's own type and a
                        // failed status for an unknown key.
                        XElement readResponse = new XElement(PLATFORM_MSGS + "readResponse", status());
                        foreach (JObject customField in records((string)baseRef.Attribute("type") + "s"))
                        {
                            if ((string)customField["internalId"] == (string)baseRef.Attribute("internalId"))
                            {
                                XElement customFieldRecord = new XElement(PLATFORM_MSGS + "record", new XAttribute("internalId", value(customField["internalId"])), new XAttribute(XSI + "type", "setupCustom:ItemCustomField"),
                                    new XElement(SETUP_CUSTOM + "label", value(customField["name"])), fields(SETUP_CUSTOM, customField, "itemMatrix"),
                                    customField["selectRecordType"] == null ? null : new XElement(SETUP_CUSTOM + "selectRecordType", new XAttribute("internalId", value(customField["selectRecordType"]))));
                                readResponse.Add(customFieldRecord);
                            }
                        }
                        readResponseList.Add(readResponse);
                    }
                    return new XElement(PLATFORM_MSGS + "getListResponse", new XAttribute("xmlns", PLATFORM_MSGS.NamespaceName), readResponseList);
            }
            throw new Exception("The operation " + operation.Name.LocalName + " is not supported.");
        }

        // The signature is Base64(HMAC-SHA256(account&consumerKey&token&nonce&timestamp, consumerSecret&tokenSecret)), each part URL-encoded
        private static void checkTokenPassport(XElement tokenPassport)
        {
            string account = text(tokenPassport, "account", ""), consumerKey = text(tokenPassport, "consumerKey", ""), token = text(tokenPassport, "token", "");
            string signedText = Uri.EscapeDataString(account) + "&" + Uri.EscapeDataString(consumerKey) + "&" + Uri.EscapeDataString(token) + "&" + text(tokenPassport, "nonce", "") + "&" + text(tokenPassport, "timestamp", "");
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(Uri.EscapeDataString((string)DATA["consumerSecret"]) + "&" + Uri.EscapeDataString((string)DATA["tokenSecret"]))))
            {
                string signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(signedText)));
                // Only the account, consumer key, token id and HMAC-SHA256 signature are compared;
                // the passport's algorithm attribute, the timestamp's age and reuse of a nonce go
                // unchecked, whereas NetSuite rejects stale timestamps and repeated nonces.
                if (account != (string)DATA["account"] || consumerKey != (string)DATA["consumerKey"] || token != (string)DATA["tokenId"] || text(tokenPassport, "signature", "") != signature)
                {
                    throw new Exception("Invalid login attempt.");
                }
            }
        }

        // Runs a search on the data file's records and keeps its rendered records for the pages that follow
        private static string startSearch(XElement searchRecord, int pageSize)
        {
            string searchType = ((string)searchRecord.Attribute(XSI + "type")).Split(':').Last().Trim();
            XElement criteria = searchType.EndsWith("Advanced") ? child(child(searchRecord, "criteria"), "basic") : searchRecord;
            XElement columns = child(searchRecord, "columns");
            List<XElement> results = new List<XElement>();

            switch (searchType)
            {
                case "PriceLevelSearchBasic":
                    foreach (JObject priceLevel in matching("priceLevels", criteria))
                    {
                        XElement priceLevelRecord = record(priceLevel, "listAcct:PriceLevel", fields(LIST_ACCT, priceLevel, "name", "isInactive"));
                        results.Add(priceLevelRecord);
                    }
                    break;
                case "UnitsTypeSearchBasic":
                    foreach (JObject unitsType in matching("unitsTypes", criteria))
                    {
                        XElement uomList = new XElement(LIST_ACCT + "uomList");
                        foreach (JToken uom in unitsType["uomList"])
                        {
                            XElement uomElement = new XElement(LIST_ACCT + "uom", fields(LIST_ACCT, uom, "internalId", "unitName", "conversionRate", "baseUnit"));
                            uomList.Add(uomElement);
                        }
                        XElement unitsTypeRecord = record(unitsType, "listAcct:UnitsType", fields(LIST_ACCT, unitsType, "name", "isInactive"), uomList);
                        results.Add(unitsTypeRecord);
                    }
                    break;
                case "CustomerSearchBasic":
                    foreach (JObject customer in matching("customers", criteria))
                    {
                        XElement itemPricingList = new XElement(LIST_REL + "itemPricingList");
                        foreach (JToken itemPricing in (customer["itemPricing"] ?? new JArray()))
                        {
                            XElement itemPricingElement = new XElement(LIST_REL + "itemPricing", new XElement(LIST_REL + "item", new XAttribute("internalId", value(itemPricing["item"]))),
                                new XElement(LIST_REL + "level", new XAttribute("internalId", value(itemPricing["level"]))), fields(LIST_REL, itemPricing, "price"));
                            itemPricingList.Add(itemPricingElement);
                        }
                        XElement groupPricingList = new XElement(LIST_REL + "groupPricingList");
                        foreach (JToken groupPricing in (customer["groupPricing"] ?? new JArray()))
                        {
                            XElement groupPricingElement = new XElement(LIST_REL + "groupPricing", new XElement(LIST_REL + "group", new XAttribute("internalId", value(groupPricing["group"]))),
                                new XElement(LIST_REL + "level", new XAttribute("internalId", value(groupPricing["level"]))));
                            groupPricingList.Add(groupPricingElement);
                        }
                        XElement customerRecord = record(customer, "listRel:Customer", fields(LIST_REL, customer, "companyName", "isInactive", "giveAccess"),
                            customer["priceLevel"] == null ? null : new XElement(LIST_REL + "priceLevel", new XAttribute("internalId", value(customer["priceLevel"]))), itemPricingList, groupPricingList);
                        results.Add(customerRecord);
                    }
                    break;
                case "CustomListSearchBasic":
                    foreach (JObject customList in matching("customLists", criteria))
                    {
                        XElement customValueList = new XElement(SETUP_CUSTOM + "customValueList");
                        foreach (JToken customValue in customList["customValueList"])
                        {
                            XElement customValueElement = new XElement(SETUP_CUSTOM + "customValue", fields(SETUP_CUSTOM, customValue, "valueId", "value", "isInactive"));
                            customValueList.Add(customValueElement);
                        }
                        XElement customListRecord = record(customList, "setupCustom:CustomList", fields(SETUP_CUSTOM, customList, "name", "isInactive"), customValueList);
                        results.Add(customListRecord);
                    }
                    break;
                case "ClassificationSearchAdvanced":
                    foreach (JObject classification in matching("classifications", criteria))
                    {
                        results.Add(searchRow(columns, classification, null));
                    }
                    break;
                case "ItemSearchAdvanced":
                    // A pricing join gives one row per price of the item
                    bool pricingJoin = child(columns, "pricingJoin") != null;
                    foreach (JObject item in matching("items", criteria))
                    {
                        if (pricingJoin && item["pricing"] != null)
                        {
                            foreach (JObject price in item["pricing"])
                            {
                                results.Add(searchRow(columns, item, price));
                            }
                        }
                        else
                        {
                            results.Add(searchRow(columns, item, null));
                        }
                    }
                    break;
                default:
                    throw new Exception("The search " + searchType + " is not supported.");
            }

            string searchId = "WEBSERVICES_" + DATA["account"] + "_" + Guid.NewGuid().ToString("N");
            // Searches stay in this in-memory map for the life of the process, so a searchId never
            // lapses here, unlike NetSuite's, which expire after a time.
            SEARCHES[searchId] = new Tuple<List<XElement>, int>(results, pageSize);
            return searchId;
        }

        private static XElement searchResponse(string responseName, string searchId, int pageIndex)
        {
            Tuple<List<XElement>, int> search;
            if (!SEARCHES.TryGetValue(searchId, out search))
            {
                throw new Exception("The search id " + searchId + " is unknown.");
            }

            List<XElement> results = search.Item1;
            int pageSize = search.Item2;
            return new XElement(PLATFORM_MSGS + responseName, new XAttribute("xmlns", PLATFORM_MSGS.NamespaceName),
                new XElement(PLATFORM_CORE + "searchResult", status(),
                    new XElement(PLATFORM_CORE + "totalRecords", results.Count),
                    new XElement(PLATFORM_CORE + "pageSize", pageSize),
                    new XElement(PLATFORM_CORE + "totalPages", Math.Max(1, (results.Count + pageSize - 1) / pageSize)),
                    new XElement(PLATFORM_CORE + "pageIndex", pageIndex),
                    new XElement(PLATFORM_CORE + "searchId", searchId),
                    new XElement(PLATFORM_CORE + (results.Any(result => result.Name.LocalName == "searchRow") ? "searchRowList" : "recordList"), results.Skip((pageIndex - 1) * pageSize).Take(pageSize))));
        }

        // Keeps the records whose field matches one of the searchValues of each criterion (a missing field is false)
        private static IEnumerable<JObject> matching(string recordsName, XElement criteria)
        {
            List<JObject> matchingRecords = new List<JObject>();
            foreach (JObject record in records(recordsName))
            {
                bool recordMatches = true;
                foreach (XElement criterion in criteria.Elements())
                {
                    bool criterionMatches = false;
                    foreach (XElement searchValue in criterion.Elements())
                    {
                        // Each criterion is treated as an equality test on its searchValues,
                        // compared trimmed and lower-cased; the criterion's operator attribute
                        // (anyOf, is, contains and the like) is ignored, while NetSuite applies
                        // it.
                        if (searchValue.Name.LocalName == "searchValue" && searchValue.Value.Trim().ToLower() == value(record[criterion.Name.LocalName] ?? false).ToLower())
                        {
                            criterionMatches = true;
                            break;
                        }
                    }
                    if (!criterionMatches)
                    {
                        recordMatches = false;
                        break;
                    }
                }
                if (recordMatches)
                {
                    matchingRecords.Add(record);
                }
            }
            return matchingRecords;
        }

        // A row of the requested columns that have a value, per join: basic from the record, pricingJoin from the price
        private static XElement searchRow(XElement columns, JObject record, JObject price)
        {
            XElement searchRow = new XElement(PLATFORM_CORE + "searchRow", new XAttribute(XSI + "type", columns.Attribute(XSI + "type").Value));
            foreach (XElement joinColumns in columns.Elements())
            {
                JObject source = (joinColumns.Name.LocalName == "basic" ? record : (joinColumns.Name.LocalName == "pricingJoin" ? price : null));
                XElement join = new XElement(LIST_ACCT + joinColumns.Name.LocalName);
                foreach (XElement column in (source != null ? joinColumns.Elements() : new XElement[0]))
                {
                    string columnName = column.Name.LocalName;
                    if (columnName == "customFieldList")
                    {
                        XElement customFieldList = new XElement(PLATFORM_COMMON + columnName);
                        foreach (XElement customField in column.Elements())
                        {
                            JToken customFieldValues = source["customFields"]?[(string)customField.Attribute("internalId")];
                            if (customFieldValues != null)
                            {
                                XElement customFieldElement = new XElement(PLATFORM_CORE + "customField", new XAttribute("internalId", customField.Attribute("internalId").Value));
                                foreach (JToken customValue in customFieldValues)
                                {
                                    customFieldElement.Add(new XElement(PLATFORM_CORE + "searchValue", new XAttribute("internalId", value(customValue))));
                                }
                                customFieldList.Add(customFieldElement);
                            }
                        }
                        join.Add(customFieldList.HasElements ? customFieldList : null);
                        continue;
                    }

                    JToken columnValue = (columnName == "nameNoHierarchy" ? ((string)source["name"]).Split(new string[] { " : " }, StringSplitOptions.None).Last() : source[columnName]);
                    if (columnValue != null && value(columnValue) != "")
                    {
                        join.Add(new XElement(PLATFORM_COMMON + columnName, new XElement(PLATFORM_CORE + "searchValue",
                            SELECT_COLUMNS.Contains(columnName) || columnName == "externalId" ? (object)new XAttribute(columnName == "externalId" ? "externalId" : "internalId", value(columnValue)) : value(columnValue))));
                    }
                }
                searchRow.Add(join.HasElements ? join : null);
            }
            return searchRow;
        }

        private static XElement record(JToken source, string type, params object[] content)
        {
            return new XElement(PLATFORM_CORE + "record", new XAttribute("internalId", value(source["internalId"])), new XAttribute(XSI + "type", type), content);
        }

        private static IEnumerable<XElement> fields(XNamespace fieldNamespace, JToken source, params string[] fieldNames)
        {
            return fieldNames.Where(fieldName => source[fieldName] != null).Select(fieldName => new XElement(fieldNamespace + fieldName, value(source[fieldName]))).ToList();
        }

        private static IEnumerable<JObject> records(string recordsName)
        {
            return (DATA[recordsName] ?? new JArray()).Cast<JObject>();
        }

        private static XElement status()
        {
            return new XElement(PLATFORM_CORE + "status", new XAttribute("isSuccess", "true"));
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
