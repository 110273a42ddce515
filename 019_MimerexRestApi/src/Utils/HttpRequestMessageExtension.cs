/*
 * Builds an OData PageResult from query rows, each of which carries one result item and a total
 * count.
 */
using Mimerex.RestApi.Models.Common;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.OData.Extensions;
using Microsoft.AspNetCore.OData.Results;

namespace Mimerex.RestApi.Utils
{
    public static class HttpRequestMessageExtension
    {
        public static PageResult<T> GetPageResult<T>(this HttpRequest request, IEnumerable<QueryResult<T>> data, ODataQueryParams queryParams)
        {
            return GetPageResult(request, data, queryParams.Top);
        }

        public static PageResult<T> GetPageResult<T>(this HttpRequest request, IEnumerable<QueryResult<T>> data, int top)
        {
            IEnumerable<T> result = data.Select(r => r.Result);
            // Only the first row's total is read.
            int? total = data.Select(r => r.Total).FirstOrDefault();

            Uri? nextPageLink = null;
            // Paging relies on the query returning one extra row. With top 10 and 11 rows, only 10
            // are returned, and a next-page link is built and also stored on the OData feature. A
            // top of zero or less turns paging off.
            if (top > 0 && result.Count() > top)
            {
                result = result.Take(top);
                nextPageLink = request.HttpContext.ODataFeature().NextLink = request.GetNextPageLink(top, null, null);
            }

            return new PageResult<T>(result, nextPageLink, total);
        }
    }
}
