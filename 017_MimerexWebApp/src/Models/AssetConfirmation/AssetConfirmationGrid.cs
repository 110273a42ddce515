/*
 * Builds the grid of assets the current user must confirm: assets entrusted to the user and assets
 * the user is only responsible for. The constructors set display flags and declare display and
 * data columns. The nested select response supplies the SQL, binds the user node and locale, and
 * appends node property columns under the K_ prefix that DeclareColumns also registers.
 * CustomViewParameters then turns each row's values into the parameters a column's cell view
 * receives, reading the extra data columns the query selects beside the visible ones.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Grid;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Models.Grid.Callbacks;
using System.Data;
using UrlHelper = Mimerex.WebApp.Infrastructure.UrlHelper;

namespace Mimerex.WebApp.Models.AssetConfirmation;

public class AssetConfirmationGrid : WebGrid
{
    /// <summary>
    /// Column identifiers passed to AddDbColumn; each name matches a column alias in the query, and
    /// DefaultSortExpression interpolates Name as its member name.
    /// </summary>
    public enum ColumnIds : int
    {
        Found,
        Note,
        Name,
        ClassName,
        InventoryNumber,
        SerialNumber,
        AssetNumber,
        Entrusted,
        Path,
        AssignmentComment,
        IsFromAssetCheck
    }
    public const string PROFILE_NAME = "Asset\\AssetConfirmationList";
    /// <summary>
    /// Prefix for node property columns; DeclareColumns, FormatQuery and CustomViewParameters must
    /// all use the same value so the added columns are both queried and formatted.
    /// </summary>
    public const string COLUMN_PREFIX = "K_";

    public AssetConfirmationGrid() : base(PROFILE_NAME)
    {
        AllowHighlight = false;
        AllowClickToUrl = false;
        ShowViews = true;
        QueryAll = true;

        DeclareColumns();

        // Runs after DeclareColumns, so the columns exist when the saved grid state is loaded.
        LoadState();
    }

    /// <summary>
    /// Delegates all setup to the parameterless constructor.
    /// </summary>
    public AssetConfirmationGrid(Dictionary<string, string> additionalData) : this()
    {
    }

    /// <summary>
    /// For a grid with its own profile name: unlike the public parameterless constructor, it leaves
    /// ShowViews unchanged and does not call LoadState.
    /// </summary>
    protected AssetConfirmationGrid(string name) : base(name)
    {
        QueryAll = true;

        DeclareColumns();

        AllowHighlight = false;
        AllowClickToUrl = false;
    }

    /// <summary>
    /// Returns the parameters for one cell's view, chosen by database column name; any column not
    /// matched here falls back to the base grid.
    /// </summary>
    public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
    {
        // The query always selects Found as 0, so StatusId is 0 for every row as loaded.
        if (dbColumn == "Found")
        {
            var data = new Dictionary<string, object>
            {
                { "StatusId", rowData["Found"] }
            };

            return data;
        }

        if (dbColumn == "Note")
        {
            // The note shows only for check rows whose class has the note property:
            // IsFromAssetAssignment 0 with HasNoteProperty 1 gives true, while any assignment row
            // gives false.
            var showNote = !Convert.ToBoolean(rowData["IsFromAssetAssignment"]) && Convert.ToBoolean(rowData["HasNoteProperty"]);

            var data = new Dictionary<string, object>
            {
                { "Note", rowData["NoteForAdmin"] },
                { "ShowNote", showNote }
            };

            return data;
        }

        if (dbColumn == "ClassName")
        {
            var data = new Dictionary<string, object> { { "text", rowData["ClassName"] } };

            // An icon URL is added only for a non-null class name, built from the row's lintIconId
            // and the cached object icon parameter.
            if (rowData["ClassName"] != null)
                data.Add("iconPath", UrlHelper.DefaultAction("Icon", "Object", new { id = (int?)rowData["lintIconId"], additionalParam = CacheParams.ObjectIcons.Value }));

            return data;
        }

        if (dbColumn == "IsFromAssetCheck")
        {
            // The label comes from IsFromAssetAssignment, not from the column's own
            // IsFromAssetCheck value: 1 gives the newly-assigned text, and 0 gives the asset check
            // text.
            var value = Convert.ToBoolean(rowData["IsFromAssetAssignment"]) ? Resources.Localization.NewlyAssignedAsset : Resources.Localization.AssetCheck;
            
            return new Dictionary<string, object>
            {
                { "value", value }
            };
        }

        // Node property columns from AddNodesProperties pass their raw value, with
        // formatWithoutTime set to null.
        if (dbColumn.StartsWith(COLUMN_PREFIX))
        {
            return new Dictionary<string, object>
            {
                { "value", rowData[dbColumn] },
                { "formatWithoutTime", null }
            };
        }


        return base.CustomViewParameters(dbColumn, rowData);
    }

    public override void DeclareColumns()
    {
        // Visible columns in display order, which differs from the enum order (AssignmentComment
        // comes fourth); Note is the only one that is not sortable, and it has no filter.
        AddDbColumn(Resources.Localization.Confirmation, ColumnIds.Found, SqlDbType.Bit, "~/Views/Shared/Grid/Cells/DoubleCheckboxCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Resources.Localization.Note, ColumnIds.Note, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/NoteCell.cshtml", EGridListHeaderDataFlag.gccfNoFilter);
        AddDbColumn(Resources.Localization.AssetName, ColumnIds.Name, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Resources.Localization.CommentForRecipient, ColumnIds.AssignmentComment, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Resources.Localization.Type, ColumnIds.ClassName, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/AssetKindCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Resources.Localization.AssetNumber, ColumnIds.InventoryNumber, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Resources.Localization.SerialNumber, ColumnIds.SerialNumber, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Resources.Localization.EvidentaryNumber, ColumnIds.AssetNumber, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Resources.Localization.EntrustedForUse, ColumnIds.Entrusted, SqlDbType.Bit, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Resources.Localization.NodePath2, ColumnIds.Path, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Resources.Localization.ConfirmationType, ColumnIds.IsFromAssetCheck, SqlDbType.Bit, "~/Views/Shared/Grid/Cells/StringCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

        // Extra columns loaded with each row; CustomViewParameters reads NoteForAdmin, lintIconId,
        // IsFromAssetAssignment and HasNoteProperty from them, so removing one breaks those cells.
        AddDataColumn("NodeId", true);
        AddDataColumn("NoteForAdmin");
        AddDataColumn("Reason");
        AddDataColumn("LastFound");
        AddDataColumn("lintIconId");
        AddDataColumn("IsFromAssetAssignment");

        AddDataColumn("HasNoteProperty");
        AddDataColumn("HasReasonProperty");

        // Must match the AddNodePropertiesToQuery call in FormatQuery, with the same prefix and
        // flag.
        AddNodesProperties(COLUMN_PREFIX, true);
    }

    public override bool EmptyInitialSelect()
    {
        return true;
    }

    public override string DefaultSortExpression()
    {
        // Resolves to "ClassName, Name ASC": rows sort by class, then by name.
        return $"ClassName, {ColumnIds.Name} ASC";
    }

    public override string GetInitialProfileValue()
    {
        return Resources.Localization.Asset_AssetConfirmation_StateString;
    }

    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel? model)
    {
        // A null model uses the constructor that takes only the grid.
        return (model == null) ?
             new AssetConfirmationSelectResponse(this) :
             new AssetConfirmationSelectResponse(model, this);
    }

    public class AssetConfirmationSelectResponse : SelectCallbackResponse
    {
        public AssetConfirmationSelectResponse(AssetConfirmationGrid grid): base(grid)
        {
        }

        public AssetConfirmationSelectResponse(CallbackModel model, AssetConfirmationGrid grid): base(model, grid)
        {
        }

        protected override void FormatQuery()
        {
            // The core subquery unions two disjoint sets. The first holds assets with the user's
            // node as an ancestor at any depth (self rows excluded) and no other responsible
            // person, marked Entrusted 1. The second holds assets the user is responsible for that
            // are not under the user's node, marked Entrusted 0. Rows in vPersonalMonitors are
            // dropped. A row stays only when its check status has behavior 1, users may confirm
            // checks and its class has the found kind, or when its assignment status has behavior
            // 1 and reception confirmation is required. An empty settings table makes its cross
            // apply yield no rows.
            _query = string.Format(@$"select
    0 Found,
    core.intNodeId NodeId,
    '' as Note, 
    core.lintIconId,
    core.NoteForAdministratorAssetCheck NoteForAdmin,
    core.ReasonForNotBeingFoundAssetCheck Reason,
    core.AssetCheckDate LastFound, 
    core.txtPath Path,
    isnull(core.SerialNumber,'') SerialNumber,
    isnull(core.InventoryNumber,'') InventoryNumber,
    isnull(core.AssetNumber,'') AssetNumber,
    isnull(cl.LocalizedText,'') ClassName,
    case when cknote.KindId is null then cast(0 as bit) else cast(1 as bit) end HasNoteProperty,
    case when ckreason.KindId is null then cast(0 as bit) else cast(1 as bit) end HasReasonProperty,
    isnull(core.AssignmentComment,'') AssignmentComment,
    '' as StatusText,
    core.txtName Name,
    case when (kv2.KindValueBehaviorId = 1) then 1 else 0 end [IsFromAssetAssignment],
    case when (kv.KindValueBehaviorId = 1) then 1 else 0 end [IsFromAssetCheck],
    cast(core.Entrusted as bit) Entrusted		--svereny majetek=1, za ktery jen zodpovida=0
from (
        --svereny majetek uzivatele
        select
            n.intNodeId,
            n.lintClassId,
            n.txtName,
            n.txtPath,
            n.lintIconId,
            nc.StatusAssetCheck,
            nc.StatusAssetAssignment,
            nc.NoteForAdministratorAssetCheck,
            nc.ReasonForNotBeingFoundAssetCheck,
            nc.AssetCheckDate,
            nc.InventoryNumber,
            nc.AssetNumber,
            nc.SerialNumber,
            nc.CommentForRecipientAssetAssignment AssignmentComment,
            1 Entrusted
        from tblNodeParent np 
            join tblNode n on n.intNodeId=np.lintNodeId and np.lintNodeId!=np.lintParentNodeId
            join NodeCust nc on nc.NodeId = n.intNodeId
        where np.lintParentNodeId=@userNodeId	--nadrazeny objekt majetku v libovolne vysce je uzivatel
            and (nc.PersonResponsibleForAsset is null or nc.PersonResponsibleForAsset = @userNodeId)		--neni to majetek za ktery zodpovida nekdo jiny

        union all

        --za co zodpovida
        select 
            n.intNodeId,
            n.lintClassId,
            n.txtName,
            n.txtPath,
            n.lintIconId,
            nc.StatusAssetCheck,
            nc.StatusAssetAssignment,
            nc.NoteForAdministratorAssetCheck,
            nc.ReasonForNotBeingFoundAssetCheck,
            nc.AssetCheckDate,
            nc.InventoryNumber,
            nc.AssetNumber,
            nc.SerialNumber,
            nc.CommentForRecipientAssetAssignment AssignmentComment,
            0 Entrusted
        from tblNode n
            join NodeCust nc on nc.NodeId = n.intNodeId
            left join tblNodeParent np on np.lintNodeId=n.intNodeId and np.lintNodeId!=np.lintParentNodeId and np.lintParentNodeId=@userNodeId
        where nc.PersonResponsibleForAsset=@userNodeId
            and np.lintNodeId is null	--neni to svereny majetek uzivatele
    ) core
    cross apply (select RequireReceptionConfirmation [Confirm] from AssetAssignmentSettings) as AssignmentSetting
    cross apply (select AssetConfirmationByResponsibleUsers [ByUsers] from AssetCheckSettings) as CheckSetting
    join tblClass c on c.intClassId=core.lintClassId
    join vClassLoc cl ON cl.lintClassId = c.intClassId and cl.ClassLocaleId = @localeId
    left join ClassKind ckFound on ckFound.ClassId = c.intClassId and ckFound.KindId = (select top 1 intKindId from tblKind where intKindCode = 103)
    join tblKind k on k.intKindCode = 178
    left join tblKindValue kv on k.intKindId = kv.lintKindId and kv.txtValue = core.StatusAssetCheck
    left join ClassKind cknote on cknote.ClassId = c.intClassId and cknote.KindId = (select top 1 intKindId from tblKind where intKindCode = 180)
    left join ClassKind ckreason on ckreason.ClassId = c.intClassId and ckreason.KindId = (select top 1 intKindId from tblKind where intKindCode = 179)
    join tblKind k2 on k2.intKindCode = 191
    left join tblKindValue kv2 on k2.intKindId = kv2.lintKindId and kv2.txtValue = core.StatusAssetAssignment
    join vInventoriedAsset ia on ia.intNodeId = core.intNodeId
    left join vPersonalMonitors pm on pm.NodeId = core.intNodeId
    where   
        pm.NodeId is null
        and (
                (
                    kv.KindValueBehaviorId = 1 and CheckSetting.ByUsers = 1 and ckFound.ClassId is not null
                ) 
               or 
                (
                    kv2.KindValueBehaviorId = 1
                    and AssignmentSetting.Confirm = 1
                )
            )");

            // Binds @userNodeId, which both union branches use, and @localeId, which picks the
            // class name translation.
            _whereParameters.Add("userNodeId", PersonPrincipal.Current.UserNodeId, System.Data.DbType.Int32);
            _whereParameters.Add("localeId", PersonPrincipal.CurrentPerson.LocaleId(), System.Data.DbType.Int32);
            
            // Appends the K_ node property columns to the query, matching DeclareColumns.
            AddNodePropertiesToQuery(COLUMN_PREFIX, true);
        }
    }
}
