/*
 * Returns property kinds for one locale, either straight from the database or through a cache.
 * GetByLocale picks the path, and GetAll does the actual query.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Mimerex.RestApi.Repositories.AM.Interfaces;
using Mimerex.RestApi.Repositories.Common;
using Dapper;

namespace Mimerex.RestApi.Repositories.AM;

public class PropertyKindRepository : BaseRepository, IPropertyKindRepository
{
    public PropertyKindRepository(IDbContext dbContext) : base(dbContext) { }

    public IEnumerable<vKindLoc> GetByLocale(int localeId, bool useCache)
    {
        if (!useCache)
        {
            return GetAll(localeId);
        }

        // The cache is named "vKindLocCache" and keyed by locale id, with entries that live five
        // minutes. GetAll is passed as the loader for a locale.
        return CacheUtil.GetOrCreateCachedDictionaryItem("vKindLocCache", localeId, GetAll, TimeSpan.FromMinutes(5));
    }

    private IEnumerable<vKindLoc> GetAll(int localeId)
    {
        string query = "SELECT * FROM vKindLoc WHERE KindLocaleId = @localeId";
        var param = new { localeId };
        using var scope = dbContext.GetScope();
        var conn = scope.Connection;
        // Dapper's Query buffers rows by default, so the results are fully read before the scope
        // is disposed on return.
        return conn.Query<vKindLoc>(query, param, scope.Transaction);
    }
}
