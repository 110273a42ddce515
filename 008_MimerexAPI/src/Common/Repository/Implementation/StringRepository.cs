using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.Common.Repository.Implementation;

internal class StringRepository : RepositoryBase, IStringRepository
{
    public StringRepository(IDbContext dbContext) : base(dbContext)
    {
    }

    /// <summary>
    /// Gets string by id with localized string based on locale.
    /// </summary>
    /// <param name="id">Id of string.</param>
    /// <param name="localeId">Id of locale of string that is requested.</param>
    /// <returns>Localized string.</returns>
    public string GetByIdLocalized(int id, int localeId)
    {
        Log.Trace("{Id} {LocaleId}", id, localeId);

        using var scope = dbContext.GetScope();

        var sql = @"SELECT LocalizedString
                            FROM vStringLoc
						    WHERE iStringId = @id AND StringLocaleId = @localeId ";

        // Yields null when no row matches the id and locale pair; no fallback to another locale is
        // attempted here.
        return scope.Connection.ExecuteScalar<string>(sql, new { id, localeId }, scope.Transaction);
    }
}
