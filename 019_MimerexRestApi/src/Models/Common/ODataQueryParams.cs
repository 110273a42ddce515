namespace Mimerex.RestApi.Models.Common
{
    /// <summary>
    /// Query parameters read from a request's OData options (see ODataQueryOptionsExtension), or
    /// narrowed to one row by its id.
    /// </summary>
    public class ODataQueryParams : QueryParams
    {
        /// <summary>
        /// The $filter as the caller wrote it, for the checks on its text.
        /// </summary>
        public string Filter { get; set; }

        public ODataQueryParams()
        {
        }

        /// <summary>
        /// One row: the filter is "[id] = @id".
        /// </summary>
        public ODataQueryParams(int id)
        {
            Id = id;
            Top = 1;
            SqlFilter = new SqlFilter
            {
                Sql = "[id] = @id",
                Params = new Dictionary<string, object>
                {
                    { "id", id }
                }
            };
        }
    }
}
