using Mimerex.RestApi.Infrastructure.OData;
using Mimerex.RestApi.Infrastructure.OData.CustomFilters;
using Mimerex.RestApi.Models.Common;
using Microsoft.AspNetCore.OData.Query;

namespace Mimerex.RestApi.Utils
{
    public static class ODataQueryOptionsExtension
    {
        /// <summary>
        /// Rows returned when the caller gives no $top and the action no limit.
        /// </summary>
        public const int DefaultResultLimit = 1000;

        private const string SemanticSearchParameter = "semanticSearch";

        private static readonly IODataCustomFilter[] CustomFilters =
            typeof(IODataCustomFilter).Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && typeof(IODataCustomFilter).IsAssignableFrom(t))
                .Select(t => (IODataCustomFilter)Activator.CreateInstance(t))
                .ToArray();

        /// <summary>
        /// Reads the query options into query parameters: $filter becomes SQL with parameters
        /// (after the custom filters rewrote their parts), $orderby becomes SQL, $select, $expand
        /// and $search are kept as written. resultLimit caps $top and is the page size without
        /// one (0 or null: no cap); retrieveAll returns every row in one page. dynamicQuery marks
        /// entities with custom items, whose columns are named in $filter and $select as well.
        /// </summary>
        public static ODataQueryParams ToQueryParams(this ODataQueryOptions options, int? resultLimit = DefaultResultLimit, bool dynamicQuery = false, bool retrieveAll = false)
        {
            var raw = options.RawValues;

            var parameters = new Dictionary<string, object>();
            var filter = raw.Filter;
            if (!string.IsNullOrWhiteSpace(filter))
            {
                foreach (var customFilter in CustomFilters)
                {
                    customFilter.Execute(ref filter, ref parameters);
                }
            }

            int? top = options.Top?.Value;
            int pageSize;
            if (retrieveAll)
            {
                // Repositories fetch Top + 1 rows to see whether a next page exists.
                pageSize = top ?? int.MaxValue - 1;
            }
            else
            {
                pageSize = top ?? (resultLimit is > 0 ? resultLimit.Value : DefaultResultLimit);
                if (resultLimit is > 0)
                {
                    pageSize = Math.Min(pageSize, resultLimit.Value);
                }
            }

            var semanticSearch = options.Request?.Query[SemanticSearchParameter].ToString();
            var sql = ODataFilterToSql.ConvertFilter(filter, parameters);

            return new ODataQueryParams
            {
                Count = options.Count?.Value ?? false,
                Select = raw.Select,
                Expand = raw.Expand,
                Filter = raw.Filter,
                OrderBy = ODataFilterToSql.ConvertOrderBy(raw.OrderBy) ?? QueryParams.DefaultOrderBy,
                Search = raw.Search,
                SemanticSearch = string.IsNullOrEmpty(semanticSearch) ? null : semanticSearch,
                Skip = options.Skip?.Value ?? 0,
                Top = pageSize,
                // No $filter, no SQL filter: the repositories read a present one as SQL to match.
                SqlFilter = sql == null ? null : new SqlFilter
                {
                    Sql = sql,
                    Params = parameters
                }
            };
        }

        /// <summary>
        /// Narrows the parameters to the row of the key (the route's {key}): its id, and
        /// "[id] = @id" joined to any $filter, as the repositories read one row.
        /// </summary>
        public static ODataQueryParams ForKey(this ODataQueryParams queryParams, int key)
        {
            queryParams.Id = key;
            var parameters = queryParams.SqlFilter?.Params ?? new Dictionary<string, object>();
            parameters["id"] = key;
            queryParams.SqlFilter = new SqlFilter
            {
                Sql = queryParams.SqlFilter?.Sql == null ? "[id] = @id" : $"[id] = @id AND ({queryParams.SqlFilter.Sql})",
                Params = parameters
            };
            return queryParams;
        }
    }
}
