/*
 * Reads and writes the database rows behind asset-assignment checks: pending assignments, returned
 * assets, notification log entries and handover protocol data. Each method builds its SQL, opens a
 * scope from the injected IDbContext, runs the statement through Dapper on that scope's connection
 * and transaction, and disposes the scope when the method returns. Enum values for log kinds, kind
 * codes and object classes are written into the SQL as integer literals, while caller values
 * travel as Dapper parameters. LastNotificationAsync and LogNotificationAsync share tblLog, so a
 * row written by the second with a kind code can later be found by the first for the same node,
 * log kind and kind code.
 */
using static Mimerex.API.AM.Model.Kind;
using Mimerex.API.AM.Model.Log;
using Mimerex.Context.DB;
using AssetCheck = Mimerex.Service.Models.AM.AssetCheck;
using Mimerex.Service.Repository.Interfaces;
using Dapper;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Repository
{
    internal class AssetAssignmentRepository : RepositoryBase, IAssetAssignmentRepository
    {
        private readonly IDbContext dbContext;

        public AssetAssignmentRepository(ILogger<AssetAssignmentRepository> logger, IDbContext dbContext) : base(logger)
        {
            this.dbContext = dbContext;
        }

        /// <summary>
        /// Returns the dteLog of the newest tblLog row for the node whose log kind matches and
        /// whose KindId points at a tblKind row with the given code; Dapper yields null when no row
        /// matches.
        /// </summary>
        public async Task<DateTime?> LastNotificationAsync(int nodeId, Kind logKind, KindCode kindCode, CancellationToken cancellationToken)
        {
            logger.LogTrace("{NodeId}", nodeId);

            var sql = $@"
SELECT TOP 1 dteLog
FROM tblLog
JOIN tblKind k on k.intKindId = tblLog.KindId and k.intKindCode={(int)kindCode}
WHERE lintNodeId = @nodeId AND lintLogKindId = {(int)logKind}
ORDER BY dteLog DESC";

            using var scope = dbContext.GetScope();
            var command = new CommandDefinition(sql, new { nodeId }, scope.Transaction, cancellationToken: cancellationToken);
            return await scope.Connection.ExecuteScalarAsync<DateTime?>(command);
        }

        /// <summary>
        /// Inserts one tblLog row stamped with the server's UTC time. KindId is looked up from
        /// tblKind by the code, and txtLog is copied from tString row 144, 148 or 146, chosen by
        /// the code. With kindCode null, both the lookup and the CASE comparisons meet NULL, so
        /// KindId is stored as NULL and the ELSE branch picks 146.
        /// </summary>
        public async Task LogNotificationAsync(
            int nodeId, 
            int personId, 
            Kind logKind, 
            KindCode? kindCode = null,
            CancellationToken cancellationToken = default)
        {
            logger.LogTrace("{NodeId}, {PersonId}, {KindCode}", nodeId, personId, kindCode);

            var sql = $@"
INSERT INTO tblLog 
(
    lintNodeId,
    dteLog,
    liLogPersonId,
    lintLogKindId,
    KindId,
    txtLog
)
VALUES
(
    @nodeId,
    GETUTCDATE(),
    @personId,
    {(int)logKind},
    (SELECT intKindId FROM tblKind WHERE intKindCode = @kindCode),
    (SELECT mString FROM tString WHERE iStringId = CASE
        WHEN @kindCode = {(int)KindCode.StatusAssetAssignment} THEN 144
        WHEN @kindCode = {(int)KindCode.NotificationAboutAssetHandoverBySenderWithProtocol} THEN 148
        ELSE 146
    END)
)";

            using var scope = dbContext.GetScope();
            // The enum is cast to int? so Dapper sends a number, or NULL when no code is given,
            // for every @kindCode comparison in the SQL.
            var command = new CommandDefinition(sql, new
            {
                nodeId,
                personId,
                kindCode = (int?)kindCode
            }, scope.Transaction, cancellationToken: cancellationToken);

            await scope.Connection.ExecuteAsync(command);
        }

        /// <summary>
        /// Lists assets whose NodeCust status equals the tblKindValue text with behavior id 1 for
        /// the StatusAssetAssignment kind, and that have no row in vPersonalMonitors. Both CROSS
        /// APPLY blocks must find a row, a manual-process log entry for that kind and a tblHistory
        /// entry with flags 768, or the node is dropped. ISNULL therefore falls back to the history
        /// values only when the newest log row holds NULLs.
        /// </summary>
        public async Task<IEnumerable<AssetCheck.AssignedAssetModel>> GetAllPendingAssetsAsync(CancellationToken cancellationToken)
        {
            logger.LogTrace("");

            // The responsible person comes from NodeCust.PersonResponsibleForAsset when it is set.
            // Otherwise the nUsr subquery supplies, for a non-User node, its User-class ancestor
            // in tblNodeParent with the greatest PathLen, and vAssetUserPerson maps that node to a
            // person. ResponsiblePersonId is NULL when neither resolves.
            var sql = $@"SELECT
    NC.NodeId,
    tN.txtName AS NodeName,
    ISNULL(tL.dteLog, tH.dteDateTime) AS ChangeDate,
    ISNULL(tL.liLogPersonId, tH.liPersonId) AS AuthorPersonId,
    NC.CommentForRecipientAssetAssignment AS Comment,
    vAUP.PersonId AS ResponsiblePersonId
FROM NodeCust NC
JOIN tblNode tN ON tN.intNodeId = NC.NodeId
JOIN tblKind k on k.intKindCode = {(int)KindCode.StatusAssetAssignment}
CROSS APPLY (
    SELECT TOP 1 dteLog, liLogPersonId
    FROM tblLog
    WHERE lintNodeId = NC.NodeId
        AND lintLogKindId = {(int)Kind.ManualProcess}
        AND KindId = k.intKindId
    ORDER BY dteLog DESC
) tL
CROSS APPLY (
    SELECT TOP 1 dteDateTime, liPersonId
    FROM tblHistory
    WHERE lintNodeId = NC.NodeId
        AND intFlags = 768
    ORDER BY dteDateTime DESC
) tH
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
            AND tN.lintClassId = {(int)Mimerex.API.AM.Model.ObjectClass.Code.User}
        GROUP BY tNP.lintNodeId
    ) t ON t.MaxPath = tN2.PathLen AND tNch.intNodeId = t.lintNodeId
    WHERE tNch.lintClassId != {(int)Mimerex.API.AM.Model.ObjectClass.Code.User}
) nUsr ON nUsr.NodeId = tN.intNodeId
LEFT JOIN vAssetUserPerson vAUP ON ISNULL(NC.PersonResponsibleForAsset, nUsr.ParentUserNodeId) = vAUP.NodeId
LEFT JOIN tblKindValue kv ON kv.KindValueBehaviorId = 1 AND kv.lintKindId = k.intKindId
LEFT JOIN vPersonalMonitors pm ON pm.NodeId = tN.intNodeId
WHERE NC.StatusAssetAssignment = kv.txtValue
    AND pm.NodeId IS NULL";

            using var scope = dbContext.GetScope();
            var command = new CommandDefinition(sql, transaction: scope.Transaction, cancellationToken: cancellationToken);
            return await scope.Connection.QueryAsync<AssetCheck.AssignedAssetModel>(command);
        }

        /// <summary>
        /// Returns ReturnedAsset rows that have matching tblNode, NodeCust and tPerson rows and at
        /// least one email for the person giving the asset back. FromPersonEmail prefers
        /// sPersonEmail and falls back to Email2.
        /// </summary>
        public async Task<IEnumerable<AssetCheck.ReturnedAssetModel>> GetAllReturnedAssetsAsync(CancellationToken cancellationToken)
        {
            logger.LogTrace("");

            const string sql = @"
SELECT
    RA.id AS Id,
    RA.NodeId AS NodeId,
    tN.txtName AS NodeName,
    RA.FromPersonId AS FromPersonId,
    ISNULL(tP.sPersonEmail, tP.Email2) AS FromPersonEmail,
    RA.AuthorPersonId AS AuthorPersonId,    
    RA.ChangeDate AS ChangeDate
FROM ReturnedAsset RA
JOIN tblNode tN ON tN.intNodeId = RA.NodeId
JOIN NodeCust NC on NC.NodeId = RA.NodeId
JOIN tPerson tP ON tP.iPersonId = RA.FromPersonId
WHERE tP.sPersonEmail IS NOT NULL OR tP.Email2 IS NOT NULL";

            using var scope = dbContext.GetScope();
            var command = new CommandDefinition(sql, transaction: scope.Transaction, cancellationToken: cancellationToken);
            return await scope.Connection.QueryAsync<AssetCheck.ReturnedAssetModel>(command);
        }

        /// <summary>
        /// Deletes every ReturnedAsset row given back by the person in one statement, including
        /// rows that GetAllReturnedAssetsAsync skipped because that person has no email.
        /// </summary>
        public async Task DeleteReturnedAssetsAsync(int personId, CancellationToken cancellationToken)
        {
            logger.LogTrace("{PersonId}", personId);

            const string sql = "DELETE FROM ReturnedAsset WHERE FromPersonId = @personId";

            using var scope = dbContext.GetScope();
            var command = new CommandDefinition(sql, new { personId }, scope.Transaction, cancellationToken: cancellationToken);
            await scope.Connection.ExecuteAsync(command);
        }

        /// <summary>
        /// Joins the template with author and sender details. The left joins leave the person
        /// columns NULL when a person has no vAssetUserPerson row, but QuerySingleAsync throws when
        /// no template has the given id, so the result is never null.
        /// </summary>
        public async Task<AssetCheck.HandoverProtocolModel> GetHandoverProtocolModelAsync(int printReportTemplateId, int authorPersonId, int fromPersonId, CancellationToken cancellationToken)
        {
            logger.LogTrace("{PrintReportTemplateId}, {AuthorPersonId}, {FromPersonId}", printReportTemplateId, authorPersonId, fromPersonId);

            const string sql = @"
select top 1
    prt.[id] as PrintReportTemplateId,
    prt.[Name] as PrintReportTemplateName,
	aupAuth.NodeId as AuthorNodeId,
	ncAuth.[User] as AuthorName,
	ncAuth.[Location] as AuthorLocation,
	ncAuth.[PersonalNumber] as AuthorPersonalNumber,
	aupFrom.NodeId as FromNodeId,
	ncFrom.[User] as FromName,
	ncFrom.[Location] as FromLocation,
	ncFrom.[PersonalNumber] as FromPersonalNumber
from PrintReportTemplate prt
left join vAssetUserPerson aupAuth on aupAuth.PersonId = @authorPersonId
left join NodeCust ncAuth on ncAuth.NodeId = aupAuth.NodeId
left join vAssetUserPerson aupFrom on aupFrom.PersonId = @fromPersonId
left join NodeCust ncFrom on ncFrom.NodeId = aupFrom.NodeId
where prt.id = @printReportTemplateId";

            using var scope = dbContext.GetScope();
            var command = new CommandDefinition(sql, new { printReportTemplateId, authorPersonId, fromPersonId }, transaction: scope.Transaction, cancellationToken: cancellationToken);
            return await scope.Connection.QuerySingleAsync<AssetCheck.HandoverProtocolModel>(command);
        }

        /// <summary>
        /// Picks one tblIdSeq row with bUse set to 1 whose id or type id is 3 and returns its id.
        /// QueryFirstOrDefaultAsync gives null when no such row exists.
        /// </summary>
        public async Task<int?> GetHandoverProtocolSequenceIdAsync(CancellationToken cancellationToken)
        {
            logger.LogTrace("");

            const string sql = @"
select top 1 intIdSeqId id
from tblIdSeq
where bUse=1 and (intIdSeqId=3 or IdSeqTypeId=3)";

            using var scope = dbContext.GetScope();
            var command = new CommandDefinition(sql, transaction: scope.Transaction, cancellationToken: cancellationToken);
            var id = await scope.Connection.QueryFirstOrDefaultAsync<int?>(command);
            return id;
        }
    }
}
