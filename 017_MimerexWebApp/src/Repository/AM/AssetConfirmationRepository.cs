/*
 * For one user node, checks whether assets await that user's confirmation and whether documents
 * await signing, and lists both, through Dapper over two shared SQL bodies. AssetsQuery and
 * DocumentsQuery are built once per instance. The Has... methods wrap them in an exists test and
 * the Get... methods run them as they stand, so the check and the list always agree. Each method
 * opens its own ConnectionScope, runs one buffered command in the scope's transaction and disposes
 * the scope before returning. GetTransferorIdAsync stands apart and reads the latest log entry for
 * one node.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.AssetConfirmation;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Dapper;

namespace Mimerex.WebApp.Repository.AM
{
    public class AssetConfirmationRepository : IAssetConfirmationRepository
    {
        /// <summary>
        /// Kind codes spliced into AssetsQuery as literals; the query inner-joins tblKind on them,
        /// so if no kind has one of these codes the query returns no rows.
        /// </summary>
        private const int StatusAssignmentKindCode = 191;
        private const int StatusCheckKindCode = 178;
        /// <summary>
        /// Spliced into DocumentsQuery as the TransferConfirmTypeId a document must carry to be
        /// listed.
        /// </summary>
        private const int SignViaWebTCTId = 2;

        private readonly string AssetsQuery = $@"
            select *, case when (kv2.KindValueBehaviorId = 1) then 1 else 0 end [IsFromAssetCheck], case when (kv.KindValueBehaviorId = 1) then 1 else 0 end [IsFromAssignment] from
            (
                select
                    n.intNodeId [NodeId],
                    n.lintClassId [ClassId],
                    n.txtName [Name],
                    n.lintIconId [ImgId],
                    nc.StatusAssetAssignment [StatusAssignment],
                    nc.StatusAssetCheck [AssetCheckStatus],
                    nc.AssetNumber,
                    nc.InventoryNumber,
                    nc.SerialNumber,
			        nc.NoteForAdministratorAssetCheck [Note],
			        nc.ReasonForNotBeingFoundAssetCheck [ReasonForNotFoundAsset],
                    nc.CommentForRecipientAssetAssignment [AssignmentComment],
                    1 [IsEntrusted]
                from tblNode n
                    inner join vPropertyKind_Asset A on n.intNodeId = A.intNodeId
                    inner join NodeCust nc on nc.NodeId = n.intNodeId
                where exists(select 1 from tblNodeParent np where np.lintParentNodeId=@userNodeId and np.lintNodeId=n.intNodeId)
                and n.intNodeId not in (select NodeId from NodeCust where PersonResponsibleForAsset is not null and PersonResponsibleForAsset <> @userNodeId)
                union
                select
                    n.intNodeId [NodeId],
                    n.lintClassId [ClassId],
                    n.txtName [Name],
                    n.lintIconId [ImgId],
                    nc.StatusAssetAssignment [StatusAssignment],
                    nc.StatusAssetCheck [AssetCheckStatus],
                    nc.AssetNumber,
                    nc.InventoryNumber,
                    nc.SerialNumber,
			        nc.NoteForAdministratorAssetCheck [Note],
			        nc.ReasonForNotBeingFoundAssetCheck [ReasonForNotFoundAsset],
                    nc.CommentForRecipientAssetAssignment [AssignmentComment],
                    0 [IsEntrusted]
                from tblNode n
                    inner join vPropertyKind_Asset A on n.intNodeId = A.intNodeId 
                    inner join NodeCust nc on nc.NodeId = n.intNodeId
                where n.IsActive = 1 
                and n.intNodeId in (select NodeId from NodeCust where PersonResponsibleForAsset = @userNodeId)
                and n.intNodeId not in (select lintNodeId from tblNodeParent where lintParentNodeId = @userNodeId)       
            ) assetCore
            cross apply (select RequireReceptionConfirmation [Confirm] from AssetAssignmentSettings) as AssignmentSetting
            cross apply (select AssetConfirmationByResponsibleUsers [ByUsers] from AssetCheckSettings) as CheckSetting
            join tblKind k on k.intKindCode = {StatusAssignmentKindCode}
            join tblKind k2 on k2.intKindCode = {StatusCheckKindCode}
            join tblKind k3 on k3.intKindCode = 103
            left join tblKindValue kv on k.intKindId = kv.lintKindId and kv.txtValue = assetCore.StatusAssignment
            left join tblKindValue kv2 on k2.intKindId = kv2.lintKindId and kv2.txtValue = assetCore.AssetCheckStatus
            left join ClassKind ck on ck.ClassId = assetCore.ClassId and ck.KindId = k3.intKindId
            join vInventoriedAsset ia on ia.intNodeId = assetCore.NodeId
            left join NodeColumnInheritance nci on assetCore.NodeId = nci.NodeId and k2.intKindId = nci.KindId
            left join vPersonalMonitors pm on pm.NodeId = assetCore.NodeId
            where 
                ((kv.KindValueBehaviorId = 1 and AssignmentSetting.Confirm = 1)
                    or (kv2.KindValueBehaviorId = 1 and CheckSetting.ByUsers = 1 and ck.ClassId is not null)
                ) and nci.InheritedFromNodeId is null
                and pm.NodeId is null
        ";

        /// <summary>
        /// Matches documents addressed to the user that are not removed, have document kind 2 and
        /// the web-sign confirm type, and have no SignDate yet.
        /// </summary>
        private readonly string DocumentsQuery = $@"
            select D.iDocumentId [Id],
                wd.id [AMDocumentId],
                IssuedDate [Published],
	            D.sDocument [Name],
	            SignDate
            from wDocument wd
            inner join tDocument D on D.AMDocumentId = wd.id
            where dteRemoved is null 
                and lintDocumentKindId = 2
                and lintDestNodeId = @userNodeId
                and TransferConfirmTypeId = {SignViaWebTCTId}
                and SignDate is null
        ";

        /// <summary>
        /// The exists wrapper always yields one row of 1 or 0, which Dapper maps to bool; true
        /// means GetAssetsForConfirmationAsync would return at least one asset.
        /// </summary>
        public async Task<bool> HasUserUnconfirmedAssetsAsync(int userNodeId, CancellationToken cancellationToken)
        {
            using (var connectionScope = ConnectionScope.Get())
            {
                var command = new CommandDefinition($"""
                select case when exists({AssetsQuery}) then 1 else 0 end bool
            """, new { userNodeId }, connectionScope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken);
                return await connectionScope.Connection.QueryFirstOrDefaultAsync<bool>(command);
            }
        }

        /// <summary>
        /// Same exists pattern over DocumentsQuery, so true means GetUnsignedDocumentsAsync would
        /// return at least one row.
        /// </summary>
        public async Task<bool> HasAnyUnsignedDocumentsAsync(int userNodeId, CancellationToken cancellationToken)
        {
            using (var connectionScope = ConnectionScope.Get())
            {
                var command = new CommandDefinition($"""
                select case when exists({DocumentsQuery}) then 1 else 0 end bool
            """, new { userNodeId }, connectionScope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken);
                return await connectionScope.Connection.QueryFirstOrDefaultAsync<bool>(command);
            }
        }

        public async Task<IEnumerable<AssetConfirmationModel>> GetAssetsForConfirmationAsync(int userNodeId, CancellationToken cancellationToken)
        {
            using (var connectionScope = ConnectionScope.Get())
            {
                // The order by follows the whole query, so it sorts the final filtered rows;
                // buffering reads every row before the using block disposes the scope, so the
                // returned sequence needs no open reader.
                var command = new CommandDefinition($"{AssetsQuery} order by AssignmentComment", new { userNodeId }, connectionScope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken);
                var assets = await connectionScope.Connection.QueryAsync<AssetConfirmationModel>(command);
                return assets;
            }
        }

        public async Task<IEnumerable<DocumentConfirmationModel>> GetUnsignedDocumentsAsync(int userNodeId, CancellationToken cancellationToken)
        {
            using (var connectionScope = ConnectionScope.Get())
            {
                // No order by is added here, so the database decides the row order.
                var command = new CommandDefinition(DocumentsQuery, new { userNodeId }, connectionScope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken);
                var documents = await connectionScope.Connection.QueryAsync<DocumentConfirmationModel>(command);
                return documents;
            }
        }

        public async Task<int> GetTransferorIdAsync(int objectId, CancellationToken cancellationToken)
        {
            // Picks the person on the newest tblLog entry for the node by dteLog; the inner join
            // skips log rows whose KindId matches no tblKind row.
            var query = """
                select top 1 liLogPersonId from tblLog L 
                            join tblKind K on L.KindId = K.intKindId 
                            where L.lintNodeId = @objectId 
                            order by dteLog desc
            """;

            using (var connectionScope = ConnectionScope.Get())
            {
                var command = new CommandDefinition(query, new { objectId }, connectionScope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken);
                // With no matching log row this is the default int, 0.
                var transferorId = await connectionScope.Connection.QueryFirstOrDefaultAsync<int>(command);

                return transferorId;
            }
        }
    }
}
