namespace Mimerex.RestApi.Models.Common
{
    /// <summary>
    /// One row of a query with the total number of matching rows, which every row of a result
    /// carries (null when no count was asked for).
    /// </summary>
    public class QueryResult<T>
    {
        /// <summary>
        /// The column of a query row that holds the total, where rows are split for mapping.
        /// </summary>
        public const string TotalColumn = "Total";

        public T Result { get; set; }

        public int? Total { get; set; }
    }
}
