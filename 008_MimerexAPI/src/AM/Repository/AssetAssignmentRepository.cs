/*
 * Reads asset-assignment settings: the general assignment and asset-check settings rows, and
 * localized subject/text templates for the reception-confirmation and returned-asset messages.
 * Each method opens its own scope and queries with Dapper's QuerySingleAsync, which throws unless
 * exactly one row comes back. The two message methods share one lookup, and each also fetches a
 * localized string whose id is fixed at 150.
 */
using System.Threading;
using Mimerex.API.AM.Model.AssetSettings;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.AM.Repository;

internal class AssetAssignmentRepository : RepositoryBase, IAssetAssignmentRepository
{
    public AssetAssignmentRepository(IDbContext dbContext) : base(dbContext)
    {
    }

    /// <summary>
    /// Vrací nastavení přiřazení majetku
    /// </summary>
    public async Task<AssetAssignmentSettings?> GetSettingsAsync(CancellationToken cancellationToken)
    {
        Log.Trace("");
        using var scope = dbContext.GetScope();

        // Selects the whole table and expects it to hold a single row. A table with zero or
        // several rows makes the call throw.
        return await scope.Connection.QuerySingleAsync<AssetAssignmentSettings>(new CommandDefinition("SELECT * FROM AssetAssignmentSettings", transaction: scope.Transaction, cancellationToken: cancellationToken));
    }

    /// <summary>
    /// Vrací nastavení inventur majetku
    /// </summary>
    public async Task<AssetCheckSettings?> GetAssetCheckSettingsAsync(CancellationToken cancellationToken)
    {
        Log.Trace("");
        using var scope = dbContext.GetScope();

        return await scope.Connection.QuerySingleAsync<AssetCheckSettings>(new CommandDefinition("SELECT * FROM AssetCheckSettings", transaction: scope.Transaction, cancellationToken: cancellationToken));
    }

    public async Task<MessageModel?> GetLocalizedUserConfirmMessageAsync(int localeId, CancellationToken cancellationToken)
    {
        Log.Trace("{LocaleId}", localeId);
        // The fixed string id is passed as a parameter and joined against StringLoc for the same
        // locale.
        var myAssetStringId = 150;
        using var scope = dbContext.GetScope();

        // The LEFT JOIN keeps the settings row even when the locale has no string for that id, so
        // MyAsset is then null. TOP 1 limits the result to one row, but a locale with no settings
        // row still throws.
        const string query = @"
SELECT TOP 1
    ASS.LocalizedReceptionConfirmationSubject as Subject,
    ASS.LocalizedReceptionConfirmationText as Text,
    SL.String MyAsset
FROM vAssetAssignmentSettingsLoc ASS
LEFT JOIN StringLoc SL ON SL.StringId = @myAssetStringId AND SL.LocaleId = @localeId
WHERE AssetAsssignmentSettingsLocaleId = @localeId";

        var parameters = new
        {
            localeId,
            myAssetStringId,
        };

        return await scope.Connection.QuerySingleAsync<MessageModel>(new CommandDefinition(query, parameters, transaction: scope.Transaction, cancellationToken: cancellationToken));
    }

    public async Task<MessageModel?> GetLocalizedAutoSendMessageAsync(int localeId, CancellationToken cancellationToken)
    {
        Log.Trace("{LocaleId}", localeId);
        var myAssetStringId = 150;
        using var scope = dbContext.GetScope();

        // The same lookup as the reception confirmation message, for the returned-asset subject
        // and text.
        const string query = @"
SELECT TOP 1
    ASS.LocalizedNotificationOfReturnedAssetSubject as Subject,
    ASS.LocalizedNotificationOfReturnedAssetText as Text,
    SL.String MyAsset
FROM vAssetAssignmentSettingsLoc ASS
LEFT JOIN StringLoc SL ON SL.StringId = @myAssetStringId AND SL.LocaleId = @localeId
WHERE AssetAsssignmentSettingsLocaleId = @localeId";

        var parameters = new
        {
            localeId,
            myAssetStringId,
        };

        // As with the reception message, a locale with no settings row makes QuerySingleAsync
        // throw rather than return null.
        return await scope.Connection.QuerySingleAsync<MessageModel>(new CommandDefinition(query, parameters, transaction: scope.Transaction, cancellationToken: cancellationToken));
    }
}
