using System.Text;
using Mimerex.API.Utils;
using Mimerex.RestApi.Repositories.Common.Interfaces;

namespace Mimerex.RestApi.Infrastructure.Helpers
{
    public static partial class SqlQueryHelper
    {
        /// <summary>
        /// The custom columns of custTableName as select items ", prefix.[column] AS [prefix.column]"
        /// (empty when there are none): all of them, or those $select names as customItems/column.
        /// skipClassId leaves out a ClassId column. The column names are cached for ten minutes.
        /// </summary>
        public static string GetCachedCustomItemsString<T>(string custTableName, string prefix, IColumnRepository columnRepository, string select = null, bool skipClassId = true)
        {
            var columns = CacheUtil.GetOrCreateCachedItem("CustomItemColumns_" + custTableName,
                () => columnRepository.GetCustomItems(custTableName).ToList(), 10);

            bool allSelected = string.IsNullOrWhiteSpace(select) || select.Trim() == "*"
                || select.Split(',').Any(s => s.Trim().Equals(CustomItemsField, StringComparison.OrdinalIgnoreCase));

            var selected = columns
                .Where(c => !(skipClassId && c.Equals("ClassId", StringComparison.OrdinalIgnoreCase)))
                .Where(c => allSelected || IsFieldSelected(CustomItemsField + "/" + c, select));

            var sb = new StringBuilder();
            foreach (var column in selected)
            {
                sb.Append($", {prefix}.[{column.Replace("]", "]]")}] AS [{(prefix + "." + column).Replace("]", "]]")}]");
            }

            return sb.ToString();
        }
    }
}
