/*
 * Reads string values from the tProperty name/value table by property name, returning an empty
 * string instead of null. The DevOps token lookup builds a numbered property name and hands it to
 * that same read.
 */
using Mimerex.RestApi.Repositories.Common.Interfaces;
using Mimerex.Context;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.RestApi.Repositories.Common
{
    public class PropertyRepository : BaseRepository, IPropertyRepository
    {
        public PropertyRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        public string GetValue(string propertyName)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                return string.Empty;
            }

            // Opens its scope through the static MimerexContext rather than the injected
            // dbContext. It passes the scope's transaction so the query runs inside it.
            using (var scope = MimerexContext.GetConnectionScope())
            {
                // TOP 1 keeps a single value when a name repeats; with no ORDER BY, the database
                // decides which row that is.
                var result = scope.Connection.ExecuteScalar<string>(
                    "SELECT TOP 1 sPropertyValue FROM tProperty WHERE sProperty = @propertyName",
                    new { propertyName },
                    scope.Transaction);

                return result ?? string.Empty;
            }
        }

        public string GetDevOpsIntegrationToken(string tokenNumber)
        {
            if (string.IsNullOrWhiteSpace(tokenNumber))
            {
                return string.Empty;
            }

            // For example, tokenNumber "2" reads property DevOpsIntegrationToken2. A blank number
            // returns empty before any query runs.
            var propertyName = "DevOpsIntegrationToken" + tokenNumber;
            return GetValue(propertyName);
        }
    }
}
