/*
 * Drives a single-select grid of software licenses, and of their unassigned items, that can be
 * assigned to a computer, optionally filtered to one product. The grid is built from a string
 * dictionary or from explicit values, and OnInitialSelect writes the same three keys back, so
 * later callbacks can rebuild it. Each select callback creates an
 * AssignLicenseSelectorSelectResponse, whose FormatQuery builds the SQL and binds its parameters
 * from the grid's ProductId, ComputerIds and UserLicenseOnly. DeclareColumns and
 * CustomViewParameters then turn each returned row into cells, and rows are ranked by the computed
 * Priority column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Grid;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM;

namespace Mimerex.WebApp.Models.AM.SoftwareLicenses;

/// <summary>
/// Only the roles listed here may reach this grid through the attribute's check.
/// </summary>
[AccessAuthorize(Roles = "AssetAdministrator,CanModifyLicenses")]
public class AssignLicenseSelectorGrid : WebGrid
{
    /// <summary>
    /// These member names are used as column ids in DeclareColumns and CustomViewParameters. Each
    /// must equal a column alias returned by the query in FormatQuery.
    /// </summary>
    public enum ColumnIds
    {
        Icon,
        Name,
        txtLicType,
        AvailableLicenses,
        ActivationKey,
        txtInventoryNum,
        txtDepartment,
        txtInvoice,
        ValidFrom,
        dteDateExpire,
        LicKind,
        LicOrganization,
        UId,
        PrimaryProduct,
        LicenseCount
    };

    /// <summary>
    /// The name given to the base grid. The saved state that LoadState reads is keyed under it.
    /// </summary>
    public const string PROFILE_NAME = "Console\\CLicAssignDlg.Lic.State";
    public int ProductId { get; set; }
    public string ComputerIds { get; set; }
    public bool UserLicenseOnly { get; set; }

    /// <summary>
    /// Rebuilds the grid from callback data, using the same keys that OnInitialSelect writes.
    /// </summary>
    public AssignLicenseSelectorGrid(Dictionary<string, string> additionalData) : base(PROFILE_NAME)
    {
        DeclareColumns();
        // A missing or non-numeric productId becomes 0, and the query then applies no product
        // filter.
        ProductId = additionalData.ContainsKey("productId") && int.TryParse(additionalData["productId"], out var productId) ? productId : 0;
        ComputerIds = additionalData.ContainsKey("computerIds") ? additionalData["computerIds"] : null;
        // Only a value that bool.TryParse reads as true turns the filter on. For example, "True"
        // enables it, while "yes" or a missing key leaves it false.
        UserLicenseOnly = additionalData.ContainsKey("userLicenseOnly") && bool.TryParse(additionalData["userLicenseOnly"], out var userLicenseOnly) && userLicenseOnly;
        Mode = SelectMode.Single;
        QueryAll = true;
        ProfileType = GridProfileType.AM;
        LoadState();
    }

    /// <summary>
    /// Takes the same three inputs directly. It also declares columns before loading state, so that
    /// the saved state can refer to them.
    /// </summary>
    public AssignLicenseSelectorGrid(int productId, string computerIds, bool userLicenseOnly) : base(PROFILE_NAME)
    {
        DeclareColumns();
        ProductId = productId;
        ComputerIds = computerIds;
        UserLicenseOnly = userLicenseOnly;
        Mode = SelectMode.Single;
        QueryAll = true;
        ProfileType = GridProfileType.AM;
        LoadState();
    }

    /// <summary>
    /// Lets a derived grid use its own name. Unlike the public constructors, it does not declare
    /// columns, set QueryAll or load state.
    /// </summary>
    protected AssignLicenseSelectorGrid(string name) : base(name)
    {
        Mode = SelectMode.Single;
        ProfileType = GridProfileType.AM;
    }

    public override bool EmptyInitialSelect()
    {
        return true;
    }

    public override string GetInitialProfileValue()
    {
        return Localization.Asset_ObjectSoftware_AssignLicense_StateString;
    }

    /// <summary>
    /// Stores the filter inputs in the response parameters so that later callbacks can rebuild them
    /// through the dictionary constructor. The computerIds entry is stored as-is and may be null.
    /// </summary>
    public override void OnInitialSelect(SelectCallbackResponse response)
    {
        response.AdditionalParameters["productId"] = ProductId.ToString();
        response.AdditionalParameters["computerIds"] = ComputerIds;
        response.AdditionalParameters["userLicenseOnly"] = UserLicenseOnly.ToString();
    }

    /// <summary>
    /// A null model marks the first request, so the response is built from the grid alone. Later
    /// requests use the callback model as well.
    /// </summary>
    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
    {
        if (model == null)
        {
            // initial
            return new AssignLicenseSelectorSelectResponse(this);
        }

        return new AssignLicenseSelectorSelectResponse(model, this);
    }

    /// <summary>
    /// Builds the license query for one select callback. It reads its filter inputs from the owning
    /// grid.
    /// </summary>
    public class AssignLicenseSelectorSelectResponse : SelectCallbackResponse
    {
        public AssignLicenseSelectorSelectResponse(AssignLicenseSelectorGrid grid) : base(grid)
        {
        }

        public AssignLicenseSelectorSelectResponse(CallbackModel model, AssignLicenseSelectorGrid grid) : base(model, grid)
        {
        }

        protected override void FormatQuery()
        {
            var productIdParameter = ((AssignLicenseSelectorGrid)_grid).ProductId;
            // The comma-separated ids are parsed into integers before the single-computer decision
            // is made.
            var computerIds = ((AssignLicenseSelectorGrid)_grid).ComputerIds.ToIntList(',');
            // When more than one computer is passed, computerId becomes 0. That drops the
            // per-computer branch and the per-computer ranking, so the list is shared by all of
            // them. An empty list also gives 0.
            var computerId = computerIds.Count > 1 ? 0 : computerIds.FirstOrDefault();
            // The query first forms unassigned items of a single computer (only when computerId >
            // 0), then licenses that still have free seats. Free seats are LicenseCount minus the
            // summed LicensesCount of the license's items; for example, 10 - 7 shows "3". If the
            // result is 0, the row survives only when LicTypeId is 2 or 3, and type 2 shows
            // @unlimitedText. AssignPriority adds a cost-centre score (1 if the department
            // matches, 2 if empty, else 5) to a key score (0 if the activation key matches
            // @detAKkey, else 2). For example, a matching department with a different key gives 3.
            _query = @$"select
	                    aux2.*, 
                        LicKind,
	                    prod.txtName PrimaryProduct,
	                    ROW_NUMBER() OVER(ORDER BY aux2.AssignPriority asc, aux2.intLicHistItemId desc) [Priority],
                        null Icon
                        {SelectCustomColumns()}	
                    from (
	                    SELECT *
	                    FROM (
		                    SELECT 
			                    B.*,
			                    B.intLicHistId Id,
			                    B.intLicHistItemId ItemId,
                                B.LicenseCount [Count],
			                    B.intCount AvailableLicenses,
			                    LH2.txtLicName [Name],
			                    LH2.txtLicName,
			                    LH2.dteDate ValidFrom,
			                    LH2.dteDateExpire,
			                    LCT.LicType AS txtLicType,
			                    D.IdNumber		AS txtInvoice,
			                    LH2.lintProductId LicProductId,
			                    ncl.OrganizationName LicOrganization,
			                    LH2.UId
		                    FROM (
                                {(computerId > 0 ? $@"
				                    SELECT  /* nepřiřazené položky, kde PRODUKT je produkt i nahradni produkt */
					                    vSwLic_ProductComputer.intLicHistId,
					                    vSwLic_ProductComputer.intLicHistItemId,
					                    vSwLic_ProductComputer.ActivationKey,
					                    vSwLic_ProductComputer.txtInventoryNum,
					                    vSwLic_ProductComputer.txtDepartment,
					                    LicKindId,
					                    tLH.LicenseCount,
					                    cast(lhi.LicensesCount as nvarchar) AS intCount
				                    FROM 
					                    vSwLic_ProductComputer
					                    LEFT JOIN tblLicHist tLH ON vSwLic_ProductComputer.intLicHistId = tLH.intLicHistId
					                    LEFT JOIN tblLicHistItem lhi ON vSwLic_ProductComputer.intLicHistItemId=lhi.intLicHistItemId
				                    WHERE {(productIdParameter > 0 ? "vSwLic_ProductComputer.lintProductId=@productId AND " : "")} vSwLic_ProductComputer.NodeId IS NULL
				                    UNION ALL
                                    " : "")}
				                    SELECT /* licence bez položek, kde PRODUKT je produkt i nahradni produkt */
					                    LH.intLicHistId,
					                    NULL intLicHistItemId,
					                    LH.txtActivationKey ActivationKey,
					                    LH.txtInventoryNum,
					                    LH.txtDepartment,
					                    LH.LicKindId,
                                        LH.LicenseCount,
					                    CASE WHEN LH.LicTypeId = 2 THEN @unlimitedText
						                    ELSE cast((LH.LicenseCount - ISNULL(LHA.intActiveAssignedCount, 0)) as nvarchar)
					                    END AS intCount
				                    FROM (
						                    SELECT 
							                    lh.intLicHistId,
							                    lh.txtActivationKey,
							                    lh.txtInventoryNum,
							                    lh.txtDepartment,
							                    lh.LicenseCount,
							                    lh.LicTypeId,
							                    lh.LicKindId
						                    FROM tblLicHist lh
							                    join LicProductCoverage lpc on lpc.LicHistId=lh.intLicHistId
						                    WHERE {(productIdParameter > 0 ? "lpc.ProductId=@productId and " : "")} lh.IsValid=1
							                    and lh.LicKindId!=case when (select 1 from vNodeProperty where KindCode=5 and NodeId=@computerId)=1 then 0 else 2 end
							                    and (lpc.ProductPackId is null or lh.CoverPackPartsWithoutPackageInstalled = 1)
					                    ) AS LH
					                    LEFT JOIN 
							                    (SELECT /* pocet pridelenych polozek */
								                    lintLicHistId,
								                    SUM(LicensesCount) AS intActiveAssignedCount
							                    FROM tblLicHistItem
							                    GROUP BY lintLicHistId) AS LHA 
						                    ON LH.intLicHistId=LHA.lintLicHistId
					                    WHERE LH.LicTypeId IN (2, 3) 
						                    OR (LH.LicenseCount - ISNULL(LHA.intActiveAssignedCount, 0)) > 0
			                    ) AS B
			                    INNER JOIN tblLicHist AS LH2 ON B.intLicHistId=LH2.intLicHistId
			                    LEFT JOIN vLicHist_InvoiceDocumentLast AS idl ON B.intLicHistId=idl.LicHistId
			                    LEFT JOIN tblDocument AS D ON D.id=idl.AMDocumentId
			                    LEFT JOIN LicType LCT ON LCT.id=LH2.LicTypeId
			                    LEFT JOIN vNodeProperty pklo on pklo.NodeId = LH2.OrganizationNodeId and pklo.KindCode=48 and pklo.InheritedFromNodeId is null
                                LEFT JOIN NodeCust ncl on ncl.NodeId = pklo.NodeId
			                    LEFT JOIN vNodeProperty pkno on pkno.NodeId = @computerId and pkno.KindCode=48
                                LEFT JOIN NodeCust ncn on ncn.NodeId = pkno.NodeId
			                    WHERE (LH2.OrganizationNodeId is null or isnull(ncl.OrganizationName,'')=isnull(ncn.OrganizationName,''))
		                    ) AS AUX
	                    left join (
		                    select
			                    NodeId,
			                    Centre
		                    from vNodeCostCentre
	                    ) cc on cc.NodeId=@computerId
	                    cross apply (
		                    select 
			                    case isnull(AUX.txtDepartment,'')
			                    when cc.Centre then 1 
			                    when '' then 2
			                    else 5
			                    end + 
			                    case when isnull(AUX.ActivationKey,'')=@detAKkey 
			                    then 0 
			                    else 2 
			                    end AssignPriority
	                    ) prio
	                    outer apply (select top 1 1 Pack from tblProductPack where lintProductPackId=AUX.LicProductId) pp
                    ) aux2
                    left join LicHistCust {PrefixLicense} on {PrefixLicense}.LicHistId = aux2.intLicHistId
                    left join LicKind lk on lk.id=aux2.LicKindId
                    left join tblProduct prod on prod.intProductId = aux2.LicProductId
                    {(((AssignLicenseSelectorGrid)_grid).UserLicenseOnly ? "where aux2.LicKindId = 2" : "")}
";

            // @productId appears only inside the fragments that are emitted when ProductId > 0, so
            // it is bound only in that case.
            if (productIdParameter > 0)
            {
                _whereParameters.Add("productId", ((AssignLicenseSelectorGrid)_grid).ProductId, DbType.Int32);
            }

            // @computerId is always bound because the unconditional parts of the query use it.
            // With 0, no computer organization is found, so only licenses whose organization name
            // is null or empty pass the organization filter.
            _whereParameters.Add("computerId", computerId, DbType.Int32);
            // Supplies the localized text shown as the available count for licenses with LicTypeId
            // 2.
            _whereParameters.Add("unlimitedText", Localization.Unlimited2, DbType.String);
            // The detected key is looked up only when both a product and a single computer are
            // known. Otherwise it stays null, and because isnull(ActivationKey,'') = NULL is never
            // true, every row then takes the +2 key score.
            var detAKkey = productIdParameter > 0 && computerId > 0 ? new ProductService().GetDetectedActivationKey(productIdParameter, computerId) : null;
            _whereParameters.Add("detAKkey", detAKkey, DbType.String);
        }
    }

    /// <summary>
    /// Registers the visible columns in display order, then the hidden data columns and the custom
    /// LicHistCust columns.
    /// </summary>
    public override void DeclareColumns()
    {
        // Icon has no value of its own (the query selects null). Its cell content comes from
        // CustomViewParameters.
        AddDbColumn<ColumnIds>(Localization.Icon, ColumnIds.Icon, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Localization.LicenseName, ColumnIds.Name, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/LinkCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Localization.LicenseType, ColumnIds.txtLicType, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Localization.AvailableLicenses, ColumnIds.AvailableLicenses, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Localization.ActivationKey, ColumnIds.ActivationKey, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Localization.LicenseInventoryNumber, ColumnIds.txtInventoryNum, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Localization.CostCenter, ColumnIds.txtDepartment, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Localization.Document, ColumnIds.txtInvoice, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Localization.QuantityUnit, ColumnIds.LicKind, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Localization.Organization, ColumnIds.LicOrganization, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Localization.LicenseIdInExternalSystem, ColumnIds.UId, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Localization.PrimaryProduct, ColumnIds.PrimaryProduct, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Localization.Quantity, ColumnIds.LicenseCount, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        // Both date columns are right-aligned and use the date cell view. CustomViewParameters
        // passes them a formatWithoutTime entry.
        AddDbColumn<ColumnIds>(Localization.ValidFrom, ColumnIds.ValidFrom, SqlDbType.DateTime, "~/Views/Shared/Grid/Cells/DateTimeCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignRight);
        AddDbColumn<ColumnIds>(Localization.ValidTo, ColumnIds.dteDateExpire, SqlDbType.DateTime, "~/Views/Shared/Grid/Cells/DateTimeCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignRight);

        // Id and ItemId are not shown, but CustomViewParameters reads them for the link URL and
        // the icon choice.
        AddDataColumn("Id", false);
        AddDataColumn("ItemId", false);
        AddDataColumn("Name", false);

        // PrefixLicense is also the alias of the LicHistCust join in FormatQuery.
        // SelectCustomColumns emits columns under that alias, so the two must stay the same.
        AddCustomColumns("LicHistCust", PrefixLicense);
    }

    /// <summary>
    /// Supplies view data for the cells whose views need more than the raw value. Any other column
    /// falls through to the base implementation.
    /// </summary>
    public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
    {
        // The license name becomes a link to that license's page, built from the hidden Id column
        // and opened in a new tab.
        if (dbColumn == ColumnIds.Name.ToString())
        {
            return new Dictionary<string, object>
            {
                { "text", rowData[ColumnIds.Name.ToString()] },
                { "url", UrlHelper.DefaultAction("Index", "SoftwareLicense", new { id = (int)rowData["Id"] }) },
                { "openNewTab", true }
            };
        }
        else if (dbColumn == ColumnIds.ValidFrom.ToString())
        {
            // Both date cells receive the raw value together with a formatWithoutTime entry set to
            // null.
            return new Dictionary<string, object>
            {
                { "value", rowData[dbColumn] },
                { "formatWithoutTime", null }
            };
        }
        else if (dbColumn == ColumnIds.dteDateExpire.ToString())
        {
            return new Dictionary<string, object>
            {
                { "value", rowData[dbColumn] },
                { "formatWithoutTime", null }
            };
        }
        else if (dbColumn == ColumnIds.Icon.ToString())
        {
            // Builds a one-element icon list for the icon cell view. Each tuple holds an icon
            // name, a CSS class and a tooltip.
            var viewData = new Dictionary<string, object>();
            var icons = new List<Tuple<string, string, string>>();
            // Rows from the unassigned-item branch carry an item id, while license rows select
            // NULL for it. A non-null ItemId therefore marks an assignment row, and a null one
            // marks a whole license.
            var itemExists = rowData["ItemId"] != null;
            var icon = itemExists ? "button_20_regular" : "certificate_20_regular";
            var tooltip = itemExists ? Localization.Assignment : Localization.License;

            icons.Add(new Tuple<string, string, string>(icon, "fabric-icon__primary", tooltip));
            viewData.Add("icons", icons);

            return viewData;
        }
        else
        {
            return base.CustomViewParameters(dbColumn, rowData);
        }
    }

    /// <summary>
    /// Sorts by the ROW_NUMBER computed in the query: lowest AssignPriority first, then higher item
    /// ids. Because SQL Server places NULLs last in a descending sort, license rows without items
    /// come after item rows of equal priority.
    /// </summary>
    public override string DefaultSortExpression()
    {
        return "[Priority] ASC";
    }
}
