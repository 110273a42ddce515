/*
 * Builds the view models for a software licence detail page. SoftwareLicenseDetailContentModel
 * loads the licence through the injected service and lets a header model settle which tab is
 * active. It then picks one tab model, which carries the partial view path, the licence and, for
 * most tabs, a grid bound to the licence id and the user's manage permission.
 * SoftwareLicenseDetailHeaderModel works out the header icon colour and the count text.
 * SoftwareLicenseDetailModel is the outer detail shell, named after the licence record.
 * SoftwareLicenseDetailProductsGrid lists the licence's primary product and its downgrade
 * products, using a parameterised query run from its select-response class.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.AM;
using System;
using System.Collections.Generic;
using System.Data;

namespace Mimerex.WebApp.Models.AM.SoftwareLicenses
{
    // The namespace Mimerex.WebApp.Models.License would hide the licence facade otherwise.
    using License = Mimerex.API.AM.License;

    /// <summary>
    /// Call LoadDetail before reading TabDetail, because LoadTabDetail reads SoftwareLicense and
    /// ActiveTab, and only LoadDetail sets them.
    /// </summary>
    public class SoftwareLicenseDetailContentModel : DetailBaseContentModel
    {
        /// <summary>
        /// Injected in the constructor and used to load the licence, to build the header model and
        /// to ask whether the organization field is shown.
        /// </summary>
        readonly Service.AM.Interfaces.ISoftwareLicenseService SoftwareLicenseService;

        public SoftwareLicenseModel SoftwareLicense { get; set; }

        public SoftwareLicenseDetailContentModel(Service.AM.Interfaces.ISoftwareLicenseService softwareLicenseService)
            : base()
        {
            this.SoftwareLicenseService = softwareLicenseService;
        }

        public void LoadDetail(int id, string tab)
        {
            this.Id = id;
            // The last GetById argument is true only when the requested tab is exactly
            // "assignment"; for any other tab, including null, it is false.
            this.SoftwareLicense = new SoftwareLicenseModel().GetById(id, this.SoftwareLicenseService, tab == SoftwareLicenseAssignmentTabModel.TabName);

            // The header model gets the loaded licence and the raw tab string.
            var headerModel = new SoftwareLicenseHeaderDetailModel(this.SoftwareLicenseService);
            headerModel.LoadHeader(this.SoftwareLicense, tab);
            // ActiveTab comes from the header model, not straight from the tab argument, so the
            // switch in LoadTabDetail sees whatever tab the header settled on.
            this.ActiveTab = headerModel.ActiveTab;
            // This must run after ActiveTab is set, because the switch depends on it.
            this.TabDetail = this.LoadTabDetail();
        }

        public override DetailBaseTabDetailModel LoadTabDetail()
        {
            // The case labels are the TabName constants of the tab classes below. For example,
            // "log" gives SoftwareLicenseLogTabModel, while a value matching none of them, such as
            // "history", throws a BadRequest CustomHttpException.
            switch (this.ActiveTab)
            {
                case SoftwareLicenseGeneralTabModel.TabName:
                    return new SoftwareLicenseGeneralTabModel(this.SoftwareLicense, this.SoftwareLicenseService.ShowOrganizationField());

                case SoftwareLicenseAssignmentTabModel.TabName:
                    return new SoftwareLicenseAssignmentTabModel(this.SoftwareLicense);

                case SoftwareLicenseAttachmentsTabModel.TabName:
                    // A new document folder service is created for each request. The result of its
                    // read check is what the attachments tab stores as
                    // HasAnyDocumentFolderChangePermission.
                    var svc = new Service.AM.DocumentFolderService();
                    return new SoftwareLicenseAttachmentsTabModel(this.SoftwareLicense, svc.CanUserReadAnyDocumentFolder());

                case SoftwareLicenseProductsTabModel.TabName:
                    return new SoftwareLicenseProductsTabModel(this.SoftwareLicense);

                case SoftwareLicenseRelatedLicensesTabModel.TabName:
                    return new SoftwareLicenseRelatedLicensesTabModel(this.SoftwareLicense);

                case SoftwareLicenseLogTabModel.TabName:
                    return new SoftwareLicenseLogTabModel(this.SoftwareLicense);

                default:
                    throw new CustomHttpException(System.Net.HttpStatusCode.BadRequest);
            }
        }
    }

    /// <summary>
    /// General tab. It holds the licence and the organization-field flag that LoadTabDetail takes
    /// from the service.
    /// </summary>
    public class SoftwareLicenseGeneralTabModel : DetailBaseTabDetailModel
    {
        /// <summary>
        /// Matched against ActiveTab in LoadTabDetail. The other TabName constants work the same
        /// way, so each one must stay unique.
        /// </summary>
        public const string TabName = "general";
        public SoftwareLicenseModel SoftwareLicense { get; set; }
        public bool ShowOrganizationField { get; set; }
        public SoftwareLicenseGeneralTabModel(SoftwareLicenseModel model, bool showOrganizationField) : base()
        {
            this.Path = "~/Views/AM/SoftwareLicense/Detail/_General.cshtml";
            this.SoftwareLicense = model;
            this.ShowOrganizationField = showOrganizationField;
        }
    }

    /// <summary>
    /// Products tab. Its grid is keyed by the licence id, and CanModify comes from
    /// License.CanUserManage for that id.
    /// </summary>
    public class SoftwareLicenseProductsTabModel : DetailBaseTabDetailModel
    {
        public const string TabName = "products";

        public SoftwareLicenseModel SoftwareLicenseDetail { get; set; }

        public SoftwareLicenseDetailProductsGrid Grid { get; set; }

        public bool CanModify { get; set; }

        public SoftwareLicenseProductsTabModel(SoftwareLicenseModel model) : base()
        {
            this.Path = "~/Views/AM/SoftwareLicense/Detail/_Products.cshtml";
            this.SoftwareLicenseDetail = model;
            // The grid runs its column setup and state loading inside its own constructor, so
            // building this tab already prepares the grid.
            this.Grid = new SoftwareLicenseDetailProductsGrid(model.Id);
            this.CanModify = License.CanUserManage(model.Id);
        }
    }

    public class SoftwareLicenseAssignmentTabModel : DetailBaseTabDetailModel
    {
        public const string TabName = "assignment";

        public SoftwareLicenseModel SoftwareLicenseDetail { get; set; }

        public SoftwareLicenseDetailAssignmentGrid Grid { get; set; }

        public bool CanModify { get; set; }

        /// <summary>
        /// Enum hodnota urovne licence
        /// </summary>
        public tblLicHist.LicenseType LicenseType { get; set; }

        /// <summary>
        /// Assignment tab. Unlike the other grids, its grid also receives the licence's quantity
        /// unit.
        /// </summary>
        public SoftwareLicenseAssignmentTabModel(SoftwareLicenseModel model) : base()
        {
            this.Path = "~/Views/AM/SoftwareLicense/Detail/_Assignment.cshtml";
            this.SoftwareLicenseDetail = model;
            this.Grid = new SoftwareLicenseDetailAssignmentGrid(model.Id, model.QuantityUnitEnum);
            // Copied from the licence so the view can read the licence level without going back to
            // the model.
            this.LicenseType = model.LicenseTypeEnum;
            this.CanModify = License.CanUserManage(model.Id);
        }
    }

    /// <summary>
    /// Attachments tab. It combines the document-folder flag passed in with its own
    /// licence-management check.
    /// </summary>
    public class SoftwareLicenseAttachmentsTabModel : DetailBaseTabDetailModel
    {
        public const string TabName = "attachments";

        public SoftwareLicenseModel SoftwareLicense { get; set; }

        public SoftwareLicenseDetailAttachmentsGrid Grid { get; set; }

        public bool HasAnyDocumentFolderChangePermission { get; set; }

        /// <summary>
        /// Licence management permission
        /// </summary>
        public bool CanModify { get; set; }

        /// <summary>
        /// The folder flag comes from the caller (LoadTabDetail), while CanModify is worked out
        /// here from the licence id.
        /// </summary>
        public SoftwareLicenseAttachmentsTabModel(SoftwareLicenseModel model, bool hasAnyDocumentFolderChangePermission)
            : base()
        {
            this.Path = "~/Views/AM/SoftwareLicense/Detail/_Attachments.cshtml";
            this.SoftwareLicense = model;
            this.Grid = new SoftwareLicenseDetailAttachmentsGrid(model.Id);
            this.HasAnyDocumentFolderChangePermission = hasAnyDocumentFolderChangePermission;
            this.CanModify = License.CanUserManage(model.Id);
        }
    }

    /// <summary>
    /// Related-licences tab. It has a grid keyed by licence id and the same manage-permission check
    /// as the other editable tabs.
    /// </summary>
    public class SoftwareLicenseRelatedLicensesTabModel : DetailBaseTabDetailModel
    {
        public const string TabName = "relatedLicenses";

        public SoftwareLicenseModel SoftwareLicenseDetail { get; set; }

        public SoftwareLicenseDetailRelatedLicensesGrid Grid { get; set; }

        public bool CanModify { get; set; }

        public SoftwareLicenseRelatedLicensesTabModel(SoftwareLicenseModel model) : base()
        {
            this.Path = "~/Views/AM/SoftwareLicense/Detail/_RelatedLicenses.cshtml";
            this.SoftwareLicenseDetail = model;
            this.Grid = new SoftwareLicenseDetailRelatedLicensesGrid(model.Id);
            this.CanModify = License.CanUserManage(model.Id);
        }
    }

    /// <summary>
    /// Log tab. It is the only tab here with a grid but no CanModify flag.
    /// </summary>
    public class SoftwareLicenseLogTabModel : DetailBaseTabDetailModel
    {
        public const string TabName = "log";

        public SoftwareLicenseModel SoftwareLicenseDetail { get; set; }

        public SoftwareLicenseDetailLogGrid Grid { get; set; }

        public SoftwareLicenseLogTabModel(SoftwareLicenseModel model) : base()
        {
            this.Path = "~/Views/AM/SoftwareLicense/Detail/_Log.cshtml";
            this.SoftwareLicenseDetail = model;
            this.Grid = new SoftwareLicenseDetailLogGrid(model.Id);
        }
    }

    /// <summary>
    /// Header info for a licence: name, icon colour class, count text, id and a link back to the
    /// licence's Index action.
    /// </summary>
    public class SoftwareLicenseDetailHeaderModel : DetailBaseHeaderInfoModel
    {
        public SoftwareLicenseModel SoftwareLicenseDetail { get; set; }

        public string IconColor { get; set; }

        public string CountString { get; set; }

        public int SoftwareLicenseId { get; set; }

        public bool IsExceeded { get; set; }

        public bool IsAssignedToDissabledAccount { get; set; }

        public SoftwareLicenseDetailHeaderModel(SoftwareLicenseModel model)
            : base()
        {
            this.Path = "~/Views/AM/SoftwareLicense/Detail/_Header.cshtml";
            // SoftwareLicenseDetail must be assigned first, because GetIconColor and
            // GetLicenseCountString both read it.
            this.SoftwareLicenseDetail = model;
            this.Name = this.SoftwareLicenseDetail.LicenseName;
            this.IconColor = GetIconColor();
            this.CountString = GetLicenseCountString();
            this.SoftwareLicenseId = model.Id;
            // Builds the link from the Index action of the SoftwareLicense controller, with the
            // licence id as the route value.
            this.Url = UrlHelper.Action("Index", "SoftwareLicense", new { id = model.Id });
        }


        /// <summary>
        /// Picks a CSS class in a fixed order. A valid licence gets an empty class. An invalid one
        /// whose ValidFrom is later than today gets the yellow class, for example ValidFrom
        /// tomorrow with Valid false. Any other invalid licence gets the disabled colour.
        /// </summary>
        private string GetIconColor()
        {
            if (this.SoftwareLicenseDetail.Valid)
            {
                return "";
            }

            if (this.SoftwareLicenseDetail.ValidFrom > DateTime.Today)
            {
                return "fabric-icon__yellow";
            }

            return "disabled-color";
        }

        /// <summary>
        /// Free licences show the localized unlimited text. Every other type shows available over
        /// total, so 3 available of 10 gives "3/10".
        /// </summary>
        private string GetLicenseCountString()
        {
            if (this.SoftwareLicenseDetail.LicenseTypeEnum == tblLicHist.LicenseType.Free)
            {
                return Localization.Unlimited2;
            }

            return $"{this.SoftwareLicenseDetail.CountAvailable}/{this.SoftwareLicenseDetail.Quantity}";
        }
    }

    /// <summary>
    /// Outer detail shell. It sets the empty-state icon and text, the detail type and the requested
    /// tab, and adds a display name only when a record is found.
    /// </summary>
    public class SoftwareLicenseDetailModel : DetailBaseModel
    {
	    public SoftwareLicenseDetailModel(int? id, string tab)
            : base()
        {
            // Id is kept as text. A null id is still accepted, and the lookup below is skipped in
            // that case.
            this.Id = id.ToString();
            this.EmptyDetailIconName = "certificate_20_regular";
	        this.EmptyDetailText = Localization.ChooseObjectYouWantToWorkWith;
            this.Type = DetailType.SoftwareLicense;
            this.Tab = tab;

            if (id != null)
            {
                // The record is read through the licence facade directly, not through the content
                // model's service.
                tblLicHist softwareLicense = License.GetById(id.Value);

                // Name is set only when the id is given and the record exists. Otherwise it keeps
                // whatever the base constructor left. The result has the form "licence name -
                // localized SoftwareLicense text".
                if (softwareLicense != null)
                    this.Name = softwareLicense?.txtLicName + " - " + Localization.SoftwareLicense;
            }
        }
    }

    /// <summary>
    /// Products grid for one licence. The licence id is needed to build both the query parameters
    /// and the callback parameters.
    /// </summary>
    public class SoftwareLicenseDetailProductsGrid : WebGrid
    {
        /// <summary>
        /// Declared with new to hide the base constant, and passed to the base constructor as the
        /// saved-profile name.
        /// </summary>
        public new const string PROFILE_NAME = @"Console\SoftwareLicense_Detail_Products";
        public int SoftwareLicenseId { get; set; }
        
        public SoftwareLicenseDetailProductsGrid(int softwareLicenseId)
            : base(PROFILE_NAME)
        {
            // The id is stored before DeclareColumns and LoadState run, so it is already set if
            // either of them reads it.
            this.SoftwareLicenseId = softwareLicenseId;
            this.AllowHighlight = true;
            this.ProfileType = GridProfileType.AM;

            DeclareColumns();

            LoadState();
        }

        /// <summary>
        /// Callback constructor. It reads the "softwareLicenseId" entry that OnInitialSelect
        /// writes. A missing key throws KeyNotFoundException, and non-numeric text throws
        /// FormatException from int.Parse.
        /// </summary>
        public SoftwareLicenseDetailProductsGrid(Dictionary<string, string> additionalData)
            : this(int.Parse(additionalData["softwareLicenseId"])) { }

        public override string GetInitialProfileValue()
        {
            return Localization.Asset_SoftwareLicenseProductsGrid_StateString;
        }

        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            // Uses the same key the dictionary constructor parses, so the grid can be rebuilt for
            // the same licence.
            response.AdditionalParameters["softwareLicenseId"] = this.SoftwareLicenseId.ToString();
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            // With no callback model, the response is built from the grid alone. Otherwise it is
            // built from the callback model and the grid.
            if (model == null)
                return new SoftwareLicenseDetailProductsGridSelectResponse(this);

            return new SoftwareLicenseDetailProductsGridSelectResponse(model, this);
        }

        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            // Only the RecordType column gets custom parameters; every other column falls through
            // to the base implementation.
            if (dbColumn == ColumnIds.RecordType.ToString())
            {
                var customParameters = new Dictionary<string, object>();

                var icons = new List<Tuple<string, string, string>>();

                // The query fills RecordType with the same localized PrimaryProduct text, so this
                // match marks the primary-product row with a star. Downgrade rows get an empty
                // icon list.
                if (((string)rowData["RecordType"]) == Localization.PrimaryProduct)
                {
                    icons.Add(new Tuple<string, string, string>("star_20_filled", "fabric-icon__primary", Localization.PrimaryProduct));
                }

                // showText is false, so the cell shows only the icons, not the record-type text.
                customParameters.Add("showText", false);
                customParameters.Add("icons", icons);

                return customParameters;
            }
            return base.CustomViewParameters(dbColumn, rowData);
        }

        public override void DeclareColumns()
        {
            // The checkbox column is centred, cannot be filtered, and is flagged as a permanent
            // checkbox.
            this.AddCheckboxColumn<ColumnIds>(ColumnIds.CheckBoxSelect, ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter |
                                                                        ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter |
                                                                        ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox);

            // Record type is drawn by the icon cell template, which receives the parameters from
            // CustomViewParameters.
            this.AddDbColumn<ColumnIds>(Localization.RecordType, ColumnIds.RecordType, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            this.AddDbColumn<ColumnIds>(Localization.Product, ColumnIds.ProductName, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            this.AddDbColumn<ColumnIds>(Localization.Notes, ColumnIds.Description, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            this.AddDbColumn<ColumnIds>(Localization.Type, ColumnIds.ProductType, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            this.AddDbColumn<ColumnIds>(Localization.Vendor, ColumnIds.CompanyName, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            this.AddDbColumn<ColumnIds>(Localization.Valid, ColumnIds.Valid, SqlDbType.Bit, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            this.AddDbColumn<ColumnIds>(Localization.Version, ColumnIds.Version, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            this.AddDbColumn<ColumnIds>(Localization.Edition, ColumnIds.Edition, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            
            // These two data columns are the query's ProductId and PrimaryProduct aliases, which
            // carry no visible header.
            AddDataColumn("ProductId", true);
            AddDataColumn("PrimaryProduct", false);
        }

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string DefaultSortExpression()
        {
            // Rows sort by product name unless saved state says otherwise.
            return ColumnIds.ProductName.ToString();
        }

        /// <summary>
        /// The enum names match the column aliases in FormatQuery, and CustomViewParameters
        /// compares dbColumn with ColumnIds.RecordType.ToString(). Renaming a member therefore
        /// means renaming the matching SQL alias too.
        /// </summary>
        public enum ColumnIds
        {
            CheckBoxSelect = 0,
            RecordType = 1,
            ProductName = 2,
            Description = 3,
            ProductType = 4,
            CompanyName = 5,
            Valid = 6,
            Version = 7,
            Edition = 8,
        }

        #region Select response

        public class SoftwareLicenseDetailProductsGridSelectResponse : SelectCallbackResponse
        {
            public SoftwareLicenseDetailProductsGridSelectResponse(SoftwareLicenseDetailProductsGrid grid)
                : base(grid)
            { }

            public SoftwareLicenseDetailProductsGridSelectResponse(CallbackModel model, SoftwareLicenseDetailProductsGrid grid)
                : base(model, grid)
            { }

            /// <summary>
            /// Combines two sources for one licence. The first is the tblLicHist row, giving the
            /// primary product with PrimaryProduct 1. The second is the LicDowngrade rows, giving
            /// secondary products with PrimaryProduct 0. Because RecordType differs, a product that
            /// appears in both comes back twice. UNION only removes rows that match in all four
            /// columns. Products are then left-joined, but the inner join on vProductType drops any
            /// row whose product or product type is not found. Rows with no vendor still appear,
            /// with an empty CompanyName.
            /// </summary>
            protected override void FormatQuery()
            {
                // The interpolated string has no holes. The licence id and both record-type texts
                // are bound as parameters below, not spliced into the SQL.
                _query = $@"
    select 
        P.RecordType, 
        tP.intProductId ProductId, 
        tP.FullName ProductName, 
        P.[Desc] [Description], 
        tP.bolValid Valid,
        P_PT.txtProductType ProductType, 
        P_C.txtName CompanyName,
        P.PrimaryProduct,
        tP.txtVersion Version,
        tP.txtEdition Edition
	from (
		select distinct lintProductId ProductId, @primaryProductText as RecordType, 1 as PrimaryProduct, ProductNotes as [Desc] from tblLicHist where intLicHistId = @softwareLicenseId
	        union 
		select distinct ProductId, @secondaryProductText as RecordType,  0 as PrimaryProduct, [Desc] from LicDowngrade where LicHistId = @softwareLicenseId
    ) P
		left join tblProduct tP on tP.intProductId = P.ProductId
		INNER JOIN
        (SELECT intProductTypeId,
                txtProductType
         FROM vProductType) AS P_PT ON P_PT.intProductTypeId=tP.lintProductTypeId
		LEFT JOIN tblCompany AS P_C ON P_C.intCompanyId=tP.lintProducerCompanyId";
                // The base response keeps the grid as its base type, so it is cast back here to
                // read the licence id.
                _whereParameters.Add("softwareLicenseId", ((SoftwareLicenseDetailProductsGrid)_grid).SoftwareLicenseId, DbType.Int32);
                _whereParameters.Add("primaryProductText", Localization.PrimaryProduct, DbType.String);
                _whereParameters.Add("secondaryProductText", Localization.SecondaryProduct, DbType.String);
            }
        }

        #endregion
    }
}
