using System;
using System.IO;
using System.Net;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;

using EcommerceStandardsDocuments;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


using System.Security.Cryptography;

using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.ServiceModel.Channels;

using System.Configuration.Install;

namespace NetsuiteWebservice
{
    /// <summary>
    /// PerCall creates a new controller for each request, and the class declares only constants and
    /// one static field, so every endpoint call repeats all of its NetSuite fetches from scratch
    /// and no lookup data carries over between requests. The class implements both the data
    /// endpoints and the UI endpoints; the UI endpoints at the end delegate to
    /// ESDWebServiceUIController.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public class ESDWebServiceController : IESDWebServiceEndPoints, IESDWebServiceUIEndPoints
    {
        /// <summary>
        /// Static and not readonly, so any assignment is seen by every request in the process; the
        /// fetchers below pass their own local page sizes to replaceDataExportMappingHooks rather
        /// than reading this value.
        /// </summary>
        public static int RECORDS_PER_PAGE = 500;
        /// <summary>
        /// Level ID that getCustomerAccountsProductPrices treats as a custom price on a customer's
        /// item pricing entry: such entries read their price from listRel:price instead of from the
        /// level maps, and their reference ID becomes "IP--1", the "IP-" prefix followed by this
        /// value.
        /// </summary>
        public const string KEY_PRICE_LEVEL_ID_CUSTOM = "-1";
        /// <summary>
        /// ID of the synthetic price level that getPriceLevelESDocument always places first in its
        /// list and that getProductPriceLevelPricing stamps on the per-product base price records
        /// it appends in unit mode.
        /// </summary>
        public const string KEY_PRICE_LEVEL_ID_BASE = "-BASE";
        /// <summary>
        /// Label paired with KEY_PRICE_LEVEL_ID_BASE on the synthetic level; it is the name the
        /// per-level count log prints for that level.
        /// </summary>
        public const string PRICE_LEVEL_LABEL_BASE = "Base Price Level";
        /// <summary>
        /// Prefix of the referenceID on the contract price-level records built by
        /// getCustomerAccountsProductPrices, followed by the level's internal ID, so level 7 gives
        /// "Price Level-7".
        /// </summary>
        public const string PRICE_REFERENCE_ID_PRICE_LEVEL_CONTRACT = "Price Level-";
        /// <summary>
        /// Prefix of the price group keys made from contract price levels; level 7 gives "PG-PL-7".
        /// The same string is the key in customerAccountPriceGroups, the keyPriceGroupID on emitted
        /// price records and the key in the response's priceGroups, so all three must keep building
        /// it from this constant.
        /// </summary>
        public const string PRICE_GROUP_ID_PRICE_LEVEL_CONTRACT = "PG-PL-";

        // Pricing ESD
        public Message getPriceLevelUnitPricing(string contractPriceLevelsMatcherRegex)
        {
            // false requests unit pricing: rows at quantity 1, or with no minimum quantity, plus
            // base-price clones for levels lacking a quantity-1 price and the per-product base
            // level records. Rows of contract-matched levels are left out.
            return serializeESDocument(this.getPriceLevelPricingESDDocument(false, contractPriceLevelsMatcherRegex));
        }
        // Pricing ESD
        public Message getPriceLevelQuantityPricing(string contractPriceLevelsMatcherRegex)
        {
            // true requests only quantity break rows, whose minimum quantity is neither 0 nor 1
            // and whose price is positive, with both price and quantity converted to base units.
            // No clones or base level records are added in this mode.
            return serializeESDocument(this.getPriceLevelPricingESDDocument(true, contractPriceLevelsMatcherRegex));
        }
        // Pricing ESD
        public Message getCustomerAccountPrices(string contractPriceLevelsMatcherRegex)
        {
            // Runs the whole pricing pipeline in order; each step is guarded by resultStatus, so a
            // failed step copies its message and status into the response and the later steps are
            // skipped. The contract regex goes to the price level step and the account step, so
            // contract levels stay in the data and are later turned into price groups.
            ESDWebServiceConstants.outputConsoleMessage(23, 1, "");

            Dictionary<string, string> eSDocumentConfigs = new Dictionary<string, string>();
            // Starts at status 3 with the looked-up message. Every path below overwrites both
            // fields, with a failed step's values, the success values, or the exception values.
            ESDocumentPrice customerAccountPricingESDocument = new ESDocumentPrice(3, ESDWebServiceConstants.getESDocumentMessage(23, 3), new ESDRecordPrice[0], eSDocumentConfigs);

            Dictionary<string, ESDRecordPrice> productsKeysWithBasePrices = null;
            Dictionary<string, List<string>> productPricingGroups = null;
            // Keyed by (product ID, price level ID, quantity), each upper-cased when built. The
            // out parameter of getProductPriceLevelPricing replaces this instance.
            Dictionary<Tuple<string, string, decimal>, ESDRecordPrice> productPriceLevelPrices = new Dictionary<Tuple<string, string, decimal>, ESDRecordPrice>();
            Dictionary<string, string> sellUnitTypeBaseUnits = null;
            Dictionary<string, ESDRecordSellUnit> sellUnitRecords = null;
            // Keyed by (product ID, price level ID), upper-cased. Each list holds that level's
            // quantity break price records, which the account step uses to expand a level override
            // into every break quantity.
            Dictionary<Tuple<string, string>, List<ESDRecordPrice>> productPriceLevelQuantityPrices = null;
            Dictionary<string, List<ESDRecordSellUnit>> sellUnitTypeUnitLists = null;
            // Maps "PG-PL-<level ID>" to the account IDs assigned to that contract level.
            // getCustomerAccountsProductPrices fills it, and it becomes the response's
            // priceGroups.
            Dictionary<string, List<string>> customerAccountPriceGroups = new Dictionary<string, List<string>>();
            ESDocumentPriceLevel priceLevelESDocument = null;

            bool resultStatus = true;
            // Names the step for the exception message in the catch below. It is updated before
            // each step starts, so an exception reports the step that raised it.
            string pricingProcessStep = "Sell Units";

            try
            {
                // Get sell units
                ESDocument pricingStepESDocument = getSellUnitsDocument(out sellUnitTypeBaseUnits, out sellUnitRecords, out sellUnitTypeUnitLists);

                if (pricingStepESDocument.resultStatus != 1)
                {
                    resultStatus = false;
                    customerAccountPricingESDocument.message = pricingStepESDocument.message;
                    customerAccountPricingESDocument.resultStatus = pricingStepESDocument.resultStatus;
                }

                // Get products and prices
                if (resultStatus)
                {
                    pricingProcessStep = "Product Base Pricing";
                    // Products supply two things. The base price per base unit tells the account
                    // step which products are eligible, and pricing group membership lets it
                    // expand group overrides into individual products.
                    pricingStepESDocument = getProductsForPricing(sellUnitTypeBaseUnits, sellUnitRecords, sellUnitTypeUnitLists, out productsKeysWithBasePrices, out productPricingGroups);

                    if (pricingStepESDocument.resultStatus != 1)
                    {
                        resultStatus = false;
                        customerAccountPricingESDocument.message = pricingStepESDocument.message;
                        customerAccountPricingESDocument.resultStatus = pricingStepESDocument.resultStatus;
                    }
                }

                // Get price levels
                if (resultStatus)
                {
                    pricingProcessStep = "Price Levels";
                    // true keeps contract-matched levels in the list, because the pricing and
                    // account steps recognise contract levels by walking this list and matching
                    // labels.
                    priceLevelESDocument = getPriceLevelESDocument(contractPriceLevelsMatcherRegex, true);

                    if (priceLevelESDocument.resultStatus != 1)
                    {
                        resultStatus = false;
                        customerAccountPricingESDocument.message = priceLevelESDocument.message;
                        customerAccountPricingESDocument.resultStatus = priceLevelESDocument.resultStatus;
                    }
                }

                // Get product price level pricing
                if (resultStatus)
                {
                    pricingProcessStep = "Product Price Level Pricing";
                    // Unit mode (false) with contract prices kept (true). The account step needs
                    // quantity-1 prices for every level, contract levels included, and it needs
                    // the quantity break lists, which getProductPriceLevelPricing fills in either
                    // mode.
                    pricingStepESDocument = this.getProductPriceLevelPricing(priceLevelESDocument, productsKeysWithBasePrices, sellUnitTypeBaseUnits, sellUnitRecords, false, true, contractPriceLevelsMatcherRegex, out productPriceLevelPrices, out productPriceLevelQuantityPrices);

                    if (pricingStepESDocument.resultStatus != 1)
                    {
                        resultStatus = false;
                        customerAccountPricingESDocument.message = pricingStepESDocument.message;
                        customerAccountPricingESDocument.resultStatus = pricingStepESDocument.resultStatus;
                    }
                }

                // Build product customer account pricing data
                if (resultStatus)
                {
                    pricingProcessStep = "Product Customer Acccount Pricing";

                    List<ESDRecordPrice> customerAccountPriceRecords;
                    // Returns the flat list of account price records and the contract price
                    // groups; status 1 is the only value treated as success.
                    pricingStepESDocument = getCustomerAccountsProductPrices(priceLevelESDocument, contractPriceLevelsMatcherRegex, productsKeysWithBasePrices, productPriceLevelPrices, productPriceLevelQuantityPrices, productPricingGroups, out customerAccountPriceRecords, out customerAccountPriceGroups);

                    if (pricingStepESDocument.resultStatus == 1)
                    {
                        // Build ESD object
                        customerAccountPricingESDocument.priceGroups = new Dictionary<string, string[]>();
                        // Contract levels that ended up with no accounts are left out of
                        // priceGroups, so every group in the response lists at least one account.
                        foreach (string priceGroup in customerAccountPriceGroups.Keys)
                        {
                            if (customerAccountPriceGroups[priceGroup].Count > 0)
                            {
                                customerAccountPricingESDocument.priceGroups[priceGroup] = customerAccountPriceGroups[priceGroup].ToArray();
                            }
                        }

                        // The list mixes per-account rules, which set keyAccountID, and contract
                        // group rules, which set keyPriceGroupID. serializeESDocument drops null
                        // fields, so each record shows only the key it uses.
                        customerAccountPricingESDocument.dataRecords = customerAccountPriceRecords.ToArray();
                        customerAccountPricingESDocument.totalDataRecords = customerAccountPricingESDocument.dataRecords.Length;
                        customerAccountPricingESDocument.message = "";
                        customerAccountPricingESDocument.resultStatus = 1;

                        // Names the record fields that consumers read; it is added only on the
                        // success path, after all records are in place.
                        eSDocumentConfigs.Add("dataFields", "keySellUnitID,keyAccountID,keyPriceGroupID,keyProductID,price,quantity,referenceID,referenceType");
                    }
                    else
                    {
                        resultStatus = false;
                        customerAccountPricingESDocument.message = pricingStepESDocument.message;
                        customerAccountPricingESDocument.resultStatus = pricingStepESDocument.resultStatus;
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch keeps the exception text and the step name, whereas the private steps
                // replace exceptions with a fixed looked-up message; status 10 marks the exception
                // path in both.
                customerAccountPricingESDocument.message = "An exception occurred while trying to get " + pricingProcessStep + " data. Technical error: " + ex.Message;
                customerAccountPricingESDocument.resultStatus = 10;
            }

            // Logs the final message, which is the success text, a step's failure message, or the
            // exception text.
            ESDWebServiceConstants.outputConsoleMessage(24, 2, customerAccountPricingESDocument.message);

            return serializeESDocument(customerAccountPricingESDocument);
        }
        // Products ESD
        public Message getSellUnits()
        {
            Dictionary<string, string> sellUnitTypeBaseUnits;
            Dictionary<string, ESDRecordSellUnit> sellUnitRecords;
            Dictionary<string, List<ESDRecordSellUnit>> sellUnitTypeUnitLists;
            // Builds the same sell unit document that the pricing pipeline uses as its first step;
            // the three lookup dictionaries produced alongside it are discarded here.
            return serializeESDocument(this.getSellUnitsDocument(out sellUnitTypeBaseUnits, out sellUnitRecords, out sellUnitTypeUnitLists));
        }
        // Products ESD
        public Message getProductSellUnits()
        {
            // Runs only the first two pipeline steps and returns the product records from
            // getProductsForPricing. Each record carries its units type's sell units and its base
            // unit.
            ESDWebServiceConstants.outputConsoleMessage(26, 1, "");

            Dictionary<string, string> eSDocumentConfigs = new Dictionary<string, string>();
            // Placeholder returned only if the sell unit step fails or an exception occurs before
            // the next assignment.
            ESDocumentProduct productSellUnitsESDocument = new ESDocumentProduct(3, ESDWebServiceConstants.getESDocumentMessage(26, 3), new ESDRecordProduct[0], eSDocumentConfigs);

            Dictionary<string, ESDRecordPrice> productsKeysWithBasePrices = null;
            Dictionary<string, List<string>> productPricingGroups = null;
            Dictionary<Tuple<string, string, decimal>, ESDRecordPrice> productPriceLevelPrices = new Dictionary<Tuple<string, string, decimal>, ESDRecordPrice>();
            Dictionary<string, string> sellUnitTypeBaseUnits = null;
            Dictionary<string, ESDRecordSellUnit> sellUnitRecords = null;
            Dictionary<string, List<ESDRecordSellUnit>> sellUnitTypeUnitLists = null;

            bool resultStatus = true;
            string pricingProcessStep = "Sell Units";

            try
            {
                // Get sell units
                ESDocument pricingStepESDocument = this.getSellUnitsDocument(out sellUnitTypeBaseUnits, out sellUnitRecords, out sellUnitTypeUnitLists);

                if (pricingStepESDocument.resultStatus != 1)
                {
                    resultStatus = false;
                    productSellUnitsESDocument.message = pricingStepESDocument.message;
                    productSellUnitsESDocument.resultStatus = pricingStepESDocument.resultStatus;
                }

                // Get products and prices
                if (resultStatus)
                {
                    pricingProcessStep = "Product Base Pricing";
                    // The local document is replaced by the one getProductsForPricing returns. On
                    // failure that document already carries its own status and message, which is
                    // why the else branch below only clears resultStatus. The eSDocumentConfigs
                    // created above is no longer attached to the response after this line.
                    productSellUnitsESDocument = this.getProductsForPricing(sellUnitTypeBaseUnits, sellUnitRecords, sellUnitTypeUnitLists, out productsKeysWithBasePrices, out productPricingGroups);

                    // Status, message and total are set again on the returned document so the
                    // response reflects this endpoint rather than the inner step.
                    if (productSellUnitsESDocument.resultStatus == 1)
                    {
                        productSellUnitsESDocument.totalDataRecords = productSellUnitsESDocument.dataRecords.Length;
                        productSellUnitsESDocument.message = "";
                        productSellUnitsESDocument.resultStatus = 1;

                        // Adds the field list to the configs dictionary that getProductsForPricing
                        // attached to its document.
                        productSellUnitsESDocument.configs.Add("dataFields", "keySellUnitIDs,keyProductID,productCode,keySellUnitID");
                    }
                    else
                    {
                        resultStatus = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // If the exception happens after the replacement above, the message and status 10
                // are written onto the returned product document rather than the placeholder.
                productSellUnitsESDocument.message = "An exception occurred while trying to get " + pricingProcessStep + " data. Technical error: " + ex.Message;
                productSellUnitsESDocument.resultStatus = 10;
            }

            ESDWebServiceConstants.outputConsoleMessage(26, 2, productSellUnitsESDocument.message);

            return serializeESDocument(productSellUnitsESDocument);
        }
        // PriceLevels ESD
        public Message getPriceLevels(string contractPriceLevelsMatcherRegex)
        {
            // false drops levels whose label matches the contract regex, so this endpoint lists
            // the synthetic base level and the non-contract levels. A blank regex keeps every
            // level.
            return serializeESDocument(getPriceLevelESDocument(contractPriceLevelsMatcherRegex, false));
        }
        // Categories ESD
        public Message getCategories()
        {
            // Combines two NetSuite searches, classification records and item-to-class links, into
            // categories that each list the IDs of their products.
            ESDWebServiceConstants.outputConsoleMessage(33, 1, "");

            Dictionary<string, string> eSDocumentConfigs = new Dictionary<string, string>();
            ESDocumentCategory categoriesESDocument = new ESDocumentCategory(3, ESDWebServiceConstants.getESDocumentMessage(33, 3), new ESDRecordCategory[0], eSDocumentConfigs);

            List<ESDRecordCategory> categoryRecords;
            Dictionary<string, List<string>> categoryProductRecords;
            // Categories are fetched first; product links are fetched only if that succeeds, and
            // each category's product list is then filled from them.
            ESDocument categoryRecordsESDocument = this.getCategoryRecords(out categoryRecords);
            if (categoryRecordsESDocument.resultStatus == 1)
            {
                ESDocument categoryProductRecordsESDocument = this.getCategoryProductRecords(out categoryProductRecords);
                if (categoryProductRecordsESDocument.resultStatus == 1)
                {
                    foreach (ESDRecordCategory categoryRecord in categoryRecords)
                    {
                        // getCategoryProductRecords keys its map by upper-cased class ID, so the
                        // category key is upper-cased here to match.
                        if (categoryProductRecords.ContainsKey(categoryRecord.keyCategoryID.ToUpper()))
                        {
                            categoryRecord.keyProductIDs = categoryProductRecords[categoryRecord.keyCategoryID.ToUpper()].ToArray();
                        }
                        else
                        {
                            // An empty array rather than null keeps the field in the JSON, because
                            // serializeESDocument drops null values.
                            categoryRecord.keyProductIDs = new string[0];
                        }
                    }

                    categoriesESDocument.dataRecords = categoryRecords.ToArray();
                    categoriesESDocument.totalDataRecords = categoriesESDocument.dataRecords.Length;
                    categoriesESDocument.resultStatus = 1;
                    // Success message and status are set only after every category has its product
                    // list.
                    categoriesESDocument.message = ESDWebServiceConstants.getESDocumentMessage(33, 1);

                    eSDocumentConfigs.Add("dataFields", "keyCategoryID,categoryCode,name,metaTitle,keyCategoryParentID,keyProductIDs");
                }
                else
                {
                    categoriesESDocument.message = categoryProductRecordsESDocument.message;
                    categoriesESDocument.resultStatus = categoryProductRecordsESDocument.resultStatus;
                }
            }
            else
            {
                categoriesESDocument.message = categoryRecordsESDocument.message;
                categoriesESDocument.resultStatus = categoryRecordsESDocument.resultStatus;
            }

            return serializeESDocument(categoriesESDocument);
        }
        // ProductCombinations ESD
        public Message getProductCombinations()
        {
            // Builds combination profiles and matrix parent items with their child combinations
            // through three steps run in sequence, each only after the previous returned status 1.
            ESDWebServiceConstants.outputConsoleMessage(34, 1, "");

            Dictionary<string, string> eSDocumentConfigs = new Dictionary<string, string>();
            ESDocumentProductCombination productCombinationsESDocument = new ESDocumentProductCombination(3, ESDWebServiceConstants.getESDocumentMessage(34, 3), new ESDRecordProductCombinationParent[0], new ESDRecordCombinationProfile[0], eSDocumentConfigs);

            Dictionary<string, ESDRecordCombinationProfileField> combinationProfileFields = null;
            Dictionary<string, ESDRecordProductCombinationParent> parentCombinationProducts;
            Dictionary<string, ESDRecordCombinationProfile> combinationProfiles;
            // The profile fields feed both later steps. The parent step uses them to request
            // custom field columns and build profile IDs, and the child step uses them to turn
            // field values into combination IDs.
            ESDocument combinationProfileFieldsESDocument = this.getCombinationProfileFields(out combinationProfileFields);
            if (combinationProfileFieldsESDocument.resultStatus == 1)
            {
                // Returns the parents keyed by upper-cased item ID and the distinct profiles keyed
                // by upper-cased profile ID.
                ESDocument combinationParentProductRecordsESDocument = this.getCombinationParentProductRecords(combinationProfileFields, out parentCombinationProducts, out combinationProfiles);
                if (combinationParentProductRecordsESDocument.resultStatus == 1)
                {
                    // The child step writes into the parent records held in
                    // parentCombinationProducts, appending one combination per child item, so the
                    // parent values read below already contain their children.
                    ESDocument combinationChildProductRecordsESDocument = this.getCombinationChildProductRecords(combinationProfileFields, parentCombinationProducts);
                    if (combinationChildProductRecordsESDocument.resultStatus == 1)
                    {
                        // Profiles and parents are taken from dictionary values, so each profile
                        // appears once however many parents share it.
                        productCombinationsESDocument.combinationProfiles = combinationProfiles.Values.ToArray();
                        productCombinationsESDocument.dataRecords = parentCombinationProducts.Values.ToArray();
                        productCombinationsESDocument.totalDataRecords = productCombinationsESDocument.dataRecords.Length;
                        productCombinationsESDocument.resultStatus = 1;
                        productCombinationsESDocument.message = ESDWebServiceConstants.getESDocumentMessage(34, 1);

                        eSDocumentConfigs.Add("dataFields", "");
                    }
                    else
                    {
                        productCombinationsESDocument.message = combinationChildProductRecordsESDocument.message;
                        productCombinationsESDocument.resultStatus = combinationChildProductRecordsESDocument.resultStatus;
                    }
                }
                else
                {
                    productCombinationsESDocument.message = combinationParentProductRecordsESDocument.message;
                    productCombinationsESDocument.resultStatus = combinationParentProductRecordsESDocument.resultStatus;
                }
            }
            else
            {
                productCombinationsESDocument.message = combinationProfileFieldsESDocument.message;
                productCombinationsESDocument.resultStatus = combinationProfileFieldsESDocument.resultStatus;
            }

            return serializeESDocument(productCombinationsESDocument);
        }
        // PRIVATE METHODS
        // Pricing ESD - Customer Account pricing
        private ESDocument getCustomerAccountsProductPrices(ESDocumentPriceLevel priceLevelsESDocument, string contractPriceLevelsMatcherRegex, Dictionary<string, ESDRecordPrice> productsKeysWithBasePrices, Dictionary<Tuple<string, string, decimal>, ESDRecordPrice> productPriceLevelPrices, Dictionary<Tuple<string, string>, List<ESDRecordPrice>> productPriceLevelQuantityPrices, Dictionary<string, List<string>> productPricingGroups, out List<ESDRecordPrice> customerAccountPriceRecords, out Dictionary<string, List<string>> customerAccountPriceGroups)
        {
            // Starts at status 1 and builds per-account price rules from every active customer
            // with giveAccess true, 50 customers per page. For each customer it gathers item
            // overrides and pricing group overrides as (product, level or custom, custom price,
            // reference) tuples. It expands each tuple into (price, quantity) pairs from the
            // price-level maps and keeps, per (account, product, quantity), the lowest positive
            // price that differs from the account's own level price. After paging, the prices of
            // contract levels that have accounts are added as price group records.
            ESDocument resultESDocument = new ESDocument(1, "");

            ESDWebServiceConstants.outputConsoleMessage(24, 1, "");

            Dictionary<string, string> dataExportConfigs = new Dictionary<string, string>();
            Dictionary<Tuple<string, string, decimal>, ESDRecordPrice> customerAccountProductPrices = new Dictionary<Tuple<string, string, decimal>, ESDRecordPrice>();
            customerAccountPriceRecords = new List<ESDRecordPrice>();
            customerAccountPriceGroups = new Dictionary<string, List<string>>();

            // All requests go to the single endpoint configured in settings; the SOAP action
            // header and body select the operation.
            string nodeProfileItemCollection = ESDWebServiceSettings.WEB_SERVICE_NETSUITE_URL_DOMAIN;

            // Request timeout handed to getExportDataFromWebService; four times the 60 the other
            // fetchers use.
            int nodeRequestTimeout = 240;
            // NetSuite SuiteTalk (SOAP - XML) requests have these ugly paths embedded in them instead of our standard XML/JSON root element
            string nodeProfileItemJsonDataPathBath = "==JSON-FUNC-EVAL==REPLACE('soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:recordList.platformCore:record --UNION-- soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:recordList.platformCore:record[*]','searchResponse',IF('{pageNumber}','==S','1','searchResponse','searchMoreWithIdResponse'))";
            // Same path without the [*] branch. hasMorePagesOfRecords counts the children of the
            // token it selects to decide whether the page was full.
            string nodeProfilesJsonDataPath = "==JSON-FUNC-EVAL==REPLACE('soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:recordList.platformCore:record','searchResponse',IF('{pageNumber}','==S','1','searchResponse','searchMoreWithIdResponse'))";
            // Path of the searchId returned with each page; its value becomes the cursor sent as
            // {pageIdentifier} in the next searchMoreWithId request.
            string nodeProfileItemJsonDataPath = "==JSON-FUNC-EVAL==REPLACE('soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:searchId','searchResponse',IF('{pageNumber}','==S','1','searchResponse','searchMoreWithIdResponse'))";

            // Item-level overrides inside one customer record, written as a UNION so one or many
            // itemPricing entries are both found.
            string profileItemPricesJsonPath = "listRel:itemPricingList.listRel:itemPricing --UNION-- listRel:itemPricingList.listRel:itemPricing[*]";
            // Pricing group overrides inside one customer record, in the same UNION form.
            string profileItemGroupPricesJsonPath = "listRel:groupPricingList.listRel:groupPricing --UNION-- listRel:groupPricingList.listRel:groupPricing[*]";

            // Cursor carried between pages. It is empty on page 1, where the search request has no
            // {pageIdentifier} token.
            string clpKeyProfileItemValue = "";
            bool jsonExportItemProcessStatus = true;
            // The page size goes into both the pageSize search preference and the full-page test
            // in hasMorePagesOfRecords, so the two stay in step. Customers are fetched 50 at a
            // time, against 1000 rows in the other fetchers.
            int nodeExportItemPageSize = 50;
            JObject webServiceExportRequestParams = null;

            // Reference prefixes on account rules: an item override on level 4 is referenced
            // "IP-4", and a group override from pricing group 9 is referenced "GP-9".
            string keyPriceLevelPrefix = "IP-";
            string keyPriceGroupPrefix = "GP-";

            // Reused for every tuple and cleared before each one; holds the (price, quantity)
            // pairs to test against the account's own level.
            List<KeyValuePair<decimal, decimal>> profileItemPriceQuantityValuePairs = new List<KeyValuePair<decimal, decimal>>();
            // Reused across customers and cleared at the start of each customer that has a
            // non-blank account ID.
            List<Tuple<string, string, decimal, string>> profileItemIdAndPriceLevelIdValueTuples = new List<Tuple<string, string, decimal, string>>();
            HashSet<string> productsInPriceLevelContracts = new HashSet<string>();

            // Pre-creates an empty account list for each contract-matched level so accounts can be
            // appended while paging. For example, with regex "contract", a level labelled
            // "Contract A" with ID 7 gets the key "PG-PL-7", since matching ignores case. A blank
            // regex creates no groups.
            if (!String.IsNullOrWhiteSpace(contractPriceLevelsMatcherRegex))
            {
                foreach (ESDRecordPriceLevel priceLevel in priceLevelsESDocument.dataRecords)
                {
                    if (ESDWebServiceController.matchesContractPriceLevel(priceLevel.label, contractPriceLevelsMatcherRegex))
                    {
                        customerAccountPriceGroups.Add(PRICE_GROUP_ID_PRICE_LEVEL_CONTRACT + priceLevel.keyPriceLevelID, new List<string>());
                    }
                }
                ESDWebServiceConstants.outputConsoleMessage(24, 5, "Contract price-level price records count: " + customerAccountPriceRecords.Count);
            }

            try
            {
                // The Authorization header is checked only when settings require authentication. A
                // failed check gives status 9 below without any request to NetSuite.
                if (ESDWebServiceController.checkRequestCredentials(false))
                {
                    bool continueReadJsonDataProcessingStatus = true;
                    int profilesCurrentPageNumber = 1;

                    // Paging loop. The flag is cleared at the top of each pass and set again only
                    // by hasMorePagesOfRecords, so a failed request or a short page ends the loop.
                    while (continueReadJsonDataProcessingStatus)
                    {
                        continueReadJsonDataProcessingStatus = false;

                        List<JToken> jsonDataDocumentsToken = new List<JToken>();

                        // Per-page counters used only in the log line written after each page.
                        int pageResults = 0;
                        int pageCustomerAccountPriceGroup = 0;
                        int pageCustomerAccountProductPrices = 0;

                        // Profile Results
                        string profileItemResultsJsonPath = ESDWebServiceController.replaceDataExportMappingHooks(nodeProfileItemJsonDataPathBath, nodeExportItemPageSize, profilesCurrentPageNumber, null, null, null, clpKeyProfileItemValue);
                        // SOAP envelope carrying the credentials header from settings and a
                        // pageSize preference. After token substitution the IF compares the page
                        // number with 1. Page 1 sends a CustomerSearchBasic search for customers
                        // with isInactive false and giveAccess true; later pages send
                        // searchMoreWithId with the previous searchId and the page index.
                        string profileItemFriendlyRequestParamsFormat = ESDWebServiceController.replaceDataExportMappingHooks(@"==JSON-FUNC-EVAL==
                            CONCAT('
                            <soapenv:Envelope 
                             xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" 
                             xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""  
                             xmlns:platformCore=""urn:core_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"" 
                             xmlns:platformMsgs=""urn:messages_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com""
                             xmlns:listAcct=""urn:accounting_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".lists.webservices.netsuite.com""
                             xmlns:platformCommon=""urn:common_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"">
                                <soapenv:Header>
                                    " + ESDWebServiceSettings.getWebServiceNetsuiteSOAPRequestCredentials() + @"
                                    <searchPreferences xmlns=""urn:messages_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"">
                                        <bodyFieldsOnly>false</bodyFieldsOnly>
                                        <pageSize>" + nodeExportItemPageSize + @"</pageSize>
                                    </searchPreferences>
                                </soapenv:Header>
                                <soapenv:Body>
                                ',IF('{pageNumber}','==S','1',CONCAT('
                                    <search xsi:type='platformMsgs:SearchRequest'>
                                        <platformMsgs:searchRecord xsi:type=""platformCommon:CustomerSearchBasic"">
                                            <platformCommon:isInactive>
                                                <searchValue>false</searchValue>
                                            </platformCommon:isInactive>
                                            <platformCommon:giveAccess>
                                                <searchValue>true</searchValue>
                                            </platformCommon:giveAccess>
                                        </platformMsgs:searchRecord>
                                    </search>
                                '),CONCAT('
                                    <searchMoreWithId xsi:type='platformMsgs:SearchRequest'>
                                        <searchId>{pageIdentifier}</searchId>
                                        <pageIndex>{pageNumber}</pageIndex>
                                    </searchMoreWithId>
                                ')),'
                                </soapenv:Body>
                            </soapenv:Envelope>
                            ')", nodeExportItemPageSize, profilesCurrentPageNumber, null, null, null, clpKeyProfileItemValue);
                        // Clean path resolved for this page, used by the full-page test.
                        string profileItemFriendlyRequestCleanParamsFormat = ESDWebServiceController.replaceDataExportMappingHooks(nodeProfilesJsonDataPath, nodeExportItemPageSize, profilesCurrentPageNumber, null, null, null, clpKeyProfileItemValue);

                        // The SOAP action in the headers must match the body: "search" on page 1
                        // and "searchMoreWithId" afterwards.
                        string webServiceSOAPHTTPRequestHeaders = ESDWebServiceSettings.getWebServiceNetsuiteHeaders("search" + (profilesCurrentPageNumber == 1 ? "" : "MoreWithId"));

                        // Fills jsonDataDocumentsToken with the converted response documents and
                        // webServiceExportRequestParams, which the record set paths and the cursor
                        // expression are evaluated against.
                        WebResultHTTPResponse webServiceResultStatus = WebRequestHTTP.getExportDataFromWebService(24, nodeProfileItemCollection, nodeRequestTimeout, profileItemFriendlyRequestParamsFormat, webServiceSOAPHTTPRequestHeaders, "", "POST", "XML", profilesCurrentPageNumber, null, out jsonDataDocumentsToken, out webServiceExportRequestParams);

                        // A status other than 1, or null tokens, leaves the continue flag false,
                        // so the else branch records the failure and the loop exits.
                        if (webServiceResultStatus.resultStatus == 1 && jsonDataDocumentsToken != null)
                        {
                            // Counts every customer visited on this page across all documents. It
                            // is passed to the field readers and later to hasMorePagesOfRecords as
                            // the record count.
                            int jsonDocumentCounter = 0;
                            foreach (JToken jsonDataDocumentToken in jsonDataDocumentsToken)
                            {
                                // Starts at -1 so the first selected record set path has index 0.
                                int recordCollectionCounter = -1;
                                foreach (string profileItemSelectPath in WebRequestHTTP.getRecordSetPaths(profileItemResultsJsonPath, webServiceExportRequestParams, profilesCurrentPageNumber))
                                {
                                    recordCollectionCounter++;
                                    IEnumerable<JToken> pageProfileItems = jsonDataDocumentToken.SelectTokens(profileItemSelectPath.Trim()); // Was having issues with HTML entities &quot; in the XML slipping to end of string without this

                                    foreach (JToken profileItemJsonDataToken in pageProfileItems)
                                    {
                                        // Account internal ID and the internal ID of the price
                                        // level assigned to that account.
                                        string accountID = UtilsDataParserWebServiceJSON.getRecordFieldValueString("@internalId", profileItemJsonDataToken, jsonDocumentCounter, recordCollectionCounter, profilesCurrentPageNumber);
                                        string accountPriceLevelID = UtilsDataParserWebServiceJSON.getRecordFieldValueString("listRel:priceLevel.@internalId", profileItemJsonDataToken, jsonDocumentCounter, recordCollectionCounter, profilesCurrentPageNumber);

                                        List<string> priceListGroupProductIDs;
                                        // An account on a contract level joins that level's group;
                                        // an account on level 7 is added to "PG-PL-7" when level 7
                                        // was a contract match. Accounts on other levels are not
                                        // grouped.
                                        if (accountPriceLevelID != null && customerAccountPriceGroups.TryGetValue(ESDWebServiceController.PRICE_GROUP_ID_PRICE_LEVEL_CONTRACT + accountPriceLevelID, out priceListGroupProductIDs))
                                        {
                                            priceListGroupProductIDs.Add(accountID);
                                        }

                                        // Customers without an account ID contribute no rules,
                                        // though the flush below still runs for them.
                                        if (!String.IsNullOrWhiteSpace(accountID))
                                        {
                                            // Both override kinds for this customer are collected
                                            // as tuples before any price is computed.
                                            profileItemIdAndPriceLevelIdValueTuples.Clear();

                                            // Get customer account product prices
                                            foreach (string profileItemPriceSelectPath in WebRequestHTTP.getRecordSetPaths(profileItemPricesJsonPath, webServiceExportRequestParams, profilesCurrentPageNumber))
                                            {
                                                foreach (JToken profileItemPriceJsonDataToken in profileItemJsonDataToken.SelectTokens(profileItemPriceSelectPath.Trim()))
                                                {
                                                    // Product and level of one item override; the level
                                                    // reads "-1" for a custom price.
                                                    string productID = UtilsDataParserWebServiceJSON.getRecordFieldValueString("listRel:item.@internalId", profileItemPriceJsonDataToken, jsonDocumentCounter, recordCollectionCounter, profilesCurrentPageNumber);
                                                    string priceLevelIDorCustom = UtilsDataParserWebServiceJSON.getRecordFieldValueString("listRel:level.@internalId", profileItemPriceJsonDataToken, jsonDocumentCounter, recordCollectionCounter, profilesCurrentPageNumber);
                                                    decimal customPrice = 0;

                                                    // NOTE: The user MUST save an existing customer-account record for the custom price overrides to appear at all in the webservice response. We observe this behavior and cannot explain it other than that the user account edit action
                                                    // also rebuilds the price-override/price-rule search index. This means user account records cannot be inactivated/deleted without this behavior appearing. So, sad, but as one can see below we just ignore the customer account
                                                    // override rule when it is mangled in the webservice response
                                                    if (!String.IsNullOrWhiteSpace(productID) && !String.IsNullOrWhiteSpace(priceLevelIDorCustom) && productsKeysWithBasePrices.ContainsKey(productID.ToUpper()))
                                                    {
                                                        if (priceLevelIDorCustom == ESDWebServiceController.KEY_PRICE_LEVEL_ID_CUSTOM)
                                                        {
                                                            // Only custom entries read a price here, defaulting
                                                            // to 0. Level entries get their prices from the
                                                            // level maps later, so their tuple price stays 0.
                                                            customPrice = UtilsDataParserWebServiceJSON.getRecordFieldValueDecimal("listRel:price", profileItemPriceJsonDataToken, jsonDocumentCounter, 0, recordCollectionCounter, profilesCurrentPageNumber);
                                                        }

                                                        // For example, product 55 with a custom price of
                                                        // 8.50 gives the tuple (55, "-1", 8.50, "IP--1").
                                                        profileItemIdAndPriceLevelIdValueTuples.Add(new Tuple<string, string, decimal, string>(productID, priceLevelIDorCustom, customPrice, keyPriceLevelPrefix + priceLevelIDorCustom));
                                                        pageCustomerAccountProductPrices++;
                                                    }
                                                }
                                            }

                                            // Get customer account product price group prices
                                            foreach (string profileItemGroupPriceSelectPath in WebRequestHTTP.getRecordSetPaths(profileItemGroupPricesJsonPath, webServiceExportRequestParams, profilesCurrentPageNumber))
                                            {
                                                foreach (JToken profileItemGroupPriceJsonDataToken in profileItemJsonDataToken.SelectTokens(profileItemGroupPriceSelectPath.Trim()))
                                                {
                                                    // Pricing group and level of one group override.
                                                    string productPriceGroupID = UtilsDataParserWebServiceJSON.getRecordFieldValueString("listRel:group.@internalId", profileItemGroupPriceJsonDataToken, jsonDocumentCounter, recordCollectionCounter, profilesCurrentPageNumber);
                                                    string priceLevelIDorCustom = UtilsDataParserWebServiceJSON.getRecordFieldValueString("listRel:level.@internalId", profileItemGroupPriceJsonDataToken, jsonDocumentCounter, recordCollectionCounter, profilesCurrentPageNumber);

                                                    // NOTE: The user MUST save an existing customer-account record for the custom price overrides to appear at all in the webservice response. We observe this behavior and cannot explain it other than that the user account edit action
                                                    // also rebuilds the price-override/price-rule search index. This means user account records cannot be inactivated/deleted without this behavior appearing. So, sad, but as one can see below we just ignore the customer account
                                                    // override rule when it is mangled in the webservice response
                                                    if (!String.IsNullOrWhiteSpace(productPriceGroupID) && !String.IsNullOrWhiteSpace(priceLevelIDorCustom) && accountPriceLevelID.Trim().ToUpper() != priceLevelIDorCustom.Trim().ToUpper())
                                                    {
                                                        List<string> productIDs;
                                                        // Expands the group into the products that
                                                        // getProductsForPricing recorded for it; each
                                                        // product must also be in
                                                        // productsKeysWithBasePrices. An unknown group
                                                        // yields no tuples.
                                                        if (productPricingGroups.TryGetValue(productPriceGroupID.ToUpper(), out productIDs))
                                                        {
                                                            foreach (string productID in productIDs)
                                                            {
                                                                if (productsKeysWithBasePrices.ContainsKey(productID.ToUpper()))
                                                                {
                                                                    // Group overrides always name a level, so the tuple
                                                                    // price is zero and the prices come from that level
                                                                    // during expansion.
                                                                    profileItemIdAndPriceLevelIdValueTuples.Add(new Tuple<string, string, decimal, string>(productID, priceLevelIDorCustom, decimal.Zero, keyPriceGroupPrefix + productPriceGroupID));
                                                                }
                                                            }
                                                        }
                                                        // Counted for the log once per qualifying group
                                                        // entry, whether or not the group expanded to any
                                                        // product.
                                                        pageCustomerAccountPriceGroup++;
                                                    }
                                                }
                                            }

                                            // Turns each tuple into candidate prices at one or
                                            // more quantities, then keeps those that beat the
                                            // account's own level.
                                            foreach (Tuple<string, string, decimal, string> profileItemIdPriceLevelIdValueQuadruplet in profileItemIdAndPriceLevelIdValueTuples)
                                            {
                                                string productID = profileItemIdPriceLevelIdValueQuadruplet.Item1;
                                                string priceLevelIDorCustom = profileItemIdPriceLevelIdValueQuadruplet.Item2;
                                                decimal customPrice = profileItemIdPriceLevelIdValueQuadruplet.Item3;
                                                string referenceId = profileItemIdPriceLevelIdValueQuadruplet.Item4;

                                                ESDRecordPrice priceRecord = null;
                                                profileItemPriceQuantityValuePairs.Clear();

                                                // Every rule for a product uses the base unit from
                                                // the product's base price record, since all prices
                                                // were converted to base units upstream.
                                                string keySellUnitID = productsKeysWithBasePrices[productID.ToUpper()].keySellUnitID;

                                                if (priceLevelIDorCustom == ESDWebServiceController.KEY_PRICE_LEVEL_ID_CUSTOM)
                                                {
                                                    // A custom price applies at quantity 1 only.
                                                    profileItemPriceQuantityValuePairs.Add(new KeyValuePair<decimal, decimal>(customPrice, 1));
                                                }
                                                else
                                                {
                                                    // An override on the account's own level would only
                                                    // reproduce the default prices, so it produces no
                                                    // pairs.
                                                    if (accountPriceLevelID.Trim().ToUpper() != priceLevelIDorCustom.Trim().ToUpper()) // Override ignore see comment above
                                                    {
                                                        ESDRecordPrice priceLevelQuantityPrice;
                                                        // Quantity-1 price of the override level, stored at
                                                        // quantity 1 in the unit-mode map.
                                                        if (productPriceLevelPrices.TryGetValue(new Tuple<string, string, decimal>(productID.ToUpper(), priceLevelIDorCustom.ToUpper(), 1), out priceLevelQuantityPrice))
                                                        {
                                                            profileItemPriceQuantityValuePairs.Add(new KeyValuePair<decimal, decimal>(priceLevelQuantityPrice.price, 1));
                                                        }

                                                        List<ESDRecordPrice> priceLevelQuantityPrices;
                                                        // Break prices of the override level. For example,
                                                        // level 3 with a quantity-1 price of 10 and a break
                                                        // of 9 at 12 units gives the pairs (10, 1) and (9,
                                                        // 12).
                                                        if (productPriceLevelQuantityPrices.TryGetValue(new Tuple<string, string>(productID.ToUpper(), priceLevelIDorCustom.ToUpper()), out priceLevelQuantityPrices))
                                                        {
                                                            foreach (ESDRecordPrice quantityPriceLevelQuantityPrice in priceLevelQuantityPrices)
                                                            {
                                                                profileItemPriceQuantityValuePairs.Add(new KeyValuePair<decimal, decimal>(quantityPriceLevelQuantityPrice.price, quantityPriceLevelQuantityPrice.quantity));
                                                            }
                                                        }
                                                    }
                                                }

                                                for (int i = 0; i < profileItemPriceQuantityValuePairs.Count; i++)
                                                {
                                                    decimal profileItemPriceLevelPriceQuantity = profileItemPriceQuantityValuePairs[i].Value;
                                                    decimal profileItemPriceLevelPricePrice = profileItemPriceQuantityValuePairs[i].Key;

                                                    // Looks up the account's own level price for the
                                                    // same product and quantity; priceRecord stays null
                                                    // when no such price exists.
                                                    productPriceLevelPrices.TryGetValue(new Tuple<string, string, decimal>(productID.ToUpper(), accountPriceLevelID.ToUpper(), profileItemPriceLevelPriceQuantity), out priceRecord);

                                                    // New product price is different from the base default product price level record
                                                    if (profileItemPriceLevelPricePrice > 0 && (priceRecord == null || (priceRecord != null && profileItemPriceLevelPricePrice != priceRecord.price)))
                                                    {
                                                        // When two overrides give the same (account,
                                                        // product, quantity), the lower price wins. An equal
                                                        // price replaces the earlier record, so its
                                                        // reference ID changes to the later override's.
                                                        if (customerAccountProductPrices.TryGetValue(new Tuple<string, string, decimal>(accountID.ToUpper(), productID.ToUpper(), profileItemPriceLevelPriceQuantity), out priceRecord) && priceRecord.price < profileItemPriceLevelPricePrice)
                                                        {
                                                            // Account price pricing rule already exists with a lower price -- do nothing
                                                        }
                                                        else
                                                        {
                                                            // Override previous rule price
                                                            customerAccountProductPrices[new Tuple<string, string, decimal>(accountID.ToUpper(), productID.ToUpper(), profileItemPriceLevelPriceQuantity)] = new ESDRecordPrice { keyAccountID = accountID, keyProductID = productID, quantity = profileItemPriceLevelPriceQuantity, price = profileItemPriceLevelPricePrice, keySellUnitID = keySellUnitID, referenceType = "CF", referenceID = referenceId };
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // Flushes this customer's rules into the output. The
                                        // dictionary key includes the account, so clearing it
                                        // after each customer keeps it small without losing any
                                        // rule.
                                        foreach (ESDRecordPrice priceRecord in customerAccountProductPrices.Values)
                                        {
                                            customerAccountPriceRecords.Add(priceRecord);
                                            pageResults++;
                                        }
                                        customerAccountProductPrices.Clear();

                                        // Incremented once per customer record, after that
                                        // customer's rules are flushed.
                                        jsonDocumentCounter++;
                                    }
                                }

                                // Prepare end JSON data processing cursor for looping until all records are processed
                                clpKeyProfileItemValue = UtilsDataParserWebServiceJSON.getRecordFieldValueString(UtilsDataParserWebServiceJSON.evaluateJSONExpression(ESDWebServiceController.replaceDataExportMappingHooks(nodeProfileItemJsonDataPath, nodeExportItemPageSize, profilesCurrentPageNumber, null, null, null, clpKeyProfileItemValue), webServiceExportRequestParams, 0, 0, profilesCurrentPageNumber), jsonDataDocumentToken, jsonDocumentCounter, 0, profilesCurrentPageNumber);

                                // The line above stores this response's searchId as the cursor for
                                // the next searchMoreWithId request. Once any document reports a
                                // full page the flag stays set, and the test is not repeated for
                                // the remaining documents.
                                if (!continueReadJsonDataProcessingStatus)
                                {
                                    continueReadJsonDataProcessingStatus = ESDWebServiceController.hasMorePagesOfRecords(jsonDocumentCounter, nodeExportItemPageSize, profileItemFriendlyRequestCleanParamsFormat, webServiceExportRequestParams, profilesCurrentPageNumber, jsonDataDocumentsToken);
                                }
                            }

                            // Display record count processing info
                            ESDWebServiceConstants.outputConsoleMessage(24, 5, "Page '" + profilesCurrentPageNumber + "' Price Records Count: " + pageResults + " Account Product Price Rules Count: " + pageCustomerAccountProductPrices + " Account Product Group Price Rules Count: " + pageCustomerAccountPriceGroup + " Total Account Pricing Recods: " + customerAccountPriceRecords.Count);

                            // Advances only after a successful page; the page number drives the
                            // request type, the response path and the pageIndex.
                            profilesCurrentPageNumber++;
                        }
                        else
                        {
                            // Copies the transport result into the step result; the loop then ends
                            // because the continue flag is still false.
                            resultESDocument.resultStatus = webServiceResultStatus.resultStatus;
                            resultESDocument.message = webServiceResultStatus.message;
                            jsonExportItemProcessStatus = false;
                        }
                    }

                    // Runs only when every page succeeded; a failure keeps the copied status and
                    // message.
                    if (jsonExportItemProcessStatus)
                    {
                        resultESDocument.message = ESDWebServiceConstants.getESDocumentMessage(24, 1);
                        resultESDocument.resultStatus = 1;

                        if (!String.IsNullOrWhiteSpace(contractPriceLevelsMatcherRegex))
                        {
                            // For each contract level with at least one account, copies every
                            // price record of that level from the map, at all quantities, into a
                            // price group record. For example, level 7 with 2 accounts and 150
                            // mapped prices adds 150 records with keyPriceGroupID "PG-PL-7" and
                            // referenceID "Price Level-7". Level IDs are compared exactly here,
                            // without upper-casing.
                            foreach (ESDRecordPriceLevel priceLevel in priceLevelsESDocument.dataRecords)
                            {
                                List<String> priceLevelAccounts;
                                if (ESDWebServiceController.matchesContractPriceLevel(priceLevel.label, contractPriceLevelsMatcherRegex) && customerAccountPriceGroups.TryGetValue(ESDWebServiceController.PRICE_GROUP_ID_PRICE_LEVEL_CONTRACT + priceLevel.keyPriceLevelID, out priceLevelAccounts) && priceLevelAccounts.Count > 0)
                                {
                                    foreach (ESDRecordPrice priceRecord in productPriceLevelPrices.Values)
                                    {
                                        if (priceRecord.keyPriceLevelID == priceLevel.keyPriceLevelID)
                                        {
                                            customerAccountPriceRecords.Add(new ESDRecordPrice { keyPriceGroupID = ESDWebServiceController.PRICE_GROUP_ID_PRICE_LEVEL_CONTRACT + priceLevel.keyPriceLevelID, keyProductID = priceRecord.keyProductID, quantity = priceRecord.quantity, price = priceRecord.price, keySellUnitID = priceRecord.keySellUnitID, referenceType = "CF", referenceID = ESDWebServiceController.PRICE_REFERENCE_ID_PRICE_LEVEL_CONTRACT + priceLevel.keyPriceLevelID });
                                        }
                                    }
                                }
                            }
                            // Logs the total record count once the contract group records are
                            // added.
                            ESDWebServiceConstants.outputConsoleMessage(24, 5, "Contract price-level price records count: " + customerAccountPriceRecords.Count);
                        }
                    }
                }
                else
                {
                    // Credentials failed: status 9 with this step's looked-up message.
                    resultESDocument.message = ESDWebServiceConstants.getESDocumentMessage(24, 9);
                    resultESDocument.resultStatus = 9;
                }
            }
            catch (Exception)
            {
                // Any exception, including a regex timeout from matchesContractPriceLevel, ends
                // the step with status 10 and a fixed looked-up message; the exception text is not
                // kept.
                resultESDocument.message = ESDWebServiceConstants.getESDocumentMessage(24, 10);
                resultESDocument.resultStatus = 10;
            }

            ESDWebServiceConstants.outputConsoleMessage(24, 2, resultESDocument.message);

            return resultESDocument;
        }
        // Products ESD - Product Details
        private ESDocumentProduct getProductsForPricing(Dictionary<string, string> sellUnitTypesBaseUnits, Dictionary<string, ESDRecordSellUnit> sellUnitRecords, Dictionary<string, List<ESDRecordSellUnit>> sellUnitTypeUnitLists, out Dictionary<string, ESDRecordPrice> productsKeysWithBasePrices, out Dictionary<string, List<string>> productPricingGroups)
        {
            // Pages through active, online items 1000 rows at a time. Each item whose units type
            // has a base unit and whose sale unit is a known sell unit becomes a product record
            // and fills two out maps: the base price per base unit by product ID, and the product
            // IDs of each pricing group by upper-cased group ID. Items failing those checks are
            // skipped without error.
            Dictionary<string, string> eSDocumentConfigs = new Dictionary<string, string>();
            // Starts at status 1 with an empty message; credential failure, transport failure and
            // exceptions overwrite it.
            ESDocumentProduct resultESDocument = new ESDocumentProduct(1, "", new ESDRecordProduct[0], eSDocumentConfigs);

            ESDWebServiceConstants.outputConsoleMessage(26, 1, "");

            List<ESDRecordProduct> itemProducts = new List<ESDRecordProduct>();
            productsKeysWithBasePrices = new Dictionary<string, ESDRecordPrice>();
            productPricingGroups = new Dictionary<string, List<string>>();

            string nodeProductItemCollection = ESDWebServiceSettings.WEB_SERVICE_NETSUITE_URL_DOMAIN;

            // Request timeout handed to getExportDataFromWebService.
            int nodeRequestTimeout = 60;
            // NetSuite SuiteTalk (SOAP - XML) requests have these ugly paths embedded in them instead of our standard XML/JSON root element
            string nodeProductItemJsonDataPathBath = "==JSON-FUNC-EVAL==REPLACE('soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:searchRowList.platformCore:searchRow --UNION-- soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:searchRowList.platformCore:searchRow[*]','searchResponse',IF('{pageNumber}','==S','1','searchResponse','searchMoreWithIdResponse'))";
            string nodeProductItemJsonDataPath = "==JSON-FUNC-EVAL==REPLACE('soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:searchRowList.platformCore:searchRow','searchResponse',IF('{pageNumber}','==S','1','searchResponse','searchMoreWithIdResponse'))";

            // Path of the searchId used as the cursor for searchMoreWithId.
            string nodeProductsItemJsonDataPathNext = "==JSON-FUNC-EVAL==REPLACE('soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:searchId','searchResponse',IF('{pageNumber}','==S','1','searchResponse','searchMoreWithIdResponse'))";

            string clpKeyProductsItemValue = "";
            bool jsonExportItemProcessStatus = true;
            // 1000 rows per page, used both in the pageSize preference and in the full-page test.
            int nodeExportItemPageSize = 1000;

            try
            {
                if (ESDWebServiceController.checkRequestCredentials(false))
                {
                    bool continueReadJsonDataProcessingStatus = true;
                    int itemCurrentPageNumber = 1;

                    while (continueReadJsonDataProcessingStatus)
                    {
                        continueReadJsonDataProcessingStatus = false;

                        List<JToken> jsonDataDocumentsToken = new List<JToken>();
                        JObject webServiceExportRequestParams = null;

                        // Resolved per page because the response element name depends on
                        // {pageNumber}.
                        string productItemResultsJsonPath = ESDWebServiceController.replaceDataExportMappingHooks(nodeProductItemJsonDataPathBath, nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProductsItemValue);
                        // Advanced item search for isInactive false and isOnline true, returning
                        // only the itemId, internalId, basePrice, pricingGroup, unitsType and
                        // saleUnit columns; later pages use searchMoreWithId with the cursor.
                        string productItemFriendlyRequestParamsFormat = ESDWebServiceController.replaceDataExportMappingHooks(@"==JSON-FUNC-EVAL==
                                CONCAT('
                                <soapenv:Envelope 
                                 xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" 
                                 xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""  
                                 xmlns:platformCore=""urn:core_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"" 
                                 xmlns:platformMsgs=""urn:messages_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com""
                                 xmlns:listAcct=""urn:accounting_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".lists.webservices.netsuite.com""
                                 xmlns:platformCommon=""urn:common_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"">
                                    <soapenv:Header>
                                        " + ESDWebServiceSettings.getWebServiceNetsuiteSOAPRequestCredentials() + @"
                                        <searchPreferences xmlns=""urn:messages_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"">
                                            <bodyFieldsOnly>false</bodyFieldsOnly>
                                            <pageSize>" + nodeExportItemPageSize + @"</pageSize>
                                        </searchPreferences>
                                    </soapenv:Header>
                                    <soapenv:Body>
                                    ',IF('{pageNumber}','==S','1',CONCAT('
                                        <search xsi:type='platformMsgs:SearchRequest'>
                                            <searchRecord xsi:type=""listAcct:ItemSearchAdvanced"">
                                                <criteria xsi:type=""listAcct:ItemSearch"">
                                                    <basic xsi:type=""platformCommon:ItemSearchBasic"">
                                                        <platformCommon:isInactive xsi:type=""platformCore:SearchBooleanField"">
                                                            <searchValue>false</searchValue>
                                                        </platformCommon:isInactive>
                                                        <platformCommon:isOnline xsi:type=""platformCore:SearchBooleanField"">
                                                            <searchValue>true</searchValue>
                                                        </platformCommon:isOnline>
                                                    </basic>
                                                </criteria>
                                                <columns xsi:type=""listAcct:ItemSearchRow"">
                                                    <basic xsi:type=""platformCommon:ItemSearchRowBasic"">
                                                        <itemId xsi:type=""platformCore:SearchColumnStringField""></itemId>
                                                        <internalId xsi:type=""platformCore:SearchColumnSelectField""></internalId>
                                                        <basePrice xsi:type=""platformCore:SearchColumnDoubleField""></basePrice>
                                                        <pricingGroup xsi:type=""platformCore:SearchColumnSelectField""></pricingGroup>
                                                        <unitsType xsi:type=""platformCore:SearchColumnSelectField""></unitsType>
                                                        <saleUnit xsi:type=""platformCore:SearchColumnSelectField""></saleUnit>
                                                    </basic>
                                                </columns>
                                            </searchRecord>
                                        </search>
                                    '),CONCAT('
                                            <searchMoreWithId xsi:type='platformMsgs:SearchRequest'>
                                                <searchId>{pageIdentifier}</searchId>
                                                <pageIndex>{pageNumber}</pageIndex>
                                            </searchMoreWithId>
                                    ')),'
                                    </soapenv:Body>
                                </soapenv:Envelope>
                                ')", nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProductsItemValue);
                        // Clean path for the full-page test, which counts searchRow children.
                        string productItemFriendlyRequestCleanParamsFormat = ESDWebServiceController.replaceDataExportMappingHooks(nodeProductItemJsonDataPath, nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProductsItemValue);
                        // Action header must match the body: "search" on page 1,
                        // "searchMoreWithId" afterwards.
                        string webServiceSOAPHTTPRequestHeaders = ESDWebServiceSettings.getWebServiceNetsuiteHeaders("search" + (itemCurrentPageNumber == 1 ? "" : "MoreWithId"));

                        // Fills the response documents and request parameters for this page.
                        WebResultHTTPResponse webServiceResultStatus = WebRequestHTTP.getExportDataFromWebService(26, nodeProductItemCollection, nodeRequestTimeout, productItemFriendlyRequestParamsFormat, webServiceSOAPHTTPRequestHeaders, "", "POST", "XML", itemCurrentPageNumber, null, out jsonDataDocumentsToken, out webServiceExportRequestParams);

                        if (webServiceResultStatus.resultStatus == 1 && jsonDataDocumentsToken != null)
                        {
                            int jsonDocumentCounter = 0;
                            foreach (JToken jsonDataDocumentToken in jsonDataDocumentsToken)
                            {
                                int recordCollectionCounter = -1;
                                foreach (string productItemSelectPath in WebRequestHTTP.getRecordSetPaths(productItemResultsJsonPath, webServiceExportRequestParams, itemCurrentPageNumber))
                                {
                                    recordCollectionCounter++;
                                    IEnumerable<JToken> pageProductsItems = jsonDataDocumentToken.SelectTokens(productItemSelectPath.Trim()); // Was having issues with HTML entities &quot; in the XML slipping to end of string without this

                                    foreach (JToken productItemJsonDataToken in pageProductsItems)
                                    {
                                        // Each column is read from the basic row group. Select
                                        // columns carry their ID in @internalId, while itemId and
                                        // basePrice read searchValue directly.
                                        string productCode = UtilsDataParserWebServiceJSON.getRecordFieldValueString("listAcct:basic.platformCommon:itemId.platformCore:searchValue", productItemJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);
                                        string productId = UtilsDataParserWebServiceJSON.getRecordFieldValueString("listAcct:basic.platformCommon:internalId.platformCore:searchValue.@internalId", productItemJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);
                                        // An absent base price reads as 0.
                                        decimal productBasePrice = UtilsDataParserWebServiceJSON.getRecordFieldValueDecimal("listAcct:basic.platformCommon:basePrice.platformCore:searchValue", productItemJsonDataToken, jsonDocumentCounter, 0, recordCollectionCounter, itemCurrentPageNumber);
                                        string productPriceGroup = UtilsDataParserWebServiceJSON.getRecordFieldValueString("listAcct:basic.platformCommon:pricingGroup.platformCore:searchValue.@internalId", productItemJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);
                                        string productUnitsType = UtilsDataParserWebServiceJSON.getRecordFieldValueString("listAcct:basic.platformCommon:unitsType.platformCore:searchValue.@internalId", productItemJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);
                                        string productBaseUnit = UtilsDataParserWebServiceJSON.getRecordFieldValueString("listAcct:basic.platformCommon:saleUnit.platformCore:searchValue.@internalId", productItemJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);

                                        // An item is kept only if its units type has a base unit
                                        // and its sale unit is among the sell units, so the base
                                        // price conversion below always finds a unit record.
                                        if (!String.IsNullOrWhiteSpace(productId) && sellUnitTypesBaseUnits.ContainsKey(productUnitsType.ToUpper()) && sellUnitRecords.ContainsKey(productBaseUnit.ToUpper()))
                                        {
                                            ESDRecordSellUnit[] sellUnitsArray = new ESDRecordSellUnit[0];

                                            // A units type with no listed units gives an empty
                                            // sell unit array.
                                            if (sellUnitTypeUnitLists.ContainsKey(productUnitsType.ToUpper()))
                                            {
                                                sellUnitsArray = sellUnitTypeUnitLists[productUnitsType.ToUpper()].ToArray();
                                            }

                                            // The product's keySellUnitID is its units type's base
                                            // unit, as stored upper-cased, not the sale unit.
                                            itemProducts.Add(new ESDRecordProduct { keyProductID = productId, productCode = productCode, keySellUnitID = sellUnitTypesBaseUnits[productUnitsType.ToUpper()], sellUnits = sellUnitsArray });
                                            // basePrice is quoted per sale unit, so it is divided
                                            // by that unit's conversion rate to get a
                                            // per-base-unit price. For example, 24 on a sale unit
                                            // with conversionRate 12 gives 2; a rate of 0 or less
                                            // divides by 1.
                                            productsKeysWithBasePrices[productId] = new ESDRecordPrice { keySellUnitID = sellUnitTypesBaseUnits[productUnitsType.ToUpper()], price = (productBasePrice / (sellUnitRecords[productBaseUnit.ToUpper()].baseQuantity > 0 ? sellUnitRecords[productBaseUnit.ToUpper()].baseQuantity : 1)) };

                                            // Build product price group groups
                                            if (!String.IsNullOrWhiteSpace(productPriceGroup))
                                            {
                                                List<string> productsInPriceGroup;
                                                if (!productPricingGroups.TryGetValue(productPriceGroup.ToUpper(), out productsInPriceGroup))
                                                {
                                                    productsInPriceGroup = new List<string>();
                                                    productPricingGroups[productPriceGroup.ToUpper()] = productsInPriceGroup;
                                                }

                                                productsInPriceGroup.Add(productId);
                                            }
                                        }
                                        // Counts every visited row, kept or not; it is passed to
                                        // the field readers and to hasMorePagesOfRecords.
                                        jsonDocumentCounter++;
                                    }
                                }

                                // Prepare end JSON data processing cursor for looping until all records are processed
                                clpKeyProductsItemValue = UtilsDataParserWebServiceJSON.getRecordFieldValueString(UtilsDataParserWebServiceJSON.evaluateJSONExpression(ESDWebServiceController.replaceDataExportMappingHooks(nodeProductsItemJsonDataPathNext, nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProductsItemValue), webServiceExportRequestParams, 0, 0, itemCurrentPageNumber), jsonDataDocumentToken, jsonDocumentCounter, 0, itemCurrentPageNumber);

                                if (!continueReadJsonDataProcessingStatus)
                                {
                                    // Asked until one document reports a full page; the cursor
                                    // read just above is used by the next request.
                                    continueReadJsonDataProcessingStatus = ESDWebServiceController.hasMorePagesOfRecords(jsonDocumentCounter, nodeExportItemPageSize, productItemFriendlyRequestCleanParamsFormat, webServiceExportRequestParams, itemCurrentPageNumber, jsonDataDocumentsToken);
                                }
                            }
                            // Next page number, which selects searchMoreWithId and the matching
                            // response path.
                            itemCurrentPageNumber++;
                        }
                        else
                        {
                            // Transport failure: status and message copied, and the loop ends
                            // because the flag is still false.
                            resultESDocument.resultStatus = webServiceResultStatus.resultStatus;
                            resultESDocument.message = webServiceResultStatus.message;
                            jsonExportItemProcessStatus = false;
                        }
                    }

                    if (jsonExportItemProcessStatus)
                    {
                        resultESDocument.message = ESDWebServiceConstants.getESDocumentMessage(26, 1);
                        resultESDocument.resultStatus = 1;

                        // Records are attached only on success, so a failed step returns an empty
                        // array.
                        resultESDocument.dataRecords = itemProducts.ToArray();
                    }
                }
                else
                {
                    resultESDocument.message = ESDWebServiceConstants.getESDocumentMessage(26, 9);
                    resultESDocument.resultStatus = 9;
                }
            }
            catch (Exception)
            {
                resultESDocument.message = ESDWebServiceConstants.getESDocumentMessage(26, 10);
                resultESDocument.resultStatus = 10;
            }

            ESDWebServiceConstants.outputConsoleMessage(26, 2, resultESDocument.message);

            return resultESDocument;
        }
        // SellUnit ESD - Sell Units
        private ESDocumentSellUnit getSellUnitsDocument(out Dictionary<string, string> sellUnitTypesBaseUnits, out Dictionary<string, ESDRecordSellUnit> sellUnitRecords, out Dictionary<string, List<ESDRecordSellUnit>> sellUnitTypeUnitLists)
        {
            // Lists units types with a UnitsTypeSearchBasic search that has no criteria and turns
            // each uom entry into a sell unit record. Alongside the document it fills three out
            // maps keyed by upper-cased IDs: units type to base unit, unit ID to record, and units
            // type to its units. After paging, each non-base unit's parent is rewritten from its
            // units type ID to that type's base unit ID.
            ESDWebServiceConstants.outputConsoleMessage(32, 1, "");

            Dictionary<string, string> eSDocumentConfigs = new Dictionary<string, string>();
            // Placeholder status 3; success, failure and exceptions all overwrite it.
            ESDocumentSellUnit sellUnitESDocument = new ESDocumentSellUnit(3, ESDWebServiceConstants.getESDocumentMessage(21, 3), new ESDRecordSellUnit[0], eSDocumentConfigs);

            List<ESDRecordSellUnit> sellUnits = new List<ESDRecordSellUnit>();
            // Out maps are created before the try, so callers receive empty maps rather than null
            // when the step fails.
            sellUnitTypesBaseUnits = new Dictionary<string, string>();
            sellUnitTypeUnitLists = new Dictionary<string, List<ESDRecordSellUnit>>();
            sellUnitRecords = new Dictionary<string, ESDRecordSellUnit>();

            string nodeProductItemCollection = ESDWebServiceSettings.WEB_SERVICE_NETSUITE_URL_DOMAIN;

            int nodeRequestTimeout = 60;
            // NetSuite SuiteTalk (SOAP - XML) requests have these ugly paths embedded in them instead of our standard XML/JSON root element
            string nodeProductItemJsonDataPathBath = "==JSON-FUNC-EVAL==REPLACE('soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:recordList.platformCore:record.listAcct:uomList.listAcct:uom[*] --UNION-- soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:recordList.platformCore:record[*].listAcct:uomList.listAcct:uom[*] --UNION--soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:recordList.platformCore:record.listAcct:uomList.listAcct:uom --UNION-- soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:recordList.platformCore:record[*].listAcct:uomList.listAcct:uom','searchResponse',IF('{pageNumber}','==S','1','searchResponse','searchMoreWithIdResponse'))";
            // The full-page test counts units type records, not uom entries, since the page size
            // applies to records.
            string nodeProductItemJsonDataPath = "==JSON-FUNC-EVAL==REPLACE('soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:recordList.platformCore:record','searchResponse',IF('{pageNumber}','==S','1','searchResponse','searchMoreWithIdResponse'))";
            string nodeProductsItemJsonDataPathNext = "==JSON-FUNC-EVAL==REPLACE('soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:searchId','searchResponse',IF('{pageNumber}','==S','1','searchResponse','searchMoreWithIdResponse'))";

            string clpKeyProductsItemValue = "";
            bool jsonExportItemProcessStatus = true;
            // 1000 records per page, shared by the pageSize preference and the full-page test.
            int nodeExportItemPageSize = 1000;
            JObject webServiceExportRequestParams = null;

            try
            {
                if (ESDWebServiceController.checkRequestCredentials(false))
                {
                    bool continueReadJsonDataProcessingStatus = true;
                    int itemCurrentPageNumber = 1;

                    while (continueReadJsonDataProcessingStatus)
                    {
                        continueReadJsonDataProcessingStatus = false;

                        List<JToken> jsonDataDocumentsToken = new List<JToken>();

                        // Node Product Results
                        string productItemResultsJsonPath = ESDWebServiceController.replaceDataExportMappingHooks(nodeProductItemJsonDataPathBath, nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProductsItemValue);
                        // The first page searches all units types, and later pages continue the
                        // search with the cursor.
                        string productItemFriendlyRequestParamsFormat = ESDWebServiceController.replaceDataExportMappingHooks(@"==JSON-FUNC-EVAL==
                                CONCAT('
                                <soapenv:Envelope 
                                 xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" 
                                 xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""  
                                 xmlns:platformCore=""urn:core_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"" 
                                 xmlns:platformMsgs=""urn:messages_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com""
                                 xmlns:listAcct=""urn:accounting_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".lists.webservices.netsuite.com""
                                 xmlns:platformCommon=""urn:common_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"">
                                    <soapenv:Header>
                                        " + ESDWebServiceSettings.getWebServiceNetsuiteSOAPRequestCredentials() + @"
                                        <searchPreferences xmlns=""urn:messages_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"">
                                            <bodyFieldsOnly>false</bodyFieldsOnly>
                                            <pageSize>" + nodeExportItemPageSize + @"</pageSize>
                                        </searchPreferences>
                                    </soapenv:Header>
                                    <soapenv:Body>
                                    ',IF('{pageNumber}','==S','1',CONCAT('
                                        <platformMsgs:search xmlns:platformCommon=""urn:common_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"" xmlns=""urn:core_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"" xmlns:platformMsgs=""urn:messages_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:listAcct=""urn:accounting_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".lists.webservices.netsuite.com"">
                                            <platformMsgs:searchRecord xsi:type=""platformCommon:UnitsTypeSearchBasic"">
                                            </platformMsgs:searchRecord>
                                        </platformMsgs:search>
                                    '),CONCAT('
                                        <searchMoreWithId xsi:type='platformMsgs:SearchRequest'>
                                            <searchId>{pageIdentifier}</searchId>
                                            <pageIndex>{pageNumber}</pageIndex>
                                        </searchMoreWithId>
                                    ')),'
                                    </soapenv:Body>
                                </soapenv:Envelope>
                                ')", nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProductsItemValue);
                        string productItemFriendlyRequestCleanParamsFormat = ESDWebServiceController.replaceDataExportMappingHooks(nodeProductItemJsonDataPath, nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProductsItemValue);

                        // Action header matches the body for the page.
                        string webServiceSOAPHTTPRequestHeaders = ESDWebServiceSettings.getWebServiceNetsuiteHeaders("search" + (itemCurrentPageNumber == 1 ? "" : "MoreWithId"));

                        WebResultHTTPResponse webServiceResultStatus = WebRequestHTTP.getExportDataFromWebService(32, nodeProductItemCollection, nodeRequestTimeout, productItemFriendlyRequestParamsFormat, webServiceSOAPHTTPRequestHeaders, "", "POST", "XML", itemCurrentPageNumber, null, out jsonDataDocumentsToken, out webServiceExportRequestParams);
                        
                        if (webServiceResultStatus.resultStatus == 1 && jsonDataDocumentsToken != null)
                        {
                            int jsonDocumentCounter = 0;
                            foreach (JToken jsonDataDocumentToken in jsonDataDocumentsToken)
                            {
                                int recordCollectionCounter = -1;
                                foreach (string productItemSelectPath in WebRequestHTTP.getRecordSetPaths(productItemResultsJsonPath, webServiceExportRequestParams, itemCurrentPageNumber))
                                {
                                    recordCollectionCounter++;
                                    IEnumerable<JToken> pageProductsItems = jsonDataDocumentToken.SelectTokens(productItemSelectPath.Trim()); // Was having issues with HTML entities &quot; in the XML slipping to end of string without this

                                    foreach (JToken productItemJsonDataToken in pageProductsItems)
                                    {
                                        ESDRecordSellUnit sellUnitRecord = new ESDRecordSellUnit();
                                        // The unit's internal ID also serves as its sell unit
                                        // code.
                                        sellUnitRecord.keySellUnitID = UtilsDataParserWebServiceJSON.getRecordFieldValueString("listAcct:internalId", productItemJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);
                                        sellUnitRecord.sellUnitLabel = UtilsDataParserWebServiceJSON.getRecordFieldValueString("listAcct:unitName", productItemJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);
                                        sellUnitRecord.sellUnitCode = UtilsDataParserWebServiceJSON.getRecordFieldValueString("listAcct:internalId", productItemJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);
                                        // Turns the baseUnit flag into "Y" when it reads "true"
                                        // and "N" otherwise.
                                        sellUnitRecord.isBaseUnit = UtilsDataParserWebServiceJSON.getRecordFieldValueString("IF(listAcct:baseUnit,'==S','true','Y','N')", productItemJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);
                                        // The conversion rate defaults to 1 when absent. The
                                        // pricing steps divide prices by it and multiply
                                        // quantities by it to move from this unit to base units.
                                        sellUnitRecord.baseQuantity = UtilsDataParserWebServiceJSON.getRecordFieldValueDecimal("listAcct:conversionRate", productItemJsonDataToken, jsonDocumentCounter, 1, recordCollectionCounter, itemCurrentPageNumber);
                                        // Always "Y", consistent with the pricing steps expressing
                                        // every price in base units.
                                        sellUnitRecord.isPricedOffBaseUnit = "Y";

                                        // Reads the internalId of the enclosing units type record.
                                        // It is stored as the parent for now and rewritten after
                                        // paging.
                                        string keyParentSellUnitTypeID = UtilsDataParserWebServiceJSON.getRecordFieldValueString("PARENT_NODE('@internalId','-1')", productItemJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);
                                        sellUnitRecord.keySellUnitParentID = keyParentSellUnitTypeID;

                                        // Units lacking an ID or parent type are left out of the
                                        // output and of all three maps.
                                        if (!String.IsNullOrWhiteSpace(sellUnitRecord.keySellUnitID) && !String.IsNullOrWhiteSpace(keyParentSellUnitTypeID))
                                        {
                                            sellUnits.Add(sellUnitRecord);
                                            // Indexed by upper-cased unit ID for the conversion
                                            // lookups in the product and pricing steps.
                                            sellUnitRecords[sellUnitRecord.keySellUnitID.ToUpper()] = sellUnitRecord;

                                            if (sellUnitRecord.isBaseUnit == "Y")
                                            {
                                                // If a type lists more than one base unit, the last
                                                // one read wins.
                                                sellUnitTypesBaseUnits[keyParentSellUnitTypeID.ToUpper()] = sellUnitRecord.keySellUnitID.ToUpper();
                                            }

                                            // Groups units by type; getProductsForPricing copies
                                            // these lists onto each product.
                                            List<ESDRecordSellUnit> sellUnitTypeUnits;
                                            if (!sellUnitTypeUnitLists.TryGetValue(keyParentSellUnitTypeID.ToUpper(), out sellUnitTypeUnits))
                                            {
                                                sellUnitTypeUnits = new List<ESDRecordSellUnit>();
                                                sellUnitTypeUnitLists[keyParentSellUnitTypeID.ToUpper()] = sellUnitTypeUnits;
                                            }

                                            sellUnitTypeUnits.Add(sellUnitRecord);
                                        }
                                        jsonDocumentCounter++;
                                    }
                                }

                                // Prepare end JSON data processing cursor for looping until all records are processed
                                clpKeyProductsItemValue = UtilsDataParserWebServiceJSON.getRecordFieldValueString(UtilsDataParserWebServiceJSON.evaluateJSONExpression(ESDWebServiceController.replaceDataExportMappingHooks(nodeProductsItemJsonDataPathNext, nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProductsItemValue), webServiceExportRequestParams, 0, 0, itemCurrentPageNumber), jsonDataDocumentToken, jsonDocumentCounter, 0, itemCurrentPageNumber);

                                if (!continueReadJsonDataProcessingStatus)
                                {
                                    continueReadJsonDataProcessingStatus = ESDWebServiceController.hasMorePagesOfRecords(jsonDocumentCounter, nodeExportItemPageSize, productItemFriendlyRequestCleanParamsFormat, webServiceExportRequestParams, itemCurrentPageNumber, jsonDataDocumentsToken);
                                }
                            }
                            itemCurrentPageNumber++;
                        }
                        else
                        {
                            sellUnitESDocument.resultStatus = webServiceResultStatus.resultStatus;
                            sellUnitESDocument.message = webServiceResultStatus.message;
                            jsonExportItemProcessStatus = false;
                        }
                    }

                    if (jsonExportItemProcessStatus)
                    {
                        // Runs once all pages are read, so the base-unit map is complete. For
                        // example, a type 4 with base unit 10 and unit 11 gives unit 11 the parent
                        // "10" and unit 10 no parent; units of a type without a base unit also get
                        // no parent.
                        foreach (ESDRecordSellUnit sellUnit in sellUnits)
                        {
                            string parentSellTypeBaseUnit;
                            if (sellUnit.isBaseUnit != "Y" && sellUnitTypesBaseUnits.TryGetValue(sellUnit.keySellUnitParentID.ToUpper(), out parentSellTypeBaseUnit))
                            {
                                sellUnit.keySellUnitParentID = parentSellTypeBaseUnit;
                            }
                            else
                            {
                                sellUnit.keySellUnitParentID = null;
                            }
                        }
                    }

                    if (jsonExportItemProcessStatus)
                    {
                        // Field list, records, count and success status are attached only when
                        // paging completed without a transport failure.
                        eSDocumentConfigs.Add("dataFields", "keySellUnitID,sellUnitLabel,sellUnitCode,isBaseUnit,baseQuantity,isPricedOffBaseUnit,keySellUnitParentID");
                        sellUnitESDocument.dataRecords = sellUnits.ToArray();
                        sellUnitESDocument.totalDataRecords = sellUnits.Count;
                        sellUnitESDocument.message = ESDWebServiceConstants.getESDocumentMessage(32, 1);
                        sellUnitESDocument.resultStatus = 1;
                    }
                }
                else
                {
                    sellUnitESDocument.message = ESDWebServiceConstants.getESDocumentMessage(32, 9);
                    sellUnitESDocument.resultStatus = 9;
                }
            }
            catch (Exception)
            {
                sellUnitESDocument.message = ESDWebServiceConstants.getESDocumentMessage(32, 10);
                sellUnitESDocument.resultStatus = 10;
            }

            ESDWebServiceConstants.outputConsoleMessage(32, 2, sellUnitESDocument.message);

            return sellUnitESDocument;
        }
        // Pricing ESD - Price levels
        private ESDocumentPrice getPriceLevelPricingESDDocument(bool getQuantityBreakPricing, string contractPriceLevelsMatcherRegex)
        {
            // Same first four steps as getCustomerAccountPrices, but the final step's document is
            // returned directly, and contract level prices are excluded from it.
            ESDWebServiceConstants.outputConsoleMessage(22, 1, "");

            // null configs; on success the pricing step's document replaces this one and brings
            // its own configs.
            ESDocumentPrice priceLevelPricingESDocument = new ESDocumentPrice(3, ESDWebServiceConstants.getESDocumentMessage(22, 3), new ESDRecordPrice[0], null);

            Dictionary<string, ESDRecordPrice> productsKeysWithBasePrices = null;
            Dictionary<string, List<string>> productPricingGroups = null;
            Dictionary<Tuple<string, string, decimal>, ESDRecordPrice> productPriceLevelPrices = new Dictionary<Tuple<string, string, decimal>, ESDRecordPrice>();
            Dictionary<string, string> sellUnitTypeBaseUnits = null;
            Dictionary<string, ESDRecordSellUnit> sellUnitRecords = null;
            Dictionary<Tuple<string, string>, List<ESDRecordPrice>> productPriceLevelQuantityPrices = null;
            Dictionary<string, List<ESDRecordSellUnit>> sellUnitTypeUnitLists = null;

            bool resultStatus = true;
            string pricingProcessStep = "Sell Units";

            ESDocumentPriceLevel priceLevelESDocument = null;

            try
            {
                // Get sell units
                ESDocument pricingStepESDocument = this.getSellUnitsDocument(out sellUnitTypeBaseUnits, out sellUnitRecords, out sellUnitTypeUnitLists);

                if (pricingStepESDocument.resultStatus != 1)
                {
                    resultStatus = false;
                    priceLevelPricingESDocument.message = pricingStepESDocument.message;
                    priceLevelPricingESDocument.resultStatus = pricingStepESDocument.resultStatus;
                }

                // Get products and prices
                if (resultStatus)
                {
                    pricingProcessStep = "Product Base Pricing";
                    pricingStepESDocument = this.getProductsForPricing(sellUnitTypeBaseUnits, sellUnitRecords, sellUnitTypeUnitLists, out productsKeysWithBasePrices, out productPricingGroups);

                    if (pricingStepESDocument.resultStatus != 1)
                    {
                        resultStatus = false;
                        priceLevelPricingESDocument.message = pricingStepESDocument.message;
                        priceLevelPricingESDocument.resultStatus = pricingStepESDocument.resultStatus;
                    }
                }

                // Get price levels
                if (resultStatus)
                {
                    pricingProcessStep = "Price Levels";
                    // true keeps contract levels in the level list so getProductPriceLevelPricing
                    // can collect them into its skip set.
                    priceLevelESDocument = getPriceLevelESDocument(contractPriceLevelsMatcherRegex, true);

                    if (priceLevelESDocument.resultStatus != 1)
                    {
                        resultStatus = false;
                        priceLevelPricingESDocument.message = priceLevelESDocument.message;
                        priceLevelPricingESDocument.resultStatus = priceLevelESDocument.resultStatus;
                    }
                }

                // Get product price level pricing
                if (resultStatus)
                {
                    pricingProcessStep = "Product Price Level Pricing";
                    // The returned document replaces the placeholder with its status and message
                    // already set, so no status check follows. false for contract prices drops
                    // rows of contract-matched levels.
                    priceLevelPricingESDocument = this.getProductPriceLevelPricing(priceLevelESDocument, productsKeysWithBasePrices, sellUnitTypeBaseUnits, sellUnitRecords, getQuantityBreakPricing, false, contractPriceLevelsMatcherRegex, out productPriceLevelPrices, out productPriceLevelQuantityPrices);
                }
            }
            catch (Exception ex)
            {
                // Includes the step name and exception text, unlike the private step's own fixed
                // message.
                priceLevelPricingESDocument.message = "An exception occurred while trying to get " + pricingProcessStep + " data. Technical error: " + ex.Message;
                priceLevelPricingESDocument.resultStatus = 10;
            }

            ESDWebServiceConstants.outputConsoleMessage(22, 2, priceLevelPricingESDocument.message);

            return priceLevelPricingESDocument;
        }
        // Pricing ESD - Price level pricing
        private ESDocumentPrice getProductPriceLevelPricing(ESDocumentPriceLevel priceLevelsESDocument, Dictionary<string, ESDRecordPrice> productsKeysWithBasePrices, Dictionary<string, string> sellUnitTypesBaseUnits, Dictionary<string, ESDRecordSellUnit> sellUnitRecords, bool returnQuantityBreakPricingRecords, bool returnContractPriceLevelPrices, string contractPriceLevelsMatcherRegex, out Dictionary<Tuple<string, string, decimal>, ESDRecordPrice> productPriceLevelPrices, out Dictionary<Tuple<string, string>, List<ESDRecordPrice>> productPriceLevelQuantityPrices)
        {
            // Runs an advanced search of active, online inventory items joined to their pricing
            // rows (price level, minimum quantity, sale unit, unit price) and converts each row to
            // base units: the price is divided and the minimum quantity multiplied by the sale
            // unit's conversion rate. Kept rows go into productPriceLevelPrices keyed by (product,
            // level, quantity), and break rows also into productPriceLevelQuantityPrices. The
            // returned records are break rows only, or quantity-1 rows plus base-price clones and
            // base level records, depending on returnQuantityBreakPricingRecords.
            ESDocumentPrice resultESDocument = new ESDocumentPrice(1, "", new ESDRecordPrice[0], null);

            ESDWebServiceConstants.outputConsoleMessage(22, 1, "");

            Dictionary<string, string> eSDocumentConfigs = new Dictionary<string, string>();
            List<ESDRecordPrice> priceRecords = new List<ESDRecordPrice>();
            // Same configured endpoint as every other request.
            string nodeBasePriceLevelCollection = ESDWebServiceSettings.WEB_SERVICE_NETSUITE_URL_DOMAIN;

            int nodeRequestTimeout = 60;
            // NetSuite SuiteTalk (SOAP - XML) requests have these ugly paths embedded in them instead of our standard XML/JSON root element
            string nodeBasePriceLevelJsonDataPathBath = "==JSON-FUNC-EVAL==REPLACE('soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:searchRowList.platformCore:searchRow --UNION-- soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:searchRowList.platformCore:searchRow[*]','searchResponse',IF('{pageNumber}','==S','1','searchResponse','searchMoreWithIdResponse'))";
            string nodeBasePriceLevelJsonDataPath = "==JSON-FUNC-EVAL==REPLACE('soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:searchRowList.platformCore:searchRow','searchResponse',IF('{pageNumber}','==S','1','searchResponse','searchMoreWithIdResponse'))";
            string nodeBasePriceLevelsJsonDataPathNext = "==JSON-FUNC-EVAL==REPLACE('soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:searchId','searchResponse',IF('{pageNumber}','==S','1','searchResponse','searchMoreWithIdResponse'))";
            string clpKeyBasePriceLevelValue = "";
            bool jsonExportItemProcessStatus = true;
            int nodeExportItemPageSize = 1000;

            // Counts output records per level ID for the log at the end.
            Dictionary<string, int> priceRecordsCountByPriceLevelID = new Dictionary<string, int>();
            JObject webServiceExportRequestParams = null;

            productPriceLevelPrices = new Dictionary<Tuple<string, string, decimal>, ESDRecordPrice>();
            productPriceLevelQuantityPrices = new Dictionary<Tuple<string, string>, List<ESDRecordPrice>>();

            // Upper-cased IDs of contract-matched levels. Their rows are dropped unless
            // returnContractPriceLevelPrices is set, a zero price on them is never replaced by the
            // base price, and they receive no clones.
            HashSet<string> skippedPriceLevelsIDs = new HashSet<string>();

            try
            {
                if (ESDWebServiceController.checkRequestCredentials(false))
                {
                    // A blank regex leaves the set empty, so no level is treated as a contract
                    // level.
                    if (!String.IsNullOrWhiteSpace(contractPriceLevelsMatcherRegex))
                    {
                        foreach (ESDRecordPriceLevel priceLevel in priceLevelsESDocument.dataRecords)
                        {
                            if (ESDWebServiceController.matchesContractPriceLevel(priceLevel.label, contractPriceLevelsMatcherRegex))
                            {
                                skippedPriceLevelsIDs.Add(priceLevel.keyPriceLevelID.ToUpper());
                            }
                        }
                    }

                    // Paging loop in the same form as the other fetchers: the flag is cleared each
                    // pass and set only by the full-page test.
                    bool continueReadJsonDataProcessingStatus = true;
                    int basePriceLevelCurrentPageNumber = 1;

                    while (continueReadJsonDataProcessingStatus)
                    {
                        continueReadJsonDataProcessingStatus = false;

                        // Base Price Level Results
                        List<JToken> jsonDataDocumentsToken = new List<JToken>();

                        string basePriceLevelResultsJsonPath = ESDWebServiceController.replaceDataExportMappingHooks(nodeBasePriceLevelJsonDataPathBath, nodeExportItemPageSize, basePriceLevelCurrentPageNumber, null, null, null, clpKeyBasePriceLevelValue);
                        // Item search limited to active, online inventory items, returning item
                        // columns and pricingJoin columns; later pages use searchMoreWithId with
                        // the cursor.
                        string basePriceLevelFriendlyRequestParamsFormat = ESDWebServiceController.replaceDataExportMappingHooks(@"==JSON-FUNC-EVAL==
                                CONCAT('
                                <soapenv:Envelope 
                                 xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" 
                                 xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""  
                                 xmlns:platformCore=""urn:core_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"" 
                                 xmlns:platformMsgs=""urn:messages_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com""
                                 xmlns:listAcct=""urn:accounting_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".lists.webservices.netsuite.com""
                                 xmlns:platformCommon=""urn:common_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"">
                                    <soapenv:Header>
                                        " + ESDWebServiceSettings.getWebServiceNetsuiteSOAPRequestCredentials() + @"
                                        <searchPreferences xmlns=""urn:messages_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"">
                                            <bodyFieldsOnly>false</bodyFieldsOnly>
                                            <pageSize>" + nodeExportItemPageSize + @"</pageSize>
                                        </searchPreferences>
                                    </soapenv:Header>
                                    <soapenv:Body>
                                    ',IF('{pageNumber}','==S','1',CONCAT('
                                        <search xsi:type='platformMsgs:SearchRequest'>
                                            <searchRecord xsi:type='listAcct:ItemSearchAdvanced'>
	                                            <criteria xsi:type='listAcct:ItemSearch'>
		                                            <basic xsi:type='platformCommon:ItemSearchBasic'>
			                                            <isInactive xsi:type='platformCore:SearchBooleanField'>
				                                            <searchValue xsi:type='xsd:boolean'>false</searchValue>
			                                            </isInactive>
			                                            <type operator='anyOf' xsi:type='platformCore:SearchEnumMultiSelectField'>
				                                            <searchValue xsi:type='xsd:string'>_inventoryItem</searchValue>
			                                            </type>
                                                        <isOnline xsi:type=""platformCore:SearchBooleanField"">
                                                            <searchValue>true</searchValue>
                                                        </isOnline>
		                                            </basic>
	                                            </criteria>
	                                            <columns xsi:type='listAcct:ItemSearchRow'>
	                                                <basic xsi:type='platformCommon:ItemSearchRowBasic'>
			                                            <itemId xsi:type='platformCore:SearchColumnStringField'>
			                                            </itemId>
			                                            <internalId xsi:type='platformCore:SearchColumnSelectField'>
			                                            </internalId>
                                                        <unitsType xsi:type=""platformCore:SearchColumnSelectField"">
                                                        </unitsType>
		                                            </basic>
		                                            <correlatedItemJoin xsi:type='platformCommon:ItemSearchRowBasic'/>
		                                            <pricingJoin xsi:type='platformCommon:PricingSearchRowBasic'>
			                                            <currency xsi:type='platformCore:SearchColumnSelectField'>
			                                            </currency>
			                                            <priceLevel xsi:type='platformCore:SearchColumnSelectField'>
			                                            </priceLevel>
			                                            <minimumQuantity xsi:type='platformCore:SearchColumnDoubleField'>
			                                            </minimumQuantity>
			                                            <saleUnit xsi:type='platformCore:SearchColumnSelectField'>
			                                            </saleUnit>
			                                            <unitPrice xsi:type='platformCore:SearchColumnDoubleField'>
			                                            </unitPrice>
		                                            </pricingJoin>
	                                            </columns>
                                            </searchRecord>
                                        </search>
                                    '),CONCAT('
                                            <searchMoreWithId xsi:type='platformMsgs:SearchRequest'>
                                                <searchId>{pageIdentifier}</searchId>
                                                <pageIndex>{pageNumber}</pageIndex>
                                            </searchMoreWithId>
                                    ')),'
                                    </soapenv:Body>
                                </soapenv:Envelope>
                                ')", nodeExportItemPageSize, basePriceLevelCurrentPageNumber, null, null, null, clpKeyBasePriceLevelValue);
                        string basePriceLevelFriendlyRequestCleanParamsFormat = ESDWebServiceController.replaceDataExportMappingHooks(nodeBasePriceLevelJsonDataPath, nodeExportItemPageSize, basePriceLevelCurrentPageNumber, null, null, null, clpKeyBasePriceLevelValue);

                        // Action header matches the body for the page.
                        string webServiceSOAPHTTPRequestHeaders = ESDWebServiceSettings.getWebServiceNetsuiteHeaders("search" + (basePriceLevelCurrentPageNumber == 1 ? "" : "MoreWithId"));

                        WebResultHTTPResponse webServiceResultStatus = WebRequestHTTP.getExportDataFromWebService(22, nodeBasePriceLevelCollection, nodeRequestTimeout, basePriceLevelFriendlyRequestParamsFormat, webServiceSOAPHTTPRequestHeaders, "", "POST", "XML", basePriceLevelCurrentPageNumber, null, out jsonDataDocumentsToken, out webServiceExportRequestParams);

                        if (webServiceResultStatus.resultStatus == 1 && jsonDataDocumentsToken != null)
                        {
                            int jsonDocumentCounter = 0;
                            foreach (JToken jsonDataDocumentToken in jsonDataDocumentsToken)
                            {
                                int recordCollectionCounter = -1;
                                foreach (string basePriceLevelSelectPath in WebRequestHTTP.getRecordSetPaths(basePriceLevelResultsJsonPath, webServiceExportRequestParams, basePriceLevelCurrentPageNumber))
                                {
                                    recordCollectionCounter++;
                                    IEnumerable<JToken> pageBasePriceLevels = jsonDataDocumentToken.SelectTokens(basePriceLevelSelectPath.Trim()); // Was having issues with HTML entities &quot; in the XML slipping to end of string without this

                                    foreach (JToken basePriceLevelJsonDataToken in pageBasePriceLevels)
                                    {
                                        // Yields the sale unit ID, or an empty string when it is
                                        // blank.
                                        string keySaleUnitID = UtilsDataParserWebServiceJSON.getRecordFieldValueString("IF(listAcct:pricingJoin.platformCommon:saleUnit.platformCore:searchValue.@internalId,'!=S','',listAcct:pricingJoin.platformCommon:saleUnit.platformCore:searchValue.@internalId,'')", basePriceLevelJsonDataToken, jsonDocumentCounter, recordCollectionCounter, basePriceLevelCurrentPageNumber);
                                        string keyProductID = UtilsDataParserWebServiceJSON.getRecordFieldValueString("listAcct:basic.platformCommon:internalId.platformCore:searchValue.@internalId", basePriceLevelJsonDataToken, jsonDocumentCounter, recordCollectionCounter, basePriceLevelCurrentPageNumber);
                                        // Unit price and minimum quantity read as 0 when absent.
                                        decimal productBasePriceLevelPrice = UtilsDataParserWebServiceJSON.getRecordFieldValueDecimal("listAcct:pricingJoin.platformCommon:unitPrice.platformCore:searchValue", basePriceLevelJsonDataToken, jsonDocumentCounter, 0, recordCollectionCounter, basePriceLevelCurrentPageNumber);
                                        decimal productBasePriceLevelQuantity = UtilsDataParserWebServiceJSON.getRecordFieldValueDecimal("listAcct:pricingJoin.platformCommon:minimumQuantity.platformCore:searchValue", basePriceLevelJsonDataToken, jsonDocumentCounter, 0, recordCollectionCounter, basePriceLevelCurrentPageNumber);
                                        // Level of the pricing row, compared upper-cased against
                                        // the contract skip set.
                                        string productBasePriceLevelID = UtilsDataParserWebServiceJSON.getRecordFieldValueString("listAcct:pricingJoin.platformCommon:priceLevel.platformCore:searchValue.@internalId", basePriceLevelJsonDataToken, jsonDocumentCounter, recordCollectionCounter, basePriceLevelCurrentPageNumber);
                                        string productUnitsType = UtilsDataParserWebServiceJSON.getRecordFieldValueString("listAcct:basic.platformCommon:unitsType.platformCore:searchValue.@internalId", basePriceLevelJsonDataToken, jsonDocumentCounter, recordCollectionCounter, basePriceLevelCurrentPageNumber);

                                        bool keepPriceLevelPrice = true;

                                        // Filter returned data
                                        if (productBasePriceLevelQuantity <= 0 || productBasePriceLevelQuantity == 1 || productBasePriceLevelPrice <= 0)
                                        {
                                            keepPriceLevelPrice = false;
                                            if (returnQuantityBreakPricingRecords)
                                            {
                                                jsonDocumentCounter++;
                                                continue; // Skip non-quantity break quantities
                                            }
                                        }

                                        // Contract rows are dropped unless the caller asks for
                                        // contract prices, as the account pipeline does.
                                        if (!returnContractPriceLevelPrices && skippedPriceLevelsIDs.Contains(productBasePriceLevelID.ToUpper()))
                                        {
                                            continue; // Skip contract price levels
                                        }

                                        // In unit mode a row with no minimum quantity counts as
                                        // the quantity-1 price.
                                        if (!returnQuantityBreakPricingRecords && productBasePriceLevelQuantity == 0)
                                        {
                                            productBasePriceLevelQuantity = 1; // Return base sellunit price level prices
                                        }

                                        // Requires a product ID, a known units type and a known
                                        // sale unit; other rows are skipped.
                                        if (!String.IsNullOrWhiteSpace(keyProductID) && sellUnitTypesBaseUnits.ContainsKey(productUnitsType.ToUpper()) && sellUnitRecords.ContainsKey(keySaleUnitID.ToUpper()))
                                        {
                                            // A zero price reaches here only in unit mode, because
                                            // break mode already dropped it. Contract levels never
                                            // borrow the default. Other levels take the product's
                                            // base price, which getProductsForPricing already
                                            // converted so it is not divided again. Products
                                            // without a positive base price are skipped.
                                            if (productBasePriceLevelPrice <= 0)
                                            {
                                                if (skippedPriceLevelsIDs.Contains(productBasePriceLevelID.ToUpper()))
                                                {
                                                    // Do not use default
                                                    continue;
                                                }
                                                else if (productsKeysWithBasePrices.ContainsKey(keyProductID.ToUpper()) && productsKeysWithBasePrices[keyProductID.ToUpper()].price > 0)
                                                {
                                                    // Use default
                                                    productBasePriceLevelPrice = productsKeysWithBasePrices[keyProductID.ToUpper()].price;
                                                }
                                                else
                                                {
                                                    // No default exists
                                                    jsonDocumentCounter++;
                                                    continue;
                                                }
                                            }
                                            else
                                            {
                                                // Converts to a per-base-unit price; a unit price of
                                                // 30 on a sale unit with conversionRate 6 gives 5. A
                                                // rate of 0 or less divides by 1.
                                                productBasePriceLevelPrice = (productBasePriceLevelPrice / (sellUnitRecords[keySaleUnitID.ToUpper()].baseQuantity > 0 ? sellUnitRecords[keySaleUnitID.ToUpper()].baseQuantity : 1));
                                            }

                                            // Break quantities are in sale units and are scaled to
                                            // base units, so a minimum of 2 on that sale unit
                                            // becomes 12. Quantity 1 is left alone so it still
                                            // marks the unit price.
                                            if (productBasePriceLevelQuantity > 0 && productBasePriceLevelQuantity != 1)
                                            {
                                                productBasePriceLevelQuantity = (productBasePriceLevelQuantity * (sellUnitRecords[keySaleUnitID.ToUpper()].baseQuantity > 0 ? sellUnitRecords[keySaleUnitID.ToUpper()].baseQuantity : 1));
                                            }

                                            // Add the price record
                                            ESDRecordPrice priceRecord = new ESDRecordPrice();

                                            // Records use the units type's base unit, since price
                                            // and quantity are now both in base units.
                                            priceRecord.keySellUnitID = sellUnitTypesBaseUnits[productUnitsType.ToUpper()];
                                            priceRecord.keyProductID = keyProductID;
                                            priceRecord.keyPriceLevelID = productBasePriceLevelID;
                                            priceRecord.price = productBasePriceLevelPrice;
                                            priceRecord.quantity = productBasePriceLevelQuantity;

                                            // A later row with the same (product, level, quantity)
                                            // replaces the earlier one in the map, while
                                            // priceRecords below keeps both.
                                            productPriceLevelPrices[new Tuple<string, string, decimal>(keyProductID.ToUpper(), productBasePriceLevelID.ToUpper(), productBasePriceLevelQuantity)] = priceRecord;
                                            // Only true breaks (quantity above 0 and not 1, with
                                            // the row kept) are listed per (product, level); the
                                            // account step uses these lists to expand level
                                            // overrides.
                                            if ((productBasePriceLevelQuantity != 1 && productBasePriceLevelQuantity > 0) && keepPriceLevelPrice)
                                            {
                                                List<ESDRecordPrice> quantityBreakPriceRecords;
                                                if (!productPriceLevelQuantityPrices.TryGetValue(new Tuple<string, string>(keyProductID.ToUpper(), productBasePriceLevelID.ToUpper()), out quantityBreakPriceRecords))
                                                {
                                                    quantityBreakPriceRecords = new List<ESDRecordPrice>();
                                                    productPriceLevelQuantityPrices[new Tuple<string, string>(keyProductID.ToUpper(), productBasePriceLevelID.ToUpper())] = quantityBreakPriceRecords;
                                                }

                                                quantityBreakPriceRecords.Add(priceRecord);
                                            }

                                            // Output selection: break mode returns rows whose
                                            // quantity is not 1, and unit mode only rows at
                                            // quantity 1. In unit mode, break rows still reach
                                            // both maps.
                                            if ((returnQuantityBreakPricingRecords && productBasePriceLevelQuantity != 1) || (!returnQuantityBreakPricingRecords && productBasePriceLevelQuantity == 1))
                                            {
                                                priceRecords.Add(priceRecord);

                                                int currentRecordCount;
                                                // Counts are keyed by the level ID as read, without
                                                // upper-casing, matching the log lookup below.
                                                if (priceRecordsCountByPriceLevelID.TryGetValue(productBasePriceLevelID, out currentRecordCount))
                                                {
                                                    priceRecordsCountByPriceLevelID[productBasePriceLevelID] = currentRecordCount + 1;
                                                }
                                                else
                                                {
                                                    priceRecordsCountByPriceLevelID[productBasePriceLevelID] = 1;
                                                }
                                            }
                                        }
                                        jsonDocumentCounter++;
                                    }
                                }

                                // Prepare end JSON data processing cursor for looping until all records ar e processed
                                clpKeyBasePriceLevelValue = UtilsDataParserWebServiceJSON.getRecordFieldValueString(UtilsDataParserWebServiceJSON.evaluateJSONExpression(ESDWebServiceController.replaceDataExportMappingHooks(nodeBasePriceLevelsJsonDataPathNext, nodeExportItemPageSize, basePriceLevelCurrentPageNumber, null, null, null, clpKeyBasePriceLevelValue), webServiceExportRequestParams, 0, 0, basePriceLevelCurrentPageNumber), jsonDataDocumentToken, jsonDocumentCounter, 0, basePriceLevelCurrentPageNumber);

                                if (!continueReadJsonDataProcessingStatus)
                                {
                                    continueReadJsonDataProcessingStatus = ESDWebServiceController.hasMorePagesOfRecords(jsonDocumentCounter, nodeExportItemPageSize, basePriceLevelFriendlyRequestCleanParamsFormat, webServiceExportRequestParams, basePriceLevelCurrentPageNumber, jsonDataDocumentsToken);
                                }
                            }
                            // Increment node page
                            basePriceLevelCurrentPageNumber++;
                        }
                        else
                        {
                            // Transport failure: status and message copied, and the flag left
                            // false ends the loop.
                            resultESDocument.resultStatus = webServiceResultStatus.resultStatus;
                            resultESDocument.message = webServiceResultStatus.message;
                            jsonExportItemProcessStatus = false;
                        }
                    }

                    // Unit mode only. Fills gaps with base prices so every non-contract listed
                    // level has a quantity-1 price for every product with a base price.
                    if (jsonExportItemProcessStatus && !returnQuantityBreakPricingRecords)
                    {
                        // Walks every listed level, including the synthetic base level that
                        // getPriceLevelESDocument places first; contract levels are skipped.
                        foreach (ESDRecordPriceLevel priceLevel in priceLevelsESDocument.dataRecords)
                        {
                            if (skippedPriceLevelsIDs.Contains(priceLevel.keyPriceLevelID.ToUpper()))
                            {
                                continue;
                            }

                            foreach (string productKey in productsKeysWithBasePrices.Keys)
                            {
                                // A product with no quantity-1 price on this level gets a copy of
                                // its base price, so a base price of 2 gives a record of 2 at
                                // quantity 1 on that level.
                                if (!productPriceLevelPrices.ContainsKey(new Tuple<string, string, decimal>(productKey.ToUpper(), priceLevel.keyPriceLevelID.ToUpper(), 1)))
                                {
                                    // Clone the base price and assign the new pricelevel it
                                    ESDRecordPrice cloneRecord = new ESDRecordPrice();
                                    cloneRecord.keySellUnitID = productsKeysWithBasePrices[productKey].keySellUnitID;
                                    cloneRecord.keyProductID = productKey;
                                    cloneRecord.keyPriceLevelID = priceLevel.keyPriceLevelID;
                                    cloneRecord.price = productsKeysWithBasePrices[productKey].price;
                                    cloneRecord.quantity = 1;

                                    // The clone also goes into the map, so the account step sees
                                    // it like any fetched price.
                                    productPriceLevelPrices[new Tuple<string, string, decimal>(productKey, cloneRecord.keyPriceLevelID.ToUpper(), 1)] = cloneRecord;

                                    if (!returnQuantityBreakPricingRecords)
                                    {
                                        priceRecords.Add(cloneRecord);

                                        // Adjust counter for common pricing storage at bottom
                                        int currentRecordCount;
                                        if (priceRecordsCountByPriceLevelID.TryGetValue(cloneRecord.keyPriceLevelID, out currentRecordCount))
                                        {
                                            priceRecordsCountByPriceLevelID[cloneRecord.keyPriceLevelID] = currentRecordCount + 1;
                                        }
                                        else
                                        {
                                            priceRecordsCountByPriceLevelID[cloneRecord.keyPriceLevelID] = 1;
                                        }
                                    }
                                }
                            }
                        }

                        // Always add base price level after clonePriceLevel function so it always comes last. Order here is to determine which prices override in the event of a duplicate quantities between default and price level prices
                        foreach (string productKey in productsKeysWithBasePrices.Keys)
                        {
                            // Each product gets a record on KEY_PRICE_LEVEL_ID_BASE at quantity 1
                            // carrying its base price per base unit.
                            ESDRecordPrice basePrice = new ESDRecordPrice();
                            basePrice.keySellUnitID = productsKeysWithBasePrices[productKey].keySellUnitID;
                            basePrice.keyProductID = productKey;
                            basePrice.keyPriceLevelID = ESDWebServiceController.KEY_PRICE_LEVEL_ID_BASE;
                            basePrice.price = productsKeysWithBasePrices[productKey].price;
                            basePrice.quantity = 1;

                            priceRecords.Add(basePrice);

                            int currentRecordCount;
                            if (priceRecordsCountByPriceLevelID.TryGetValue(basePrice.keyPriceLevelID, out currentRecordCount))
                            {
                                priceRecordsCountByPriceLevelID[basePrice.keyPriceLevelID] = currentRecordCount + 1;
                            }
                            else
                            {
                                priceRecordsCountByPriceLevelID[basePrice.keyPriceLevelID] = 1;
                            }
                        }
                    }

                    // Logs per-level counts for every listed level; a level with no output records
                    // logs 0.
                    foreach (ESDRecordPriceLevel priceLevel in priceLevelsESDocument.dataRecords)
                    {
                        int recordCount = 0;
                        priceRecordsCountByPriceLevelID.TryGetValue(priceLevel.keyPriceLevelID, out recordCount);
                        ESDWebServiceConstants.outputConsoleMessage(22, 5, "Price level '" + priceLevel.label + "' price records count: " + recordCount);
                    }

                    // Records and configs are attached only when every page succeeded; otherwise
                    // the document keeps the empty array and the copied status.
                    if (jsonExportItemProcessStatus)
                    {
                        resultESDocument.message = ESDWebServiceConstants.getESDocumentMessage(22, 1);
                        resultESDocument.resultStatus = 1;
                        resultESDocument.dataRecords = priceRecords.ToArray();
                        resultESDocument.totalDataRecords = priceRecords.Count;
                        resultESDocument.configs = eSDocumentConfigs;
                    }
                }
                else
                {
                    resultESDocument.message = ESDWebServiceConstants.getESDocumentMessage(22, 9);
                    resultESDocument.resultStatus = 9;
                }
            }
            catch (Exception)
            {
                resultESDocument.message = ESDWebServiceConstants.getESDocumentMessage(22, 10);
                resultESDocument.resultStatus = 10;
            }

            ESDWebServiceConstants.outputConsoleMessage(22, 2, resultESDocument.message);

            return resultESDocument;
        }
        // Misc ESD
        public Message getWebserviceStatus()
        {
            // Returns status 1 when the request passes checkRequestCredentials and 9 otherwise,
            // without contacting NetSuite, so a caller can test its Authorization header.
            ESDWebServiceConstants.outputConsoleMessage(37, 1, "");

            ESDocument apiStatusESDocument = new ESDocument(3, ESDWebServiceConstants.getESDocumentMessage(37, 3));

            try
            {
                // Not forced, so this returns 1 whenever settings do not require authentication.
                if (ESDWebServiceController.checkRequestCredentials(false))
                {
                    apiStatusESDocument.message = ESDWebServiceConstants.getESDocumentMessage(37, 1);
                    apiStatusESDocument.resultStatus = 1;
                }
                else
                {
                    apiStatusESDocument.message = ESDWebServiceConstants.getESDocumentMessage(37, 9);
                    apiStatusESDocument.resultStatus = 9;
                }
            }
            catch (Exception)
            {
                apiStatusESDocument.message = ESDWebServiceConstants.getESDocumentMessage(37, 10);
                apiStatusESDocument.resultStatus = 10;
            }

            ESDWebServiceConstants.outputConsoleMessage(37, 2, apiStatusESDocument.message);

            return serializeESDocument(apiStatusESDocument);
        }
        // PriceLevel ESD - Price Levels
        private ESDocumentPriceLevel getPriceLevelESDocument(string contractPriceLevelsMatcherRegex, bool returnContractPriceLevels)
        {
            // Returns the synthetic base level followed by active price levels, paging 1000
            // records at a time. With returnContractPriceLevels false, levels whose label matches
            // the contract regex are left out; a blank regex keeps all of them.
            ESDWebServiceConstants.outputConsoleMessage(21, 1, "");

            Dictionary<string, string> eSDocumentConfigs = new Dictionary<string, string>();
            // Placeholder status 3; success, failure and exceptions overwrite it.
            ESDocumentPriceLevel priceLevelESDocument = new ESDocumentPriceLevel(3, ESDWebServiceConstants.getESDocumentMessage(21, 3), new ESDRecordPriceLevel[0], eSDocumentConfigs);

            List<ESDRecordPriceLevel> priceLevels = new List<ESDRecordPriceLevel>();

            string nodePriceLevelCollection = ESDWebServiceSettings.WEB_SERVICE_NETSUITE_URL_DOMAIN;

            int nodeRequestTimeout = 60;
            // NetSuite SuiteTalk (SOAP - XML) requests have these ugly paths embedded in them instead of our standard XML/JSON root element
            string nodePriceLevelJsonDataPathBath = "==JSON-FUNC-EVAL==REPLACE('soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:recordList.platformCore:record --UNION-- soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:recordList.platformCore:record[*]','searchResponse',IF('{pageNumber}','==S','1','searchResponse','searchMoreWithIdResponse'))";
            string nodePriceLevelJsonDataPath = "==JSON-FUNC-EVAL==REPLACE('soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:recordList.platformCore:record','searchResponse',IF('{pageNumber}','==S','1','searchResponse','searchMoreWithIdResponse'))";

            string nodePriceLevelsJsonDataPathNext = "==JSON-FUNC-EVAL==REPLACE('soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:searchId','searchResponse',IF('{pageNumber}','==S','1','searchResponse','searchMoreWithIdResponse'))";
            string clpKeyProductsItemValue = "";
            bool jsonExportItemProcessStatus = true;
            int nodeExportItemPageSize = 1000;
            JObject webServiceExportRequestParams = null;

            // Added before any request, so it is listed first. It reaches the output only on
            // success, because dataRecords are set only then.
            ESDRecordPriceLevel basePriceLevel = new ESDRecordPriceLevel();
            basePriceLevel.keyPriceLevelID = KEY_PRICE_LEVEL_ID_BASE;
            basePriceLevel.label = PRICE_LEVEL_LABEL_BASE;
            priceLevels.Add(basePriceLevel);

            try
            {
                if (ESDWebServiceController.checkRequestCredentials(false))
                {
                    bool continueReadJsonDataProcessingStatus = true;
                    int itemCurrentPageNumber = 1;

                    while (continueReadJsonDataProcessingStatus)
                    {
                        continueReadJsonDataProcessingStatus = false;

                        // Profile Results
                        List<JToken> jsonDataDocumentsToken = new List<JToken>();

                        // Resolved per page because the response element name depends on
                        // {pageNumber}.
                        string productItemResultsJsonPath = ESDWebServiceController.replaceDataExportMappingHooks(nodePriceLevelJsonDataPathBath, nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProductsItemValue);
                        // Price level search restricted to isInactive false; later pages use
                        // searchMoreWithId with the cursor.
                        string productItemFriendlyRequestParamsFormat = ESDWebServiceController.replaceDataExportMappingHooks(@"==JSON-FUNC-EVAL==
                                CONCAT('
                                <soapenv:Envelope 
                                 xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" 
                                 xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""  
                                 xmlns:platformCore=""urn:core_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"" 
                                 xmlns:platformMsgs=""urn:messages_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com""
                                 xmlns:listAcct=""urn:accounting_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".lists.webservices.netsuite.com""
                                 xmlns:platformCommon=""urn:common_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"">
                                    <soapenv:Header>
                                        " + ESDWebServiceSettings.getWebServiceNetsuiteSOAPRequestCredentials() + @"
                                        <searchPreferences xmlns=""urn:messages_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"">
                                            <bodyFieldsOnly>false</bodyFieldsOnly>
                                            <pageSize>" + nodeExportItemPageSize + @"</pageSize>
                                        </searchPreferences>
                                    </soapenv:Header>
                                    <soapenv:Body>
                                    ',IF('{pageNumber}','==S','1',CONCAT('
                                        <platformMsgs:search xmlns:platformCommon=""urn:common_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"" xmlns=""urn:core_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"" xmlns:platformMsgs=""urn:messages_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:listAcct=""urn:accounting_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".lists.webservices.netsuite.com"">
                                            <platformMsgs:searchRecord xsi:type = ""platformCommon:PriceLevelSearchBasic"">
                                                <platformCommon:isInactive>
                                                    <searchValue>false</searchValue>
                                                </platformCommon:isInactive>
                                            </platformMsgs:searchRecord>
                                        </platformMsgs:search>
                                    '),CONCAT('
                                            <searchMoreWithId xsi:type='platformMsgs:SearchRequest'>
                                                <searchId>{pageIdentifier}</searchId>
                                                <pageIndex>{pageNumber}</pageIndex>
                                            </searchMoreWithId>
                                    ')),'
                                    </soapenv:Body>
                                </soapenv:Envelope>
                                ')", nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProductsItemValue);
                        string productItemFriendlyRequestCleanParamsFormat = ESDWebServiceController.replaceDataExportMappingHooks(nodePriceLevelJsonDataPath, nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProductsItemValue);

                        string webServiceSOAPHTTPRequestHeaders = ESDWebServiceSettings.getWebServiceNetsuiteHeaders("search" + (itemCurrentPageNumber == 1 ? "" : "MoreWithId"));

                        WebResultHTTPResponse webServiceResultStatus = WebRequestHTTP.getExportDataFromWebService(21, nodePriceLevelCollection, nodeRequestTimeout, productItemFriendlyRequestParamsFormat, webServiceSOAPHTTPRequestHeaders, "", "POST", "XML", itemCurrentPageNumber, null, out jsonDataDocumentsToken, out webServiceExportRequestParams);
                        
                        if (webServiceResultStatus.resultStatus == 1 && jsonDataDocumentsToken != null)
                        {
                            int jsonDocumentCounter = 0;
                            foreach (JToken jsonDataDocumentToken in jsonDataDocumentsToken)
                            {
                                int recordCollectionCounter = -1;
                                foreach (string productItemSelectPath in WebRequestHTTP.getRecordSetPaths(productItemResultsJsonPath, webServiceExportRequestParams, itemCurrentPageNumber))
                                {
                                    recordCollectionCounter++;
                                    IEnumerable<JToken> pageProductsItems = jsonDataDocumentToken.SelectTokens(productItemSelectPath.Trim()); // Was having issues with HTML entities &quot; in the XML slipping to end of string without this

                                    foreach (JToken productItemJsonDataToken in pageProductsItems)
                                    {
                                        ESDRecordPriceLevel priceLevel = new ESDRecordPriceLevel();

                                        // Internal ID and name of one price level; the name is
                                        // what the contract regex is matched against.
                                        priceLevel.keyPriceLevelID = UtilsDataParserWebServiceJSON.getRecordFieldValueString("@internalId", productItemJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);
                                        priceLevel.label = UtilsDataParserWebServiceJSON.getRecordFieldValueString("listAcct:name", productItemJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);

                                        // Filter returned data - don't return the price level if selected contractPriceLevel filter returns 'false'
                                        if (!String.IsNullOrWhiteSpace(priceLevel.keyPriceLevelID) && (returnContractPriceLevels || (!returnContractPriceLevels && (String.IsNullOrWhiteSpace(contractPriceLevelsMatcherRegex) || !ESDWebServiceController.matchesContractPriceLevel(priceLevel.label, contractPriceLevelsMatcherRegex)))))
                                        {
                                            priceLevels.Add(priceLevel);
                                        }
                                        jsonDocumentCounter++;
                                    }
                                }

                                // Prepare end JSON data processing cursor for looping until all records are processed
                                clpKeyProductsItemValue = UtilsDataParserWebServiceJSON.getRecordFieldValueString(UtilsDataParserWebServiceJSON.evaluateJSONExpression(ESDWebServiceController.replaceDataExportMappingHooks(nodePriceLevelsJsonDataPathNext, nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProductsItemValue), webServiceExportRequestParams, 0, 0, itemCurrentPageNumber), jsonDataDocumentToken, jsonDocumentCounter, 0, itemCurrentPageNumber);

                                if (!continueReadJsonDataProcessingStatus)
                                {
                                    continueReadJsonDataProcessingStatus = ESDWebServiceController.hasMorePagesOfRecords(jsonDocumentCounter, nodeExportItemPageSize, productItemFriendlyRequestCleanParamsFormat, webServiceExportRequestParams, itemCurrentPageNumber, jsonDataDocumentsToken);
                                }
                            }
                            itemCurrentPageNumber++;
                        }
                        else
                        {
                            priceLevelESDocument.resultStatus = webServiceResultStatus.resultStatus;
                            priceLevelESDocument.message = webServiceResultStatus.message;
                            // Transport failure ends the loop and leaves the placeholder records
                            // unset.
                            jsonExportItemProcessStatus = false;
                        }
                    }

                    if (jsonExportItemProcessStatus)
                    {
                        // Field list and records attached only after paging completed.
                        eSDocumentConfigs.Add("dataFields", "keyPriceLevelID,label");
                        priceLevelESDocument.dataRecords = priceLevels.ToArray();
                        priceLevelESDocument.totalDataRecords = priceLevels.Count;
                        priceLevelESDocument.message = ESDWebServiceConstants.getESDocumentMessage(21, 1);
                        priceLevelESDocument.resultStatus = 1;
                    }
                }
                else
                {
                    priceLevelESDocument.message = ESDWebServiceConstants.getESDocumentMessage(21, 9);
                    priceLevelESDocument.resultStatus = 9;
                }
            }
            catch (Exception)
            {
                priceLevelESDocument.message = ESDWebServiceConstants.getESDocumentMessage(21, 10);
                priceLevelESDocument.resultStatus = 10;
            }

            ESDWebServiceConstants.outputConsoleMessage(21, 2, priceLevelESDocument.message);

            return priceLevelESDocument;
        }
        // Categories ESD - Categories
        private ESDocument getCategoryRecords(out List<ESDRecordCategory> categoryRecords)
        {
            // Pages through active classification records and returns them as categories. Full
            // names are hierarchical with " : " between levels, so each category's parent is found
            // by cutting its full name at the last separator and, after paging, matching that
            // against the other categories' full names.
            ESDocument resultESDocument = new ESDocument(1, "");

            ESDWebServiceConstants.outputConsoleMessage(33, 1, "");

            Dictionary<string, string> eSDocumentConfigs = new Dictionary<string, string>();
            List<ESDRecordStockQuantity> stockItems = new List<ESDRecordStockQuantity>();
            string nodeCategoryItemCollection = ESDWebServiceSettings.WEB_SERVICE_NETSUITE_URL_DOMAIN;

            int nodeRequestTimeout = 60;
            // NetSuite SuiteTalk (SOAP - XML) requests have these ugly paths embedded in them instead of our standard XML/JSON root element
            string nodeCategoryItemJsonDataPathBath = "==JSON-FUNC-EVAL==REPLACE('soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:searchRowList.platformCore:searchRow --UNION-- soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:searchRowList.platformCore:searchRow[*]','searchResponse',IF('{pageNumber}','==S','1','searchResponse','searchMoreWithIdResponse'))";
            string nodeCategoryItemJsonDataPath = "==JSON-FUNC-EVAL==REPLACE('soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:searchRowList.platformCore:searchRow','searchResponse',IF('{pageNumber}','==S','1','searchResponse','searchMoreWithIdResponse'))";

            string nodeCategoriesItemJsonDataPathNext = "==JSON-FUNC-EVAL==REPLACE('soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:searchId','searchResponse',IF('{pageNumber}','==S','1','searchResponse','searchMoreWithIdResponse'))";

            string clpKeyProductsItemValue = "";
            bool jsonExportItemProcessStatus = true;
            int nodeExportItemPageSize = 1000;

            // Out list created before the try, so callers get an empty list on failure.
            categoryRecords = new List<ESDRecordCategory>();
            Dictionary<string, ESDRecordCategory> mapCategoryKeysToCategoryRecords = new Dictionary<string, ESDRecordCategory>();
            JObject webServiceExportRequestParams = null;
            // Separator between hierarchy levels in full classification names.
            String categoryEntryPseudoSeparator = " : ";

            try
            {
                if (ESDWebServiceController.checkRequestCredentials(false))
                {
                    bool continueReadJsonDataProcessingStatus = true;
                    int itemCurrentPageNumber = 1;

                    while (continueReadJsonDataProcessingStatus)
                    {
                        continueReadJsonDataProcessingStatus = false;

                        List<JToken> jsonDataDocumentsToken = new List<JToken>();

                        string productItemResultsJsonPath = ESDWebServiceController.replaceDataExportMappingHooks(nodeCategoryItemJsonDataPathBath, nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProductsItemValue);
                        // Classification search restricted to isInactive false, returning
                        // internalId, externalId, name and nameNoHierarchy columns.
                        string productItemFriendlyRequestParamsFormat = ESDWebServiceController.replaceDataExportMappingHooks(@"==JSON-FUNC-EVAL==
                                CONCAT('
                                <soapenv:Envelope 
                                 xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" 
                                 xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""  
                                 xmlns:platformCore=""urn:core_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"" 
                                 xmlns:platformMsgs=""urn:messages_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com""
                                 xmlns:listAcct=""urn:accounting_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".lists.webservices.netsuite.com""
                                 xmlns:platformCommon=""urn:common_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"">
                                    <soapenv:Header>
                                        " + ESDWebServiceSettings.getWebServiceNetsuiteSOAPRequestCredentials() + @"
                                        <searchPreferences xmlns=""urn:messages_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"">
                                            <bodyFieldsOnly>false</bodyFieldsOnly>
                                            <pageSize>" + nodeExportItemPageSize + @"</pageSize>
                                        </searchPreferences>
                                    </soapenv:Header>
                                    <soapenv:Body>
                                    ',IF('{pageNumber}','==S','1',CONCAT('
                                        <search xsi:type='platformMsgs:SearchRequest'>
                                            <searchRecord xsi:type=""listAcct:ClassificationSearchAdvanced"">
                                                <criteria xsi:type=""listAcct:ClassificationSearch"">
                                                    <basic xsi:type=""platformCommon:ClassificationSearchBasic"">
						                                <platformCommon:isInactive  xsi:type=""platformCore:SearchBooleanField"">
						                                <searchValue >false</searchValue>
                                                        </platformCommon:isInactive>
                                                    </basic>
                                                </criteria>
                                                <columns xsi:type=""listAcct:ClassificationSearchRow"">
                                                    <basic xsi:type=""platformCommon:ClassificationSearchRowBasic"">
                                                        <internalId xsi:type=""platformCore:SearchColumnSelectField""></internalId>
                                                        <externalId xsi:type=""platformCore:SearchColumnSelectField""></externalId>
                                                        <name xsi:type=""platformCore:SearchColumnStringField""></name>
                                                        <nameNoHierarchy xsi:type=""platformCore:SearchColumnStringField""></nameNoHierarchy>
                                                    </basic>
                                                </columns>
                                            </searchRecord>
                                        </search>
                                    '),CONCAT('
                                            <searchMoreWithId xsi:type='platformMsgs:SearchRequest'>
                                                <searchId>{pageIdentifier}</searchId>
                                                <pageIndex>{pageNumber}</pageIndex>
                                            </searchMoreWithId>
                                    ')),'
                                    </soapenv:Body>
                                </soapenv:Envelope>
                                ')", nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProductsItemValue);
                        string productItemFriendlyRequestCleanParamsFormat = ESDWebServiceController.replaceDataExportMappingHooks(nodeCategoryItemJsonDataPath, nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProductsItemValue);

                        string webServiceSOAPHTTPRequestHeaders = ESDWebServiceSettings.getWebServiceNetsuiteHeaders("search" + (itemCurrentPageNumber == 1 ? "" : "MoreWithId"));

                        WebResultHTTPResponse webServiceResultStatus = WebRequestHTTP.getExportDataFromWebService(33, nodeCategoryItemCollection, nodeRequestTimeout, productItemFriendlyRequestParamsFormat, webServiceSOAPHTTPRequestHeaders, "", "POST", "XML", itemCurrentPageNumber, null, out jsonDataDocumentsToken, out webServiceExportRequestParams);
                        
                        if (webServiceResultStatus.resultStatus == 1 && jsonDataDocumentsToken != null)
                        {
                            int jsonDocumentCounter = 0;
                            foreach (JToken jsonDataDocumentToken in jsonDataDocumentsToken)
                            {
                                int recordCollectionCounter = -1;
                                foreach (string productItemSelectPath in WebRequestHTTP.getRecordSetPaths(productItemResultsJsonPath, webServiceExportRequestParams, itemCurrentPageNumber))
                                {
                                    recordCollectionCounter++;
                                    IEnumerable<JToken> pageProductsItems = jsonDataDocumentToken.SelectTokens(productItemSelectPath.Trim()); // Was having issues with HTML entities &quot; in the XML slipping to end of string without this

                                    foreach (JToken categoryItemJsonDataToken in pageProductsItems)
                                    {
                                        // Rows without an internal ID are skipped.
                                        string keyCategory = UtilsDataParserWebServiceJSON.getRecordFieldValueString("listAcct:basic.platformCommon:internalId.platformCore:searchValue.@internalId", categoryItemJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);

                                        if (!String.IsNullOrWhiteSpace(keyCategory))
                                        {
                                            ESDRecordCategory category = new ESDRecordCategory();

                                            category.keyCategoryID = keyCategory;
                                            // The category code is the external ID when its
                                            // trimmed value is non-empty, otherwise the internal
                                            // ID.
                                            category.categoryCode = UtilsDataParserWebServiceJSON.getRecordFieldValueString("IF(TRIM(listAcct:basic.platformCommon:externalId.platformCore:searchValue.@externalId),'==S','',listAcct:basic.platformCommon:internalId.platformCore:searchValue.@internalId,listAcct:basic.platformCommon:externalId.platformCore:searchValue.@externalId)", categoryItemJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);
                                            // The display name holds only the last hierarchy
                                            // level.
                                            category.name = UtilsDataParserWebServiceJSON.getRecordFieldValueString("listAcct:basic.platformCommon:nameNoHierarchy.platformCore:searchValue", categoryItemJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);
                                            // Meta title from the full name: " : " becomes "-",
                                            // "&" becomes "and", and "?" and spaces become "-".
                                            // For example, "Tools : Hand & Power" becomes
                                            // "Tools-Hand-and-Power".
                                            category.metaTitle = UtilsDataParserWebServiceJSON.getRecordFieldValueString("REPLACE(REPLACE(REPLACE(REPLACE(listAcct:basic.platformCommon:name.platformCore:searchValue,' : ','-'),'&','and'),'?','-'),' ','-')", categoryItemJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);
                                            string nameValue = UtilsDataParserWebServiceJSON.getRecordFieldValueString("listAcct:basic.platformCommon:name.platformCore:searchValue", categoryItemJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);

                                            categoryRecords.Add(category);
                                            // Indexed by upper-cased full name for the parent
                                            // lookup; a later category with the same full name
                                            // replaces the earlier entry.
                                            mapCategoryKeysToCategoryRecords[nameValue.ToUpper()] = category;

                                            if (!String.IsNullOrEmpty(nameValue) && nameValue.Contains(categoryEntryPseudoSeparator))
                                            {
                                                // Temporarily holds the parent's full name,
                                                // upper-cased; "Tools : Hand : Saws" gives "TOOLS :
                                                // HAND".
                                                category.keyCategoryParentID = nameValue.Substring(0, nameValue.LastIndexOf(categoryEntryPseudoSeparator)).ToUpper();
                                            }
                                        }
                                        jsonDocumentCounter++;
                                    }
                                }

                                // Prepare end JSON data processing cursor for looping until all records are processed
                                clpKeyProductsItemValue = UtilsDataParserWebServiceJSON.getRecordFieldValueString(UtilsDataParserWebServiceJSON.evaluateJSONExpression(ESDWebServiceController.replaceDataExportMappingHooks(nodeCategoriesItemJsonDataPathNext, nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProductsItemValue), webServiceExportRequestParams, 0, 0, itemCurrentPageNumber), jsonDataDocumentToken, jsonDocumentCounter, 0, itemCurrentPageNumber);

                                if (!continueReadJsonDataProcessingStatus)
                                {
                                    continueReadJsonDataProcessingStatus = ESDWebServiceController.hasMorePagesOfRecords(jsonDocumentCounter, nodeExportItemPageSize, productItemFriendlyRequestCleanParamsFormat, webServiceExportRequestParams, itemCurrentPageNumber, jsonDataDocumentsToken);
                                }
                            }
                            itemCurrentPageNumber++;
                        }
                        else
                        {
                            resultESDocument.resultStatus = webServiceResultStatus.resultStatus;
                            resultESDocument.message = webServiceResultStatus.message;
                            jsonExportItemProcessStatus = false;
                        }
                    }

                    if (jsonExportItemProcessStatus)
                    {
                        // Replaces each parent name with the parent's internal ID. Categories
                        // whose name has no separator, or whose parent was not returned, end up
                        // with no parent.
                        foreach (ESDRecordCategory categoryRecord in categoryRecords)
                        {
                            ESDRecordCategory parentCategoryRecord;
                            if (categoryRecord.keyCategoryParentID != null && mapCategoryKeysToCategoryRecords.TryGetValue(categoryRecord.keyCategoryParentID.ToUpper(), out parentCategoryRecord))
                            {
                                categoryRecord.keyCategoryParentID = parentCategoryRecord.keyCategoryID;
                            }
                            else
                            {
                                categoryRecord.keyCategoryParentID = null;
                            }
                        }

                        // Success is reported only after the parent resolution pass.
                        resultESDocument.message = ESDWebServiceConstants.getESDocumentMessage(33, 1);
                        resultESDocument.resultStatus = 1;
                    }
                }
                else
                {
                    resultESDocument.message = ESDWebServiceConstants.getESDocumentMessage(33, 9);
                    resultESDocument.resultStatus = 9;
                }
            }
            catch (Exception)
            {
                resultESDocument.message = ESDWebServiceConstants.getESDocumentMessage(33, 10);
                resultESDocument.resultStatus = 10;
            }

            ESDWebServiceConstants.outputConsoleMessage(33, 2, resultESDocument.message);

            return resultESDocument;
        }
        // Categories ESD - Category products
        private ESDocument getCategoryProductRecords(out Dictionary<string, List<string>> categoryProducts)
        {
            // Pages through active items, reading internalId and class, and maps each upper-cased
            // class ID to the IDs of its items. Items without a class are skipped, and this search
            // does not filter on isOnline.
            ESDocument resultESDocument = new ESDocument(1, "");

            ESDWebServiceConstants.outputConsoleMessage(33, 1, "");

            Dictionary<string, string> eSDocumentConfigs = new Dictionary<string, string>();
            List<ESDRecordStockQuantity> stockItems = new List<ESDRecordStockQuantity>();
            string nodeProductCategoryItemCollection = ESDWebServiceSettings.WEB_SERVICE_NETSUITE_URL_DOMAIN;

            int nodeRequestTimeout = 60;
            // NetSuite SuiteTalk (SOAP - XML) requests have these ugly paths embedded in them instead of our standard XML/JSON root element
            string nodeProductCategoryItemJsonDataPathBath = "==JSON-FUNC-EVAL==REPLACE('soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:searchRowList.platformCore:searchRow --UNION-- soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:searchRowList.platformCore:searchRow[*]','searchResponse',IF('{pageNumber}','==S','1','searchResponse','searchMoreWithIdResponse'))";
            string nodeProductCategoryItemJsonDataPath = "==JSON-FUNC-EVAL==REPLACE('soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:searchRowList.platformCore:searchRow','searchResponse',IF('{pageNumber}','==S','1','searchResponse','searchMoreWithIdResponse'))";

            string nodeProductCategoriesItemJsonDataPathNext = "==JSON-FUNC-EVAL==REPLACE('soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:searchId','searchResponse',IF('{pageNumber}','==S','1','searchResponse','searchMoreWithIdResponse'))";

            string clpKeyProductsItemValue = "";
            bool jsonExportItemProcessStatus = true;
            int nodeExportItemPageSize = 1000;
            // Out map created before the try, so callers get an empty map on failure.
            categoryProducts = new Dictionary<string, List<string>>();
            JObject webServiceExportRequestParams = null;

            try
            {
                if (ESDWebServiceController.checkRequestCredentials(false))
                {
                    bool continueReadJsonDataProcessingStatus = true;
                    int itemCurrentPageNumber = 1;

                    while (continueReadJsonDataProcessingStatus)
                    {
                        continueReadJsonDataProcessingStatus = false;

                        List<JToken> jsonDataDocumentsToken = new List<JToken>();

                        string productItemResultsJsonPath = ESDWebServiceController.replaceDataExportMappingHooks(nodeProductCategoryItemJsonDataPathBath, nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProductsItemValue);
                        // Item search restricted to isInactive false, returning only the
                        // internalId and class columns.
                        string productItemFriendlyRequestParamsFormat = ESDWebServiceController.replaceDataExportMappingHooks(@"==JSON-FUNC-EVAL==
                                CONCAT('
                                <soapenv:Envelope 
                                 xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" 
                                 xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""  
                                 xmlns:platformCore=""urn:core_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"" 
                                 xmlns:platformMsgs=""urn:messages_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com""
                                 xmlns:listAcct=""urn:accounting_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".lists.webservices.netsuite.com""
                                 xmlns:platformCommon=""urn:common_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"">
                                    <soapenv:Header>
                                        " + ESDWebServiceSettings.getWebServiceNetsuiteSOAPRequestCredentials() + @"
                                        <searchPreferences xmlns=""urn:messages_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"">
                                            <bodyFieldsOnly>false</bodyFieldsOnly>
                                            <pageSize>" + nodeExportItemPageSize + @"</pageSize>
                                        </searchPreferences>
                                    </soapenv:Header>
                                    <soapenv:Body>
                                    ',IF('{pageNumber}','==S','1',CONCAT('
                                        <search xsi:type='platformMsgs:SearchRequest'>
                                            <searchRecord xsi:type=""listAcct:ItemSearchAdvanced"">
                                                <criteria xsi:type=""listAcct:ItemSearch"">
                                                    <basic xsi:type=""platformCommon:ItemSearchBasic"">
                                                        <platformCommon:isInactive xsi:type=""platformCore:SearchBooleanField"">
                                                            <searchValue>false</searchValue>
                                                        </platformCommon:isInactive>
                                                    </basic>
                                                </criteria>
                                                <columns xsi:type=""listAcct:ItemSearchRow"">
                                                    <basic xsi:type=""platformCommon:ItemSearchRowBasic"">
                                                        <internalId xsi:type=""platformCore:SearchColumnSelectField""></internalId>
                                                        <class xsi:type=""platformCore:SearchColumnSelectField""></class>
                                                    </basic>
                                                </columns>
                                            </searchRecord>
                                        </search>
                                    '),CONCAT('
                                            <searchMoreWithId xsi:type='platformMsgs:SearchRequest'>
                                                <searchId>{pageIdentifier}</searchId>
                                                <pageIndex>{pageNumber}</pageIndex>
                                            </searchMoreWithId>
                                    ')),'
                                    </soapenv:Body>
                                </soapenv:Envelope>
                                ')", nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProductsItemValue);
                        string productItemFriendlyRequestCleanParamsFormat = ESDWebServiceController.replaceDataExportMappingHooks(nodeProductCategoryItemJsonDataPath, nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProductsItemValue);

                        string webServiceSOAPHTTPRequestHeaders = ESDWebServiceSettings.getWebServiceNetsuiteHeaders("search" + (itemCurrentPageNumber == 1 ? "" : "MoreWithId"));

                        WebResultHTTPResponse webServiceResultStatus = WebRequestHTTP.getExportDataFromWebService(33, nodeProductCategoryItemCollection, nodeRequestTimeout, productItemFriendlyRequestParamsFormat, webServiceSOAPHTTPRequestHeaders, "", "POST", "XML", itemCurrentPageNumber, null, out jsonDataDocumentsToken, out webServiceExportRequestParams);

                        if (webServiceResultStatus.resultStatus == 1 && jsonDataDocumentsToken != null)
                        {
                            int jsonDocumentCounter = 0;
                            foreach (JToken jsonDataDocumentToken in jsonDataDocumentsToken)
                            {
                                int recordCollectionCounter = -1;
                                foreach (string productItemSelectPath in WebRequestHTTP.getRecordSetPaths(productItemResultsJsonPath, webServiceExportRequestParams, itemCurrentPageNumber))
                                {
                                    recordCollectionCounter++;
                                    IEnumerable<JToken> pageProductsItems = jsonDataDocumentToken.SelectTokens(productItemSelectPath.Trim()); // Was having issues with HTML entities &quot; in the XML slipping to end of string without this

                                    foreach (JToken productItemJsonDataToken in pageProductsItems)
                                    {
                                        // Class internal ID of the item, which getCategories
                                        // matches against category keys.
                                        string keyCategory = UtilsDataParserWebServiceJSON.getRecordFieldValueString("listAcct:basic.platformCommon:class.platformCore:searchValue.@internalId", productItemJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);
                                        string keyProduct = UtilsDataParserWebServiceJSON.getRecordFieldValueString("listAcct:basic.platformCommon:internalId.platformCore:searchValue.@internalId", productItemJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);

                                        if (!String.IsNullOrWhiteSpace(keyCategory) && !String.IsNullOrWhiteSpace(keyProduct))
                                        {
                                            List<string> categoryProductIDs;
                                            // A list is created the first time a class is seen.
                                            if (!categoryProducts.TryGetValue(keyCategory.ToUpper(), out categoryProductIDs))
                                            {
                                                categoryProductIDs = new List<string>();
                                                categoryProducts[keyCategory.ToUpper()] = categoryProductIDs;
                                            }

                                            // An item appears once per row returned for it.
                                            categoryProductIDs.Add(keyProduct);
                                        }
                                        jsonDocumentCounter++;
                                    }
                                }

                                // Prepare end JSON data processing cursor for looping until all records are processed
                                clpKeyProductsItemValue = UtilsDataParserWebServiceJSON.getRecordFieldValueString(UtilsDataParserWebServiceJSON.evaluateJSONExpression(ESDWebServiceController.replaceDataExportMappingHooks(nodeProductCategoriesItemJsonDataPathNext, nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProductsItemValue), webServiceExportRequestParams, 0, 0, itemCurrentPageNumber), jsonDataDocumentToken, jsonDocumentCounter, 0, itemCurrentPageNumber);

                                if (!continueReadJsonDataProcessingStatus)
                                {
                                    continueReadJsonDataProcessingStatus = ESDWebServiceController.hasMorePagesOfRecords(jsonDocumentCounter, nodeExportItemPageSize, productItemFriendlyRequestCleanParamsFormat, webServiceExportRequestParams, itemCurrentPageNumber, jsonDataDocumentsToken);
                                }
                            }
                            itemCurrentPageNumber++;
                        }
                        else
                        {
                            resultESDocument.resultStatus = webServiceResultStatus.resultStatus;
                            resultESDocument.message = webServiceResultStatus.message;
                            jsonExportItemProcessStatus = false;
                        }
                    }

                    if (jsonExportItemProcessStatus)
                    {
                        // Success only after all pages were read.
                        resultESDocument.message = ESDWebServiceConstants.getESDocumentMessage(33, 1);
                        resultESDocument.resultStatus = 1;
                    }
                }
                else
                {
                    resultESDocument.message = ESDWebServiceConstants.getESDocumentMessage(33, 9);
                    resultESDocument.resultStatus = 9;
                }
            }
            catch (Exception)
            {
                resultESDocument.message = ESDWebServiceConstants.getESDocumentMessage(33, 10);
                resultESDocument.resultStatus = 10;
            }

            ESDWebServiceConstants.outputConsoleMessage(33, 2, resultESDocument.message);

            return resultESDocument;
        }
        // ProductCombinations ESD - Combination Profile Fields
        private ESDocument getCombinationProfileFields(out Dictionary<string, ESDRecordCombinationProfileField> combinationProfileFields)
        {
            // Builds the combination profile fields in three requests, each run only if the
            // previous one succeeded. getCustomizationId lists active item custom fields; getList
            // keeps those flagged itemMatrix and notes which custom list each selects; a
            // CustomList search fills each such field's active values. The out map holds the
            // matrix fields keyed by upper-cased field ID.
            ESDocument resultESDocument = new ESDocument(1, "");

            ESDWebServiceConstants.outputConsoleMessage(34, 5, "Attempting to obtain combination profile fields");
            Dictionary<string, string> eSDocumentConfigs = new Dictionary<string, string>();
            List<ESDRecordProductCombinationParent> parentCombinationProducts = new List<ESDRecordProductCombinationParent>();
            string nodeProfileItemCollection = ESDWebServiceSettings.WEB_SERVICE_NETSUITE_URL_DOMAIN;

            int nodeRequestTimeout = 60;
            // NetSuite SuiteTalk (SOAP - XML) requests have these ugly paths embedded in them instead of our standard XML/JSON root element
            string nodeProductItemJsonDataPathBath = "soapenv:Envelope.soapenv:Body.getCustomizationIdResponse.platformCore:getCustomizationIdResult.platformCore:customizationRefList.platformCore:customizationRef --UNION-- soapenv:Envelope.soapenv:Body.getCustomizationIdResponse.platformCore:getCustomizationIdResult.platformCore:customizationRefList.platformCore:customizationRef[*]";
            // A blank clean path makes hasMorePagesOfRecords fall back to the record count, though
            // this loop does not call it.
            string nodeProductItemJsonDataPath = "";
            string clpKeyProfileItemValue = "";

            bool jsonExportItemProcessStatus = true;
            int nodeExportItemPageSize = 1000;
            combinationProfileFields = new Dictionary<string, ESDRecordCombinationProfileField>();
            Dictionary<string, ESDRecordCombinationProfileField> allCustomFields = new Dictionary<string, ESDRecordCombinationProfileField>();
            Dictionary<string, ESDRecordCombinationProfileField> allCustomListSpecifiedFields = new Dictionary<string, ESDRecordCombinationProfileField>();
            JObject webServiceExportRequestParams = null;

            try
            {
                // The loop body runs once, because nothing sets the continue flag back to true.
                bool continueReadJsonDataProcessingStatus = true;
                int itemCurrentPageNumber = 1;

                while (continueReadJsonDataProcessingStatus)
                {
                    continueReadJsonDataProcessingStatus = false;
                    List<JToken> jsonDataDocumentsToken = new List<JToken>();

                    string productItemResultsJsonPath = ESDWebServiceController.replaceDataExportMappingHooks(nodeProductItemJsonDataPathBath, nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProfileItemValue);
                    // Requests item custom fields, excluding inactive ones; the envelope has no
                    // search preferences since this is not a search.
                    string productItemFriendlyRequestParamsFormat = ESDWebServiceController.replaceDataExportMappingHooks(@"==JSON-FUNC-EVAL==
                            CONCAT('
                            <soapenv:Envelope 
                                xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" 
                                xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""  
                                xmlns:platformCore=""urn:core_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"" 
                                xmlns:platformMsgs=""urn:messages_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com""
                                xmlns:listAcct=""urn:accounting_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".lists.webservices.netsuite.com""
                                xmlns:platformCommon=""urn:common_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"">
                                <soapenv:Header>
                                    " + ESDWebServiceSettings.getWebServiceNetsuiteSOAPRequestCredentials() + @"
                                </soapenv:Header>
                                <soapenv:Body>
                                    <getCustomizationId xmlns=""urn:messages_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"">
	                                    <customizationType getCustomizationType=""itemCustomField""/>
	                                    <includeInactives>false</includeInactives>
                                    </getCustomizationId>
                                </soapenv:Body>
                            </soapenv:Envelope>
                            ')", nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProfileItemValue);
                    string productItemFriendlyRequestCleanParamsFormat = ESDWebServiceController.replaceDataExportMappingHooks(nodeProductItemJsonDataPath, nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProfileItemValue);

                    // Action header for getCustomizationId.
                    string webServiceSOAPHTTPRequestHeaders = ESDWebServiceSettings.getWebServiceNetsuiteHeaders("getCustomizationId");

                    WebResultHTTPResponse webServiceResultStatus = WebRequestHTTP.getExportDataFromWebService(34, nodeProfileItemCollection, nodeRequestTimeout, productItemFriendlyRequestParamsFormat, webServiceSOAPHTTPRequestHeaders, "", "POST", "XML", itemCurrentPageNumber, null, out jsonDataDocumentsToken, out webServiceExportRequestParams);

                    if (webServiceResultStatus.resultStatus == 1 && jsonDataDocumentsToken != null)
                    {
                        int jsonDocumentCounter = 0;
                        foreach (JToken jsonDataDocumentToken in jsonDataDocumentsToken)
                        {
                            int recordCollectionCounter = -1;
                            foreach (string productItemSelectPath in WebRequestHTTP.getRecordSetPaths(productItemResultsJsonPath, webServiceExportRequestParams, itemCurrentPageNumber))
                            {
                                recordCollectionCounter++;
                                IEnumerable<JToken> pageProductsItems = jsonDataDocumentToken.SelectTokens(productItemSelectPath.Trim()); // Was having issues with HTML entities &quot; in the XML slipping to end of string without this

                                foreach (JToken productItemJsonDataToken in pageProductsItems)
                                {
                                    // Field internal ID and name from each customization
                                    // reference.
                                    string keyProductFieldID = UtilsDataParserWebServiceJSON.getRecordFieldValueString("@internalId", productItemJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);
                                    string fieldName = UtilsDataParserWebServiceJSON.getRecordFieldValueString("platformCore:name", productItemJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);

                                    if (!String.IsNullOrWhiteSpace(keyProductFieldID))
                                    {
                                        ESDRecordCombinationProfileField field = new ESDRecordCombinationProfileField();

                                        field.keyComboProfileFieldID = keyProductFieldID;
                                        field.fieldName = fieldName;
                                        field.fieldValueIDs = new string[0];
                                        field.fieldValues = new string[0];

                                        // Every active item custom field starts with empty value
                                        // arrays; only those kept by the next request are
                                        // returned.
                                        allCustomFields[keyProductFieldID.ToUpper()] = field;
                                    }
                                    jsonDocumentCounter++;
                                }
                            }
                        }
                        itemCurrentPageNumber++;
                    }
                    else
                    {
                        // Failure stops both the loop and the later phases through
                        // jsonExportItemProcessStatus.
                        resultESDocument.resultStatus = webServiceResultStatus.resultStatus;
                        resultESDocument.message = webServiceResultStatus.message;
                        jsonExportItemProcessStatus = false;
                        continueReadJsonDataProcessingStatus = false;
                    }
                }

                if (jsonExportItemProcessStatus)
                {
                    resultESDocument.message = ESDWebServiceConstants.getESDocumentMessage(34, 1);
                    resultESDocument.resultStatus = 1;
                }
            }
            catch (Exception)
            {
                resultESDocument.message = ESDWebServiceConstants.getESDocumentMessage(34, 10);
                resultESDocument.resultStatus = 10;
                jsonExportItemProcessStatus = false;
            }

            // Second phase, run only when the first succeeded.
            if (jsonExportItemProcessStatus)
            {
                ESDWebServiceConstants.outputConsoleMessage(34, 5, "Attempting to obtain linkages between custom item fields and custom lists");
                nodeProfileItemCollection = ESDWebServiceSettings.WEB_SERVICE_NETSUITE_URL_DOMAIN;

                nodeRequestTimeout = 60;
                // NetSuite SuiteTalk (SOAP - XML) requests have these ugly paths embedded in them instead of our standard XML/JSON root element
                nodeProductItemJsonDataPathBath = "soapenv:Envelope.soapenv:Body.getListResponse.readResponseList.readResponse --UNION-- soapenv:Envelope.soapenv:Body.getListResponse.readResponseList.readResponse[*]";
                nodeProductItemJsonDataPath = "";
                clpKeyProfileItemValue = "";

                jsonExportItemProcessStatus = true;
                nodeExportItemPageSize = 1000;
                webServiceExportRequestParams = null;

                try
                {
                    // One baseRef per custom field, all sent in a single getList request.
                    string requestInternalIDs = "";
                    foreach (ESDRecordCombinationProfileField field in allCustomFields.Values)
                    {
                        requestInternalIDs += "<baseRef internalId=\"" + field.keyComboProfileFieldID + "\" type=\"itemCustomField\" xsi:type=\"ns7:RecordRef\" xmlns:ns7=\"urn:core_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + ".platform.webservices.netsuite.com\"/>";
                    }

                    List<JToken> jsonDataDocumentsToken = new List<JToken>();
                    int itemCurrentPageNumberLocal = 1;
                    string productItemResultsJsonPathLocal = ESDWebServiceController.replaceDataExportMappingHooks(nodeProductItemJsonDataPathBath, nodeExportItemPageSize, itemCurrentPageNumberLocal, null, null, null, clpKeyProfileItemValue);
                    // getList envelope listing every custom field reference built above.
                    string productItemFriendlyRequestParamsFormatLocal = ESDWebServiceController.replaceDataExportMappingHooks(@"==JSON-FUNC-EVAL==
                        CONCAT('
                        <soapenv:Envelope 
                            xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" 
                            xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""  
                            xmlns:platformCore=""urn:core_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"" 
                            xmlns:platformMsgs=""urn:messages_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com""
                            xmlns:listAcct=""urn:accounting_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".lists.webservices.netsuite.com""
                            xmlns:platformCommon=""urn:common_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"">
                            <soapenv:Header>
                                " + ESDWebServiceSettings.getWebServiceNetsuiteSOAPRequestCredentials() + @"
                            </soapenv:Header>
                            <soapenv:Body>
                                <getList xmlns=""urn:messages_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com""> 
	                                " + requestInternalIDs + @"
                                </getList>
                            </soapenv:Body>
                        </soapenv:Envelope>
                        ')", nodeExportItemPageSize, itemCurrentPageNumberLocal, null, null, null, clpKeyProfileItemValue);
                    string productItemFriendlyRequestCleanParamsFormatLocal = ESDWebServiceController.replaceDataExportMappingHooks(nodeProductItemJsonDataPath, nodeExportItemPageSize, itemCurrentPageNumberLocal, null, null, null, clpKeyProfileItemValue);

                    // Action header for getList.
                    string webServiceSOAPHTTPRequestHeadersLocal = ESDWebServiceSettings.getWebServiceNetsuiteHeaders("getList");

                    WebResultHTTPResponse webServiceResultStatusLocal = WebRequestHTTP.getExportDataFromWebService(34, nodeProfileItemCollection, nodeRequestTimeout, productItemFriendlyRequestParamsFormatLocal, webServiceSOAPHTTPRequestHeadersLocal, "", "POST", "XML", itemCurrentPageNumberLocal, null, out jsonDataDocumentsToken, out webServiceExportRequestParams);

                    // The read responses are walked once; this phase is not paged.
                    if (webServiceResultStatusLocal.resultStatus == 1 && jsonDataDocumentsToken != null)
                    {
                        int jsonDocumentCounter = 0;

                        foreach (JToken jsonDataDocumentToken in jsonDataDocumentsToken)
                        {
                            int recordCollectionCounter = -1;
                            foreach (string productItemSelectPath in WebRequestHTTP.getRecordSetPaths(productItemResultsJsonPathLocal, webServiceExportRequestParams, itemCurrentPageNumberLocal))
                            {
                                recordCollectionCounter++;
                                IEnumerable<JToken> pageProductsItems = jsonDataDocumentToken.SelectTokens(productItemSelectPath.Trim()); // Was having issues with HTML entities &quot; in the XML slipping to end of string without this

                                foreach (JToken productItemJsonDataToken in pageProductsItems)
                                {
                                    string keyProductFieldID = UtilsDataParserWebServiceJSON.getRecordFieldValueString("record.@internalId", productItemJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumberLocal);
                                    string isMatrixField = UtilsDataParserWebServiceJSON.getRecordFieldValueString("record.setupCustom:itemMatrix", productItemJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumberLocal);

                                    // Filter returned data
                                    if (!String.IsNullOrEmpty(keyProductFieldID) && isMatrixField.ToLower() == "true" && allCustomFields.ContainsKey(keyProductFieldID.ToUpper()))
                                    {
                                        // ID of the record type the field selects from, matched by
                                        // the third phase against custom list IDs.
                                        string fieldReferenceId = UtilsDataParserWebServiceJSON.getRecordFieldValueString("record.setupCustom:selectRecordType.@internalId", productItemJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumberLocal);

                                        // The same field object goes into both maps, so values
                                        // added through allCustomListSpecifiedFields appear in the
                                        // returned map. Two fields selecting the same list leave
                                        // only the later one in the list map.
                                        combinationProfileFields[keyProductFieldID.ToUpper()] = allCustomFields[keyProductFieldID.ToUpper()];
                                        allCustomListSpecifiedFields[fieldReferenceId.ToUpper()] = allCustomFields[keyProductFieldID.ToUpper()];
                                    }
                                    jsonDocumentCounter++;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Failure skips the third phase.
                        resultESDocument.resultStatus = webServiceResultStatusLocal.resultStatus;
                        resultESDocument.message = webServiceResultStatusLocal.message;
                        jsonExportItemProcessStatus = false;
                    }

                    if (jsonExportItemProcessStatus)
                    {
                        resultESDocument.message = ESDWebServiceConstants.getESDocumentMessage(34, 1);
                        resultESDocument.resultStatus = 1;
                    }
                }
                catch (Exception)
                {
                    resultESDocument.message = ESDWebServiceConstants.getESDocumentMessage(34, 10);
                    resultESDocument.resultStatus = 10;
                    jsonExportItemProcessStatus = false;
                }
            }

            // Third phase, run only when the second succeeded.
            if (jsonExportItemProcessStatus)
            {
                ESDWebServiceConstants.outputConsoleMessage(34, 5, "Attempting to obtain values of custom lists");
                nodeProfileItemCollection = ESDWebServiceSettings.WEB_SERVICE_NETSUITE_URL_DOMAIN;

                nodeRequestTimeout = 60;
                // NetSuite SuiteTalk (SOAP - XML) requests have these ugly paths embedded in them instead of our standard XML/JSON root element
                nodeProductItemJsonDataPathBath = "==JSON-FUNC-EVAL==REPLACE('soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:recordList.platformCore:record --UNION-- soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:recordList.platformCore:record[*]','searchResponse',IF('{pageNumber}','==S','1','searchResponse','searchMoreWithIdResponse'))";
                nodeProductItemJsonDataPath = "==JSON-FUNC-EVAL==REPLACE('soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:recordList.platformCore:record','searchResponse',IF('{pageNumber}','==S','1','searchResponse','searchMoreWithIdResponse'))";
                string nodeProductsItemJsonDataPathNext2 = "==JSON-FUNC-EVAL==REPLACE('soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:searchId','searchResponse',IF('{pageNumber}','==S','1','searchResponse','searchMoreWithIdResponse'))";
                // Values inside a custom list record, as a UNION for one or many values.
                string customListValueListJsonPath = "setupCustom:customValueList.setupCustom:customValue --UNION-- setupCustom:customValueList.setupCustom:customValue[*]";

                clpKeyProfileItemValue = "";
                jsonExportItemProcessStatus = true;
                nodeExportItemPageSize = 1000;
                webServiceExportRequestParams = null;

                try
                {
                    // This phase checks credentials before searching; a failure gives status 9.
                    if (ESDWebServiceController.checkRequestCredentials(false))
                    {
                        bool continueReadJsonDataProcessingStatus = true;
                        int itemCurrentPageNumber = 1;

                        while (continueReadJsonDataProcessingStatus)
                        {
                            continueReadJsonDataProcessingStatus = false;
                            List<JToken> jsonDataDocumentsToken = new List<JToken>();

                            string productItemResultsJsonPath = ESDWebServiceController.replaceDataExportMappingHooks(nodeProductItemJsonDataPathBath, nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProfileItemValue);
                            // CustomList search with no criteria; later pages use searchMoreWithId
                            // with the cursor.
                            string productItemFriendlyRequestParamsFormat = ESDWebServiceController.replaceDataExportMappingHooks(@"==JSON-FUNC-EVAL==
                                CONCAT('
                                <soapenv:Envelope 
                                 xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" 
                                 xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""  
                                 xmlns:platformCore=""urn:core_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"" 
                                 xmlns:platformMsgs=""urn:messages_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com""
                                 xmlns:listAcct=""urn:accounting_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".lists.webservices.netsuite.com""
                                 xmlns:platformCommon=""urn:common_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"">
                                    <soapenv:Header>
                                        " + ESDWebServiceSettings.getWebServiceNetsuiteSOAPRequestCredentials() + @"
                                        <searchPreferences xmlns=""urn:messages_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"">
                                            <bodyFieldsOnly>false</bodyFieldsOnly>
                                            <pageSize>" + nodeExportItemPageSize + @"</pageSize>
                                        </searchPreferences>
                                    </soapenv:Header>
                                    <soapenv:Body>
                                    ',IF('{pageNumber}','==S','1',CONCAT('
                                        <search xsi:type=""platformMsgs:SearchRequest"">
                                            <searchRecord xsi:type=""platformCommon:CustomListSearchBasic"">
                                            </searchRecord>
                                        </search>
                                    '),CONCAT('
                                        <searchMoreWithId xsi:type='platformMsgs:SearchRequest'>
                                            <searchId>{pageIdentifier}</searchId>
                                            <pageIndex>{pageNumber}</pageIndex>
                                        </searchMoreWithId>
                                    ')),'
                                    </soapenv:Body>
                                </soapenv:Envelope>
                                ')", nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProfileItemValue);
                            string productItemFriendlyRequestCleanParamsFormat = ESDWebServiceController.replaceDataExportMappingHooks(nodeProductItemJsonDataPath, nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProfileItemValue);

                            string webServiceSOAPHTTPRequestHeaders = ESDWebServiceSettings.getWebServiceNetsuiteHeaders("search" + (itemCurrentPageNumber == 1 ? "" : "MoreWithId"));

                            WebResultHTTPResponse webServiceResultStatus = WebRequestHTTP.getExportDataFromWebService(34, nodeProfileItemCollection, nodeRequestTimeout, productItemFriendlyRequestParamsFormat, webServiceSOAPHTTPRequestHeaders, "", "POST", "XML", itemCurrentPageNumber, null, out jsonDataDocumentsToken, out webServiceExportRequestParams);

                            if (webServiceResultStatus.resultStatus == 1 && jsonDataDocumentsToken != null)
                            {
                                int jsonDocumentCounter = 0;

                                foreach (JToken jsonDataDocumentToken in jsonDataDocumentsToken)
                                {
                                    int recordCollectionCounter = -1;
                                    foreach (string productItemSelectPath in WebRequestHTTP.getRecordSetPaths(productItemResultsJsonPath, webServiceExportRequestParams, itemCurrentPageNumber))
                                    {
                                        recordCollectionCounter++;
                                        IEnumerable<JToken> pageProductsItems = jsonDataDocumentToken.SelectTokens(productItemSelectPath.Trim()); // Was having issues with HTML entities &quot; in the XML slipping to end of string without this

                                        foreach (JToken productItemJsonDataToken in pageProductsItems)
                                        {
                                            string keyProductFieldReferenceID = UtilsDataParserWebServiceJSON.getRecordFieldValueString("@internalId", productItemJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);
                                            string customListIsInactive = UtilsDataParserWebServiceJSON.getRecordFieldValueString("setupCustom:isInactive", productItemJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);

                                            // Filter returned data
                                            if (!String.IsNullOrWhiteSpace(keyProductFieldReferenceID) && customListIsInactive.ToLower() == "false" && allCustomListSpecifiedFields.ContainsKey(keyProductFieldReferenceID.ToUpper()))
                                            {
                                                ESDRecordCombinationProfileField combinationProfileField = allCustomListSpecifiedFields[keyProductFieldReferenceID.ToUpper()];
                                                // Starts from the field's current arrays so values
                                                // accumulate across rows.
                                                string[] fieldValueIDs = combinationProfileField.fieldValueIDs;
                                                string[] fieldValues = combinationProfileField.fieldValues;


                                                foreach (string customListValueSelectPath in WebRequestHTTP.getRecordSetPaths(customListValueListJsonPath, webServiceExportRequestParams, itemCurrentPageNumber))
                                                {
                                                    foreach (JToken customListValueJsonDataToken in productItemJsonDataToken.SelectTokens(customListValueSelectPath.Trim()))
                                                    {
                                                        string keyValueID = UtilsDataParserWebServiceJSON.getRecordFieldValueString("setupCustom:valueId", customListValueJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);
                                                        string valueValue = UtilsDataParserWebServiceJSON.getRecordFieldValueString("setupCustom:value", customListValueJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);
                                                        string valueIsInactive = UtilsDataParserWebServiceJSON.getRecordFieldValueString("setupCustom:isInactive", customListValueJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);

                                                        // Each active value is appended to both arrays at
                                                        // the same index. Its ID is prefixed with the field
                                                        // ID, so field 12 with value 3 gives "12-3".
                                                        if (!String.IsNullOrWhiteSpace(keyValueID) && valueIsInactive.ToLower() == "false")
                                                        {
                                                            Array.Resize(ref fieldValueIDs, fieldValueIDs.Length + 1);
                                                            fieldValueIDs[fieldValueIDs.Length - 1] = combinationProfileField.keyComboProfileFieldID + "-" + keyValueID;
                                                            Array.Resize(ref fieldValues, fieldValues.Length + 1);
                                                            fieldValues[fieldValues.Length - 1] = valueValue;
                                                        }
                                                    }
                                                }
                                                // Array.Resize allocates new arrays, so the results
                                                // are written back to the field.
                                                combinationProfileField.fieldValueIDs = fieldValueIDs;
                                                combinationProfileField.fieldValues = fieldValues;
                                            }
                                            jsonDocumentCounter++;
                                        }
                                    }

                                    // Prepare end JSON data processing cursor for looping until all records are processed
                                    clpKeyProfileItemValue = UtilsDataParserWebServiceJSON.getRecordFieldValueString(UtilsDataParserWebServiceJSON.evaluateJSONExpression(ESDWebServiceController.replaceDataExportMappingHooks(nodeProductsItemJsonDataPathNext2, nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProfileItemValue), webServiceExportRequestParams, 0, 0, itemCurrentPageNumber), jsonDataDocumentToken, jsonDocumentCounter, 0, itemCurrentPageNumber);

                                    // Asked until one document reports a full page; the cursor is
                                    // read just above.
                                    if (!continueReadJsonDataProcessingStatus)
                                    {
                                        continueReadJsonDataProcessingStatus = ESDWebServiceController.hasMorePagesOfRecords(jsonDocumentCounter, nodeExportItemPageSize, productItemFriendlyRequestCleanParamsFormat, webServiceExportRequestParams, itemCurrentPageNumber, jsonDataDocumentsToken);
                                    }
                                }
                                itemCurrentPageNumber++;
                            }
                            else
                            {
                                // Failure stops the loop and leaves the error status in the
                                // result.
                                resultESDocument.resultStatus = webServiceResultStatus.resultStatus;
                                resultESDocument.message = webServiceResultStatus.message;
                                jsonExportItemProcessStatus = false;
                                continueReadJsonDataProcessingStatus = false;
                            }
                        }

                        if (jsonExportItemProcessStatus)
                        {
                            resultESDocument.message = ESDWebServiceConstants.getESDocumentMessage(34, 1);
                            resultESDocument.resultStatus = 1;
                        }
                    }
                    else
                    {
                        resultESDocument.message = ESDWebServiceConstants.getESDocumentMessage(34, 9);
                        resultESDocument.resultStatus = 9;
                    }
                }
                catch (Exception)
                {
                    resultESDocument.message = ESDWebServiceConstants.getESDocumentMessage(34, 10);
                    resultESDocument.resultStatus = 10;
                }
            }

            ESDWebServiceConstants.outputConsoleMessage(34, 2, resultESDocument.message);

            return resultESDocument;
        }
        // ProductCombinations ESD - Combination Profile parent products
        private ESDocument getCombinationParentProductRecords(Dictionary<string, ESDRecordCombinationProfileField> combinationProfileFields, out Dictionary<string, ESDRecordProductCombinationParent> parentCombinationProducts, out Dictionary<string, ESDRecordCombinationProfile> combinationProfiles)
        {
            // Pages through active, online matrix parent items, requesting every profile field as
            // a custom field column. Each parent's profile ID joins the IDs of the profile fields
            // it carries in sorted order, each followed by "-". The first parent seen with a given
            // profile ID defines that profile, whose fields are copies with IDs prefixed by the
            // profile ID.
            ESDocument resultESDocument = new ESDocument(1, "");

            ESDWebServiceConstants.outputConsoleMessage(34, 1, "");

            Dictionary<string, string> eSDocumentConfigs = new Dictionary<string, string>();
            List<ESDRecordProductCombinationParent> parentCombinationProductsList = new List<ESDRecordProductCombinationParent>();

            string nodeProductCombinationItemCollection = ESDWebServiceSettings.WEB_SERVICE_NETSUITE_URL_DOMAIN;

            int nodeRequestTimeout = 60;
            // NetSuite SuiteTalk (SOAP - XML) requests have these ugly paths embedded in them instead of our standard XML/JSON root element
            string nodeProductItemJsonDataPathBath = "==JSON-FUNC-EVAL==REPLACE('soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:searchRowList.platformCore:searchRow --UNION-- soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:searchRowList.platformCore:searchRow[*]','searchResponse',IF('{pageNumber}','==S','1','searchResponse','searchMoreWithIdResponse'))";
            string nodeProductItemJsonDataPath = "==JSON-FUNC-EVAL==REPLACE('soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:searchRowList.platformCore:searchRow','searchResponse',IF('{pageNumber}','==S','1','searchResponse','searchMoreWithIdResponse'))";
            string nodeProductsItemJsonDataPathNext = "==JSON-FUNC-EVAL==REPLACE('soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:searchId','searchResponse',IF('{pageNumber}','==S','1','searchResponse','searchMoreWithIdResponse'))";

            // Custom field values within a search row, as a UNION for one or many.
            string productItemCustomFieldListPath = "listAcct:basic.platformCommon:customFieldList.platformCore:customField --UNION-- listAcct:basic.platformCommon:customFieldList.platformCore:customField[*]";

            string clpKeyProductsItemValue = "";
            // Sorted by key, so the same set of fields always yields the same profile ID whatever
            // their column order. Add throws on a duplicate key, which the catch turns into status
            // 10.
            SortedList<string, string> combinationProfileGUIDValues = new SortedList<string, string>();
            bool jsonExportItemProcessStatus = true;
            int nodeExportItemPageSize = 1000;
            parentCombinationProducts = new Dictionary<string, ESDRecordProductCombinationParent>();
            combinationProfiles = new Dictionary<string, ESDRecordCombinationProfile>();
            JObject webServiceExportRequestParams = null;

            try
            {
                bool continueReadJsonDataProcessingStatus = true;
                int itemCurrentPageNumber = 1;

                while (continueReadJsonDataProcessingStatus)
                {
                    continueReadJsonDataProcessingStatus = false;

                    List<JToken> jsonDataDocumentsToken = new List<JToken>();

                    // Custom field columns built from the profile fields; rebuilt on each pass
                    // with the same content.
                    string customFieldIDs = "";
                    foreach (ESDRecordCombinationProfileField field in combinationProfileFields.Values)
                    {
                        customFieldIDs += "<customField internalId=\"" + field.keyComboProfileFieldID + "\" xsi:type=\"platformCore:SearchColumnMultiSelectCustomField\"></customField>";
                    }

                    string productItemResultsJsonPath = ESDWebServiceController.replaceDataExportMappingHooks(nodeProductItemJsonDataPathBath, nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProductsItemValue);
                    // Item search for active, online matrix parents with the profile fields as
                    // columns.
                    string productItemFriendlyRequestParamsFormat = ESDWebServiceController.replaceDataExportMappingHooks(@"==JSON-FUNC-EVAL==
                            CONCAT('
                            <soapenv:Envelope 
                                xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" 
                                xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""  
                                xmlns:platformCore=""urn:core_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"" 
                                xmlns:platformMsgs=""urn:messages_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com""
                                xmlns:listAcct=""urn:accounting_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".lists.webservices.netsuite.com""
                                xmlns:platformCommon=""urn:common_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"">
                                <soapenv:Header>
                                    " + ESDWebServiceSettings.getWebServiceNetsuiteSOAPRequestCredentials() + @"
                                    <searchPreferences xmlns=""urn:messages_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"">
                                        <bodyFieldsOnly>false</bodyFieldsOnly>
                                        <pageSize>" + nodeExportItemPageSize + @"</pageSize>
                                    </searchPreferences>
                                </soapenv:Header>
                                <soapenv:Body>
                                ',IF('{pageNumber}','==S','1',CONCAT('
                                    <search xsi:type='platformMsgs:SearchRequest'>
                                        <searchRecord xsi:type=""listAcct:ItemSearchAdvanced"">
                                            <criteria xsi:type=""listAcct:ItemSearch"">
                                                <basic xsi:type=""platformCommon:ItemSearchBasic"">
                                                    <platformCommon:isInactive xsi:type=""platformCore:SearchBooleanField"">
                                                        <searchValue>false</searchValue>
                                                    </platformCommon:isInactive>
                                                    <platformCommon:matrix xsi:type=""platformCore:SearchBooleanField"">
		                                                <searchValue >true</searchValue>
                                                    </platformCommon:matrix>
                                                    <platformCommon:isOnline xsi:type=""platformCore:SearchBooleanField"">
                                                        <searchValue>true</searchValue>
                                                    </platformCommon:isOnline>
                                                </basic>
                                            </criteria>
                                            <columns xsi:type=""listAcct:ItemSearchRow"">
                                                <basic xsi:type=""platformCommon:ItemSearchRowBasic"">
                                                    <internalId xsi:type=""platformCore:SearchColumnSelectField""></internalId>
                                                    <customFieldList xsi:type=""platformCore:SearchColumnCustomFieldList"">" + customFieldIDs + @"</customFieldList>
                                                </basic>
                                            </columns>
                                        </searchRecord>
                                    </search>
                                '),CONCAT('
                                        <searchMoreWithId xsi:type='platformMsgs:SearchRequest'>
                                            <searchId>{pageIdentifier}</searchId>
                                            <pageIndex>{pageNumber}</pageIndex>
                                        </searchMoreWithId>
                                ')),'
                                </soapenv:Body>
                            </soapenv:Envelope>
                            ')", nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProductsItemValue);
                    string productItemFriendlyRequestCleanParamsFormat = ESDWebServiceController.replaceDataExportMappingHooks(nodeProductItemJsonDataPath, nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProductsItemValue);

                    string webServiceSOAPHTTPRequestHeaders = ESDWebServiceSettings.getWebServiceNetsuiteHeaders("search" + (itemCurrentPageNumber == 1 ? "" : "MoreWithId"));

                    WebResultHTTPResponse webServiceResultStatus = WebRequestHTTP.getExportDataFromWebService(34, nodeProductCombinationItemCollection, nodeRequestTimeout, productItemFriendlyRequestParamsFormat, webServiceSOAPHTTPRequestHeaders, "", "POST", "XML", itemCurrentPageNumber, null, out jsonDataDocumentsToken, out webServiceExportRequestParams);
                    
                    if (webServiceResultStatus.resultStatus == 1 && jsonDataDocumentsToken != null)
                    {
                        int jsonDocumentCounter = 0;
                        foreach (JToken jsonDataDocumentToken in jsonDataDocumentsToken)
                        {
                            int recordCollectionCounter = -1;
                            foreach (string productItemSelectPath in WebRequestHTTP.getRecordSetPaths(productItemResultsJsonPath, webServiceExportRequestParams, itemCurrentPageNumber))
                            {
                                recordCollectionCounter++;
                                IEnumerable<JToken> pageProductsItems = jsonDataDocumentToken.SelectTokens(productItemSelectPath.Trim()); // Was having issues with HTML entities &quot; in the XML slipping to end of string without this

                                foreach (JToken productItemJsonDataToken in pageProductsItems)
                                {
                                    string keyProductItem = UtilsDataParserWebServiceJSON.getRecordFieldValueString("listAcct:basic.platformCommon:internalId.platformCore:searchValue.@internalId", productItemJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);

                                    // Cleared per item so each parent's ID reflects only its own
                                    // fields.
                                    combinationProfileGUIDValues.Clear();

                                    if (!String.IsNullOrWhiteSpace(keyProductItem))
                                    {
                                        ESDRecordProductCombinationParent parentProductCombination = new ESDRecordProductCombinationParent();

                                        parentProductCombination.keyProductID = keyProductItem;

                                        List<ESDRecordCombinationProfileField> parentCombinationProfiles = new List<ESDRecordCombinationProfileField>();
                                        // Profile name built from field names as they are
                                        // encountered.
                                        string comboProfileValue = "";
                                        // Get combination profile fields
                                        foreach (string customFieldSelectPath in WebRequestHTTP.getRecordSetPaths(productItemCustomFieldListPath, webServiceExportRequestParams, itemCurrentPageNumber))
                                        {
                                            foreach (JToken customFieldJsonDataToken in productItemJsonDataToken.SelectTokens(customFieldSelectPath.Trim()))
                                            {
                                                string customFieldInternalID = UtilsDataParserWebServiceJSON.getRecordFieldValueString("@internalId", customFieldJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);

                                                // Only fields found by getCombinationProfileFields
                                                // count.
                                                if (!String.IsNullOrWhiteSpace(customFieldInternalID) && combinationProfileFields.ContainsKey(customFieldInternalID.ToUpper()))
                                                {
                                                    combinationProfileGUIDValues.Add(customFieldInternalID, customFieldInternalID);
                                                    parentCombinationProfiles.Add(combinationProfileFields[customFieldInternalID.ToUpper()]);
                                                    // Field names joined in encounter order with a
                                                    // trailing space, for example "Color Size ".
                                                    comboProfileValue += combinationProfileFields[customFieldInternalID.ToUpper()].fieldName + " ";
                                                }
                                            }
                                        }

                                        // Finalize combination profile GUID
                                        string comboProfileGUIDValue = "";
                                        // Fields 14 and 12 give "12-14-".
                                        foreach (string comboGUIDValue in combinationProfileGUIDValues.Values)
                                        {
                                            comboProfileGUIDValue += (comboGUIDValue + "-");
                                        }

                                        // Filter returned data
                                        if (!String.IsNullOrWhiteSpace(comboProfileGUIDValue))
                                        {
                                            parentProductCombination.keyComboProfileID = comboProfileGUIDValue;
                                            parentProductCombination.keyProductID = keyProductItem;
                                            parentProductCombination.productCombinations = new ESDRecordProductCombination[0];

                                            // Keyed by upper-cased item ID; the child step looks
                                            // parents up here.
                                            parentCombinationProducts[keyProductItem.ToUpper()] = parentProductCombination;

                                            // Only the first parent with a given profile ID
                                            // defines the profile.
                                            if (!combinationProfiles.ContainsKey(comboProfileGUIDValue.ToUpper()))
                                            {
                                                ESDRecordCombinationProfile combinationProfile = new ESDRecordCombinationProfile();
                                                combinationProfile.keyComboProfileID = comboProfileGUIDValue;
                                                // Name trimmed of its trailing space and taken from
                                                // that first parent.
                                                combinationProfile.profileName = comboProfileValue.Trim();
                                                combinationProfile.description = "";

                                                combinationProfile.combinationFields = new ESDRecordCombinationProfileField[parentCombinationProfiles.Count];

                                                int combinationFieldIndex = -1;
                                                foreach (ESDRecordCombinationProfileField cField in parentCombinationProfiles)
                                                {
                                                    combinationFieldIndex++;
                                                    ESDRecordCombinationProfileField combinationField = new ESDRecordCombinationProfileField();
                                                    // Profile field and value IDs are prefixed with the
                                                    // profile ID, so profile "12-14-" gives field
                                                    // "12-14-12" and value "12-14-12-3"; the child step
                                                    // builds the same strings to refer to them.
                                                    combinationField.keyComboProfileFieldID = comboProfileGUIDValue + cField.keyComboProfileFieldID;
                                                    combinationField.fieldName = cField.fieldName;
                                                    // Values are copied into new arrays, so later
                                                    // changes to the shared field's arrays do not reach
                                                    // the profile.
                                                    combinationField.fieldValues = new string[cField.fieldValues.Length];
                                                    cField.fieldValues.CopyTo(combinationField.fieldValues, 0);
                                                    combinationField.fieldValueIDs = new string[cField.fieldValueIDs.Length];
                                                    for (int i = 0; i < cField.fieldValueIDs.Length; i++)
                                                    {
                                                        combinationField.fieldValueIDs[i] = comboProfileGUIDValue + cField.fieldValueIDs[i];
                                                    }

                                                    combinationProfile.combinationFields[combinationFieldIndex] = combinationField;
                                                }
                                                combinationProfiles[comboProfileGUIDValue.ToUpper()] = combinationProfile;
                                            }
                                        }
                                    }
                                    jsonDocumentCounter++;
                                }
                            }

                            // Prepare end JSON data processing cursor for looping until all records are processed
                            clpKeyProductsItemValue = UtilsDataParserWebServiceJSON.getRecordFieldValueString(UtilsDataParserWebServiceJSON.evaluateJSONExpression(ESDWebServiceController.replaceDataExportMappingHooks(nodeProductsItemJsonDataPathNext, nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProductsItemValue), webServiceExportRequestParams, 0, 0, itemCurrentPageNumber), jsonDataDocumentToken, jsonDocumentCounter, 0, itemCurrentPageNumber);

                            if (!continueReadJsonDataProcessingStatus)
                            {
                                continueReadJsonDataProcessingStatus = ESDWebServiceController.hasMorePagesOfRecords(jsonDocumentCounter, nodeExportItemPageSize, productItemFriendlyRequestCleanParamsFormat, webServiceExportRequestParams, itemCurrentPageNumber, jsonDataDocumentsToken);
                            }
                        }
                        itemCurrentPageNumber++;
                    }
                    else
                    {
                        resultESDocument.resultStatus = webServiceResultStatus.resultStatus;
                        resultESDocument.message = webServiceResultStatus.message;
                        jsonExportItemProcessStatus = false;
                    }
                }

                if (jsonExportItemProcessStatus)
                {
                    resultESDocument.message = ESDWebServiceConstants.getESDocumentMessage(34, 1);
                    resultESDocument.resultStatus = 1;
                }
            }
            catch (Exception)
            {
                resultESDocument.message = ESDWebServiceConstants.getESDocumentMessage(34, 10);
                resultESDocument.resultStatus = 10;
            }

            ESDWebServiceConstants.outputConsoleMessage(34, 2, resultESDocument.message);

            return resultESDocument;
        }
        // ProductCombinations ESD - Combination child products
        private ESDocument getCombinationChildProductRecords(Dictionary<string, ESDRecordCombinationProfileField> combinationProfileFields, Dictionary<string, ESDRecordProductCombinationParent> parentCombinationProducts)
        {
            // Pages through active, online matrix child items with their parent and profile field
            // values, and attaches each child to its parent in parentCombinationProducts. For each
            // known profile field with a value it appends a pair of IDs matching the profile built
            // by getCombinationParentProductRecords.
            ESDocument resultESDocument = new ESDocument(1, "");

            ESDWebServiceConstants.outputConsoleMessage(34, 1, "");

            Dictionary<string, string> eSDocumentConfigs = new Dictionary<string, string>();
            List<ESDRecordProductCombinationParent> parentCombinationProductsList = new List<ESDRecordProductCombinationParent>();

            string nodeProductCombinationItemCollection = ESDWebServiceSettings.WEB_SERVICE_NETSUITE_URL_DOMAIN;

            int nodeRequestTimeout = 60;
            // NetSuite SuiteTalk (SOAP - XML) requests have these ugly paths embedded in them instead of our standard XML/JSON root element
            string nodeProductItemJsonDataPathBath = "==JSON-FUNC-EVAL==REPLACE('soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:searchRowList.platformCore:searchRow --UNION-- soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:searchRowList.platformCore:searchRow[*]','searchResponse',IF('{pageNumber}','==S','1','searchResponse','searchMoreWithIdResponse'))";
            string nodeProductItemJsonDataPath = "==JSON-FUNC-EVAL==REPLACE('soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:searchRowList.platformCore:searchRow','searchResponse',IF('{pageNumber}','==S','1','searchResponse','searchMoreWithIdResponse'))";
            string nodeProductsItemJsonDataPathNext = "==JSON-FUNC-EVAL==REPLACE('soapenv:Envelope.soapenv:Body.searchResponse.platformCore:searchResult.platformCore:searchId','searchResponse',IF('{pageNumber}','==S','1','searchResponse','searchMoreWithIdResponse'))";

            // Custom field values within a child row, as a UNION for one or many.
            string productItemCustomFieldListPath = "listAcct:basic.platformCommon:customFieldList.platformCore:customField --UNION-- listAcct:basic.platformCommon:customFieldList.platformCore:customField[*]";

            string clpKeyProductsItemValue = "";
            bool jsonExportItemProcessStatus = true;
            int nodeExportItemPageSize = 1000;
            JObject webServiceExportRequestParams = null;

            // Keyed by upper-cased (parent ID, child ID), so several field values of one child add
            // to a single combination record.
            Dictionary<Tuple<string, string>, ESDRecordProductCombination> parentCombinationArray = new Dictionary<Tuple<string, string>, ESDRecordProductCombination>();

            try
            {
                bool continueReadJsonDataProcessingStatus = true;
                int itemCurrentPageNumber = 1;

                while (continueReadJsonDataProcessingStatus)
                {
                    continueReadJsonDataProcessingStatus = false;

                    List<JToken> jsonDataDocumentsToken = new List<JToken>();

                    string customFieldIDs = "";
                    foreach (ESDRecordCombinationProfileField field in combinationProfileFields.Values)
                    {
                        customFieldIDs += "<customField internalId=\"" + field.keyComboProfileFieldID + "\" xsi:type=\"platformCore:SearchColumnMultiSelectCustomField\"></customField>";
                    }

                    string productItemResultsJsonPath = ESDWebServiceController.replaceDataExportMappingHooks(nodeProductItemJsonDataPathBath, nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProductsItemValue);
                    // Item search for active, online matrix children, returning internalId, parent
                    // and the profile field columns.
                    string productItemFriendlyRequestParamsFormat = ESDWebServiceController.replaceDataExportMappingHooks(@"==JSON-FUNC-EVAL==
                            CONCAT('
                            <soapenv:Envelope 
                                xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" 
                                xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""  
                                xmlns:platformCore=""urn:core_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"" 
                                xmlns:platformMsgs=""urn:messages_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com""
                                xmlns:listAcct=""urn:accounting_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".lists.webservices.netsuite.com""
                                xmlns:platformCommon=""urn:common_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"">
                                <soapenv:Header>
                                    " + ESDWebServiceSettings.getWebServiceNetsuiteSOAPRequestCredentials() + @"
                                    <searchPreferences xmlns=""urn:messages_" + ESDWebServiceSettings.WEB_SERVICE_NETSUITE_API_VERSION + @".platform.webservices.netsuite.com"">
                                        <bodyFieldsOnly>false</bodyFieldsOnly>
                                        <pageSize>" + nodeExportItemPageSize + @"</pageSize>
                                    </searchPreferences>
                                </soapenv:Header>
                                <soapenv:Body>
                                ',IF('{pageNumber}','==S','1',CONCAT('
                                    <search xsi:type='platformMsgs:SearchRequest'>
                                        <searchRecord xsi:type=""listAcct:ItemSearchAdvanced"">
                                            <criteria xsi:type=""listAcct:ItemSearch"">
                                                <basic xsi:type=""platformCommon:ItemSearchBasic"">
                                                    <platformCommon:isInactive xsi:type=""platformCore:SearchBooleanField"">
                                                        <searchValue>false</searchValue>
                                                    </platformCommon:isInactive>
                                                    <platformCommon:matrixChild xsi:type=""platformCore:SearchBooleanField"">
	                                                    <searchValue>true</searchValue>
                                                    </platformCommon:matrixChild>
                                                    <platformCommon:isOnline xsi:type=""platformCore:SearchBooleanField"">
                                                        <searchValue>true</searchValue>
                                                    </platformCommon:isOnline>
                                                </basic>
                                            </criteria>
                                            <columns xsi:type=""listAcct:ItemSearchRow"">
                                                <basic xsi:type=""platformCommon:ItemSearchRowBasic"">
                                                    <internalId xsi:type=""platformCore:SearchColumnSelectField""></internalId>
                                                    <parent xsi:type=""platformCore:SearchColumnSelectField""></parent>
                                                    <customFieldList xsi:type=""platformCore:SearchColumnCustomFieldList"">" + customFieldIDs + @"
                                                    </customFieldList>
                                                </basic>
                                            </columns>
                                        </searchRecord>
                                    </search>
                                '),CONCAT('
                                    <searchMoreWithId xsi:type='platformMsgs:SearchRequest'>
                                        <searchId>{pageIdentifier}</searchId>
                                        <pageIndex>{pageNumber}</pageIndex>
                                    </searchMoreWithId>
                                ')),'
                                </soapenv:Body>
                            </soapenv:Envelope>
                            ')", nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProductsItemValue);
                    string productItemFriendlyRequestCleanParamsFormat = ESDWebServiceController.replaceDataExportMappingHooks(nodeProductItemJsonDataPath, nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProductsItemValue);

                    string webServiceSOAPHTTPRequestHeaders = ESDWebServiceSettings.getWebServiceNetsuiteHeaders("search" + (itemCurrentPageNumber == 1 ? "" : "MoreWithId"));

                    WebResultHTTPResponse webServiceResultStatus = WebRequestHTTP.getExportDataFromWebService(34, nodeProductCombinationItemCollection, nodeRequestTimeout, productItemFriendlyRequestParamsFormat, webServiceSOAPHTTPRequestHeaders, "", "POST", "XML", itemCurrentPageNumber, null, out jsonDataDocumentsToken, out webServiceExportRequestParams);
                    
                    if (webServiceResultStatus.resultStatus == 1 && jsonDataDocumentsToken != null)
                    {
                        int jsonDocumentCounter = 0;
                        foreach (JToken jsonDataDocumentToken in jsonDataDocumentsToken)
                        {
                            int recordCollectionCounter = -1;
                            foreach (string productItemSelectPath in WebRequestHTTP.getRecordSetPaths(productItemResultsJsonPath, webServiceExportRequestParams, itemCurrentPageNumber))
                            {
                                recordCollectionCounter++;
                                IEnumerable<JToken> pageProductsItems = jsonDataDocumentToken.SelectTokens(productItemSelectPath.Trim()); // Was having issues with HTML entities &quot; in the XML slipping to end of string without this

                                foreach (JToken productItemJsonDataToken in pageProductsItems)
                                {
                                    string keyProductItem = UtilsDataParserWebServiceJSON.getRecordFieldValueString("listAcct:basic.platformCommon:internalId.platformCore:searchValue.@internalId", productItemJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);

                                    string keyParentProductItem = UtilsDataParserWebServiceJSON.getRecordFieldValueString("listAcct:basic.platformCommon:parent.platformCore:searchValue.@internalId", productItemJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);

                                    // Filter returned data - only child products of the parents we found who are active, available online, and with enabled combination profile field selections
                                    if (!String.IsNullOrWhiteSpace(keyProductItem) && !String.IsNullOrWhiteSpace(keyParentProductItem) && parentCombinationProducts.ContainsKey(keyParentProductItem.ToUpper()))
                                    {
                                        ESDRecordProductCombinationParent parentProduct = parentCombinationProducts[keyParentProductItem];

                                        // Get combination product values
                                        foreach (string customFieldSelectPath in WebRequestHTTP.getRecordSetPaths(productItemCustomFieldListPath, webServiceExportRequestParams, itemCurrentPageNumber))
                                        {
                                            foreach (JToken customFieldJsonDataToken in productItemJsonDataToken.SelectTokens(customFieldSelectPath.Trim()))
                                            {
                                                string advCustomFieldInternalID = UtilsDataParserWebServiceJSON.getRecordFieldValueString("@internalId", customFieldJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);
                                                // The value read is the selected list entry's
                                                // internal ID.
                                                string advCustomFieldValue = UtilsDataParserWebServiceJSON.getRecordFieldValueString("platformCore:searchValue.@internalId", customFieldJsonDataToken, jsonDocumentCounter, recordCollectionCounter, itemCurrentPageNumber);

                                                if (!String.IsNullOrWhiteSpace(advCustomFieldInternalID) && !String.IsNullOrWhiteSpace(advCustomFieldValue) && combinationProfileFields.ContainsKey(advCustomFieldInternalID.ToUpper()))
                                                {
                                                    // Filter returned data - see above other filters
                                                    string combinationPrefixID = parentProduct.keyComboProfileID + advCustomFieldInternalID; // When searching retrieving other child product pricing
                                                    string keyFieldValueCombination = parentProduct.keyComboProfileID + advCustomFieldInternalID + "-" + advCustomFieldValue; // Finalize combination profile GUID

                                                    // Retrieve product
                                                    ESDRecordProductCombination productCombination;
                                                    // A child's first value creates its combination
                                                    // record and appends it to the parent's
                                                    // productCombinations through a resized copy.
                                                    if (!parentCombinationArray.TryGetValue(new Tuple<string, string>(keyParentProductItem.ToUpper(), keyProductItem.ToUpper()), out productCombination))
                                                    {
                                                        productCombination = new ESDRecordProductCombination();
                                                        productCombination.keyProductID = keyProductItem;
                                                        productCombination.keyComboProfileID = parentProduct.keyComboProfileID;
                                                        productCombination.fieldValueCombinations = new string[0][];
                                                        parentCombinationArray[new Tuple<string, string>(keyParentProductItem.ToUpper(), keyProductItem.ToUpper())] = productCombination;
                                                        ESDRecordProductCombination[] productCombinationArray = parentProduct.productCombinations;
                                                        Array.Resize(ref productCombinationArray, productCombinationArray.Length + 1);
                                                        productCombinationArray[productCombinationArray.Length - 1] = productCombination;
                                                        parentProduct.productCombinations = productCombinationArray;
                                                    }

                                                    // Parent profile "12-14-" with field 12 and value 3
                                                    // gives the pair ["12-14-12", "12-14-12-3"],
                                                    // matching the profile's field and value IDs.
                                                    string[][] fieldValueCombinations = productCombination.fieldValueCombinations;
                                                    Array.Resize(ref fieldValueCombinations, fieldValueCombinations.Length + 1);
                                                    fieldValueCombinations[fieldValueCombinations.Length - 1] = new string[] { combinationPrefixID, keyFieldValueCombination };
                                                    productCombination.fieldValueCombinations = fieldValueCombinations;
                                                }
                                            }
                                        }
                                    }
                                    jsonDocumentCounter++;
                                }
                            }

                            // Prepare end JSON data processing cursor for looping until all records are processed
                            clpKeyProductsItemValue = UtilsDataParserWebServiceJSON.getRecordFieldValueString(UtilsDataParserWebServiceJSON.evaluateJSONExpression(ESDWebServiceController.replaceDataExportMappingHooks(nodeProductsItemJsonDataPathNext, nodeExportItemPageSize, itemCurrentPageNumber, null, null, null, clpKeyProductsItemValue), webServiceExportRequestParams, 0, 0, itemCurrentPageNumber), jsonDataDocumentToken, jsonDocumentCounter, 0, itemCurrentPageNumber);

                            if (!continueReadJsonDataProcessingStatus)
                            {
                                continueReadJsonDataProcessingStatus = ESDWebServiceController.hasMorePagesOfRecords(jsonDocumentCounter, nodeExportItemPageSize, productItemFriendlyRequestCleanParamsFormat, webServiceExportRequestParams, itemCurrentPageNumber, jsonDataDocumentsToken);
                            }
                        }
                        itemCurrentPageNumber++;
                    }
                    else
                    {
                        resultESDocument.resultStatus = webServiceResultStatus.resultStatus;
                        resultESDocument.message = webServiceResultStatus.message;
                        jsonExportItemProcessStatus = false;
                    }
                }

                // Success only after all pages were processed.
                if (jsonExportItemProcessStatus)
                {
                    resultESDocument.message = ESDWebServiceConstants.getESDocumentMessage(34, 1);
                    resultESDocument.resultStatus = 1;
                }
            }
            catch (Exception)
            {
                resultESDocument.message = ESDWebServiceConstants.getESDocumentMessage(34, 10);
                resultESDocument.resultStatus = 10;
            }

            ESDWebServiceConstants.outputConsoleMessage(34, 2, resultESDocument.message);

            return resultESDocument;
        }
        // Misc ESD - Authentication
        private static bool checkRequestCredentials(bool forceAuthCheck)
        {
            // Returns true without any check when settings do not require authentication and no
            // check is forced. Otherwise it passes the request's Authorization header to
            // ESDWebServiceSettings.checkRequestCredentials; a request without headers, or any
            // exception while reading them, yields false.
            bool authenticated = false;

            if (ESDWebServiceSettings.WEBSERVICE_REQUIRES_AUTHENTICATION || forceAuthCheck) // Authentication off, return true
            {
                try
                {
                    // Reads headers from the current WCF web operation context, so this only works
                    // during a request.
                    IncomingWebRequestContext httpContext = WebOperationContext.Current.IncomingRequest;
                    WebHeaderCollection requestHeaders = httpContext.Headers;

                    // A request with no headers at all stays unauthenticated.
                    if (requestHeaders.HasKeys())
                    {
                        string httpHeaderAuthorization = requestHeaders.Get("Authorization");
                        authenticated = ESDWebServiceSettings.checkRequestCredentials(httpHeaderAuthorization);
                    }
                }
                catch
                {
                }
            }
            else
            {
                authenticated = true;
            }

            return authenticated;
        }
        // Commin ESD - Serialization and return
        private Message serializeESDocument(ESDocument esDocument)
        {
            // Serializes the document with Json.NET and wraps the UTF-8 bytes in a raw WCF JSON
            // message whose HTTP properties copy the outgoing headers and set the JSON content
            // type. It uses WebOperationContext.Current, so it must run inside a WCF operation.
            string resultJsonValue = "";

            // Set before the message is built so the header is among the outgoing headers copied
            // into it below.
            WebOperationContext.Current.OutgoingResponse.Headers[HttpResponseHeader.ContentEncoding] = ESDWebServiceConstants.ESD_ENDPOINT_RESPONSE_COMPRESSION_GZIP;

            try
            {
                // Null members are omitted, so unset record fields do not appear in the JSON.
                var settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };
                resultJsonValue = Newtonsoft.Json.JsonConvert.SerializeObject(esDocument, settings);
            }
            catch (Exception ex)
            {
                // On a serialization error the failure JSON template is returned with {0} replaced
                // by the error text.
                resultJsonValue = ESDWebServiceConstants.ESD_ENDPOINT_FAILURE_JSON.Replace("{0}", ("Error: " + ex.Message));
            }

            // Position reset so the JSON reader starts at the first byte.
            MemoryStream memoryStreamResponse = new MemoryStream(new UTF8Encoding().GetBytes(resultJsonValue));
            memoryStreamResponse.Position = 0;

            // The JSON reader over the stream becomes the message body; maximum quotas lift the
            // reader limits for large documents.
            Message responseMessage = Message.CreateMessage(MessageVersion.None, null, JsonReaderWriterFactory.CreateJsonReader(memoryStreamResponse, System.Xml.XmlDictionaryReaderQuotas.Max));
            // Marks the body as JSON so the web encoder writes it as JSON rather than XML.
            responseMessage.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));
            HttpResponseMessageProperty responseMessageProperty = new HttpResponseMessageProperty();
            responseMessageProperty.Headers.Add(WebOperationContext.Current.OutgoingResponse.Headers);
            // Content type set after copying the headers, so it overrides any copied value.
            responseMessageProperty.Headers[HttpResponseHeader.ContentType] = ESDWebServiceConstants.ESD_ENDPOINT_CONTENT_TYPE_JSON;
            responseMessage.Properties.Add(HttpResponseMessageProperty.Name, responseMessageProperty);
            return responseMessage;
        }
        private static string replaceDataExportMappingHooks(string textValue, int recordsPerPage, int pageNumber, string lastKeyRecordID, string lastKeyRecordID2, string lastKeyRecordID3, string pageIdentifier)
        {
            // With recordsPerPage 1000 and pageNumber 3, {pageOffset} becomes 2000, {pageIndex} 2
            // and {pageNumber} 3. Null key values become empty strings, and the URL and XML
            // variants encode their values. Every caller here passes null for the three lastKey
            // values, so only the page tokens and {pageIdentifier} matter.
            return textValue.Replace("{recordsPerPage}", recordsPerPage.ToString())
                             .Replace("{pageOffset}", ((pageNumber - 1) * recordsPerPage).ToString())
                             .Replace("{pageNumber}", pageNumber.ToString())
                             .Replace("{pageIndex}", (pageNumber - 1).ToString())
                             .Replace("{lastKeyRecordID}", (lastKeyRecordID != null ? lastKeyRecordID : ""))
                             .Replace("{pageIdentifier}", (pageIdentifier != null ? pageIdentifier : ""))
                             .Replace("{lastKeyRecordIDURL}", (lastKeyRecordID != null ? System.Web.HttpUtility.UrlEncode(lastKeyRecordID) : ""))
                             .Replace("{lastKeyRecordIDXML}", (lastKeyRecordID != null ? System.Web.HttpUtility.HtmlEncode(lastKeyRecordID) : ""))
                             .Replace("{lastKeyRecordID2}", (lastKeyRecordID2 != null ? lastKeyRecordID2 : ""))
                             .Replace("{lastKeyRecordID2URL}", (lastKeyRecordID2 != null ? System.Web.HttpUtility.UrlEncode(lastKeyRecordID2) : ""))
                             .Replace("{lastKeyRecordID2XML}", (lastKeyRecordID2 != null ? System.Web.HttpUtility.HtmlEncode(lastKeyRecordID2) : ""))
                             .Replace("{lastKeyRecordID3}", (lastKeyRecordID3 != null ? lastKeyRecordID3 : ""))
                             .Replace("{lastKeyRecordID3URL}", (lastKeyRecordID3 != null ? System.Web.HttpUtility.UrlEncode(lastKeyRecordID3) : ""))
                             .Replace("{lastKeyRecordID3XML}", (lastKeyRecordID3 != null ? System.Web.HttpUtility.HtmlEncode(lastKeyRecordID3) : ""));
        }
        private static bool hasMorePagesOfRecords(int recordCount, int recordsPerPageCount, string pageRecordCountJsonPath, JObject requestParams, int pageNumber, List<JToken> jsonDataDocuments)
        {
            // A page size of 0 or less never asks for more pages.
            bool hasMoreRecords = false;
            // With page size 1000, a page with 1000 rows asks for another and a page with 640
            // stops.
            if (recordsPerPageCount > 0)
            {
                if (!String.IsNullOrWhiteSpace(pageRecordCountJsonPath))
                {
                    // With a path, more pages exist when any document's selected token has at
                    // least page-size children.
                    foreach (JToken jsonDataDocument in jsonDataDocuments)
                    {
                        JToken pageRecords = jsonDataDocument.SelectToken(UtilsDataParserWebServiceJSON.evaluateJSONExpression(pageRecordCountJsonPath.Trim(), requestParams, 0, 0, pageNumber));
                        if (pageRecords != null && pageRecords.Children().Count() >= recordsPerPageCount)
                        {
                            hasMoreRecords = true;
                            break;
                        }
                    }
                }
                else
                {
                    // Without a path, the caller's record count is compared with the page size.
                    if (recordCount >= recordsPerPageCount)
                    {
                        hasMoreRecords = true;
                    }
                }
            }
            return hasMoreRecords;
        }
        private static bool matchesContractPriceLevel(string priceLevelLabel, string contractPriceLevelsMatcherRegex)
        {
            // Case-insensitive match anywhere in the label unless the pattern is anchored, so
            // "contract" matches "Old Contract Rate". A pattern running longer than one second
            // throws RegexMatchTimeoutException, which the enclosing catch blocks turn into status
            // 10.
            return Regex.Match(priceLevelLabel, contractPriceLevelsMatcherRegex, RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1)).Success;
        }
        public Message authenticateUILogin()
        {
            // Forces the credential check even when settings turn authentication off, so the UI
            // login always verifies the header; status 1 on success and 9 otherwise.
            ESDocument apiStatusESDocument = new ESDocument(3, ESDWebServiceConstants.getESDocumentMessage(10, 3));

            if (ESDWebServiceController.checkRequestCredentials(true))
            {
                apiStatusESDocument.message = ESDWebServiceConstants.getESDocumentMessage(10, 1);
                apiStatusESDocument.resultStatus = 1;
            }
            else
            {
                apiStatusESDocument.message = ESDWebServiceConstants.getESDocumentMessage(10, 9);
                apiStatusESDocument.resultStatus = 9;
            }

            ESDWebServiceConstants.outputConsoleMessage(1, 2, apiStatusESDocument.message);

            return serializeESDocument(apiStatusESDocument);
        }
        public Message saveUISettings(Stream requestBody)
        {
            // ESDWebServiceUIController parses and stores the settings, and its result is
            // serialized like the data endpoints.
            return serializeESDocument(ESDWebServiceUIController.saveUISettings(requestBody));
        }
        public Stream getUIWebPageLogin()
        {
            // UI pages are returned as streams straight from ESDWebServiceUIController, without
            // serializeESDocument.
            return ESDWebServiceUIController.getUIWebPageLogin();
        }
        public Stream getUIWebPageSettings()
        {
            return ESDWebServiceUIController.getUIWebPageSettings();
        }
        public Stream getUIAssetFile(string fileName)
        {
            // The requested file name is passed through unchanged.
            return ESDWebServiceUIController.getUIAssetFile(fileName);
        }
    }
}
