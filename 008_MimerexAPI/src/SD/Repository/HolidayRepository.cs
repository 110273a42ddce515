/*
 * Stores bank holiday data through Dapper; each method opens a scope from the shared context, runs
 * its commands on that scope's connection and transaction, and passes the cancellation token on.
 * Regions are upserted by country code, and holidays are synchronized per region over the years
 * the input covers. MarkHolidaysLoadedAsync stamps each loaded year with a revision, and
 * GetLatestHolidayRevisionAsync reads back the newest stamp. Query results are put into lists
 * before the scope is disposed.
 */
using Dapper;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Model.Holidays;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;

namespace Mimerex.API.SD.Repository;

/// <summary>
/// Bank holiday regions (tBankHolidayRegion), their holidays (tBankHoliday), the years loaded per
/// region (tBankHolidayRegionYear) and the opening hours that use a region (tOpeningHours).
/// </summary>
internal class HolidayRepository(IDbContext dbContext) : RepositoryBase(dbContext), IHolidayRepository
{
	public async Task<IReadOnlyCollection<tBankHolidayRegion>> GetRegionsAsync(CancellationToken cancellationToken)
	{
		using var scope = dbContext.GetScope();
		var regions = await scope.Connection.QueryAsync<tBankHolidayRegion>(new CommandDefinition(
			"SELECT iBankHolidayRegionId, CountryCode, sBankHolidayRegion FROM dbo.tBankHolidayRegion",
			transaction: scope.Transaction, cancellationToken: cancellationToken));
		return regions.ToList();
	}

	public async Task<tBankHolidayRegion> GetRegionByIdAsync(int bankHolidayRegionId, CancellationToken cancellationToken)
	{
		using var scope = dbContext.GetScope();
		return await scope.Connection.QueryFirstOrDefaultAsync<tBankHolidayRegion>(new CommandDefinition(
			"SELECT iBankHolidayRegionId, CountryCode, sBankHolidayRegion FROM dbo.tBankHolidayRegion WHERE iBankHolidayRegionId = @bankHolidayRegionId",
			new { bankHolidayRegionId }, scope.Transaction, cancellationToken: cancellationToken));
	}

	/// <summary>
	/// A region is known by its country code: an existing one gets the new name, a new one is added.
	/// </summary>
	public async Task UpsertRegionsAsync(IReadOnlyCollection<HolidayRegionModel> regions, CancellationToken cancellationToken)
	{
		Log.Trace("{Count}", regions.Count);
		using var scope = dbContext.GetScope();
		// The country code is the key of the upsert, so regions with a blank code are skipped;
		// each region is its own round trip.
		foreach (var region in regions.Where(r => !string.IsNullOrWhiteSpace(r.CountryCode)))
		{
			// The INSERT runs only when the UPDATE touched no rows. If two regions in one call
			// share a code, the first inserts the row and the second renames it, so the later name
			// stays.
			await scope.Connection.ExecuteAsync(new CommandDefinition(@"
UPDATE dbo.tBankHolidayRegion SET sBankHolidayRegion = @Name WHERE CountryCode = @CountryCode;
IF @@ROWCOUNT = 0
	INSERT dbo.tBankHolidayRegion (CountryCode, sBankHolidayRegion) VALUES (@CountryCode, @Name);",
				new { region.CountryCode, region.Name }, scope.Transaction, cancellationToken: cancellationToken));
		}
	}

	public async Task<IReadOnlyCollection<tBankHolidayRegion>> GetUsedRegionsAsync(CancellationToken cancellationToken)
	{
		using var scope = dbContext.GetScope();
		// EXISTS returns a region once even when several opening-hours rows use it; regions no
		// opening hours use are left out.
		var regions = await scope.Connection.QueryAsync<tBankHolidayRegion>(new CommandDefinition(@"
SELECT BHR.iBankHolidayRegionId, BHR.CountryCode, BHR.sBankHolidayRegion
FROM dbo.tBankHolidayRegion BHR
WHERE EXISTS (SELECT 1 FROM dbo.tOpeningHours OH WHERE OH.BankHolidayRegionId = BHR.iBankHolidayRegionId)",
			transaction: scope.Transaction, cancellationToken: cancellationToken));
		return regions.ToList();
	}

	public async Task<IReadOnlyCollection<int>> GetOpeningHoursIdsByRegionAsync(int bankHolidayRegionId, CancellationToken cancellationToken)
	{
		using var scope = dbContext.GetScope();
		var ids = await scope.Connection.QueryAsync<int>(new CommandDefinition(
			"SELECT iOpeningHoursId FROM dbo.tOpeningHours WHERE BankHolidayRegionId = @bankHolidayRegionId",
			new { bankHolidayRegionId }, scope.Transaction, cancellationToken: cancellationToken));
		return ids.ToList();
	}

	/// <summary>
	/// Within the years the given holidays cover, removes the stored days not in the set and adds
	/// the missing ones; other years stay as they are.
	/// </summary>
	public async Task SynchronizeHolidaysAsync(tBankHolidayRegion region, IReadOnlyCollection<HolidayModel> holidays, CancellationToken cancellationToken)
	{
		Log.Trace("{RegionId} {Count}", region.iBankHolidayRegionId, holidays.Count);
		// Holidays become midnight DateTime values with duplicates dropped, so two entries for the
		// same day count as one. They then compare equal to the stored dates, which are cut to
		// their date part below.
		var days = holidays.Select(h => h.Date.ToDateTime(TimeOnly.MinValue)).Distinct().ToList();
		// These years bound the synchronization. Empty input gives no years, so nothing is deleted
		// or inserted.
		var years = days.Select(d => d.Year).Distinct().ToList();

		using var scope = dbContext.GetScope();
		// Stored values are cut to their date so that a stored time of day cannot make a day look
		// missing. Rows with a null date are left out of the set and are never deleted.
		var stored = (await scope.Connection.QueryAsync<DateTime>(new CommandDefinition(
			"SELECT dBankHoliday FROM dbo.tBankHoliday WHERE liBankHolidayRegionId = @regionId AND dBankHoliday IS NOT NULL",
			new { regionId = region.iBankHolidayRegionId }, scope.Transaction, cancellationToken: cancellationToken)))
			.Select(d => d.Date).ToHashSet();

		// The DELETE compares dates only, matching the truncation above, so it removes every row
		// of that day in the region.
		foreach (var day in stored.Where(d => years.Contains(d.Year) && !days.Contains(d)))
		{
			await scope.Connection.ExecuteAsync(new CommandDefinition(
				"DELETE dbo.tBankHoliday WHERE liBankHolidayRegionId = @regionId AND CAST(dBankHoliday AS date) = CAST(@day AS date)",
				new { regionId = region.iBankHolidayRegionId, day }, scope.Transaction, cancellationToken: cancellationToken));
		}

		// Only days absent from the stored set are inserted; days already stored keep their
		// existing rows.
		foreach (var day in days.Where(d => !stored.Contains(d)))
		{
			await scope.Connection.ExecuteAsync(new CommandDefinition(
				"INSERT dbo.tBankHoliday (dBankHoliday, liBankHolidayRegionId) VALUES (@day, @regionId)",
				new { regionId = region.iBankHolidayRegionId, day }, scope.Transaction, cancellationToken: cancellationToken));
		}
	}

	public async Task MarkHolidaysLoadedAsync(int bankHolidayRegionId, IReadOnlyCollection<int> years, DateTime revision, CancellationToken cancellationToken)
	{
		using var scope = dbContext.GetScope();
		foreach (var year in years)
		{
			// The UPDATE-then-INSERT pattern gives each region and year one row. Loading a year
			// again overwrites its revision, whatever the earlier value was.
			await scope.Connection.ExecuteAsync(new CommandDefinition(@"
UPDATE dbo.tBankHolidayRegionYear SET dRevision = @revision WHERE liBankHolidayRegionId = @bankHolidayRegionId AND iYear = @year;
IF @@ROWCOUNT = 0
	INSERT dbo.tBankHolidayRegionYear (liBankHolidayRegionId, iYear, dRevision) VALUES (@bankHolidayRegionId, @year, @revision);",
				new { bankHolidayRegionId, year, revision }, scope.Transaction, cancellationToken: cancellationToken));
		}
	}

	public async Task<DateTime?> GetLatestHolidayRevisionAsync(int bankHolidayRegionId, CancellationToken cancellationToken)
	{
		using var scope = dbContext.GetScope();
		// MAX over no rows is NULL, so a region with no loaded years gives null.
		return await scope.Connection.ExecuteScalarAsync<DateTime?>(new CommandDefinition(
			"SELECT MAX(dRevision) FROM dbo.tBankHolidayRegionYear WHERE liBankHolidayRegionId = @bankHolidayRegionId",
			new { bankHolidayRegionId }, scope.Transaction, cancellationToken: cancellationToken));
	}

	public async Task<IReadOnlyCollection<HolidayRegionSuggestModel>> FindRegionSuggestionsAsync(string query, CancellationToken cancellationToken)
	{
		using var scope = dbContext.GetScope();
		// A null or blank query becomes NULL, and @query IS NULL then returns every region.
		// Otherwise the trimmed text matches part of the name or the exact country code.
		var regions = await scope.Connection.QueryAsync<HolidayRegionSuggestModel>(new CommandDefinition(@"
SELECT iBankHolidayRegionId AS Id, sBankHolidayRegion AS Name FROM dbo.tBankHolidayRegion
WHERE @query IS NULL OR sBankHolidayRegion LIKE '%' + @query + '%' OR CountryCode = @query
ORDER BY sBankHolidayRegion",
			new { query = string.IsNullOrWhiteSpace(query) ? null : query.Trim() }, scope.Transaction, cancellationToken: cancellationToken));
		return regions.ToList();
	}

	public async Task<IReadOnlyCollection<HolidayRegionSuggestModel>> GetRegionSuggestionsByIdsAsync(IReadOnlyCollection<int> regionIds, CancellationToken cancellationToken)
	{
		using var scope = dbContext.GetScope();
		// Dapper expands IN @regionIds into one parameter per id. Ids with no region are absent
		// from the result, and there is no ORDER BY, so the order is not set.
		var regions = await scope.Connection.QueryAsync<HolidayRegionSuggestModel>(new CommandDefinition(
			"SELECT iBankHolidayRegionId AS Id, sBankHolidayRegion AS Name FROM dbo.tBankHolidayRegion WHERE iBankHolidayRegionId IN @regionIds",
			new { regionIds }, scope.Transaction, cancellationToken: cancellationToken));
		return regions.ToList();
	}
}
