/*
 * Reads the time zone list, in both synchronous and asynchronous forms, and the default locale id.
 * Each call runs through a scope from ConnectionScope.Get using the scope's transaction.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Settings;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Dapper;

namespace Mimerex.WebApp.Repository.Common;

public class LocaleRepository : ILocaleRepository
{
    public async Task<IEnumerable<TimeZoneItem>> GetTimeZonesAsync(CancellationToken cancellationToken)
    {
        using var scope = ConnectionScope.Get();
        // The query is buffered, so all rows are read before the scope is disposed; uid is aliased
        // to Id so that it fills TimeZoneItem.
        var items = await scope.Connection.QueryAsync<TimeZoneItem>(new CommandDefinition("select uid as Id,DisplayName from TimeZone order by DisplayName", new { }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
        return items;
    }
    
    public IEnumerable<TimeZoneItem> GetTimeZones()
    {
        using var scope = ConnectionScope.Get();
        var items = scope.Connection.Query<TimeZoneItem>(new CommandDefinition("select uid as Id,DisplayName from TimeZone order by DisplayName", new { }, scope.Transaction, flags: CommandFlags.Buffered));
        return items;
    }

    /// <summary>
    /// Gets the default language culture Id selected in the 
    /// grappler for all other users. 
    /// </summary>
    public async Task<int> GetDefaultDbLocaleIdAsync(CancellationToken cancellationToken)
    {
        using var scope = ConnectionScope.Get();
        // A missing property or a value of 0 falls back to tDb's iDbLocaleId: a property of 7
        // gives 7, and a property of 0 gives the tDb value.
        var localeId = await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition("SELECT COALESCE(NULLIF((SELECT iPropertyValue FROM tProperty WHERE sProperty = 'DefaultLanguageId'), 0), (SELECT iDbLocaleId FROM tDb))", 
            transaction: scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
        return localeId;
    }
}
