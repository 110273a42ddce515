/*
 * Reads and updates usage counters for external services, kept as metric definitions in
 * ExternalServiceMetric and dated integer values in ExternalServiceMetricValue. A metric is
 * identified by service, name, an optional feature and an optional group. Reads either locate a
 * metric row or sum its values for today, for the last 30 days or for all time, and writes go
 * through stored procedures that resolve a metric id and increment its value. Two extra counters
 * report how many tHdSectionCust rows have a given feature column set and how many TicketEmbedding
 * rows hold any vector. Each call runs synchronously on its own scope's connection and
 * transaction.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model.ExternalServices;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.Common.Repository
{
    internal class ExternalServiceRepository : RepositoryBase, IExternalServiceRepository
    {
        public ExternalServiceRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        /// <summary>
        /// ExecuteScalar yields null when no row matches, which the ?? turns into false. A null
        /// feature is compared with = NULL, which SQL never treats as true, so that case also
        /// returns false.
        /// </summary>
        public bool MetricExists(ExternalServiceType externalServiceId, string? feature)
        {
            Log.Trace("{ExternalServiceId} {Feature}", externalServiceId, feature);
            using var scope = dbContext.GetScope();
            return scope.Connection.ExecuteScalar<bool?>("SELECT 1 FROM ExternalServiceMetric where ExternalServiceId = @externalServiceId AND Feature = @feature",
                new { externalServiceId, feature },
                transaction: scope.Transaction) ?? false;
        }

        /// <summary>
        /// Reads only the plain total metric, one with neither a feature nor a group, for the
        /// current UTC date. When no value row exists, ExecuteScalar&lt;int&gt; returns 0.
        /// </summary>
        public int GetTodayValue(ExternalServiceType externalServiceId, string metricName)
        {
            Log.Trace("{ExternalServiceId} {MetricName}", externalServiceId, metricName);
            using var scope = dbContext.GetScope();
            return scope.Connection.ExecuteScalar<int>(
                "SELECT esmv.IntValue Value FROM ExternalServiceMetricValue esmv " +
                " LEFT JOIN ExternalServiceMetric esm ON esm.Id = ExternalServiceMetricId " +
                " WHERE esm.ExternalServiceId = @externalServiceId AND " +
                "  Date = CAST(GETUTCDATE() AS DATE) AND " +
                "  esm.MetricName = @metricName AND" +
                "  esm.Feature is NULL AND" +
                "    esm.GroupName is NULL",

                new { externalServiceId, metricName },
                transaction: scope.Transaction);
        }

        /// <summary>
        /// The procedure's return value is captured as the metric id and that row is read back.
        /// FirstOrDefault gives null when no row has that id.
        /// </summary>
        public ExternalServiceMetric? GetOrCreateServiceMetric(ExternalServiceType externalServiceId, string metricName, string? feature, string? groupName)
        {
            Log.Trace("{ExternalServiceId} {Feature} {GroupName} {MetricName}", externalServiceId, feature, groupName, metricName);

            using var scope = dbContext.GetScope();
            return scope.Connection.Query<ExternalServiceMetric>(@"
                    DECLARE @metricId INT;
                    EXEC @metricId = spGetExternalServiceMetricId @externalServiceId, @metricName, @feature, @groupName;
                    SELECT * FROM ExternalServiceMetric WHERE Id = @metricId",
                new { externalServiceId, feature, groupName, metricName },
                transaction: scope.Transaction
            ).FirstOrDefault();
        }

        public ExternalServiceMetric? GetServiceMetricById(int id)
        {
            Log.Trace("{Id}", id);
            using var scope = dbContext.GetScope();
            return scope.Connection.Query<ExternalServiceMetric>("SELECT * FROM ExternalServiceMetric where Id = @id",
                new { id },
                transaction: scope.Transaction
            )?.FirstOrDefault();
        }

        /// <summary>
        /// Adds value to the given metric, then adds it to the total metric only when that is a
        /// different id. With metricId 5, totalMetricId 1 and value 3, both metrics grow by 3; with
        /// both ids equal to 1, metric 1 grows by 3 once rather than twice.
        /// </summary>
        public void UpdateMetricValue(int metricId, int totalMetricId, int value)
        {
            Log.Trace("{MetricId} {TotalMetricId} {Value}", metricId, totalMetricId, value);
            using var scope = dbContext.GetScope();
            scope.Connection.Execute(@"
                    EXEC spIncrementMetricValue @metricId, @value
                    IF (@totalMetricId <> @metricId)
	                    BEGIN
		                    EXEC spIncrementMetricValue @totalMetricId, @value
	                    END",
                new { metricId, totalMetricId, value },
                transaction: scope.Transaction
            );
        }

        /// <summary>
        /// Sums every dated value of the plain total metric; ISNULL turns the SUM over no rows into
        /// 0.
        /// </summary>
        public int GetTotalUsage(ExternalServiceType externalServiceId, string metricName)
        {
            Log.Trace("{ExternalServiceId} {MetricName}", externalServiceId, metricName);
            using var scope = dbContext.GetScope();
            return scope.Connection.ExecuteScalar<int>(@"SELECT ISNULL(SUM(esmv.IntValue), 0) AS Value 
                FROM ExternalServiceMetric esm
                INNER JOIN ExternalServiceMetricValue esmv ON esmv.ExternalServiceMetricId = esm.Id
                WHERE esm.ExternalServiceId = @externalServiceId 
	            AND esm.MetricName = @metricName 
	            AND esm.Feature IS NULL 
	            AND esm.GroupName IS NULL", new { externalServiceId, metricName }, transaction: scope.Transaction);
        }

        /// <summary>
        /// A null feature matches only metrics with no feature, while a given feature must match
        /// exactly. The date bound is 30 days before today's UTC date, inclusive, so the sum covers
        /// 31 calendar days counting today.
        /// </summary>
        public int GetLastMonthUsage(ExternalServiceType externalServiceId, string metricName, string? feature = null)
        {
            Log.Trace("{ExternalServiceId} {MetricName} {Feature}", externalServiceId, metricName, feature);
            using var scope = dbContext.GetScope();
            return scope.Connection.ExecuteScalar<int>(
                "SELECT ISNULL(SUM(esmv.IntValue), 0) Value FROM ExternalServiceMetricValue esmv " +
                " INNER JOIN ExternalServiceMetric esm ON esm.Id = ExternalServiceMetricId " +
                " WHERE esm.ExternalServiceId = @externalServiceId AND " +
                "  esm.MetricName = @metricName AND" +
                "  ((@feature IS NULL AND esm.Feature IS NULL) OR (@feature IS NOT NULL AND esm.Feature = @feature)) AND" +
                "  esm.GroupName is NULL AND" +
                "  esmv.Date >= DATEADD(DAY, -30, CAST(GETUTCDATE() AS DATE))", new { externalServiceId, metricName, feature }, transaction: scope.Transaction);
        }

        public int ServicesWithEnabledFeature(string feature)
        {
            Log.Trace("{Feature}", feature);
            using var scope = dbContext.GetScope();
            const string sql = @"DECLARE @sql NVARCHAR(MAX);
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
            return scope.Connection.ExecuteScalar<int>(sql, new { feature }, transaction: scope.Transaction);
        }

        /// <summary>
        /// Counts embedding rows that have at least one of the four vectors filled in.
        /// </summary>
        public int TicketsWithCalculatedSimilarityVector()
        {
            Log.Trace("");
            using var scope = dbContext.GetScope();
            return scope.Connection.ExecuteScalar<int>(@"select count(*)
from TicketEmbedding
where CommunicationVector is not null or DescriptionVector is not null or FieldsVector is not null or ObjectsVector is not null", transaction: scope.Transaction);
        }
    }
}
