/*
 * SQL helpers for the query layer. They build a temp-table script from an id list, pull bracketed
 * column names out of a filter and check them against a model type. They also read a cached
 * full-text-search flag and test whether a field is in $select.
 */
using Mimerex.API.Utils;
using Mimerex.Global;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Models.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Mimerex.RestApi.Infrastructure.Helpers
{
    public static partial class SqlQueryHelper
    {
        public static string CreateAndFillTempTable(string tableName, IEnumerable<int> values)
        {
            // The name gets "#" for a temp table and is wrapped in brackets, with each "]" doubled
            // so it cannot close the bracket early.
            var quotedTableName = "[#" + (tableName ?? "").Replace("]", "]]") + "]";

            StringBuilder script = new StringBuilder($@"
            create table {quotedTableName} 
                (
                id int not null primary key
                );
            ");

            // Batches of 999 rows stay under SQL Server's limit of 1000 rows in one VALUES list;
            // 2500 ids give inserts of 999, 999 and 502 rows. An empty list gives only the create
            // statement, and a repeated id breaks the primary key when the script runs.
            int batchSize = 999;
            // Skip enumerates values again from the start in each round, so a lazy source is
            // evaluated again for every batch.
            for (var i = 0; values.Skip(i * batchSize).Any(); i++)
            {
                var items = values.Skip(i * batchSize).Take(batchSize);

                script.Append($@"insert into {quotedTableName} 
                        values {String.Join(",", items.Select(id => $@"({id})"))};
                    ");
            }

            return script.ToString();
        }

        public static HashSet<string> GetPropertiesFromFilter(IQueryParams prms)
        {
            var filterProperties = new HashSet<string>();

            if(prms.SqlFilter != null)
            {
                // Each bracketed name loses its brackets and is decoded, so "[Due_x0020_Date] >
                // @p0" gives "Due Date"; a null SqlFilter gives an empty set.
                foreach(Match m in Regex.Matches(prms.SqlFilter.Sql, @"\[(.*?)\]"))
                {
                    filterProperties.Add(ODataHelper.DecodeODataSpecialChars(m.Value.Substring(1, m.Value.Length - 2)));
                }
            }

            return filterProperties;
        }

        public static void CheckPropertyExistence<T>(HashSet<string> properties)
        {
            foreach (var prop in properties)
            {
                // Names are matched case-insensitively against public properties, and the first
                // unknown name throws.
                if (!typeof(T).GetProperties().Where(p => p.Name.ToLower() == prop.ToLower()).Any())
                {
                    throw new InvalidFilterException("Invalid column: " + prop);
                }
            }
        }

        public static bool GetCachedFTSEnabled()
        {
            // The flag is cached under "FTSenabled", with Database.GetFTSEnabled as the loader.
            return CacheUtil.GetOrCreateCachedItem<bool>("FTSenabled", API.Common.Database.GetFTSEnabled, 120);
        }

        private const string CustomItemsField = "customItems";

        /// <summary>
        /// True when $select is empty or "*", or names the field, or a part of it ("field/...").
        /// </summary>
        public static bool IsFieldSelected(string field, string select)
        {
            if (string.IsNullOrWhiteSpace(select) || select.Trim() == "*")
            {
                return true;
            }

            // Field "customItems" is selected by "name, customItems/color" but not by
            // "customItemsX".
            return select.Split(',').Select(s => s.Trim()).Any(s =>
                s.Equals(field, StringComparison.OrdinalIgnoreCase)
                || s.StartsWith(field + "/", StringComparison.OrdinalIgnoreCase));
        }

    }
}
