/*
 * Loads the tiles shown under one parent node by running a single SQL query as soon as the object
 * is constructed. The constructor stores the flags first because GetChildObjects reads them to
 * shape the query. CheckRights adds a join that limits rows to nodes the current person can read.
 * OnlyResponsibleAsset switches the filter from direct children to assets assigned to the parent
 * id.
 */
using System.Collections.Generic;
using System.Linq;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;

namespace Mimerex.WebApp.Models;

public class NodeTilesList
{
    public int ParentNodeId { get; set; }
    public bool CheckRights { get; set; }
    public bool OnlyResponsibleAsset { get; set; }
    public List<NodeTilesListItem> ChildNodeTiles { get; set; }

    /// <summary>
    /// The query runs here, so the properties are already set when the constructor returns, and
    /// changing them later does not refresh ChildNodeTiles.
    /// </summary>
    public NodeTilesList(int parentNodeId, bool checkRights, bool responsibleAsset = false)
    {
        ParentNodeId = parentNodeId;
        OnlyResponsibleAsset = responsibleAsset;
        CheckRights = checkRights;
        ChildNodeTiles = GetChildObjects();
    }

    public List<NodeTilesListItem> GetChildObjects()
    {
        using (var scope = ConnectionScope.Get())
        {
            // The kind-value join matches the node's assignment status or, when that status is
            // null, any value of the kind.
            string sql = $@"SELECT 
                                n.intNodeId nodeId, 
                                n.txtName nodeName, 
                                cl.LocalizedText className,
                                n.lintIconId iconId,
	                            n.lintClassId classId
                            FROM tblNode n
                            INNER JOIN vPropertyKind_Asset A ON n.intNodeId = A.intNodeId
                            INNER JOIN vClassLoc cl ON cl.lintClassId = n.lintClassId and cl.ClassLocaleId = @localeId
                            INNER JOIN NodeCust nc ON nc.NodeId = n.intNodeId
                            INNER JOIN tblKind k on k.intKindCode = {191}
                            LEFT JOIN vPersonalMonitors pm ON pm.NodeId = n.intNodeId
                            LEFT JOIN tblKindValue kv ON k.intKindId = kv.lintKindId 
                                    AND (kv.txtValue = nc.StatusAssetAssignment OR nc.StatusAssetAssignment IS NULL)
                            {(CheckRights ? "INNER JOIN vPersonNodeRight_Read rr on rr.liNodeId=n.intNodeId and rr.liPersonId=@personId" : "")}
                            ";

            // Here the parent id is matched against PersonResponsibleForAsset, and nodes that are
            // already direct children of that id are left out.
            if (OnlyResponsibleAsset)
            {
                sql += $@"WHERE n.IsActive = 1 
                            and n.intNodeId IN (SELECT NodeId FROM NodeCust WHERE PersonResponsibleForAsset = @parentNodeId)
                            AND n.intNodeId NOT IN (SELECT lintNodeId FROM tblNodeParent WHERE lintParentNodeId = @parentNodeId)
                            AND kv.KindValueBehaviorId NOT IN ({3}, {1})
                            AND pm.NodeId IS NULL
                            ORDER BY n.IsHidden, cl.LocalizedText, n.txtName";
            }
            else
            {
                // Keeps direct children whose responsible person is either unset or equal to the
                // parent id.
                sql += $@"WHERE exists(select 1 from tblNodeParent np where np.lintParentNodeId=@parentNodeId and np.lintNodeId=n.intNodeId)
                            AND n.intNodeId NOT IN (SELECT NodeId FROM NodeCust WHERE PersonResponsibleForAsset IS NOT NULL AND PersonResponsibleForAsset <> @parentNodeId)
                            AND kv.KindValueBehaviorId NOT IN ({3}, {1})
                            AND pm.NodeId IS NULL
                            ORDER BY n.IsHidden, cl.LocalizedText, n.txtName";
            }

            // The read-rights join and the localized class name both use the current person's id
            // and locale.
            var rows = scope.Connection.Query(sql, new { parentNodeId = ParentNodeId, personId = PersonPrincipal.CurrentPersonId, localeId = PersonPrincipal.CurrentPerson.LocaleId() }, scope.Transaction);

            // Passes CheckRights through to every tile.
            return new List<NodeTilesListItem>(rows.Select(row => new NodeTilesListItem(row.nodeId, row.nodeName, row.className, row.classId, row.iconId, CheckRights)));
        }
    }

}
