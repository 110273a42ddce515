/*
 * Holds the database context shared by the repositories, two custom-item table names, and a helper
 * that pairs a query result with a total that may be null.
 */
using Mimerex.Context.DB;
using Mimerex.RestApi.Models.Common;
using Newtonsoft.Json.Serialization;

namespace Mimerex.RestApi.Repositories.Common
{
    public class BaseRepository
    {
        protected const string CustTableName = "customItems";
        protected const string ServiceCustTableName = "serviceCustomItems";

        protected readonly IDbContext dbContext;

        public BaseRepository(IDbContext dbContext)
        {
            this.dbContext = dbContext;
        }

        protected static QueryResult<T> MapResults<T>(T result, int? total)
        {
            return new QueryResult<T>
            {
                Total = total,
                Result = result,
            };
        }
    }
}
