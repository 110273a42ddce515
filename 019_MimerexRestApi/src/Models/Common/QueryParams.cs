namespace Mimerex.RestApi.Models.Common
{
    /// <summary>
    /// Query parameters that a service puts together itself. OrderBy, Select and Expand hold SQL
    /// (OrderBy) or the raw OData text (Select, Expand).
    /// </summary>
    public class QueryParams : IQueryParams
    {
        /// <summary>
        /// Used when no order is asked for; valid both after OFFSET paging and inside OVER().
        /// </summary>
        public const string DefaultOrderBy = "(SELECT NULL)";

        public bool Count { get; set; }
        public string Expand { get; set; }
        public string Select { get; set; }
        public int? Id { get; set; }
        public string OrderBy { get; set; } = DefaultOrderBy;
        public string Search { get; set; }
        public string SemanticSearch { get; set; }
        public int Skip { get; set; }
        public SqlFilter SqlFilter { get; set; }
        public int Top { get; set; }
        public bool SkipTimeConversion { get; set; }
        public TempTable TempTable { get; set; }
    }
}
