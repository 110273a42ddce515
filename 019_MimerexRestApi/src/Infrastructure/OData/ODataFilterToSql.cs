/*
 * Builds T-SQL fragments from OData text in two separate ways. ConvertFilter parses the $filter
 * into a syntax tree and walks it recursively with a Writer, which emits SQL text and appends each
 * literal value to the caller's dictionary. ConvertOrderBy never parses; it splits the text on
 * commas and checks each name against a regex. The dictionary is the only shared state: new
 * parameter names are numbered from the @filter_ keys it already holds, so several conversions can
 * fill one dictionary. Both methods return null for blank input. The caller must run the returned
 * text together with the dictionary's values as command parameters.
 */
using System.Globalization;
using System.Text;
using Microsoft.OData;
using Microsoft.OData.UriParser;
using Mimerex.RestApi.Infrastructure.Helpers;

namespace Mimerex.RestApi.Infrastructure.OData
{
    /// <summary>
    /// Turns an OData $filter or $orderby into T-SQL over the columns of a query: names become
    /// bracketed column names (their _xNNNN_ escapes decoded, as the reporting columns are
    /// named), values become parameters (@filter_0, @filter_1, ...) added to the
    /// given dictionary; true and false are written as cast(1 as bit) and cast(0 as bit). The text
    /// is parsed without a model, so a name the query does not have fails in SQL Server. What the
    /// converter does not know (lambdas, paths, other functions) raises ODataException.
    /// </summary>
    public static class ODataFilterToSql
    {
        /// <summary>
        /// This is passed to the OData parser as its recursion limit, so a more deeply nested
        /// filter fails while it is being parsed.
        /// </summary>
        private const int MaxDepth = 100;
        /// <summary>
        /// The prefix both names new parameters and picks out which existing keys count toward the
        /// next number.
        /// </summary>
        private const string ParamPrefix = "@filter_";

        public static string ConvertFilter(string filter, Dictionary<string, object> parameters)
        {
            if (string.IsNullOrWhiteSpace(filter))
            {
                // The result is null, not an empty string, so callers must leave out the WHERE
                // clause instead of appending nothing.
                return null;
            }

            var token = new UriQueryExpressionParser(MaxDepth).ParseFilter(filter);
            return new Writer(parameters).Write(token);
        }

        /// <summary>
        /// "name desc, id" gives "[name] DESC, [id] ASC"; null for an empty $orderby.
        /// </summary>
        public static string ConvertOrderBy(string orderBy)
        {
            if (string.IsNullOrWhiteSpace(orderBy))
            {
                return null;
            }

            // The direction is compared case-sensitively, so "name DESC" throws. An empty item, as
            // in "a,,b", has no parts and also throws.
            return string.Join(", ", orderBy.Split(',').Select(item =>
            {
                var parts = item.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length is < 1 or > 2 || !OrderByName.IsMatch(parts[0])
                    || (parts.Length == 2 && parts[1] != "asc" && parts[1] != "desc"))
                {
                    throw new ODataException($"'{item.Trim()}' is not a property to order by.");
                }

                return QuoteName(parts[0]) + (parts.Length == 2 && parts[1] == "desc" ? " DESC" : " ASC");
            }));
        }

        /// <summary>
        /// The name must start with a letter or underscore and continue with letters, digits or
        /// underscores. A path such as "a/b" therefore cannot be ordered by.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex OrderByName = new(@"^[A-Za-z_][A-Za-z0-9_]*$");

        private static string Column(QueryToken token)
        {
            // Only a single-segment property qualifies; "a/b" has a NextToken and is rejected.
            if (token is EndPathToken path && path.NextToken == null)
            {
                return QuoteName(path.Identifier);
            }

            throw new ODataException($"Only a property name can be ordered by or compared, not '{token}'.");
        }

        /// <summary>
        /// Closing brackets in the decoded name are doubled, so the name cannot end the bracketed
        /// identifier early.
        /// </summary>
        private static string QuoteName(string name) => "[" + name.DecodeODataSpecialChars().Replace("]", "]]") + "]";

        private sealed class Writer
        {
            private readonly Dictionary<string, object> parameters;

            public Writer(Dictionary<string, object> parameters)
            {
                this.parameters = parameters;
            }

            public string Write(QueryToken token)
            {
                switch (token)
                {
                    case BinaryOperatorToken binary:
                        return WriteBinary(binary);
                    case UnaryOperatorToken unary:
                        // Any unary operator other than Not is written as negation.
                        return unary.OperatorKind == UnaryOperatorKind.Not
                            ? "NOT (" + Write(unary.Operand) + ")"
                            : "-(" + Write(unary.Operand) + ")";
                    case LiteralToken literal:
                        return WriteValue(literal.Value);
                    case EndPathToken:
                        return Column(token);
                    case FunctionCallToken function:
                        return WriteFunction(function);
                    case InToken inToken:
                        return WriteIn(inToken);
                    default:
                        throw new ODataException($"The filter part '{token.Kind}' is not supported.");
                }
            }

            private string WriteBinary(BinaryOperatorToken binary)
            {
                // A comparison with null becomes IS NULL / IS NOT NULL.
                bool leftNull = binary.Left is LiteralToken { Value: null };
                bool rightNull = binary.Right is LiteralToken { Value: null };
                // For example, "x eq null" gives "[x] IS NULL" and "null ne x" gives "[x] IS NOT
                // NULL". Other operators against null fall through and write a NULL literal, as in
                // "[x] > NULL".
                if ((leftNull || rightNull) && (binary.OperatorKind == BinaryOperatorKind.Equal || binary.OperatorKind == BinaryOperatorKind.NotEqual))
                {
                    var operand = Write(rightNull ? binary.Left : binary.Right);
                    return operand + (binary.OperatorKind == BinaryOperatorKind.Equal ? " IS NULL" : " IS NOT NULL");
                }

                // Any operator kind not listed here, such as Has, throws.
                string op = binary.OperatorKind switch
                {
                    BinaryOperatorKind.Or => "OR",
                    BinaryOperatorKind.And => "AND",
                    BinaryOperatorKind.Equal => "=",
                    BinaryOperatorKind.NotEqual => "<>",
                    BinaryOperatorKind.GreaterThan => ">",
                    BinaryOperatorKind.GreaterThanOrEqual => ">=",
                    BinaryOperatorKind.LessThan => "<",
                    BinaryOperatorKind.LessThanOrEqual => "<=",
                    BinaryOperatorKind.Add => "+",
                    BinaryOperatorKind.Subtract => "-",
                    BinaryOperatorKind.Multiply => "*",
                    BinaryOperatorKind.Divide => "/",
                    BinaryOperatorKind.Modulo => "%",
                    _ => throw new ODataException($"The operator '{binary.OperatorKind}' is not supported."),
                };

                var sql = Write(binary.Left) + " " + op + " " + Write(binary.Right);
                // And and Or are wrapped in parentheses so the tree's grouping survives. For
                // example, "a eq 1 or b eq 2 and c eq 3" gives "([a] = @filter_0 OR ([b] =
                // @filter_1 AND [c] = @filter_2))", numbered from an empty dictionary because the
                // left side is written first.
                return binary.OperatorKind is BinaryOperatorKind.Or or BinaryOperatorKind.And ? "(" + sql + ")" : sql;
            }

            private string WriteValue(object value)
            {
                switch (value)
                {
                    case null:
                        return "NULL";
                    case bool b:
                        // T-SQL has no boolean literal, so the value is cast to bit to compare
                        // with bit columns.
                        return b ? "cast(1 as bit)" : "cast(0 as bit)";
                    case Microsoft.OData.Edm.Date date:
                        // The OData Date and TimeOfDay structs are converted to DateTime and
                        // TimeSpan before they are stored as parameter values.
                        return AddParameter((DateTime)date);
                    case Microsoft.OData.Edm.TimeOfDay time:
                        return AddParameter((TimeSpan)time);
                    default:
                        return AddParameter(value);
                }
            }

            private string AddParameter(object value)
            {
                // For example, a dictionary holding "@id" and "@filter_0" counts one prefixed key,
                // so the new name is "@filter_1".
                var name = ParamPrefix + parameters.Count(p => p.Key.StartsWith(ParamPrefix, StringComparison.Ordinal)).ToString(CultureInfo.InvariantCulture);
                parameters.Add(name, value);
                return name;
            }

            private string WriteIn(InToken inToken)
            {
                // The right side is the parenthesised list as written, e.g. (1,2,'a').
                var text = (inToken.Right as LiteralToken)?.Value as string;
                if (text == null || !text.StartsWith('(') || !text.EndsWith(')'))
                {
                    throw new ODataException("The list of the 'in' operator is not supported.");
                }

                // The outer parentheses are stripped and each item is parsed on its own. For
                // example, "(1,'a,b')" splits into "1" and "'a,b'" and yields two parameters.
                var items = SplitList(text[1..^1])
                    .Select(item => WriteValue(ParseLiteral(item)))
                    .ToList();
                if (items.Count == 0)
                {
                    // "x IN ()" is not valid T-SQL, so an empty list becomes a condition that
                    // never holds. The left side is not written at all in that case.
                    return "1=0";
                }

                return Write(inToken.Left) + " IN (" + string.Join(", ", items) + ")";
            }

            private static object ParseLiteral(string item)
            {
                // Each item is parsed as a complete filter and must come out as a literal; a
                // property name such as "x" throws.
                var token = new UriQueryExpressionParser(MaxDepth).ParseFilter(item.Trim());
                if (token is LiteralToken literal)
                {
                    return literal.Value;
                }

                throw new ODataException($"'{item}' is not a value.");
            }

            private static IEnumerable<string> SplitList(string list)
            {
                var current = new StringBuilder();
                bool inString = false;
                for (int i = 0; i < list.Length; i++)
                {
                    char c = list[i];
                    if (c == '\'')
                    {
                        // A doubled quote toggles twice, so in 'O''Brien' the comma test stays
                        // inside the string.
                        inString = !inString;
                    }

                    if (c == ',' && !inString)
                    {
                        yield return current.ToString();
                        current.Clear();
                        continue;
                    }

                    current.Append(c);
                }

                // A trailing segment that is blank after trimming is dropped, so "(1,)" gives one
                // item.
                if (current.ToString().Trim().Length > 0)
                {
                    yield return current.ToString();
                }
            }

            private string WriteFunction(FunctionCallToken function)
            {
                var args = function.Arguments.Select(a => a.ValueToken).ToList();

                string Arg(int i) => Write(args[i]);

                void Expect(int count)
                {
                    if (args.Count != count)
                    {
                        throw new ODataException($"The function '{function.Name}' takes {count} arguments.");
                    }
                }

                // Function names match case-insensitively. The lowercased name for the date parts
                // is also the T-SQL DATEPART keyword.
                switch (function.Name.ToLowerInvariant())
                {
                    case "contains":
                        Expect(2);
                        return Like(args, "%", "%");
                    case "startswith":
                        Expect(2);
                        return Like(args, "", "%");
                    case "endswith":
                        Expect(2);
                        return Like(args, "%", "");
                    case "tolower":
                        Expect(1);
                        return "LOWER(" + Arg(0) + ")";
                    case "toupper":
                        Expect(1);
                        return "UPPER(" + Arg(0) + ")";
                    case "trim":
                        Expect(1);
                        return "LTRIM(RTRIM(" + Arg(0) + "))";
                    case "length":
                        Expect(1);
                        return "LEN(" + Arg(0) + ")";
                    case "year":
                    case "month":
                    case "day":
                    case "hour":
                    case "minute":
                    case "second":
                        Expect(1);
                        return "DATEPART(" + function.Name.ToLowerInvariant() + ", " + Arg(0) + ")";
                    case "date":
                        Expect(1);
                        return "CAST(" + Arg(0) + " AS date)";
                    default:
                        throw new ODataException($"The function '{function.Name}' is not supported.");
                }
            }

            /// <summary>
            /// A literal pattern is escaped so its %, _ and [ match themselves.
            /// </summary>
            private string Like(IList<QueryToken> args, string before, string after)
            {
                var column = Write(args[0]);
                // For example, contains(name,'50%_') gives "[name] LIKE @filter_0" with the value
                // "%50[%][_]%".
                if (args[1] is LiteralToken { Value: string text })
                {
                    var escaped = text.Replace("[", "[[]").Replace("%", "[%]").Replace("_", "[_]");
                    return column + " LIKE " + AddParameter(before + escaped + after);
                }

                var pattern = Write(args[1]);
                // When the pattern is not a literal, it is joined to the wildcards in SQL, and any
                // % or _ it contains still act as wildcards.
                return column + " LIKE " + (before.Length > 0 ? "'%' + " : "") + pattern + (after.Length > 0 ? " + '%'" : "");
            }
        }
    }
}
