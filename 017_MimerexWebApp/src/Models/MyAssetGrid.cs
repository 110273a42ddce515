/*
 * Lists the assets tied to one node: those entrusted to it and those it is responsible for. The
 * grid keeps NodeId and CheckRights and writes both into the initial response, so the dictionary
 * constructor can rebuild the grid with the same values. MyAssetSelectResponse turns them into a
 * two-part UNION query, with node-property columns appended under the "K_" prefix.
 * CustomViewParameters then builds the class cell with its icon and passes the prefixed property
 * values through.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;

namespace Mimerex.WebApp.Models;

public class MyAssetGrid : WebGrid
{
    public const string PROFILE_NAME = "WebApp\\MyEntrustedAsset";
    public int NodeId;
    /// <summary>
    /// When true, the query joins vPersonNodeRight_Read, so only nodes the current person may read
    /// are listed.
    /// </summary>
    public bool CheckRights;
    /// <summary>
    /// Shared by AddNodesProperties, AddNodePropertiesToQuery and CustomViewParameters; changing it
    /// in only one place breaks the match between the query columns and the cell formatting.
    /// </summary>
    protected const string COLUMN_PREFIX = "K_";

    /// <summary>
    /// int.Parse and bool.Parse throw if "nodeId" or "checkRights" is missing or malformed. The
    /// "True" or "False" text written by OnInitialSelect parses back correctly.
    /// </summary>
    public MyAssetGrid(Dictionary<string, string> additionalData) : this(int.Parse(additionalData["nodeId"]), bool.Parse(additionalData["checkRights"])) { }

    public MyAssetGrid(int nodeId, bool checkRights) : base(PROFILE_NAME)
    {        
        NodeId = nodeId;
        DeclareColumns();
        CheckRights = checkRights;
    }

    public override bool EmptyInitialSelect()
    {
        return true;
    }

    public override string GetInitialProfileValue() {
        return Resources.Localization.MyEntrustedAssetGrid_DefaultState;
    }

    public override void OnInitialSelect(SelectCallbackResponse response)
    {
        response.AdditionalParameters["nodeId"] = NodeId.ToString();
        response.AdditionalParameters["checkRights"] = CheckRights.ToString();
    }

    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
    {
        if (model == null)
            return new MyAssetSelectResponse(this);

        return new MyAssetSelectResponse(model, this);
    }

    public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
    {
        // The icon URL is added only when a class name is present. The v value from
        // CacheParams.ObjectIcons is part of the URL, so a new value yields a new icon address.
        if (dbColumn == "ClassName")
        {
            Dictionary<string, object> customValuesDictionary = new Dictionary<string, object>();
            customValuesDictionary.Add("text", rowData["ClassName"]);

            if (rowData["ClassName"] != null)
            {
                customValuesDictionary.Add("iconPath",
                    UrlHelper.DefaultAction("Icon", "Object", new { id = (int?)rowData["IconId"], v = CacheParams.ObjectIcons.Value }));
            }
            customValuesDictionary.Add("isGrayedOut", false);

            return customValuesDictionary;
        }
        // Node-property columns get the same value/formatWithoutTime shape as the Published cell
        // of MyAssetDocumentsGrid.
        if (dbColumn.StartsWith(COLUMN_PREFIX))
        {
            return new Dictionary<string, object> { { "value", rowData[dbColumn] }, { "formatWithoutTime", null } };
        }
        return base.CustomViewParameters(dbColumn, rowData);
    }

    public enum ColumnIds
    {
        Name,
        ClassName,
        AssetNumber,
        SerialNumber,
        EvidentaryNumber,
        Entrusted,
        Path
    }

    public override void DeclareColumns()
    {
        AddDbColumn(Resources.Localization.Type, ColumnIds.ClassName, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/AssetKindCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
        AddDbColumn(Resources.Localization.AssetName, ColumnIds.Name, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
        AddDbColumn(Resources.Localization.NodePath2, ColumnIds.Path, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
        AddDbColumn(Resources.Localization.EntrustedForUse, ColumnIds.Entrusted, SqlDbType.Bit, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
        AddDbColumn(Resources.Localization.AssetNumber, ColumnIds.AssetNumber, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
        AddDbColumn(Resources.Localization.SerialNumber, ColumnIds.SerialNumber, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
        AddDbColumn(Resources.Localization.EvidentaryNumber, ColumnIds.EvidentaryNumber, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
        // NodeId and IconId are hidden; IconId feeds the icon URL of the class cell.
        AddDataColumn("NodeId");
        AddDataColumn("IconId");
        AddNodesProperties(COLUMN_PREFIX);
    }

    public override string DefaultSortExpression()
    {
        // Groups rows by class name, then by asset name within each class.
        return "ClassName, Name ASC";
    }

    public class MyAssetSelectResponse : SelectCallbackResponse
    {
        public MyAssetSelectResponse(MyAssetGrid grid) : base(grid) { }
        public MyAssetSelectResponse(CallbackModel model, MyAssetGrid grid) : base(model, grid) { }

        protected override void FormatQuery() {
            // The first half (Entrusted = 1) takes nodes below @nodeId in tblNodeParent, excluding
            // the self pair, whose responsible person is unset or @nodeId. The second half
            // (Entrusted = 0) takes active nodes whose responsible person is @nodeId and that are
            // not listed under it in tblNodeParent. Both halves drop nodes in vPersonalMonitors
            // and statuses with indirect or child-asset behaviour. A row with no matching kind
            // value has a NULL behaviour id, fails NOT IN and is also dropped. A NULL
            // StatusAssetAssignment joins several kind values, and UNION removes the duplicate
            // rows this creates.
            this._query = $@"--entrusted asset
SELECT 
    n.intNodeId NodeId,
    n.txtName Name,
    cl.LocalizedText ClassName,
    n.txtPath Path,
    n.lintIconId IconId,
    cast(1 as bit)  Entrusted,
    isnull(nc.SerialNumber,'') SerialNumber,
    isnull(nc.InventoryNumber,'') AssetNumber,
    isnull(nc.AssetNumber,'') EvidentaryNumber
FROM tblNode n
INNER JOIN vPropertyKind_Asset A ON n.intNodeId = A.intNodeId
INNER JOIN NodeCust nc on nc.NodeId = n.intNodeId
INNER JOIN vClassLoc cl ON cl.lintClassId = n.lintClassId and cl.ClassLocaleId = @localeId
INNER JOIN tblKind k on k.intKindCode = {(int)WAppConstants.KindProperties.AssetAssignmentStatus}
LEFT JOIN tblKindValue kv ON k.intKindId = kv.lintKindId AND (kv.txtValue = nc.StatusAssetAssignment OR nc.StatusAssetAssignment IS NULL)
{(((MyAssetGrid)_grid).CheckRights ? $"INNER JOIN vPersonNodeRight_Read rr on rr.liNodeId = n.intNodeId and rr.liPersonId = @personId" : "")}
LEFT JOIN vPersonalMonitors pm ON pm.NodeId = n.intNodeId
WHERE exists(select 1 from tblNodeParent np where np.lintParentNodeId = @nodeId and np.lintNodeId = n.intNodeId and np.lintParentNodeId <> np.lintNodeId)
    AND (nc.PersonResponsibleForAsset IS NULL OR nc.PersonResponsibleForAsset = @nodeId)
    AND kv.KindValueBehaviorId NOT IN ({(int)WAppConstants.KindValueBehaviour.AssetAssignmentStatusIndirect}, {(int)WAppConstants.KindValueBehaviour.AssetAssignmentStatusChildAsset})
    AND pm.NodeId IS NULL

UNION

--responsible asset
SELECT
    n.intNodeId NodeId,
    n.txtName Name,
    cl.LocalizedText ClassName,
    n.txtPath Path,
    n.lintIconId IconId,
    cast(0 as bit)  Entrusted,
    isnull(nc.SerialNumber,'') SerialNumber,
    isnull(nc.InventoryNumber,'') AssetNumber,
    isnull(nc.AssetNumber,'') EvidentaryNumber
FROM tblNode n
INNER JOIN vPropertyKind_Asset A ON n.intNodeId = A.intNodeId
INNER JOIN NodeCust nc on nc.NodeId = n.intNodeId
INNER JOIN vClassLoc cl ON cl.lintClassId = n.lintClassId and cl.ClassLocaleId = @localeId
INNER JOIN tblKind k on k.intKindCode = {(int)WAppConstants.KindProperties.AssetAssignmentStatus}
LEFT JOIN tblKindValue kv ON k.intKindId = kv.lintKindId AND (kv.txtValue = nc.StatusAssetAssignment OR nc.StatusAssetAssignment IS NULL)
{(((MyAssetGrid)_grid).CheckRights ? $"INNER JOIN vPersonNodeRight_Read rr on rr.liNodeId = n.intNodeId and rr.liPersonId = @personId" : "")}
LEFT JOIN vPersonalMonitors pm ON pm.NodeId = n.intNodeId
WHERE n.IsActive = 1 and nc.PersonResponsibleForAsset = @nodeId
    AND n.intNodeId NOT IN (SELECT lintNodeId FROM tblNodeParent WHERE lintParentNodeId = @nodeId)
    AND kv.KindValueBehaviorId NOT IN ({(int)WAppConstants.KindValueBehaviour.AssetAssignmentStatusIndirect}, {(int)WAppConstants.KindValueBehaviour.AssetAssignmentStatusChildAsset})                
    AND pm.NodeId IS NULL";
            // personId is bound even when CheckRights leaves the rights join out.
            this._whereParameters.Add("nodeId", ((MyAssetGrid)this._grid).NodeId, DbType.Int32);
            this._whereParameters.Add("personId", PersonPrincipal.CurrentPersonId, DbType.Int32);
            this._whereParameters.Add("localeId", PersonPrincipal.CurrentPerson.LocaleId(), DbType.Int32);
            // Appends the "K_" property columns that DeclareColumns registered through
            // AddNodesProperties.
            AddNodePropertiesToQuery(COLUMN_PREFIX, true, null);
        }
    }
}
