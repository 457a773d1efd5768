// Stand-in for the outside EcommerceStandardsDocuments library (no registry serves it): the record
// classes with only the fields NetsuiteWebservice sets or reads. Field names are the JSON names.
namespace EcommerceStandardsDocuments
{
    public class ESDRecordPrice
    {
        public string keyAccountID;
        public string keyPriceGroupID;
        public string keyPriceLevelID;
        public string keyProductID;
        public string keySellUnitID;
        public decimal price;
        public decimal quantity;
        public string referenceID;
        public string referenceType;
    }

    public class ESDRecordPriceLevel
    {
        public string keyPriceLevelID;
        public string label;
    }

    public class ESDRecordProduct
    {
        public string keyProductID;
        public string productCode;
        public string keySellUnitID;
        public ESDRecordSellUnit[] sellUnits;
    }

    public class ESDRecordSellUnit
    {
        public string keySellUnitID;
        public string sellUnitLabel;
        public string sellUnitCode;
        public string isBaseUnit;
        public decimal baseQuantity;
        public string isPricedOffBaseUnit;
        public string keySellUnitParentID;
    }

    public class ESDRecordCategory
    {
        public string keyCategoryID;
        public string categoryCode;
        public string name;
        public string metaTitle;
        public string keyCategoryParentID;
        public string[] keyProductIDs;
    }

    public class ESDRecordCombinationProfile
    {
        public string keyComboProfileID;
        public string profileName;
        public string description;
        public ESDRecordCombinationProfileField[] combinationFields;
    }

    public class ESDRecordCombinationProfileField
    {
        public string keyComboProfileFieldID;
        public string fieldName;
        public string[] fieldValueIDs;
        public string[] fieldValues;
    }

    public class ESDRecordProductCombinationParent
    {
        public string keyProductID;
        public string keyComboProfileID;
        public ESDRecordProductCombination[] productCombinations;
    }

    public class ESDRecordProductCombination
    {
        public string keyProductID;
        public string keyComboProfileID;
        public string[][] fieldValueCombinations;
    }

    /// <summary>
    /// The stub declares no fields here, unlike the library's stock quantity record, which carries
    /// product and quantity fields.
    /// </summary>
    public class ESDRecordStockQuantity
    {
    }
}
