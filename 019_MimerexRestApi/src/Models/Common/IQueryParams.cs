namespace Mimerex.RestApi.Models.Common
{
    public interface IQueryParams
    {
        /// <summary>
        /// Number of rows
        /// </summary>
        bool Count { get; }
        /// <summary>
        /// Internal use for expand
        /// </summary>
        string Expand { get; }
        /// <summary>
        /// Internal use for select
        /// </summary>
        string Select { get; }
        /// <summary>
        /// For single requests
        /// </summary>
        int? Id { get; set; }
        /// <summary>
        /// Internal use for orderby
        /// </summary>
        string OrderBy { get; }
        /// <summary>
        /// Search by "contains"
        /// </summary>
        string Search { get; }
        /// <summary>
        /// Semantic Search
        /// </summary>
        string SemanticSearch { get; }
        /// <summary>
        /// Skips first n rows. 
        /// </summary>
        int Skip { get; }
        /// <summary>
        /// Internal use for custom filters
        /// </summary>
        SqlFilter SqlFilter { get; }
        /// <summary>
        /// Get first n rows
        /// </summary>
        int Top { get; }

        /// <summary>
        /// Indicates if the query should skip TimeZone conversion logic
        /// This is used in specific scenarios when dates already represent local time
        /// Temporary while we decide how TZ conversion should work
        /// </summary>
        bool SkipTimeConversion { get; }

        TempTable TempTable { get; set; }
    }
}
