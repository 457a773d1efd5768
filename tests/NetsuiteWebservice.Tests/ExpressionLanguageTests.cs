/*
 * Checks the expression language of UtilsDataParserWebServiceJSON: field paths, the string,
 * compare and arithmetic functions, the evaluation prefix, union splitting of record set paths,
 * parent lookups in JSON converted from XML, and the signed token passport built from the
 * credentials template. Each test calls the static parser directly against a small JObject or
 * XML-derived token, with no service running.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

using NetsuiteWebservice;

namespace NetsuiteWebservice.Tests
{
    public class ExpressionLanguageTests
    {
        private static readonly JObject record = JObject.Parse(@"{ ""name"": "" Parent : Child "", ""rate"": ""12.5"", ""flag"": ""true"", ""ns:unit"": { ""@internalId"": ""7"", ""#text"": ""Box"" } }");

        /// <summary>
        /// Example: REPLACE(TRIM(name),' : ','-') first trims " Parent : Child " to "Parent :
        /// Child", then gives "Parent-Child". IF with '!=S' on a missing field compares "" with '',
        /// so it takes the else value 'none'. CALC keeps the one decimal place of 12.5, giving
        /// "25.0".
        /// </summary>
        [Theory]
        [InlineData("CONCAT(name,'-',rate)", " Parent : Child -12.5")]
        [InlineData("IF(flag,'==S','true','Y','N')", "Y")]
        [InlineData("IF(flag,'!=S','true','Y','N')", "N")]
        [InlineData("IF(missing,'!=S','',missing,'none')", "none")]
        [InlineData("REPLACE(TRIM(name),' : ','-')", "Parent-Child")]
        [InlineData("INDEXOF(name,'x')", "-1")]
        [InlineData("CALC(rate,'* 2')", "25.0")]
        [InlineData("ENCODE('a b&c','URL')", "a%20b%26c")]
        [InlineData("ns:unit.@internalId", "7")]
        [InlineData("ns:unit", "Box")]
        [InlineData("missing.path", "")]
        public void EachFunctionEvaluatesAgainstTheRecord(string expression, string expected)
        {
            Assert.Equal(expected, UtilsDataParserWebServiceJSON.getRecordFieldValueString(expression, record, 0, 0, 1));
            // The same expression must give the same text with or without the evaluation prefix.
            Assert.Equal(expected, UtilsDataParserWebServiceJSON.getRecordFieldValueString(UtilsDataParserWebServiceJSON.JSON_FUNCTION_EVALUATION_PREFIX + expression, record, 0, 0, 1));
        }

        [Fact]
        public void DecimalFieldFallsBackToItsDefault()
        {
            Assert.Equal(12.5m, UtilsDataParserWebServiceJSON.getRecordFieldValueDecimal("rate", record, 0, 1, 0, 1));
            // "name" is not a number, so the call answers the default passed to it, 1 here.
            Assert.Equal(1m, UtilsDataParserWebServiceJSON.getRecordFieldValueDecimal("name", record, 0, 1, 0, 1));
        }

        [Fact]
        public void QuotesOfXmlAttributesStayInsideSoapBodyLiterals()
        {
            JObject requestParams = new JObject { ["nonce"] = "N1", ["page"] = "2" };
            // The newline and spaces after the prefix still count as an expression. Single quotes
            // inside the XML attributes must not end the literal. page is "2", so IF takes its
            // else branch.
            string body = UtilsDataParserWebServiceJSON.evaluateJSONExpression(@"==JSON-FUNC-EVAL==
                CONCAT('<search xsi:type='platformMsgs:SearchRequest' a='x'/><nonce>',nonce,'</nonce>',IF(page,'==S','1',CONCAT('<first/>'),CONCAT('<more id='a'/>')))", requestParams, 0, 0, 1);

            Assert.Equal("<search xsi:type='platformMsgs:SearchRequest' a='x'/><nonce>N1</nonce><more id='a'/>", body);
            // Text without the prefix comes back unchanged.
            Assert.Equal("plain text, kept as it is", UtilsDataParserWebServiceJSON.evaluateJSONExpression("plain text, kept as it is", requestParams, 0, 0, 1));
        }

        [Fact]
        public void RecordSetPathsAreSplitOnUnion()
        {
            // The literal '2' is not '1', so both "searchResponse" become
            // "searchMoreWithIdResponse". Splitting on --UNION-- gives trimmed paths, and the
            // empty part after the last separator is dropped.
            Assert.Equal(new[] { "a.searchMoreWithIdResponse.record", "a.searchMoreWithIdResponse.record[*]" },
                WebRequestHTTP.getRecordSetPaths("==JSON-FUNC-EVAL==REPLACE('a.searchResponse.record --UNION-- a.searchResponse.record[*] --UNION-- ','searchResponse',IF('2','==S','1','searchResponse','searchMoreWithIdResponse'))", new JObject(), 2));
        }

        [Fact]
        public void ParentNodeReadsAnEnclosingObject()
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml("<record internalId='5'><uomList><uom><unitName>Each</unitName></uom><uom><unitName>Box</unitName></uom></uomList></record>");
            // SerializeXmlNode turns the attribute into "@internalId" and the two repeated uom
            // elements into an array, so uom[1] is the Box unit.
            JToken document = JToken.Parse(JsonConvert.SerializeXmlNode(xmlDocument));
            JToken secondUnit = document.SelectToken("record.uomList.uom[1]");

            Assert.Equal("Box", UtilsDataParserWebServiceJSON.getRecordFieldValueString("unitName", secondUnit, 0, 0, 1));
            // The uom object has no "@internalId" of its own, so PARENT_NODE finds it on the
            // enclosing record.
            Assert.Equal("5", UtilsDataParserWebServiceJSON.getRecordFieldValueString("PARENT_NODE('@internalId','-1')", secondUnit, 0, 0, 1));
        }

        [Theory]
        [InlineData("1765600000123")]
        [InlineData("1765600000000")]
        public void TokenPassportCarriesTheSignatureOfItsNonceAndTimestamp(string datetimeNowUTCUnix)
        {
            // These are static settings, so they stay set after this test for any later code in
            // the process.
            ESDWebServiceSettings.WEB_SERVICE_NETSUITE_ACCOUNT = "TSTDRV 1";
            ESDWebServiceSettings.WEB_SERVICE_NETSUITE_CONSUMER_KEY = "consumer+key";
            ESDWebServiceSettings.WEB_SERVICE_NETSUITE_CONSUMER_SECRET = "consumerSecret";
            ESDWebServiceSettings.WEB_SERVICE_NETSUITE_TOKEN = "token";
            ESDWebServiceSettings.WEB_SERVICE_NETSUITE_TOKEN_SECRET = "token/secret";
            JObject requestParams = new JObject { ["nonce"] = "AbC123", ["datetimenow_utc_unix"] = datetimeNowUTCUnix };

            XmlDocument tokenPassport = new XmlDocument();
            // The credentials template is wrapped in a CONCAT literal and evaluated with the nonce
            // and the millisecond timestamp from requestParams. The result must be well-formed
            // XML.
            tokenPassport.LoadXml(UtilsDataParserWebServiceJSON.evaluateJSONExpression("==JSON-FUNC-EVAL==CONCAT('" + ESDWebServiceSettings.getWebServiceNetsuiteSOAPRequestCredentials() + "')", requestParams, 0, 0, 1));

            string expectedSignature;
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes("consumerSecret&token%2Fsecret")))
            {
                // Expected signature: HMAC-SHA256, in Base64, of account, consumer key, token,
                // nonce and timestamp joined by '&', each URL-encoded ("TSTDRV 1" becomes
                // "TSTDRV%201"). It is keyed by the encoded consumer secret and token secret
                // joined by '&'.
                expectedSignature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes("TSTDRV%201&consumer%2Bkey&token&AbC123&1765600000")));
            }

            Assert.Equal("TSTDRV 1", tokenPassport.DocumentElement["platformCore:account"].InnerText);
            Assert.Equal("AbC123", tokenPassport.DocumentElement["platformCore:nonce"].InnerText);
            // Both inputs drop their last three digits, so 1765600000123 and 1765600000000 each
            // give timestamp 1765600000.
            Assert.Equal("1765600000", tokenPassport.DocumentElement["platformCore:timestamp"].InnerText);
            Assert.Equal(expectedSignature, tokenPassport.DocumentElement["platformCore:signature"].InnerText);
        }
    }
}
