using System;
using System.Web;
using System.Runtime.InteropServices;
using System.Net.Http;
using System.Xml.Linq;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.ServiceModel.Channels;
using System.IO;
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
    /// <summary>
    /// Back-End interface for processing client REST API requests
    /// </summary>
    [ServiceContract]
    public interface IESDWebServiceEndPoints {
        /// <summary>
        /// Get Names and IDs of Price Levels as dictionary, returns all Price Levels on NetSuite sorted by Name and grouped by price level IDs
        /// </summary>
        /// <typeparam name="result">JSON</typeparam>
        [OperationContract]
        [WebGet(UriTemplate = "data/price_levels?contract_price_levels_matcher_regex={contractPriceLevelsMatcherRegex}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        Message getPriceLevels(string contractPriceLevelsMatcherRegex);

        /// <summary>
        /// Get Names and IDs of Price Levels as dictionary. Returns all price levels as JSON Associative Array sorted by Name and grouped by price level IDs. In addition to Price IDs, the response returns conversionRate as X or empty, unitPrice as numeric value or empty, quantity which is populated when quanity pricing used or empty, currency name as string or empty and isPercent 1 or 0
        /// </summary>
        /// <typeparam name="result">JSON</typeparam>
        [OperationContract]
        [WebGet(UriTemplate = "data/price_level_unit_pricing?contract_price_levels_matcher_regex={contractPriceLevelsMatcherRegex}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        Message getPriceLevelUnitPricing(string contractPriceLevelsMatcherRegex);

        /// <summary>
        /// Get Quantity Pricing IDs, Item Names and IDs as dictionary, returns all Quantity Pricing Item Summary rows on NetSuite sorted by Name and grouped by item IDs that are multi-dimentional quantity priced items with matrix and advanced matrix child items.
        /// </summary>
        /// <typeparam name="result">JSON</typeparam>
        [OperationContract]
        [WebGet(UriTemplate = "data/price_level_quantity_pricing?contract_price_levels_matcher_regex={contractPriceLevelsMatcherRegex}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        Message getPriceLevelQuantityPricing(string contractPriceLevelsMatcherRegex);

        /// <summary>
        /// Get Customer Account Price IDs as dictionary, returns one single id as customer account price ID
        /// </summary>
        /// <typeparam name="result">JSON</typeparam>
        [OperationContract]
        [WebGet(UriTemplate = "data/price_customer_account_pricing?contract_price_levels_matcher_regex={contractPriceLevelsMatcherRegex}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        Message getCustomerAccountPrices(string contractPriceLevelsMatcherRegex);

        /// <summary>
        /// Get Sell Unit IDs and Names as dictionary
        /// </summary>
        /// <typeparam name="result">JSON</typeparam>
        [OperationContract]
        [WebGet(UriTemplate = "data/sell_units", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        Message getSellUnits();

        /// <summary>
        /// Get Product Sell Units
        /// </summary>
        /// <typeparam name="result">JSON</typeparam>
        [OperationContract]
        [WebGet(UriTemplate = "data/product_sell_units", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        Message getProductSellUnits();

        /// <summary>
        /// Get Product Categories IDs and names as dictionary of category name by category ID.
        /// </summary>
        /// <typeparam name="result">JSON</typeparam>
        [OperationContract]
        [WebGet(UriTemplate = "data/categories", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        Message getCategories();

        /// <summary>
        /// Get Product Combinations for product case qty, units, unit category and units type.
        /// Response:
        /// <code>
        /// {
        ///   statusCode : number, // 200 if succesful, anything else is error
        ///   data : [
        ///     { 
        ///        itemId : number
        ///        itemName : string
        ///        caseQty : number
        ///        unitSellUnitInternalId : number
        ///        caseUnitSellUnitInternalId : number
        ///        unitCategory : string
        ///        unitSellUnit : string
        ///        unitSellUnitIsBase : 0 or 1
        ///        unitSellUnitType : string
        ///        defaultUnit : 0 or 1
        ///        unitsPerCase : number
        ///        unitPrice : number
        ///        unitListPrice : number
        ///        isCaseUnit : 0 or 1
        ///        isCaseUnitIsBase : 0 or 1
        ///     }
        ///   ]
        ///   message : string // provides more explination for errors since statusCode is not 200 to effect more exposure.
        /// }
        /// </code>
        /// </summary>
        /// <typeparam name="result">JSON</typeparam>
        [OperationContract]
        [WebGet(UriTemplate = "data/product_combinations", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        Message getProductCombinations();

        /// <summary>
        /// Unlike the other data endpoints this one leaves BodyStyle at its default, so its
        /// response shape is not pinned to Bare; set it explicitly if clients rely on the same
        /// shape as the rest.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "data/webservice_status", ResponseFormat = WebMessageFormat.Json)]
        Message getWebserviceStatus();

    }

    /// <summary>
    /// Second contract for the admin web page, kept apart from the data contract so it can be
    /// hosted on its own endpoint; it is internal, so only this assembly implements it.
    /// </summary>
    [ServiceContract]
    interface IESDWebServiceUIEndPoints {
        /// <summary>
        /// Returns a raw Stream rather than a Message, so WCF writes the bytes as they are and the
        /// implementation sets the content type for the HTML page.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "login", BodyStyle = WebMessageBodyStyle.Bare)]
        System.IO.Stream getUIWebPageLogin();

        /// <summary>
        /// Shares the "settings" template with saveUISettings below; WCF tells them apart only by
        /// HTTP method, GET here and POST there.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "settings", BodyStyle = WebMessageBodyStyle.Bare)]
        System.IO.Stream getUIWebPageSettings();

        /// <summary>
        /// The body arrives as an unparsed Stream, so the implementation reads and decodes the form
        /// or JSON itself, and nothing limits its size here beyond the binding's limits.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "settings", Method = "POST",
           BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        Message saveUISettings(System.IO.Stream requestBody);

        /// <summary>
        /// fileName comes from a single path segment of the URI, so a value with a slash cannot
        /// match this template, but the implementation still owns checking which files may be
        /// served.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "assets/{fileName}", BodyStyle = WebMessageBodyStyle.Bare)]
        System.IO.Stream getUIAssetFile(string fileName);

        // auth service check
        [OperationContract]
        [WebGet(UriTemplate = "auth", ResponseFormat = WebMessageFormat.Json)]
        Message authenticateUILogin();
    }
}
