/*
 * Lists, for each computer object, the software installations, license assignments and
 * software-profile entries that relate to a comma-separated list of product ids, optionally
 * narrowed to one cost center and one organization. The grid class declares the visible and hidden
 * columns and builds per-cell render parameters; its nested select response builds the SQL batch.
 * FormatQuery first writes a select that reads the temp tables #unions, #objects and
 * #objectsRights. WrapQuery and WrapQueryForPossibleValues then run the base wrapping and put the
 * script that creates those tables in front of it. The filter values come in through a constructor
 * or the additionalData dictionary, go back out through OnInitialSelect under the same keys, and
 * are bound as @costCenter, @organizationId, @productIds and, under node rights, @personId.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Mimerex.API.AM;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.AM.Product;

public class ProductDetailObjectsTabGrid : WebGrid
{
    /// <summary>
    /// Every constructor passes this name to the base constructor: the first two directly and the
    /// dictionary one through this().
    /// </summary>
    public const string PROFILE_NAME = "Console\\CSoftwareManageComputerView.State.NoSw";

    public ProductDetailObjectsTabGrid(string productIds, int? organizationId = null, string costCenter = null) : base(PROFILE_NAME)
    {
        ProfileType = GridProfileType.AM;
        AllowHighlight = true;
        AllowClickToUrl = true;
        CostCenter = costCenter;
        OrganizationId = organizationId;
        ProductIds = productIds;
        DeclareColumns();
        LoadState();
    }

    public ProductDetailObjectsTabGrid() : base(PROFILE_NAME)
    {
        ProfileType = GridProfileType.AM;
        AllowHighlight = true;
        AllowClickToUrl = true;
        DeclareColumns();
        LoadState();
    }

    /// <summary>
    /// Reads the keys that OnInitialSelect writes. A missing key leaves its property null, so that
    /// filter stays off.
    /// </summary>
    public ProductDetailObjectsTabGrid(Dictionary<string, string> additionalData) : this()
    {
        if (additionalData.ContainsKey("costCenter"))
        {
            CostCenter = additionalData["costCenter"];
        }

        // OnInitialSelect writes an empty string for a null OrganizationId, and TryParse fails on
        // it, so the property stays null. A value of "0" parses to 0, which UseOrganizationFilter
        // also treats as no filter.
        if (additionalData.ContainsKey("organizationId") && Int32.TryParse(additionalData["organizationId"], out int organizationId))
        {
            OrganizationId = organizationId;
        }

        if (additionalData.ContainsKey("productIds"))
        {
            ProductIds = additionalData["productIds"];
        }
    }

    #region Data Columns

    /// <summary>
    /// IsAnyLicenseAssignedColumnVisible compares column Definition.Index values with the integer
    /// values of AssignedDate and AssignedPerson. Inserting or reordering members therefore changes
    /// the numbers that comparison uses. Each member name is also the row key that
    /// CustomViewParameters looks up, and it matches an alias in the select built by FormatQuery
    /// (for example ObjectName comes from o.name).
    /// </summary>
    public enum ColumnIds
    {
        //library
        ObjectName,
        txtDetProductName,
        txtDetProductVersion,
        bolTrial,
        txtSharedLicComputer,
        coUnused0,
        txtDetProductId,
        LicType,
        ActivationKey,
        txtInvoice,
        Unused1,
        Unused2,
        txtLicProductName,
        txtInstProductName,
        txtInventoryNum,
        txtDepartment,
        txtDetCDKey,
        Unused3,
        dteInstalled,
        sInstalledPerson,
        Unused4,
        Unused5,
        sProfileStatus,
        sLicenseStatus,
        sErrorMsg,
        txtPath,
        sLicenceNote,
        sSuperiorObject,
        LicCreatedPerson,
        LicCreatedDate,
        LicKind,
        AssignedPerson,
        AssignedDate,
        txtLicName,
        dteCreated,
        SentDate,
        NextSendDate,
        SequenceNum,
        Product,
        RecordKind,
        SubNodesCount,
        LicOrganization,
        LicensesCount,
        Unused6,
        cCheckBoxSelect,    //select
    }

    /// <summary>
    /// Node-property columns use this prefix in two places: DeclareColumns declares them through
    /// AddNodesProperties, and FormatQuery adds them to the SQL through AddNodePropertiesToQuery.
    /// CustomViewParameters renders any column whose name starts with it as a plain value.
    /// </summary>
    private const string COLUMN_PREFIX = "K_";
    #endregion

    #region Grid Properties

    /// <summary>
    /// A null value or a value of 0 or less turns the organization filter off, and 0 is also bound
    /// as a null parameter.
    /// </summary>
    public int? OrganizationId { get; set; }

    /// <summary>
    /// A null or empty value turns the filter off. Otherwise a row matches if either the license
    /// item's department (txtDepartment) or the node's cost centre (Centre) equals this value.
    /// </summary>
    public string CostCenter { get; set; }

    /// <summary>
    /// A comma-separated list of product ids. Every branch of the #unions script joins against the
    /// #products table built from it.
    /// </summary>
    public string ProductIds { get; set; }

    #endregion

    #region Override

    public override bool EmptyInitialSelect()
    {
        return true;
    }

    public override string GetInitialProfileValue()
    {
        return Localization.Asset_ProductObject_StateString;
    }

    /// <summary>
    /// Writes the filters under the same keys the dictionary constructor reads, so a later request
    /// can rebuild the grid with the same filters. A null OrganizationId becomes an empty string
    /// through Nullable.ToString.
    /// </summary>
    public override void OnInitialSelect(SelectCallbackResponse response)
    {
        response.AdditionalParameters["costCenter"] = CostCenter;
        response.AdditionalParameters["organizationId"] = OrganizationId.ToString();
        response.AdditionalParameters["productIds"] = ProductIds;
    }

    /// <summary>
    /// With no callback model, the response is built from the grid alone; otherwise it is built
    /// from both the model and the grid.
    /// </summary>
    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model = null)
    {
        if (model == null)
        {
            return new ProductDetailObjectsTabSelectResponse(this);
        }

        return new ProductDetailObjectsTabSelectResponse(model, this);
    }

    /// <summary>
    /// Supplies parameters to the cell views chosen in DeclareColumns. Columns are tested in a
    /// fixed order, and any column that matches no branch falls through to the base implementation.
    /// </summary>
    public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
    {
        if (dbColumn == ColumnIds.sErrorMsg.ToString())
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            List<Tuple<string, string, string>> icons = new List<Tuple<string, string, string>>();

            // bError comes from the SQL: it is forced to 1 for some product states and otherwise
            // copies u.bErr. When it is "1", a red icon is shown with the message text as the
            // tuple's third item. Otherwise a tuple of nulls is added, so the icon list always
            // holds exactly one entry.
            if (rowData["bError"].ToString() == "1")
            {
                icons.Add(new Tuple<string, string, string>("important_20_filled", "fabric-icon__red", rowData[ColumnIds.sErrorMsg.ToString()].ToString()));
            }
            else
            {
                icons.Add(new Tuple<string, string, string>(null, null, null));
            }

            parameters.Add("showText", true);
            parameters.Add("icons", icons);
            return parameters;
        }
        else if (dbColumn == ColumnIds.RecordKind.ToString())
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            List<Tuple<string, string, string>> icons = new List<Tuple<string, string, string>>();

            // The installation id is checked before the license id. A row carrying both gets the
            // installation icon; a row with neither gets no icon but still shows the RecordKind
            // text.
            if (rowData["intInstHistId"] != null)
            {
                icons.Add(new Tuple<string, string, string>("desktop_arrow_down_20_regular", string.Empty, rowData[ColumnIds.RecordKind.ToString()].ToString()));
            }
            else if (rowData["intLicHistId"] != null)
            {
                icons.Add(new Tuple<string, string, string>("certificate_20_regular", string.Empty, rowData[ColumnIds.RecordKind.ToString()].ToString()));
            }
            else
            {
                icons.Add(new Tuple<string, string, string>(null, null, rowData[ColumnIds.RecordKind.ToString()].ToString()));
            }

            parameters.Add("showText", true);
            parameters.Add("icons", icons);
            return parameters;
        }
        else if (dbColumn == ColumnIds.ObjectName.ToString() && rowData["ObjectId"] != null)
        {
            return new Dictionary<string, object>
                    {
                        {"text", rowData[ColumnIds.ObjectName.ToString()]},
                        {"url", UrlHelper.Action("Index", "Objects", new {id = (int) rowData["ObjectId"]})},
                        {"iconPath", UrlHelper.Action("Icon", "Object", new {id = (int?) rowData["ObjectIconId"], cacheParams = CacheParams.ObjectIcons.Value})}
                    };
        }
        else if (dbColumn == ColumnIds.txtLicName.ToString())
        {
            // Links to the SoftwareLicense page using the hidden intLicHistId column and opens it
            // in a new tab.
            return new Dictionary<string, object>
                    {
                        {"text", (string) rowData[ColumnIds.txtLicName.ToString()]},
                        {"url", UrlHelper.Action("Index", "SoftwareLicense", new {id = (int?) rowData["intLicHistId"]})},
                        {"openNewTab", true},
                        {"hiddenLink", true}
                    };
        }
        else if (dbColumn.StartsWith(COLUMN_PREFIX))
        {
            return new Dictionary<string, object>
                    {
                        {"value", rowData[dbColumn]},
                        {"formatWithoutTime", null}
                    };
        }

        return base.CustomViewParameters(dbColumn, rowData);
    }

    /// <summary>
    /// Visible columns are declared first, then hidden data columns, then product custom columns,
    /// then node properties. Each db column name must match an alias in FormatQuery's inner select.
    /// </summary>
    public override void DeclareColumns()
    {
        #region Library Columns
        AddCheckboxColumn<ColumnIds>(
        ColumnIds.cCheckBoxSelect,
        ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter | ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox
        );

        // The AssetKindCell view is fed by the ObjectName branch of CustomViewParameters, which
        // builds its text, link and icon.
        AddDbColumn<ColumnIds>(
        Localization.Object,
        ColumnIds.ObjectName,
        SqlDbType.NVarChar,
        "~/Views/Shared/Grid/Cells/AssetKindCell.cshtml",
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.DetectedProduct,
        ColumnIds.txtDetProductName,
        SqlDbType.NVarChar,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.DetectedVersion,
        ColumnIds.txtDetProductVersion,
        SqlDbType.NVarChar,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

        AddDbColumn<ColumnIds>(
        Localization.SpecialInstallation,
        ColumnIds.bolTrial,
        SqlDbType.NVarChar,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.SharesLicenseWith,
        ColumnIds.txtSharedLicComputer,
        SqlDbType.NVarChar,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.DetectedProductID,
        ColumnIds.txtDetProductId,
        SqlDbType.NVarChar,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.LicenseType,
        ColumnIds.LicType,
        SqlDbType.NVarChar,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.ActivationKeyLicense,
        ColumnIds.ActivationKey,
        SqlDbType.NVarChar,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.Document,
        ColumnIds.txtInvoice,
        SqlDbType.NVarChar,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.LicenseFromProduct,
        ColumnIds.txtLicProductName,
        SqlDbType.NVarChar,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.InstalledProduct,
        ColumnIds.txtInstProductName,
        SqlDbType.NVarChar,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.LicenseInventoryNumber,
        ColumnIds.txtInventoryNum,
        SqlDbType.NVarChar,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.CostCenterLicense,
        ColumnIds.txtDepartment,
        SqlDbType.NVarChar,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.ActivationKeyDetected,
        ColumnIds.txtDetCDKey,
        SqlDbType.NVarChar,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.Installed,
        ColumnIds.dteInstalled,
        SqlDbType.DateTime,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.InstalledBy,
        ColumnIds.sInstalledPerson,
        SqlDbType.NVarChar,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.SoftwareProfileStatus,
        ColumnIds.sProfileStatus,
        SqlDbType.NVarChar,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.LicenseStatus,
        ColumnIds.sLicenseStatus,
        SqlDbType.NVarChar,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        // The FabricIconStringCell view receives the icons list and showText flag built for
        // sErrorMsg in CustomViewParameters.
        AddDbColumn<ColumnIds>(
        Localization.ErrorMessage,
        ColumnIds.sErrorMsg,
        SqlDbType.NVarChar,
        "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml",
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.NodePath2,
        ColumnIds.txtPath,
        SqlDbType.NVarChar,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.NoteToLicense,
        ColumnIds.sLicenceNote,
        SqlDbType.NVarChar,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.AboveObject,
        ColumnIds.sSuperiorObject,
        SqlDbType.NVarChar,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.LicenseCreatedBy,
        ColumnIds.LicCreatedPerson,
        SqlDbType.NVarChar,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.LicenseCreated,
        ColumnIds.LicCreatedDate,
        SqlDbType.DateTime,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.QuantityUnit,
        ColumnIds.LicKind,
        SqlDbType.NVarChar,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.LicenseAssignedRemovedBy,
        ColumnIds.AssignedPerson,
        SqlDbType.NVarChar,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.LicenseAssignedRemoved,
        ColumnIds.AssignedDate,
        SqlDbType.DateTime,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        // The LinkCell view gets its URL, new-tab and hidden-link flags from the txtLicName branch
        // of CustomViewParameters.
        AddDbColumn<ColumnIds>(
        Localization.License,
        ColumnIds.txtLicName,
        SqlDbType.NVarChar,
        "~/Views/Shared/Grid/Cells/LinkCell.cshtml",
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.SoftwareFromLastDetection,
        ColumnIds.dteCreated,
        SqlDbType.DateTime,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.LastAlert,
        ColumnIds.SentDate,
        SqlDbType.DateTime,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.NextScheduleAlert,
        ColumnIds.NextSendDate,
        SqlDbType.DateTime,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.SentAlerts,
        ColumnIds.SequenceNum,
        SqlDbType.Int,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.Product,
        ColumnIds.Product,
        SqlDbType.NVarChar,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        // Uses the same icon-and-text cell as sErrorMsg. Its icon is chosen from the hidden
        // intInstHistId and intLicHistId columns.
        AddDbColumn<ColumnIds>(
        Localization.RecordType,
        ColumnIds.RecordKind,
        SqlDbType.NVarChar,
        "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml",
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.NumberOfSubordinateObjects,
        ColumnIds.SubNodesCount,
        SqlDbType.Int,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.OrganizationLicense,
        ColumnIds.LicOrganization,
        SqlDbType.NVarChar,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        AddDbColumn<ColumnIds>(
        Localization.NumberOfAssignedLicenses,
        ColumnIds.LicensesCount,
        SqlDbType.Int,
        null,
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
        );

        //**INVISIBLE COLUMNS**
        AddDataColumn("ProductId");
        // These hidden columns are read by CustomViewParameters (intLicHistId, intInstHistId,
        // ObjectId, ObjectIconId, bError) and by the default sort (ProductId), so they must remain
        // in the SQL select list.
        AddDataColumn("intLicHistId");
        AddDataColumn("intInstHistId");
        AddDataColumn("ObjectId", true);
        AddDataColumn("ObjectIconId");
        AddDataColumn("bError");
        AddDataColumn("LicTypeId");
        AddDataColumn("intLicHistItemId");
        AddDataColumn("LicStatusId");


        #endregion


        #region Custom Columns
        // Product custom columns come from ProductCust. The matching join on prod.intProductId is
        // added by CustomColumnsJoin, and only when a CPC custom column is visible.
        AddCustomColumns("ProductCust", PrefixProduct, "", "", "");
        #endregion

        AddNodesProperties(COLUMN_PREFIX);
    }

    /// <summary>
    /// ProductId is the alias of prod.intProductId in the inner select.
    /// </summary>
    public override string DefaultSortExpression()
    {
        return "ProductId DESC";
    }
    #endregion

    /// <summary>
    /// Builds the SQL for the grid. FormatQuery writes the select over temp tables, and the wrap
    /// overrides put the script that creates those tables in front of it.
    /// </summary>
    public class ProductDetailObjectsTabSelectResponse : SelectCallbackResponse
    {
        public ProductDetailObjectsTabSelectResponse(ProductDetailObjectsTabGrid grid)
            : base(grid)
        { }

        public ProductDetailObjectsTabSelectResponse(CallbackModel model, ProductDetailObjectsTabGrid grid)
            : base(model, grid)
        { }


        /// <summary>
        /// The select built here reads #unions, #objects and, under node rights, #objectsRights.
        /// These tables exist only because WrapQueryWithTempTable puts their creation script in
        /// front of this text.
        /// </summary>
        protected override void FormatQuery()
        {
            bool useNodeRights = false;
            // Node rights apply only to users without the global system-admin role when node
            // rights are in use. WrapQueryWithTempTable computes the same condition to decide
            // whether to create #objectsRights, which this select then joins.
            if (!PersonRights.HaveGlobalRole(PersonPrincipal.CurrentPersonId, RoleBehavior.BehaviorId.RoleAdminSys) && tPerson.UsingNodeRights())
            {
                useNodeRights = true;
            }

            StringBuilder sb = new StringBuilder(20000);
            // Notable expressions here: the detected and installed product names get ", ..."
            // appended when CoversMoreProd=1, which the last #unions branch sets when more than
            // one row was grouped (so "X" becomes "X, ..."). NextSendDate adds AlertAfterDays from
            // the active rule whose id is SamAlertRuleId+1 to SentDate. ProdIcoId and RecordKind
            // test their cases in the same order, and RecordKind takes its text from SwItemKind.
            sb.AppendLine(
@"select 
	q.*
from (
	select
		u.intInstHistId,
		u.intLicHistId,
		u.lintComputerNodeId,
		lhi.ActivationKey,
		lhi.txtInventoryNum,
		lhi.txtDepartment,
		u.intLicHistItemId,
		lhi.LicensesCount as LicensesCount,
		lh.lintProductId lintLicProductId,
		ih.lintProductId lintInstProductId,
		ih.txtDetProductName + case when u.CoversMoreProd=1 then N', ...' else N'' end txtDetProductName,
		ih.txtDetProductVersion + 
			case 
				when pin.lintProductCategoryId = 1 and osRelId.txtValue is not null then ' (' + osRelId.txtValue + ')'
				else ''
			end as txtDetProductVersion,
		ih.txtDetProductId,
		ih.txtDetCDKey,
		ih.dteInstalled,
		ip.sPerson sInstalledPerson,
		o.name ObjectName,
		o.id ObjectId,
		o.iconId ObjectIconId,
		o.path txtPath,
		o.id NodeId,
		pin.FullName + case when u.CoversMoreProd=1 then N', ...' else N'' end txtInstProductName,
		plic.FullName txtLicProductName,
		u.bolTrial,
		u.txtSharedLicComputer,
		prod.lintProductTypeId,
		d.IdNumber txtInvoice,
		dls.txtText sLicenseStatus,
		coalesce(swp.sSwPresence,swpd.txtText) sProfileStatus,
		case
			when prop.bPropertyValue=1 and pin.ProductStateId=1 then 1
			when pin.ProductStateId in (5,6) then 1
			else u.bErr
		end bError,
		lh.txtLicName,
		isnull(em1.txtText+N' ',N'')+
			isnull(em2.txtText+N' ',N'')+
			case 
				when (pin.ProductStateId=1 and prop.bPropertyValue=1) or pin.ProductStateId in (5,6)
				then replace(pss.mString,N'$1',ps.ProductState) 
				else '' 
		end sErrorMsg,
		case 
			when u.sLicNote is not null then u.sLicNote
			else lh.txtMemo
		end sLicenceNote,
		so.sSuperiorObject,
		lh.CreatedDate LicCreatedDate,
        lh.LicTypeId,
		lcp.sPerson LicCreatedPerson,
		dep.Centre,
		dlt.LicType LicType,
		lk.LicKind,
        u.LicStatusId,
		det.dteCreated,
		sa.SentDate,
		dateadd(day,nx.AlertAfterDays,sa.SentDate) NextSendDate,
		sa.SequenceNum,
		prod.intProductId ProductId,
		case 
			when ih.lintProductId IS NOT NULL AND ih.lintProductId=u.intLicHistId then 10
			when ISNULL(u.SwProfStatusId, 0) = 4 then 11
			when lh.lintProductId != prod.intProductId then 10
			when ih.lintProductId != prod.intProductId then 9
			when u.intInstHistId IS NULL then 9
			else 10
		end ProdIcoId,
		case 
			when ih.lintProductId IS NOT NULL AND ih.lintProductId=u.intLicHistId then (SELECT Kind FROM SwItemKind WHERE id=1)
			when ISNULL(u.SwProfStatusId, 0) = 4 then (SELECT Kind FROM SwItemKind WHERE id=4)
			when lh.lintProductId != prod.intProductId then (SELECT Kind FROM SwItemKind WHERE id=1)
			when ih.lintProductId != prod.intProductId then (SELECT Kind FROM SwItemKind WHERE id=3)
			when u.intInstHistId IS NULL then (SELECT Kind FROM SwItemKind WHERE id=3)
			else (SELECT Kind FROM SwItemKind WHERE id=1)
		end RecordKind,
		prod.FullName Product,
		prod.SamTypeId,
		case 
			when u.txtSharedLicComputer is not null then 2
			when u.uPart=3 then 3
			else 1
		end ComputerIconId,
		u.lintProductId,
		case when u.uPart=3 then 0 else 1 end NoUserLic,
        0 SubNodesCount, --isnull(chc.ChildCnt, 0) as SubNodesCount,");

            // The select list and the lhx join below both depend on this same check, so the two
            // assigned-license columns are selected only when the join that provides them is
            // present. The trailing comma is needed because LicOrganization follows.
            if (IsAnyLicenseAssignedColumnVisible())
            {
                sb.AppendLine(@"        lhx.AssignedPerson,
		lhx.AssignedDate,");
            }

            // Custom column expressions are spliced in after LicOrganization. The inner join to
            // #objects drops every #unions row whose node is not an active computer-class node.
            sb.AppendLine(
$@"        ncOrg.OrganizationName as LicOrganization
        {SelectCustomColumns()}
	from #unions u
		join #objects o on o.id=u.lintComputerNodeId");
            // The inner join keeps only nodes the current person may read, as computed into
            // #objectsRights.
            if (useNodeRights)
            {
                sb.AppendLine(
@"        join #objectsRights r on r.id=u.lintComputerNodeId");
            }
            // pss is fixed to one string row; sErrorMsg replaces $1 in its text with the product
            // state name. prop reads the NonClasProdStateWarn property that feeds bError and
            // sErrorMsg. em1 and em2 map license and profile status ids to message rows. In the so
            // subquery, when a node's parent has class 6, the grandparent's name is used instead.
            // osRelId supplies the release id appended to the version for products in category 1.
            sb.AppendLine(
$@"        join tblProduct prod on prod.intProductId=u.lintProductId
        {CustomColumnsJoin()}
		join tString pss on pss.iStringId=49
		left join tblLicHist lh on lh.intLicHistId=u.intLicHistId
		left join LicHistCust CLICHIST on CLICHIST.LicHistId=u.intLicHistId
		left join tblLicHistItem lhi on lhi.intLicHistItemId=u.intLicHistItemId
		left join tblInstHist ih on ih.intInstHistId=u.intInstHistId
		left join vNodeCostCentre dep on dep.NodeId=u.lintComputerNodeId
		left join tPerson ip on ip.iPersonId=ih.liInstalledPersonId
		left join tblProduct pin on pin.intProductId=ih.lintProductId
		left join ProductState ps on ps.id=pin.ProductStateId
		left join tblProduct plic on plic.intProductId=lh.lintProductId
		left join tProperty prop on prop.sProperty=N'NonClasProdStateWarn'
		left join tblDict em1 on em1.iLicErrMsgId=case u.LicStatusId when 3 then 1 when 4 then 2 end
		left join tblDict em2 on em2.iSwProfErrMsgId=case u.SwProfStatusId when 4 then 3 when 5 then 2 when 3 then 1 end
		left join LicType dlt on dlt.id=lh.LicTypeId
		left join vComputerDetectLast cd on cd.lintComputerNodeId = ih.lintComputerNodeId and cd.lintDetectKindId=2
		left join tblDetect det on det.intDetectId = cd.lintDetectId
		left join tblRegValue osRelId on det.intDetectId = osRelId.lintDetectId and osRelId.txtName = 'releaseid'
		left join vSamAlertLast sa on sa.ComputerId=ih.lintComputerNodeId and sa.ProductId=ih.lintProductId
		left join SamAlertRule nx on nx.id=sa.SamAlertRuleId+1 and nx.Active=1
		left join vLicHist_InvoiceDocumentLast idl on u.intLicHistId=idl.LicHistId
		left join tblDocument d on idl.AMDocumentId=d.id
		left join tblDict dls on dls.iLicenseStatusId=u.LicStatusId
		left join tSwPresence swp on swp.iSwPresenceId= case u.SwProfStatusId when 5 then 3 else u.SwProfStatusId end
		left join tblDict swpd on swpd.liSwPresenceId=u.SwProfStatusId
		left join (
			select 
				n.intNodeId,
				case when n2.intNodeId is not null then n2.txtName else n1.txtName end sSuperiorObject
			from tblNode n
				join tblNode n1 on n1.intNodeId=n.lintParentId
				left join tblNode n2 on n2.intNodeId=n1.lintParentId and n1.lintClassId=6
		) so on so.intNodeId=u.lintComputerNodeId
		left join tPerson lcp on lcp.iPersonId=lh.CreatedPersonId
		left join LicKind lk on lk.id=lh.LicKindId
		left join NodeCust ncOrg on ncOrg.NodeId = lh.OrganizationNodeId
		--left join #t chc on chc.id = u.lintComputerNodeId");
            // lhx finds, for each covered product and node, the latest assignment date, treating
            // the node as either source or destination of the assignment. It then joins back to
            // the person who made an assignment with that date.
            if (IsAnyLicenseAssignedColumnVisible())
            {
                sb.AppendLine(@"        left join (
			select
				t.ProductId,
				t.NodeId,
				t.MaxDate AssignedDate,
				p.sPerson AssignedPerson
			from (
				select
					u.ProductId,
					u.NodeId,
					max(u.AssignedDate) MaxDate
				from (
					select
						lpc.ProductId,
						lhia.SrcNodeId NodeId,
						lhia.AssignedDate
					from LicHistItemAssign lhia
						join LicProductCoverage lpc on lpc.LicHistId=lhia.LicHistId
						join #products p on p.id=lpc.ProductId

					union all

					select
						lpc.ProductId,
						lhia.DestNodeId,
						lhia.AssignedDate
					from LicHistItemAssign lhia
						join LicProductCoverage lpc on lpc.LicHistId=lhia.LicHistId
						join #products p on p.id=lpc.ProductId
					) u
				group by u.ProductId,u.NodeId
				) t
				join LicProductCoverage lpc on lpc.ProductId=t.ProductId
				join LicHistItemAssign a on a.AssignedDate=t.MaxDate and a.LicHistId=lpc.LicHistId
				join tPerson p on p.iPersonId=a.AssignedPersonId

		) lhx on lhx.ProductId=u.lintProductId and lhx.NodeId=u.lintComputerNodeId");
            }
            // This ncOrg belongs to the computer node, while q.LicOrganization is the license's
            // organization taken from the inner select.
            sb.AppendLine(
@"	) q
    left join NodeCust ncOrg on ncOrg.NodeId = q.lintComputerNodeId ");

            // Resolves the organization name of the node given by @organizationId, so rows can be
            // compared against it by name.
            if (UseOrganizationFilter())
            {
                sb.AppendLine("    left join NodeCust ncOrgFilter on ncOrgFilter.NodeId = @organizationId");
            }

            // The constant condition lets each optional filter be appended as " and ..." without
            // tracking whether it is the first condition.
            sb.AppendLine("where 1=1");

            if (UseCostCenterFilter())
            {
                sb.AppendLine(" and (txtDepartment=@costCenter or Centre=@costCenter)");
            }

            // Keeps a row when either the computer's organization or the license's organization
            // has the same name as the filter node's organization.
            if (UseOrganizationFilter())
            {
                sb.AppendLine(" and (ncOrg.OrganizationName = ncOrgFilter.OrganizationName or q.LicOrganization = ncOrgFilter.OrganizationName)");
            }

            _query = sb.ToString();

            // All three filter parameters are bound even when their filters are off. The SQL still
            // references @productIds, and the other two are simply unused in that case.
            _whereParameters.Add(
            "costCenter",
            ((ProductDetailObjectsTabGrid)_grid).CostCenter,
            DbType.String
            );
            // An OrganizationId of 0 is bound as null. UseOrganizationFilter is false for 0, so
            // @organizationId does not appear in the SQL then.
            _whereParameters.Add(
            "organizationId",
            ((ProductDetailObjectsTabGrid)_grid).OrganizationId == 0 ? (object)null : ((ProductDetailObjectsTabGrid)_grid).OrganizationId,
            DbType.Int32
            );

            _whereParameters.Add(
            "productIds",
            ((ProductDetailObjectsTabGrid)_grid).ProductIds,
            DbType.String
            );
            // @personId is referenced only by the #objectsRights script, which exists under the
            // same node-rights condition.
            if (useNodeRights)
            {
                _whereParameters.Add(
                "personId",
                PersonPrincipal.CurrentPersonId,
                DbType.Int32
                );
            }


            AddNodePropertiesToQuery(COLUMN_PREFIX);
        }

        /// <summary>
        /// The returned join gives the product custom columns their CPC alias. When no CPC column
        /// is visible, it returns an empty string, so no join is emitted.
        /// </summary>
        private string CustomColumnsJoin()
        {
            if (((ProductDetailObjectsTabGrid)_grid).ActiveView.IsAnyCustomColumnVisible("CPC"))
            {
                return "left join ProductCust CPC on CPC.ProductId = prod.intProductId";
            }

            return "";
        }

        /// <summary>
        /// True only for values above 0. Null, 0 and negative values all turn the organization
        /// filter off.
        /// </summary>
        private bool UseOrganizationFilter()
        {
            return ((ProductDetailObjectsTabGrid)_grid).OrganizationId.HasValue && ((ProductDetailObjectsTabGrid)_grid).OrganizationId.Value > 0;
        }

        private bool UseCostCenterFilter()
        {
            return !string.IsNullOrEmpty(((ProductDetailObjectsTabGrid)_grid).CostCenter);
        }

        /// <summary>
        /// True when at least one of the two assigned-license columns is displayed in the active
        /// view. This gates both the lhx select columns and the lhx join.
        /// </summary>
        private bool IsAnyLicenseAssignedColumnVisible()
        {
            return ((ProductDetailObjectsTabGrid)_grid).ActiveView.Columns
                .Where(c => c.Definition.Index == (int)ProductDetailObjectsTabGrid.ColumnIds.AssignedDate || c.Definition.Index == (int)ProductDetailObjectsTabGrid.ColumnIds.AssignedPerson)
                .Any(x => x.Definition.Display);
        }

        /// <summary>
        /// The base wrapping runs first, and the temp-table script is then put in front of its
        /// result. The final batch therefore creates the tables before any statement that reads
        /// them.
        /// </summary>
        protected override void WrapQuery()
        {
            base.WrapQuery();
            WrapQueryWithTempTable();
        }

        /// <summary>
        /// Uses the same ordering as WrapQuery, because the possible-values query reads the same
        /// temp tables.
        /// </summary>
        protected override void WrapQueryForPossibleValues()
        {
            base.WrapQueryForPossibleValues();
            WrapQueryWithTempTable();
        }

        /// <summary>
        /// Puts the script that builds #objects, optionally #objectsRights, #products, #licenses
        /// and #unions in front of the current _query.
        /// </summary>
        private void WrapQueryWithTempTable()
        {
            bool useNodeRights = false;
            if (!PersonRights.HaveGlobalRole(PersonPrincipal.CurrentPersonId, RoleBehavior.BehaviorId.RoleAdminSys) && tPerson.UsingNodeRights())
            {
                useNodeRights = true;
            }
            // When no computer uses a software profile, the profile joins and the
            // mandatory-not-installed branch are left out, and SwProfStatusId in the first branch
            // becomes the constant 1.
            bool swProfileUsed = SoftwareProfile.IsSwProfileUsedOnAnyComputer();

            StringBuilder sb = new StringBuilder(20000);
            // Each temp table is dropped first if it exists, so running the batch again on the
            // same connection does not fail at create. #objects holds active nodes whose class is
            // marked as a computer.
            sb.AppendLine(
@"if object_id('tempdb..#objects') is not null drop table #objects
create table #objects (id int primary key, name nvarchar(255), path nvarchar(1024), iconId int)
insert #objects
select
	n.intNodeId,n.txtName,n.txtPath,n.lintIconId
from tblNode n
	join tblClass c on c.intClassId=n.lintClassId and c.bComputer=1
where n.IsActive=1"
            );

            if (useNodeRights)
            {
                // Groups the person's rights per node and keeps a node only if min(bRead)=1. For
                // example, rights rows with bRead 1 and 0 give a minimum of 0, so that node is
                // excluded.
                sb.AppendLine(
@"if object_id('tempdb..#objectsRights') is not null drop table #objectsRights
create table #objectsRights (id int primary key)
insert #objectsRights
select r.liNodeId
from #objects o 
	join vPersonNodeRight r on r.liNodeId=o.id
where r.bRead in (0, 1) and r.liPersonId=@personId
group by r.liPersonId, r.liNodeId
having min(r.bRead)=1"
                );
            }

            // The primary key on #products means a duplicate id from ftCommaListToTableIds would
            // make the insert fail. #licenses combines per-device coverage (LicKindId other than
            // 2, on the item's own node) with per-user coverage (LicKindId 2, expanded to each
            // computer below the item's node). Coverage through a pack product counts only when
            // there is no pack, the license covers pack parts without the package, or the pack is
            // installed on that computer.
            sb.AppendLine(
@"if object_id('tempdb..#products') is not null drop table #products
create table #products (id int primary key)
insert #products select id from ftCommaListToTableIds(@productIds)

if object_id('tempdb..#licenses') is not null drop table #licenses
create table #licenses (intLicHistId int,ProductId int,NodeId int,intLicHistItemId int,LicensesCount int)

insert #licenses
--per device
select
	lh.intLicHistId,
	lpc.ProductId,
	lhi.NodeId,
	lhi.intLicHistItemId,
	lhi.LicensesCount
from #products ids
	join LicProductCoverage lpc on lpc.ProductId=ids.id
	join tblLicHist lh on lh.intLicHistId=lpc.LicHistId
	join tblLicHistItem lhi on lhi.lintLicHistId=lh.intLicHistId
	left join tblInstHist pih on pih.lintProductId=lpc.ProductPackId and pih.lintComputerNodeId=lhi.NodeId and pih.Uninstalled is null
where lh.IsValid=1 and lh.LicKindId!=2
	and (lpc.ProductPackId is null or lh.CoverPackPartsWithoutPackageInstalled=1 or pih.intInstHistId is not null)

union all

--per user
select
	lh.intLicHistId,
	lpc.ProductId,
	pc.intNodeId,
	lhi.intLicHistItemId,
	lhi.LicensesCount
from #products ids 
	join LicProductCoverage lpc on lpc.ProductId=ids.id
	join tblLicHist lh on lh.intLicHistId=lpc.LicHistId
	join tblLicHistItem lhi on lhi.lintLicHistId=lh.intLicHistId
	join tblNodeParent np on np.lintParentNodeId=lhi.NodeId
	join tblNode pc on pc.intNodeId=np.lintNodeId
	join tblClass c on c.intClassId=pc.lintClassId and c.bComputer=1
	left join tblInstHist pih on pih.lintProductId=lpc.ProductPackId and pih.lintComputerNodeId=pc.intNodeId and pih.Uninstalled is null
where lh.IsValid=1 and lh.LicKindId=2
	and (lpc.ProductPackId is null or lh.CoverPackPartsWithoutPackageInstalled=1 or pih.intInstHistId is not null)


if object_id('tempdb..#unions') is not null drop table #unions

select * 
into #unions
from (
--installation vs license vs SW profile
select
	ih.lintProductId,
	lpc.intLicHistId,
	ih.intInstHistId,
	ih.lintComputerNodeId,
	lpc.intLicHistItemId,
	lpc.LicensesCount,
	case 
		when it.lintComputerNodeId is not null then 5
		when lt.NodeId is not null then 6
		when pin.lintProductTypeId=2 then 1
		when lpc.NodeId is not null then 2
		else 3
	end LicStatusId,");
            // A node that allows all software gets status 1. A product not listed in the node's
            // profile gets 5; otherwise the profile's presence id is used.
            if (swProfileUsed)
            {
                sb.AppendLine(
@"    case 
	    when n.bSwAllAllowed=1 then 1 
	    when pfpdn.liSwPresenceId is null then 5
	    else pfpdn.liSwPresenceId
    end SwProfStatusId,");
            }
            else
            {
                sb.AppendLine(
@"    1 SwProfStatusId,");
            }
            // The first branch takes the first matching case: trial 5, license transfer 6, product
            // type 2 gives 1, a #licenses match gives 2, otherwise 3. For example, an installation
            // with no trial, no transfer, product type 1 and a #licenses row gets status 2. bErr
            // is 1 when a non-type-2 installation has no license, transfer or trial.
            sb.AppendLine(
@"    case
        when pin.lintProductTypeId!=2 
            and lpc.NodeId is null
            and lt.NodeId is null
            and it.lintComputerNodeId is null then 1");
            if (swProfileUsed)
            {
                // On a node that does not allow all software, an installation whose presence is
                // missing or 3 is also flagged as an error.
                sb.AppendLine(@"        when n.bSwAllAllowed=0 and isnull(pfpdn.liSwPresenceId,3)=3 then 1");
            }
            // uPart tags the branch a row came from (1 for installations), and FormatQuery reads
            // it for ComputerIconId and NoUserLic. bolTrial is 1 exactly when a trial row exists.
            sb.AppendLine(
@"		else 0
	end bErr,
	0 CoversMoreProd,
	cast(case when it.lintComputerNodeId is null then 0 else 1 end as bit) bolTrial,
	case when lt.lintProductId is null then null else lt.txtLicComputer end txtSharedLicComputer,
	case 
		when lt.NodeId is not null then lt.txtDesc
		when it.lintComputerNodeId is not null then it.txtDesc
		else null
	end sLicNote,
	1 uPart
from tblInstHist ih
	join #products pids on pids.id=ih.lintProductId
	join tblProduct pin on pin.intProductId=ih.lintProductId");
            if (swProfileUsed)
            {
                // tblNode is joined only when profiles are used, because only the profile
                // expressions read n.bSwAllAllowed.
                sb.AppendLine(
@"    join tblNode n on n.intNodeId=ih.lintComputerNodeId");
            }
            // An installation covered by several #licenses rows produces one #unions row per
            // license match.
            sb.AppendLine(
@"    left join vInstTrial it on it.lintComputerNodeId=ih.lintComputerNodeId and it.lintProductId=ih.lintProductId
    left join vLicTrans lt on lt.NodeId=ih.lintComputerNodeId and lt.lintProductId=ih.lintProductId
    left join #licenses lpc on lpc.NodeId=ih.lintComputerNodeId and lpc.ProductId=ih.lintProductId");
            if (swProfileUsed)
            {
                sb.AppendLine(
@"    left join vSwProfileProduct_Node pfpdn on pfpdn.liNodeId=ih.lintComputerNodeId and pfpdn.liProductId=ih.lintProductId");
            }
            // Branch 2 (uPart 2) takes per-device license items with a node and keeps a group only
            // when no matching, pack-eligible installation exists there (count(ih)=0). LicTypeId 4
            // or NoProductInstallation gives status 2 with no error; anything else gives status 4
            // with an error. Branch 3 (uPart 3) does the same for per-user items, looking for
            // installations on the computers below the user node.
            sb.AppendLine(
@"where ih.Uninstalled is null

union all
--assigned licenses on devices without installations
select
	lh.lintProductId,
	lh.intLicHistId,
	null intInstHistId,
	lhi.NodeId lintComputerNodeId,
	lhi.intLicHistItemId,
	lhi.LicensesCount,
	case 
		when lh.LicTypeId=4 then 2
        when lh.NoProductInstallation=1 then 2
		else 4
	end LicStatusId,
	null SwProfStatusId,
	case
		when lh.LicTypeId=4 then 0
        when lh.NoProductInstallation=1 then 0
		else 1
	end bErr,
	0 CoversMoreProd,
	null bolTrial,
	null txtSharedLicComputer,
	null sLicNote,
	2 uPart
from tblLicHist lh
	join #products ids on ids.id=lh.lintProductId
	join tblLicHistItem lhi on lhi.lintLicHistId=lh.intLicHistId and lhi.NodeId is not null
	join LicProductCoverage lpc on lpc.LicHistId=lh.intLicHistId
	left join tblInstHist pih on pih.lintProductId=lpc.ProductPackId and pih.lintComputerNodeId=lhi.NodeId and pih.Uninstalled is null    --instalace baliku
	left join tblInstHist ih on ih.lintProductId=lpc.ProductId and ih.lintComputerNodeId=lhi.NodeId and ih.Uninstalled is null
		and (lpc.ProductPackId is null or lh.CoverPackPartsWithoutPackageInstalled=1 or pih.intInstHistId is not null)
where lh.LicKindId!=2
	and lh.IsValid=1
group by lhi.intLicHistItemId,lh.intLicHistId, lh.LicTypeId, lh.lintProductId,lhi.NodeId,lh.NoProductInstallation,lhi.LicensesCount
having count(ih.intInstHistId)=0

union all

--assigned licenses on users without any coverage
select
	lh.lintProductId,
	lh.intLicHistId,
	null InstHistId,
	lhi.NodeId,
	lhi.intLicHistItemId,
	lhi.LicensesCount,
	case 
		when lh.NoProductInstallation = 1 then 2
		else 4 
	end LicStatusId,
	null SwProfStatusId,
	case 
		when lh.NoProductInstallation = 1 then 0
		else 1 
	end Error,
	0 CoversMoreProd,
	null TrialInst,
	null txtSharedLicComputer,
	null LicMemo,
	3 uPart
from tblLicHist lh
	join #products p on p.id=lh.lintProductId
	join tblLicHistItem lhi on lhi.lintLicHistId=lh.intLicHistId and lhi.NodeId is not null
	join LicProductCoverage lpc on lpc.LicHistId=lh.intLicHistId
	left join (
		select
			np.lintParentNodeId,
			pc.intNodeId
		from tblNodeParent np
			join tblNode pc on pc.intNodeId=np.lintNodeId
			join tblClass c on c.intClassId=pc.lintClassId and c.bComputer=1
	) pcs on pcs.lintParentNodeId=lhi.NodeId
	left join tblInstHist pih on pih.lintProductId=lpc.ProductPackId and pih.lintComputerNodeId=pcs.intNodeId and pih.Uninstalled is null    --instalace baliku
	left join tblInstHist ih on ih.lintProductId=lpc.ProductId and ih.lintComputerNodeId=pcs.intNodeId and ih.Uninstalled is null
		and (lpc.ProductPackId is null or lh.CoverPackPartsWithoutPackageInstalled=1 or pih.intInstHistId is not null)
where lh.LicKindId=2
	and lh.IsValid=1
group by lh.intLicHistId, lh.lintProductId,lhi.intLicHistItemId,lh.lintProductId,lhi.NodeId,lh.LicTypeId,lh.NoProductInstallation,lhi.LicensesCount
having count(ih.intInstHistId)=0");
            if (swProfileUsed)
            {
                // Branch 4 (uPart 4) adds products that the profile lists with presence 2 on a
                // node that does not allow all software but that are not installed there. In
                // FormatQuery, its SwProfStatusId of 4 selects ProdIcoId 11 and SwItemKind 4.
                sb.AppendLine(
@"union all

--mandatory in SW profile not installed
select
	swp.liProductId,
	null LicHistId,
	null InstHistId,
	n.intNodeId,
	null LicItemId,
	null as LicensesCount,
	null LicStatusId,
	4 SwProfStatusId,
	1 Error,
	0 CoversMoreProd,
	null bolTrial,
	null txtSharedLicComputer,
	null LicMemo,
	4 uPart
from tblNode n
	join vSwProfileProduct_Node swp on swp.liNodeId=n.intNodeId
	join #products p on p.id=swp.liProductId
	left join tblInstHist ih on ih.lintComputerNodeId=n.intNodeId and ih.lintProductId=swp.liProductId and ih.Uninstalled is null
where n.bSwAllAllowed=0
	and swp.liSwPresenceId=2
	and ih.intInstHistId is null");
            }
            // Branch 5 (uPart 5) covers licenses for a listed product whose coverage matches
            // installations of other products on the item's node. A group is kept only when the
            // license's own product is not installed there (max(LicProdInstalled)=0);
            // CoversMoreProd becomes 1 when the group has more than one row. The clustered index
            // supports the joins on product and computer node.
            sb.AppendLine(
@"union all

-- SW license for product X covers product Y
select
	t.lintProductId,
	min(t.intLicHistId) LicHistId,
	min(t.intInstHistId) InstHistId,
	t.NodeId,
	min(t.intLicHistItemId) LicItemId,
	(select LicensesCount from tblLicHistItem where intLicHistItemId = min(t.intLicHistItemId)) as LicensesCount,
	2 LicStatusId,
	0 SwProfStatusId,
	0 Error,
	case when count(*) >1 then 1 else 0 end CoversMoreProd,
	null TrialInst,
	null txtSharedLicComputer,
	null LicMemo,
	5 uPart
from (
	select
		lh.lintProductId,
		lh.intLicHistId,
		ih.intInstHistId,
		lhi.intLicHistItemId,
		lhi.NodeId,
		case when ih.lintProductId=lh.lintProductId then 1 else 0 end LicProdInstalled
	from tblLicHist lh
		join #products p on p.id=lh.lintProductId
		join tblLicHistItem lhi on lhi.lintLicHistId=lh.intLicHistId
		join LicProductCoverage lpc on lpc.LicHistId=lh.intLicHistId
		join tblInstHist ih on ih.lintComputerNodeId=lhi.NodeId and ih.lintProductId=lpc.ProductId and ih.Uninstalled is null
		left join tblInstHist pih on pih.lintProductId=lpc.ProductPackId and pih.lintComputerNodeId=lhi.NodeId and pih.Uninstalled is null    --instalace baliku
	where lh.IsValid=1
		and lh.LicKindId!=2
		and (lpc.ProductPackId is null or lh.CoverPackPartsWithoutPackageInstalled=1 or pih.intInstHistId is not null)
	) t
group by t.lintProductId,t.NodeId, t.intLicHistId, t.intLicHistItemId
having max(LicProdInstalled)=0
) t

create clustered index ixa on #unions (lintProductId,lintComputerNodeId)");
            // The wrapped select from FormatQuery goes after the script, so it runs once every
            // temp table exists.
            sb.AppendLine(_query);
            _query = sb.ToString();
        }
    }
}
