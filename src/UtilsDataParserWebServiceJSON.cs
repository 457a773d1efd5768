/*
 * Evaluates the small expression language that endpoint settings use for request bodies, URL
 * parameters, record set paths and record field values. evaluateJSONExpression evaluates only text
 * carrying the ==JSON-FUNC-EVAL== prefix and returns any other text unchanged, while the record
 * field methods evaluate with or without the prefix. Evaluation is one recursive pass:
 * evaluateExpressionPart reads a function call, a quoted literal or a JSON path at a shared
 * position, evaluates the arguments of a call before handing their strings to evaluateFunction,
 * and resolves paths against the request parameters or the current record. Every result is a
 * string, empty when nothing can be resolved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

using Newtonsoft.Json.Linq;

namespace NetsuiteWebservice
{
    /// <summary>
    /// Evaluates the export expressions that request bodies, record set paths and record fields are written in.
    /// An expression is a function NAME(arg, ...), a 'literal' or a JSON path resolved against the context token.
    /// </summary>
    public class UtilsDataParserWebServiceJSON
    {
        public const string JSON_FUNCTION_EVALUATION_PREFIX = "==JSON-FUNC-EVAL==";
        /// <summary>
        /// Only these names are called as functions; any other name followed by ( is read as part
        /// of a JSON path.
        /// </summary>
        private static readonly string[] EXPRESSION_FUNCTIONS = { "CONCAT", "IF", "REPLACE", "TRIM", "SUBSTRING", "INDEXOF", "CALC", "ENCODE", "HASH_MAC", "PARENT_NODE" };

        public static string evaluateJSONExpression(string expression, JObject requestParams, int jsonDocumentCounter, int recordCollectionCounter, int pageNumber)
        {
            // Plain text such as a fixed URL or body passes through as it is, and null stays null.
            if (expression == null || !expression.TrimStart().StartsWith(JSON_FUNCTION_EVALUATION_PREFIX))
            {
                return expression;
            }

            return evaluateExpression(expression.TrimStart().Substring(JSON_FUNCTION_EVALUATION_PREFIX.Length), requestParams);
        }

        public static string getRecordFieldValueString(string fieldExpression, JToken recordToken, int jsonDocumentCounter, int recordCollectionCounter, int pageNumber)
        {
            // The prefix is optional here, so a bare path like price.value works as well as a
            // prefixed expression.
            string expression = (fieldExpression ?? "").TrimStart();

            if (expression.StartsWith(JSON_FUNCTION_EVALUATION_PREFIX))
            {
                expression = expression.Substring(JSON_FUNCTION_EVALUATION_PREFIX.Length);
            }

            return evaluateExpression(expression, recordToken);
        }

        public static decimal getRecordFieldValueDecimal(string fieldExpression, JToken recordToken, int jsonDocumentCounter, decimal defaultValue, int recordCollectionCounter, int pageNumber)
        {
            decimal fieldValue;
            // Parsed with invariant culture, so "12.50" reads as 12.50 whatever the machine's
            // locale; empty or non-numeric text gives defaultValue.
            if (decimal.TryParse(getRecordFieldValueString(fieldExpression, recordToken, jsonDocumentCounter, recordCollectionCounter, pageNumber), NumberStyles.Float, CultureInfo.InvariantCulture, out fieldValue))
            {
                return fieldValue;
            }

            return defaultValue;
        }

        private static string evaluateExpression(string expression, JToken contextToken)
        {
            int position = 0;
            // Only the first complete part counts; the rest of the text is ignored, e.g. "a.b,
            // c.d" gives just the value at a.b.
            return evaluateExpressionPart(expression, ref position, contextToken);
        }

        // Evaluates the function call, literal or JSON path that starts at position, and moves position past it
        private static string evaluateExpressionPart(string expression, ref int position, JToken contextToken)
        {
            skipBlanks(expression, ref position);

            if (position < expression.Length && expression[position] == '\'')
            {
                // A quote ends the literal only when a comma, a closing bracket or the end follows it, so literals may hold quoted XML attributes
                int literalStart = ++position;
                // Example: in 'it's', x the quote after it is followed by s, so the literal is
                // it's and ends at the quote before the comma.
                while (position < expression.Length && !(expression[position] == '\'' && isLiteralEnd(expression, position + 1)))
                {
                    position++;
                }

                // An unclosed literal runs to the end of the expression; Math.Min keeps Substring
                // in range, and a position left one past the end is treated as the end by every
                // later check.
                string literalValue = expression.Substring(literalStart, Math.Min(position, expression.Length) - literalStart);
                position++;
                return literalValue;
            }

            int nameStart = position;
            // Names are letters and underscores only, so HASH_MAC and PARENT_NODE qualify, while a
            // path such as $.items or a bare 2 gives an empty name.
            while (position < expression.Length && (char.IsLetter(expression[position]) || expression[position] == '_'))
            {
                position++;
            }

            string functionName = expression.Substring(nameStart, position - nameStart);
            skipBlanks(expression, ref position);

            // A listed name followed by (, blanks allowed between, is a call; otherwise position
            // returns to nameStart and the text is read as a JSON path, e.g. items[0].name.
            if (position < expression.Length && expression[position] == '(' && Array.IndexOf(EXPRESSION_FUNCTIONS, functionName) >= 0)
            {
                position++;
                List<string> functionArguments = new List<string>();

                skipBlanks(expression, ref position);
                // NAME() takes no arguments; evaluateFunction then pads the list with empty
                // strings.
                if (position < expression.Length && expression[position] == ')')
                {
                    position++;
                }
                else
                {
                    while (position < expression.Length)
                    {
                        functionArguments.Add(evaluateExpressionPart(expression, ref position, contextToken));
                        skipBlanks(expression, ref position);

                        // The character after each argument is consumed whether it is a comma or
                        // ), so any other character also acts as a separator; an expression ending
                        // without ) closes the argument list.
                        if (position >= expression.Length || expression[position++] == ')')
                        {
                            break;
                        }
                    }
                }

                return evaluateFunction(functionName, functionArguments, contextToken);
            }

            // JSON path: runs up to the next comma or closing bracket outside of square brackets
            position = nameStart;
            int squareBracketDepth = 0;
            // Commas and ) inside square brackets, e.g. in a filter like lines[?(@.type == 'a')],
            // stay part of the path.
            while (position < expression.Length && (squareBracketDepth > 0 || (expression[position] != ',' && expression[position] != ')')))
            {
                squareBracketDepth += (expression[position] == '[' ? 1 : (expression[position] == ']' ? -1 : 0));
                position++;
            }

            // The path is trimmed of the blanks around it before lookup.
            return getJSONPathValue(contextToken, expression.Substring(nameStart, position - nameStart).Trim());
        }

        private static string evaluateFunction(string functionName, List<string> arguments, JToken contextToken)
        {
            // Padding to five arguments lets every case read up to arguments[4] without bounds
            // checks; a missing argument reads as an empty string.
            while (arguments.Count < 5)
            {
                arguments.Add("");
            }

            switch (functionName)
            {
                case "CONCAT":
                    // CONCAT joins all arguments; the padding adds nothing.
                    return String.Concat(arguments);
                case "IF":
                    // IF(a, op, b, then, else) compares a and b as ordinal strings; op "!=S"
                    // inverts the test and any other op means equal, e.g. IF(status, '!=S', 'X',
                    // 'open', 'closed') gives open when status is not X.
                    bool valuesEqual = (arguments[0] == arguments[2]);
                    return ((arguments[1] == "!=S" ? !valuesEqual : valuesEqual) ? arguments[3] : arguments[4]);
                case "REPLACE":
                    // Replace throws on an empty search text, so the text is returned unchanged
                    // instead.
                    return (arguments[1].Length == 0 ? arguments[0] : arguments[0].Replace(arguments[1], arguments[2]));
                case "TRIM":
                    return arguments[0].Trim();
                case "SUBSTRING":
                    // The start is clamped to 0..length, and a negative length or one running past
                    // the end takes the rest: SUBSTRING('abcdef', '2', '3') gives cde, and
                    // SUBSTRING('abcdef', '2', '-1') gives cdef. Numbers go in as literals, since
                    // a bare 2 would be read as a path.
                    int startIndex = Math.Min(Math.Max(parseInteger(arguments[1]), 0), arguments[0].Length);
                    int length = parseInteger(arguments[2]);
                    return arguments[0].Substring(startIndex, (length < 0 || startIndex + length > arguments[0].Length) ? arguments[0].Length - startIndex : length);
                case "INDEXOF":
                    // Gives -1 when the text is not found, and 0 for an empty search text.
                    return arguments[0].IndexOf(arguments[1], StringComparison.Ordinal).ToString(CultureInfo.InvariantCulture);
                case "CALC":
                    return calculate(arguments[0], arguments[1].Trim());
                case "ENCODE":
                    // Only URL is recognised, in any letter case; any other mode returns the text
                    // unchanged.
                    return (arguments[1].ToUpper() == "URL" ? Uri.EscapeDataString(arguments[0]) : arguments[0]);
                case "HASH_MAC":
                    // The algorithm comes from the third argument, e.g. SHA256 selects HMACSHA256;
                    // key and message are taken as UTF-8 and the hash is returned as Base64.
                    using (HMAC hashAlgorithm = HMAC.Create("HMAC" + arguments[2].ToUpper()))
                    {
                        hashAlgorithm.Key = Encoding.UTF8.GetBytes(arguments[1]);
                        return Convert.ToBase64String(hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(arguments[0])));
                    }
                case "PARENT_NODE":
                    // A non-numeric or missing depth parses as 0.
                    return getParentNodeValue(contextToken, arguments[0], parseInteger(arguments[1]));
            }

            return "";
        }

        // CALC(value, 'op number') with op one of + - * /; a quotient always carries its decimal point, which the token passport's timestamp is cut at
        private static string calculate(string value, string operation)
        {
            decimal leftValue, rightValue;
            // Both numbers parse with invariant culture; unparsable text or an operation shorter
            // than two characters gives an empty string. Example: CALC('1700000000123', '/1000')
            // gives 1700000000.123.
            if (operation.Length < 2 || !decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out leftValue) || !decimal.TryParse(operation.Substring(1), NumberStyles.Float, CultureInfo.InvariantCulture, out rightValue))
            {
                return "";
            }

            // The first character picks the operator and the rest is the number, e.g. '*2' or
            // '-1'; any other operator character gives an empty string.
            switch (operation[0])
            {
                case '+':
                    return (leftValue + rightValue).ToString(CultureInfo.InvariantCulture);
                case '-':
                    return (leftValue - rightValue).ToString(CultureInfo.InvariantCulture);
                case '*':
                    return (leftValue * rightValue).ToString(CultureInfo.InvariantCulture);
                case '/':
                    // Division by zero gives an empty string; the format keeps at least one
                    // decimal, so 10 / 2 gives 5.0, and allows at most 28.
                    return (rightValue == 0 ? "" : (leftValue / rightValue).ToString("0.0###########################", CultureInfo.InvariantCulture));
            }

            return "";
        }

        // The path's value on an enclosing object: the depth-th one, or with depth -1 the nearest one where the path has a value
        private static string getParentNodeValue(JToken contextToken, string jsonPath, int depth)
        {
            int parentDepth = 0;
            // Only JObject ancestors count as levels; the arrays and properties between them are
            // skipped. For a record inside orders[0].lines, depth 1 is the order object and depth
            // 2 the root.
            for (JToken parentToken = (contextToken != null ? contextToken.Parent : null); parentToken != null; parentToken = parentToken.Parent)
            {
                if (parentToken is JObject)
                {
                    parentDepth++;
                    string parentValue = getJSONPathValue(parentToken, jsonPath);

                    // With depth 0 no level can match, so the result is empty; with -1, a path
                    // found on no ancestor also gives empty.
                    if ((depth < 0 && parentValue != "") || parentDepth == depth)
                    {
                        return parentValue;
                    }
                }
            }

            return "";
        }

        private static string getJSONPathValue(JToken contextToken, string jsonPath)
        {
            JToken valueToken = null;

            if (contextToken != null && jsonPath.Length > 0)
            {
                try
                {
                    // Errors from SelectToken, such as a path matching several tokens, are
                    // swallowed and give an empty string.
                    valueToken = contextToken.SelectToken(jsonPath);
                }
                catch (Exception)
                {
                }
            }

            // An XML element with attributes and text holds its text under #text
            if (valueToken is JObject)
            {
                valueToken = valueToken["#text"];
            }

            // Arrays, missing values and JSON null give an empty string; other values use
            // invariant formatting, e.g. 1.5 gives 1.5 and true gives True.
            return (valueToken is JValue ? Convert.ToString(((JValue)valueToken).Value, CultureInfo.InvariantCulture) : null) ?? "";
        }

        private static bool isLiteralEnd(string expression, int position)
        {
            skipBlanks(expression, ref position);
            // Blanks may stand between the closing quote and the comma or ).
            return (position >= expression.Length || expression[position] == ',' || expression[position] == ')');
        }

        private static void skipBlanks(string expression, ref int position)
        {
            while (position < expression.Length && char.IsWhiteSpace(expression[position]))
            {
                position++;
            }
        }

        private static int parseInteger(string value)
        {
            int integerValue;
            // Blank or non-numeric text gives 0.
            return (int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out integerValue) ? integerValue : 0);
        }
    }
}
