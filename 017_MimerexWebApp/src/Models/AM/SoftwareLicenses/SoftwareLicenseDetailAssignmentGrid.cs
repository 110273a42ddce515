/*
 * Lists the assignments of one software license, each row being one item tied to a tree node or to
 * an external object, with its count, inventory number, key, cost center, note, tree path and a
 * warning when the node's account is disabled. The constructor stores the license id and kind,
 * declares the columns and then loads state. The nested select response builds the SQL and binds
 * the license id and the localized warning text as parameters. While rows render,
 * CustomViewParameters turns ObjectName and Warning cells into text, icon and link data. The id
 * and kind round-trip through the callback's additional parameters, so the dictionary constructor
 * can rebuild the same grid.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using System.Collections.Generic;
using System.Data;

namespace Mimerex.WebApp.Models.AM.SoftwareLicenses;

public class SoftwareLicenseDetailAssignmentGrid : WebGrid
{
    public const string PROFILE_NAME = "Console\\SoftwareLicense_Detail_Assignment";

    public int SoftwareLicenseId { get; set; }
    /// <summary>
    /// Only lhkUser is tested in this class: it gives the object column the User header, and any
    /// other kind gets the Computer header.
    /// </summary>
    public tblLicHist.LicenseKind LicenseKind { get; set; }

    public SoftwareLicenseDetailAssignmentGrid(int softwareLicenseId, tblLicHist.LicenseKind licenseKind)
        : base(PROFILE_NAME)
    {
        // Both values are assigned before DeclareColumns runs, because DeclareColumns reads
        // LicenseKind to pick the object column header.
        SoftwareLicenseId = softwareLicenseId;
        LicenseKind = licenseKind;
        AllowHighlight = true;
        AllowClickToUrl = true;
        ProfileType = GridProfileType.AM;

        DeclareColumns();

        // State is loaded only after the columns have been declared.
        LoadState();
    }

    /// <summary>
    /// Rebuilds the grid from the keys written by OnInitialSelect. A missing key throws
    /// KeyNotFoundException and a non-numeric value makes int.Parse throw. The enum cast accepts
    /// any integer without checking that it is a declared LicenseKind.
    /// </summary>
    public SoftwareLicenseDetailAssignmentGrid(Dictionary<string, string> additionalData)
        : this(int.Parse(additionalData["softwareLicenseId"]), (tblLicHist.LicenseKind)int.Parse(additionalData["licenseType"]))
    {
    }

    /// <summary>
    /// Vrati pociatocnu hodnotu profilu v pripade, ze nie je ulozeny v databaze
    /// </summary>
    public override string GetInitialProfileValue()
    {
        return Resources.Localization.Asset_SoftwareLicenseAssignmentGrid_StateString;
    }

    public override void OnInitialSelect(SelectCallbackResponse response)
    {
        // These keys must match the ones the dictionary constructor reads. For example, license 42
        // is sent as "42", and the kind is sent as its integer value.
        response.AdditionalParameters["softwareLicenseId"] = SoftwareLicenseId.ToString();
        response.AdditionalParameters["licenseType"] = ((int)LicenseKind).ToString();
    }

    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
    {
        // Both branches bind this grid, which lets FormatQuery cast _grid back and read
        // SoftwareLicenseId. A model, when there is one, is passed on to the base response.
        return model == null
            ? new SoftwareLicenseDetailAssignmentGridSelectResponse(this)
            : new SoftwareLicenseDetailAssignmentGridSelectResponse(model, this);
    }

    public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
    {
        // Columns are matched by ColumnIds.ToString(), so each enum member's name has to equal the
        // SQL alias that feeds it.
        if (dbColumn == ColumnIds.ObjectName.ToString())
        {
            // The text comes from the query's ObjectName, and iconPath points at the Object
            // controller's Icon action. A null IconId stays null through the int? cast.
            var dictonary = new Dictionary<string, object>
            {
                {"text", rowData[ColumnIds.ObjectName.ToString()]},
                {"iconPath", Infrastructure.UrlHelper.DefaultAction("Icon", "Object", new { id = (int?)rowData["IconId"], useCache = CacheParams.ObjectIcons.Value })}
            };
            // Only rows with a tree node get a link. External objects and rows with no object have
            // a null ObjectId, so they render as plain text.
            if (rowData["ObjectId"] != null)
            {
                dictonary.Add("url", Infrastructure.UrlHelper.DefaultAction("Index", "Objects", new { id = (int)rowData["ObjectId"] }));
            }
            return dictonary;
        }
        if (dbColumn == ColumnIds.Warning.ToString())
        {
            var dictionary = new Dictionary<string, object>();
            var warnings = new List<System.Tuple<string, string, string>>();
            // The query's CASE yields either @warningText or an empty string, so this value is a
            // string on every row and ToString does not meet a null.
            string warningReason = rowData[ColumnIds.Warning.ToString()].ToString();
            // The SQL took its text from the same resource as this comparison, so a match marks
            // the disabled-account case. Any other value leaves the icons list empty.
            if (warningReason == Resources.Localization.LicenseAssignedToDisabledAccount)
            {
                // The tuple holds an icon name, a style class and localized text, which the
                // FabricIconStringCell view declared for this column receives under "icons".
                warnings.Add(new System.Tuple<string, string, string>("important_20_filled", "fabric-icon__red", Resources.Localization.ObjectAccountIsDisabled));
            }
            dictionary.Add("icons", warnings);
            return dictionary;
        }

        return base.CustomViewParameters(dbColumn, rowData);
    }

    public override void DeclareColumns()
    {
        // The checkbox column comes first and has no SQL counterpart. The database columns follow
        // in ColumnIds order.
        AddCheckboxColumn(ColumnIds.CheckBoxSelect, ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter | ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox);
        // The header depends on the kind. For example, lhkUser shows the User label, and any other
        // kind shows the Computer label.
        AddDbColumn(LicenseKind == tblLicHist.LicenseKind.lhkUser ? Resources.Localization.User : Resources.Localization.Computer, ColumnIds.ObjectName, type: SqlDbType.NVarChar, viewName: "~/Views/Shared/Grid/Cells/AssetKindCell.cshtml", flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Resources.Localization.NumberOfAssignedLicenses, ColumnIds.NumberOfAssignedLicenses, type: SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Resources.Localization.AssetNumber, ColumnIds.InventoryNumber, type: SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Resources.Localization.ActivationKey, ColumnIds.ActivationKey, type: SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Resources.Localization.CostCenter, ColumnIds.CostCenter, type: SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Resources.Localization.Notes, ColumnIds.Note, type: SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Resources.Localization.NodePath2, ColumnIds.PathInTree, type: SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Resources.Localization.Warning, ColumnIds.Warning, type: SqlDbType.NVarChar, viewName: "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

        // These data columns carry per-row values that are not shown as columns. AssignmentId is
        // one; ObjectId and IconId are read by CustomViewParameters. Their names match the SQL
        // aliases.
        AddDataColumn("AssignmentId", true);
        AddDataColumn("ObjectId");
        AddDataColumn("IconId");
    }

    public override bool EmptyInitialSelect()
    {
        return true;
    }

    public override string DefaultSortExpression()
    {
        // Resolves to "ObjectName", the alias of the computed object name column in the query.
        return ColumnIds.ObjectName.ToString();
    }

    /// <summary>
    /// Member names double as SQL aliases and as rowData keys. CheckBoxSelect is the only member
    /// with no query column.
    /// </summary>
    public enum ColumnIds
    {
        CheckBoxSelect = 0,
        ObjectName = 1,
        NumberOfAssignedLicenses = 2,
        InventoryNumber = 3,
        ActivationKey = 4,
        CostCenter = 5,
        Note = 6,
        PathInTree = 7,
        Warning = 8,
    }

    public class SoftwareLicenseDetailAssignmentGridSelectResponse : SelectCallbackResponse
    {
        public SoftwareLicenseDetailAssignmentGridSelectResponse(SoftwareLicenseDetailAssignmentGrid grid)
            : base(grid)
        {
        }

        public SoftwareLicenseDetailAssignmentGridSelectResponse(CallbackModel model, SoftwareLicenseDetailAssignmentGrid grid)
            : base(model, grid)
        {
        }

        protected override void FormatQuery()
        {
            // Each tblLicHistItem row of the license yields one grid row. ObjectName prefers the
            // node name, then the external object as Name (ExternalId), and otherwise ''. For
            // example, Laptop with X9 gives "Laptop (X9)". External objects borrow the icon of one
            // tblNode row of the inlined class constant. N keeps only nodes that have a NodeCust
            // row, so an item whose node lacks one gets NULL name, icon and path.
            // AccountIsDisabled is 1 when the node's class has a matching kind value equal to
            // NodeCust.AccountIsDisabled. EO joins only when NodeId is null.
            _query = $"""
                select
                    LHI.intLicHistItemId AssignmentId,
                    LHI.NodeId ObjectId,
                    LHI.LicensesCount NumberOfAssignedLicenses,
                    LHI.txtInventoryNum InventoryNumber,
                    LHI.ActivationKey ActivationKey,
                    LHI.txtDepartment CostCenter,
                    LHI.txtMemo Note,
                    CASE
                        WHEN LHI.NodeId IS NOT NULL THEN N.txtName
                        WHEN LHI.ExternalObjectId IS NOT NULL THEN CONCAT(EO.[Name], ' (', EO.ExternalId, ')')
                        ELSE ''
                    END AS ObjectName,
                    CASE
                        WHEN LHI.NodeId IS NOT NULL THEN N.lintIconId
                        WHEN LHI.ExternalObjectId IS NOT NULL THEN (SELECT TOP 1 lintIconId FROM tblNode where lintClassId = {7})
                        ELSE NULL
                    END AS IconId,
                    CASE
                        WHEN LHI.NodeId IS NOT NULL THEN N.txtPath
                        ELSE NULL
                    END AS PathInTree,
                    CASE
                        WHEN N.AccountIsDisabled=1 THEN @warningText
                        ELSE ''
                    END AS Warning
                from tblLicHistItem LHI
                    left join (
                        select
                            n.intNodeId,
                            n.lintIconId,
                            n.txtName,
                            n.txtPath,
                            n.lintClassId,
                            case when ad.ClassId is not null then 1 else 0 end AccountIsDisabled
                        from tblNode n
                            join NodeCust nc on nc.NodeId = n.intNodeId
                            left join (
                                select
                                    ck.ClassId,
                                    kv.txtValue
                                from ClassKind ck
                                    join tblKind k on ck.KindId=k.intKindId and k.intKindCode={144}
                                    join tblKindValue kv on kv.lintKindId=k.intKindId and kv.KindValueBehaviorId=1
                            ) ad on ad.ClassId=n.lintClassId and ad.txtValue=nc.AccountIsDisabled
                    ) N on N.intNodeId=LHI.NodeId
                    left join ExternalObject EO on LHI.ExternalObjectId = EO.Id and LHI.NodeId is null
                where lintLicHistId = @softwareLicenseId
                """;
            // The license id and the warning text go in as bound parameters rather than as text
            // spliced into the SQL.
            _whereParameters.Add("softwareLicenseId", ((SoftwareLicenseDetailAssignmentGrid)_grid).SoftwareLicenseId);
            _whereParameters.Add("warningText", Resources.Localization.LicenseAssignedToDisabledAccount);
        }
    }
}
