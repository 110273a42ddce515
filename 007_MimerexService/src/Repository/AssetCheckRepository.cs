/*
 * Reads asset-check data with Dapper, running each query on the connection and transaction of a
 * scope taken from the injected database context. One method fetches a locale's confirmation
 * notification subject and text, plus one localized string. The other lists assets with their
 * latest matching log date and responsible person. Each method opens its own scope, which is
 * disposed when the method returns.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using Microsoft.Extensions.Logging;
using Mimerex.API.AM.Model.AssetSettings;
using Mimerex.Context.DB;
using Mimerex.Service.Models.AM.AssetCheck;
using Mimerex.Service.Repository.Interfaces;

namespace Mimerex.Service.Repository;

public class AssetCheckRepository(ILogger<AssetCheckRepository> logger, IDbContext dbContext) : RepositoryBase(logger), IAssetCheckRepository
{
    private readonly IDbContext dbContext = dbContext;

    public async Task<MessageModel> GetLocalizedAssetCheckMessageAsync(int localeId, CancellationToken cancellationToken)
    {
        logger.LogTrace("{LocaleId}", localeId);
        // This id is bound as a query parameter so the LEFT JOIN picks that one string in the
        // requested locale; if no such row exists, MyAsset is null while Subject and Text still
        // come back.
        int myAssetStringId = 150;

        using var scope = dbContext.GetScope();

        string query = @"
            SELECT TOP 1
                ACS.LocalizedConfirmationNotificationSubject AS Subject,
                ACS.LocalizedConfirmationNotificationText AS Text,
                SL.String AS MyAsset
            FROM vAssetCheckSettingsLoc ACS
            LEFT JOIN StringLoc SL ON SL.StringId = @myAssetStringId AND SL.LocaleId = @localeId
            WHERE AssetCheckSettingsLocaleId = @localeId";
        var queryParams = new { localeId = localeId, myAssetStringId = myAssetStringId };
        // TOP 1 caps the result at one row, but QuerySingleAsync throws when the settings view has
        // no row for the locale, so callers get an exception rather than null.
        return await scope.Connection.QuerySingleAsync<MessageModel>(new CommandDefinition(query, queryParams, scope.Transaction, cancellationToken: cancellationToken));
    }

    public async Task<IEnumerable<AssetCheckModel>> GetAllPendingAssetsAsync(CancellationToken cancellationToken)
    {
        logger.LogTrace("");
        using var scope = dbContext.GetScope();

        // CROSS APPLY drops nodes with no log entry of kind 4 for the kind coded 178 and takes the
        // newest dteLog as ChangeDate. nUsr gives each node not of class 7 its class-7 ancestor
        // with the largest PathLen, used when PersonResponsibleForAsset is null. Rows are kept
        // only if StatusAssetCheck equals the kind value with behavior 1 and the node is absent
        // from vPersonalMonitors.
        string query = @"SELECT
    NC.NodeId,
    tN.txtName AS NodeName,
    tL.dteLog AS ChangeDate,
    vAUP.PersonId AS ResponsiblePersonId
FROM NodeCust NC
JOIN tblNode tN ON tN.intNodeId = NC.NodeId
JOIN tblKind k on k.intKindCode = 178
CROSS APPLY (
    SELECT TOP 1 dteLog
    FROM tblLog
    WHERE lintNodeId = NC.NodeId
        AND lintLogKindId = 4
        AND KindId = k.intKindId
    ORDER BY dteLog DESC
) tL
LEFT JOIN
(
    SELECT tNch.intNodeId AS NodeId,
        tN2.intNodeId AS ParentUserNodeId
    FROM tblNode tN2
    INNER JOIN tblNodeParent tNP2 ON tNP2.lintParentNodeId = tN2.intNodeId AND tNP2.lintNodeId != tNP2.lintParentNodeId
    INNER JOIN tblNode tNch ON tNch.intNodeId = tNP2.lintNodeId
    JOIN (
        SELECT
            tNP.lintNodeId,
            MAX(tN.PathLen) MaxPath
        FROM tblNodeParent tNP
        JOIN tblNode tN ON tN.intNodeId = tNP.lintParentNodeId
        WHERE tNP.lintNodeId != tNP.lintParentNodeId
            AND tN.lintClassId = 7
        GROUP BY tNP.lintNodeId
    ) t ON t.MaxPath = tN2.PathLen AND tNch.intNodeId = t.lintNodeId
    WHERE tNch.lintClassId != 7
) nUsr ON nUsr.NodeId = tN.intNodeId
LEFT JOIN vAssetUserPerson vAUP ON ISNULL(NC.PersonResponsibleForAsset, nUsr.ParentUserNodeId) = vAUP.NodeId
LEFT JOIN tblKindValue kv ON kv.KindValueBehaviorId = 1 AND kv.lintKindId = k.intKindId
LEFT JOIN vPersonalMonitors pm ON pm.NodeId = tN.intNodeId
WHERE 
    NC.StatusAssetCheck = kv.txtValue
    AND pm.NodeId IS NULL";

        // No parameters are passed because every filter value is a literal in the query text.
        return await scope.Connection.QueryAsync<AssetCheckModel>(new CommandDefinition(query, null, scope.Transaction, cancellationToken: cancellationToken));
    }
}
