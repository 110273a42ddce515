/*
 * Builds T-SQL fragments and scripts as strings, and adds two helpers for SQL LIKE patterns
 * evaluated in .NET. FTSBuildCondition turns free search text into CONTAINS predicates over
 * several columns. GetObjectPropertiesSelect unpivots the chosen NodeCust columns into name/value
 * rows. The temp-table helpers emit scripts that drop and recreate #map or #NodeRelation. The LIKE
 * helpers tell whether a pattern needs only a prefix/suffix string comparison, and they translate
 * a pattern into a .NET regex.
 */
using System.Text;
using System.Text.RegularExpressions;
using Mimerex.API.Common.Model.Database;
using Mimerex.Global;

namespace Mimerex.API.Utils
{
    /// <summary>
    /// Common SQL helpers.
    /// </summary>
    public static class SqlHelpers
    {
        /// <summary>
        /// This is the chunk size passed to ToChunks, so each insert statement in
        /// ConvertDictToTempTable holds one chunk of the map.
        /// </summary>
        public const int MaxSqlBatchSize = 900;

        /// <summary>
        /// Some SQL servers support FTS extensions, we can check that by <see cref="Common.Repository.Interfaces.IRepositoryInfo.SupportsFTS"/>
        /// If not, we must create fake FTS-predicate using Contains('xx') and dynamic string
        /// </summary>
        public static string FTSBuildCondition(string expression, string[] columns, string additionalCondition = null)
        {
            // Double quotes, apostrophes and asterisks become spaces and so split words; for
            // example "can't" becomes the two words "can" and "t".
            expression ??= string.Empty;
            List<string> specialChars = new List<string>();
            specialChars.Add("\"");
            specialChars.Add("'");
            specialChars.Add("*");
            foreach (string specialChar in specialChars)
            {
                expression = expression.Replace(specialChar, " ");
            }
            // This broader list only decides which words are skipped and which lose the
            // inflectional form. The words themselves are written unchanged.
            specialChars = "\" ' * @ # ? ; % & ( ) = | { } [ ] ; : § < > ' - ^ . / !".Split(' ').ToList();
            string condition = "(\r\n ";
            bool isSqlConditionEmpty = true;
            foreach (var column in columns)
            {
                int originalWordsCounter = 0;
                string Statement = "";
                if (expression != null)
                {
                    string[] words = expression.Split();
                    condition += "CONTAINS(" + column + ", N'";
                    foreach (string word in words)
                    {
                        string trimmedWord = word;
                        foreach (string specialChar in specialChars)
                        {
                            trimmedWord = trimmedWord.Replace(specialChar, "");
                        }
                        // A word made only of special characters, such as "-", is skipped, and so
                        // is an empty item produced by repeated whitespace.
                        if (trimmedWord.Length == 0 || word.Length == 0)
                        {
                            continue;
                        }

                        string inflectional = string.Empty;
                        // Only a word with no special character gets FORMSOF(INFLECTIONAL). For
                        // example, "printer" yields (FORMSOF(INFLECTIONAL, "printer" ) OR
                        // "printer*"), while "e-mail" yields only ("e-mail*").
                        if (!specialChars.Any(word.Contains))
                        {
                            inflectional = "FORMSOF(INFLECTIONAL, \"" + word + "\" ) OR ";
                        }

                        var statementPart = "(" + inflectional + "\"" + word + "*\")";
                        // Words stop being added once a column's statement would exceed 4000
                        // characters, so the remaining words are dropped for that column. The
                        // words that are kept are joined with AND.
                        if (Statement.Length + statementPart.Length > 4000)
                        {
                            break;
                        }

                        if (originalWordsCounter > 0)
                        {
                            Statement += " \r\nAND ";
                        }

                        Statement += statementPart;
                        originalWordsCounter++;
                    }
                    condition += Statement + "')";
                }

                if (originalWordsCounter > 0)
                {
                    isSqlConditionEmpty = false;
                }
                // Column predicates are joined with OR, so a row matches when any one column
                // contains all the kept words.
                condition += "\r\n OR ";
            }

            // Removing three characters drops only the trailing "OR " of the last separator and
            // leaves a line break and a space. additionalCondition is appended verbatim after
            // that, so it has to begin with its own connector, such as OR.
            condition = condition.Remove(condition.Length - 3);

            if (!string.IsNullOrEmpty(additionalCondition))
            {
                condition += additionalCondition;
            }

            condition += ")";

            // When no word survived in any column, including when columns is empty, the result is
            // "(0=1)". That matches no row and discards additionalCondition.
            if (isSqlConditionEmpty)
            {
                condition = "(0=1)";
                return condition;
            }

            return condition;
        }

        public static string GetObjectPropertiesSelect(IEnumerable<tblKind> properties, int localeId, bool useWhereCondition, bool useJoinCondition)
        {
            // With no properties, this fallback returns a single row of nulls under the same
            // column names.
            string res = "select null as NodeId, null as TextValue, null as PropName";
            string values = string.Join(", ", properties.Select(p =>
            {
                // Dates are formatted by Internal.fnFormatDate with the caller's localeId. Floats
                // go through Internal.fnFormatFloat with a fixed argument. Every other kind is
                // converted to nvarchar(255). Column names are inserted verbatim, both as the
                // PropName literal and inside brackets.
                var kindDataType = (KindDataType.KindDataTypeIdEnum)p.KindDataTypeId;
                return kindDataType switch
                {
                    KindDataType.KindDataTypeIdEnum.Date => $"('{p.ColumnName}', convert(nvarchar(255), Internal.fnFormatDate(ncc.[{p.ColumnName}],{localeId})))",
                    KindDataType.KindDataTypeIdEnum.Float => $"('{p.ColumnName}', Internal.fnFormatFloat(ncc.[{p.ColumnName}],1033))",
                    _ => $"('{p.ColumnName}', convert(nvarchar(255), ncc.[{p.ColumnName}]))",
                };
            }));

            if (!string.IsNullOrEmpty(values))
            {
                // Each NodeCust row becomes one output row per listed column. The flags add a join
                // to a #objects table and a filter on an @objectId parameter, which the caller
                // must supply.
                res = $@"
			    select
				    ncc.NodeId as NodeId,
				    PropName,
			    TextValue
			    from NodeCust ncc
			    {(useJoinCondition ? "join #objects on #objects.id = ncc.NodeId" : "")}
			    cross apply (values
					    {values}
				    ) as CrossApplied (PropName, TextValue)
			    {(useWhereCondition ? "where ncc.NodeId = @objectId" : "")}";
            }

            return res;
        }

        /// <summary>
        /// Determines if SQL LIKE pattern (subset of full syntax) can be compared using simple string methods rather then using SQL queries. 
        /// For example how LDAP provisioning rules for attributes are evaluated.
        /// </summary>
        public static bool CanBeSqlLikePatternComparedAsString(this string pattern)
        {
            // Returns true when the only wildcard is a % in the first or last position. For
            // example, "abc%" and "%abc%" qualify, while "a%c", "a_c" and "[a]bc" do not.
            if (pattern == null)
                return true;

            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];

                if (c == '[')
                    return false;

                if (c == '_')
                    return false;

                if (c == '%')
                {
                    if (i != 0 && i != pattern.Length - 1)
                        return false;
                }
            }

            return true;
        }

        public static string ConvertSqlLikeToRegex(this string sqlLikePattern)
        {
            StringBuilder sb = new StringBuilder();
            bool inCharacterClass = false;

            for (int i = 0; i < sqlLikePattern.Length; i++)
            {
                char c = sqlLikePattern[i];

                switch (c)
                {
                    // Inside brackets, characters are copied raw, so [a-z] keeps its range meaning
                    // and % or _ stay literal. Outside brackets, % becomes .* and _ becomes ., and
                    // everything else is escaped, so "50%_x" gives "50.*.x". No ^ or $ anchors are
                    // added.
                    case '[':
                        inCharacterClass = true;
                        sb.Append(c);
                        break;
                    case ']':
                        inCharacterClass = false;
                        sb.Append(c);
                        break;
                    case '%' when !inCharacterClass:
                        sb.Append(".*");
                        break;
                    case '_' when !inCharacterClass:
                        sb.Append('.');
                        break;
                    default:
                        if (inCharacterClass)
                            sb.Append(c);
                        else
                            sb.Append(Regex.Escape(c.ToString()));
                        break;
                }
            }

            // '[' SQL characterclass characters should not follow after an opening 
            // square bracket whereas .Net regex expect a corresponding closing bracket.
            if (inCharacterClass)
            {
                // For an unclosed bracket, the last [ is replaced by [[], a class that matches a
                // literal [, so "a[b" becomes "a[[]b".
                string result = sb.ToString();
                int lastCharacterClassStart = result.LastIndexOf('[');
                return result[..lastCharacterClassStart] + @"[[]" + result[(lastCharacterClassStart + 1)..];
            }

            return sb.ToString();
        }

        /// <summary>
        /// Converts map to SQL table definition in order to be joined directly within sql statement instead of 'IN' condition which is slow.
        /// </summary>
        /// <param name="dict">Map, key must not be null (tempid in #map table), value can be（tuserid in #map table)</param>
        public static string ConvertDictToTempTable(Dictionary<int, int> dict)
        {
            StringBuilder builder = new();
            builder.Append("if object_id('tempdb..#map') is not null drop table #map" + "\r\n");
            builder.Append("create table #map (id int primary key, id2 int)" + "\r\n");

            foreach (IEnumerable<KeyValuePair<int, int>> values in dict.ToChunks(MaxSqlBatchSize))
            {
                builder.Append("insert #map (id,id2) values ");
                // A value of 0 is written as SQL null, so {5:0, 7:12} produces "insert #map
                // (id,id2) values (5,null),(7,12)". An empty dictionary yields only the drop and
                // create statements.
                builder.Append(string.Join(",", values.Select(t => $"({t.Key},{(t.Value == 0 ? "null" : t.Value.ToString())})")));
                builder.Append("\r\n" + "\r\n");
            }

            return builder.ToString();
        }

        public static string CreateNodeRelationTempTableDef()
        {
            // Returns a fixed script that drops any existing #NodeRelation, recreates it and adds
            // indexes on Level, EndNodeId and BeginNodeId.
            return $@"if object_id('tempdb..#NodeRelation') is not null drop table #NodeRelation
create table #NodeRelation
(
    id int primary key,
    NodeRelationTypeId int,
    BeginNodeId int,
    BeginNodeRelation nvarchar(32),
    BeginNodeKind nvarchar(255),
    BeginNodeName nvarchar(255),
    BeginNodePath nvarchar(1024),
    EndNodeId int,
    EndNodeRelation nvarchar(32),
    EndNodeKind nvarchar(255),
    EndNodeName nvarchar(255),
    EndNodePath nvarchar(1024),
    ThroughNodeId int,
    ThroughRelationName nvarchar(255),
    Affects bit,
    IsAffected bit,
    CreatedDate datetime,
    CreatedByPerson nvarchar(255),
    Straight bit,
    Level int
)
create index IX_NodeRelation_Level on #NodeRelation(Level)
create index IX_NodeRelation_EndNodeId on #NodeRelation(EndNodeId)
create index IX_NodeRelation_BeginNodeId on #NodeRelation(BeginNodeId)";

        }
    }
}
