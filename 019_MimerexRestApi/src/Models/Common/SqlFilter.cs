namespace Mimerex.RestApi.Models.Common
{
    /// <summary>
    /// A WHERE condition in T-SQL over the columns of a query, with the values it names as
    /// parameters. Sql is null when there is no condition.
    /// </summary>
    public class SqlFilter
    {
        public string Sql { get; set; }

        public Dictionary<string, object> Params { get; set; } = new Dictionary<string, object>();
    }
}
