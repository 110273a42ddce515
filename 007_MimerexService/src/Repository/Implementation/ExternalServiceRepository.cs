/*
 * Counts tHdSectionCust rows whose column named by the feature argument equals 1. It returns 0
 * when no such column exists.
 */
using Mimerex.Context.DB;

namespace Mimerex.Service.Repository.Implementation
{
    public class ExternalServiceRepository : RepositoryBase, IExternalServiceRepository
    {
        private readonly IDbContext dbContext;

        public ExternalServiceRepository(ILogger<RepositoryBase> logger, IDbContext dbContext)
            : base(logger)
        {
            this.dbContext = dbContext;
        }

        public int ServicesWithEnabledFeature(string feature)
        {
            // The column name comes in as a parameter. Its existence is checked in
            // INFORMATION_SCHEMA, and it passes through QUOTENAME before being spliced into
            // dynamic SQL. sp_executesql returns the count through an output parameter. Example: a
            // feature with no matching column yields 0 rather than an SQL error.
            const string query = @"DECLARE @sql NVARCHAR(MAX);
                DECLARE @result INT = 0;

                IF EXISTS (
                    SELECT 1 
                    FROM INFORMATION_SCHEMA.COLUMNS 
                    WHERE TABLE_NAME = 'tHdSectionCust' 
                    AND COLUMN_NAME = @feature
                )
                BEGIN
                    SET @sql = N'SELECT @resultOUT = COUNT(1) FROM tHdSectionCust tsc WHERE ' + QUOTENAME(@feature) + ' = 1';
                    EXEC sp_executesql @sql, N'@resultOUT INT OUTPUT', @resultOUT = @result OUTPUT;
                END

                SELECT ISNULL(@result, 0)";

            using (var connectionScope = dbContext.GetScope())
            {
                return connectionScope.Connection.ExecuteScalar<int>(query, new { feature = feature }, connectionScope.Transaction);
            }
        }
    }
}
