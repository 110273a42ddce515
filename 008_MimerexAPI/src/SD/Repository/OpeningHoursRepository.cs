/*
 * Reads opening hour definitions and related data from SQL Server through Dapper, opening a fresh
 * scope per call. It checks whether a given definition is active right now by comparing two
 * database functions on the current UTC time, refreshes a definition's cache through a stored
 * procedure, and reports how many definitions exist and which holiday region country codes they
 * use.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using Microsoft.Extensions.Logging;

namespace Mimerex.API.SD.Repository
{
    internal class OpeningHoursRepository : RepositoryBase, IOpeningHoursRepository
    {
        public OpeningHoursRepository(IDbContext dbContext) 
            : base(dbContext)
        {
        }

        /// <summary>
        /// Returns true only when the single-row query produces a row, that is when dbo.fDeadline
        /// with a zero offset equals dbo.fDateHoursMinutes, both evaluated at the current UTC time.
        /// </summary>
        public bool IsCurrentlyActive(int openingHoursId)
        {
            Log.Trace("{OpeningHoursId}", openingHoursId);

            using var scope = dbContext.GetScope();

            var resulst = scope.Connection.Query<int>("SELECT 1 WHERE dbo.fDeadline(@openingHoursId,GETUTCDATE(),0) = dbo.fDateHoursMinutes(GETUTCDATE())", new { openingHoursId }, scope.Transaction, true);
            return resulst.Any();
        }

        public async Task<IEnumerable<tOpeningHours>> GetAllAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");

            using var scope = dbContext.GetScope();

            return await scope.Connection.QueryAsync<tOpeningHours>(new CommandDefinition("SELECT * FROM tOpeningHours", cancellationToken: cancellationToken, transaction: scope.Transaction));
        }

        public async Task UpdateCacheAsync(int id, CancellationToken cancellationToken)
        {
            Log.Trace("{Id}", id);

            using var scope = dbContext.GetScope();

            // Runs spOpeningHoursCache_Update as a stored procedure command for one opening hours
            // id.
            await scope.Connection.ExecuteAsync(new CommandDefinition("spOpeningHoursCache_Update", new { openingHoursId = id }, scope.Transaction, commandType: System.Data.CommandType.StoredProcedure, cancellationToken: cancellationToken));
        }

        public async Task<int> GetConfiguredOpeningHoursCountAsync(
            CancellationToken cancellationToken)
        {
            using var scope = dbContext.GetScope();

            return await scope.Connection.QuerySingleAsync<int>(new CommandDefinition(
                @"SELECT COUNT(*)
FROM dbo.tOpeningHours",
                transaction: scope.Transaction,
                cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Country codes of holiday regions used by at least one definition, trimmed, upper-cased,
        /// de-duplicated and sorted. Null or blank codes are excluded, so " de " and "DE" give one
        /// entry "DE".
        /// </summary>
        public async Task<IReadOnlyCollection<string>> GetUsedHolidayRegionCountryCodesAsync(
            CancellationToken cancellationToken)
        {
            using var scope = dbContext.GetScope();

            var countryCodes = await scope.Connection.QueryAsync<string>(new CommandDefinition(
                @"SELECT DISTINCT
    UPPER(LTRIM(RTRIM(BHR.CountryCode))) AS CountryCode
FROM dbo.tOpeningHours OH
JOIN dbo.tBankHolidayRegion BHR
    ON BHR.iBankHolidayRegionId = OH.BankHolidayRegionId
WHERE OH.BankHolidayRegionId IS NOT NULL
  AND BHR.CountryCode IS NOT NULL
  AND LTRIM(RTRIM(BHR.CountryCode)) <> ''
ORDER BY CountryCode;",
                transaction: scope.Transaction,
                cancellationToken: cancellationToken));

            return countryCodes.ToList();
        }
    }
}
