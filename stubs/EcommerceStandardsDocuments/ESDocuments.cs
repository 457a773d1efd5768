// Stand-in for the outside EcommerceStandardsDocuments library (no registry serves it): the document
// classes with only the members NetsuiteWebservice uses. Public fields are serialized as the JSON names.
using System.Collections.Generic;

namespace EcommerceStandardsDocuments
{
    public class ESDocument
    {
        public int resultStatus;
        public string message;
        public int totalDataRecords;
        public Dictionary<string, string> configs;

        public ESDocument(int resultStatus, string message)
        {
            this.resultStatus = resultStatus;
            this.message = message;
        }
    }

    public class ESDocumentPrice : ESDocument
    {
        public ESDRecordPrice[] dataRecords;
        public Dictionary<string, string[]> priceGroups;

        public ESDocumentPrice(int resultStatus, string message, ESDRecordPrice[] dataRecords, Dictionary<string, string> configs) : base(resultStatus, message)
        {
            this.dataRecords = dataRecords;
            this.configs = configs;
        }
    }

    public class ESDocumentPriceLevel : ESDocument
    {
        public ESDRecordPriceLevel[] dataRecords;

        public ESDocumentPriceLevel(int resultStatus, string message, ESDRecordPriceLevel[] dataRecords, Dictionary<string, string> configs) : base(resultStatus, message)
        {
            this.dataRecords = dataRecords;
            this.configs = configs;
        }
    }

    public class ESDocumentProduct : ESDocument
    {
        public ESDRecordProduct[] dataRecords;

        public ESDocumentProduct(int resultStatus, string message, ESDRecordProduct[] dataRecords, Dictionary<string, string> configs) : base(resultStatus, message)
        {
            this.dataRecords = dataRecords;
            this.configs = configs;
        }
    }

    public class ESDocumentSellUnit : ESDocument
    {
        public ESDRecordSellUnit[] dataRecords;

        public ESDocumentSellUnit(int resultStatus, string message, ESDRecordSellUnit[] dataRecords, Dictionary<string, string> configs) : base(resultStatus, message)
        {
            this.dataRecords = dataRecords;
            this.configs = configs;
        }
    }

    public class ESDocumentCategory : ESDocument
    {
        public ESDRecordCategory[] dataRecords;

        public ESDocumentCategory(int resultStatus, string message, ESDRecordCategory[] dataRecords, Dictionary<string, string> configs) : base(resultStatus, message)
        {
            this.dataRecords = dataRecords;
            this.configs = configs;
        }
    }

    public class ESDocumentProductCombination : ESDocument
    {
        public ESDRecordProductCombinationParent[] dataRecords;
        public ESDRecordCombinationProfile[] combinationProfiles;

        public ESDocumentProductCombination(int resultStatus, string message, ESDRecordProductCombinationParent[] dataRecords, ESDRecordCombinationProfile[] combinationProfiles, Dictionary<string, string> configs) : base(resultStatus, message)
        {
            this.dataRecords = dataRecords;
            this.combinationProfiles = combinationProfiles;
            this.configs = configs;
        }
    }
}
