/*
 * Defines the software licence grid: one row per product with installation counts, licence totals,
 * free stock, balance and warnings, narrowed by cost center, organization, a node-id limit and a
 * product-name search. The grid holds these four filter values and writes them into the initial
 * select response, and the dictionary constructor reads them back from the same keys.
 * SoftwareSelectResponse turns the values into SQL. FormatQuery writes the outer select over the
 * temporary table #plai, and after the base wrapping step WrapQueryWithTempTable puts the script
 * that creates #dep, #org and #plai in front of it. CustomViewParameters and RowClass then format
 * each returned row by the column names that the SQL aliases produce.
 */
namespace Mimerex.WebApp.Models.AM.SoftwareLicenses
{
    using Mimerex.API.AM;
    using Mimerex.Global;
    using Mimerex.WebApp.Infrastructure;
    using Mimerex.WebApp.Models.Grid;
    using Mimerex.WebApp.Models.Grid.Callbacks;
    using Mimerex.WebApp.Resources;
    using Mimerex.WebApp.Service.AM;
    using Dapper;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using static Mimerex.WebApp.Models.Grid.ColumnDefinition;

    /// <summary>
    /// Grid model registered under PROFILE_NAME, with row highlight and click-through turned on by
    /// its constructors.
    /// </summary>
    public class SoftwareGrid : WebGrid
    {
        /// <summary>
        /// Profile name passed to the base grid. The dictionary constructor chains to the default
        /// one, so every instance gets this name.
        /// </summary>
        public const string PROFILE_NAME = "Software";

        public override bool CountTotalItems => true;

        /// <summary>
        /// Organization filter: null applies none, and 0 keeps only licences with no organization
        /// node. A positive id keeps licences of that node and installations on computers below it.
        /// </summary>
        public int? OrganizationId { get; set; }

        /// <summary>
        /// Node-id limit: when it is above zero, installations and licence items count only for
        /// nodes whose id is below it. For example, with 1000, node 999 counts and node 1000 does
        /// not.
        /// </summary>
        public int? OverNodeId { get; set; }

        /// <summary>
        /// Each name's ToString is both the grid column key and the SQL alias the query must
        /// return, for example InstWihoutLicenses in both places. Renaming a member needs the
        /// matching alias change in FormatQuery.
        /// </summary>
        public enum ColumnIds
        {
            cCheckBoxSelect,    // checkbox

            Warning,
            Product,
            TotalLicensesPerDevice,
            UnlimitedFloating,
            Installations,
            SpecialInstallation,
            SharedLicense,
            Balance,
            ProductType,
            Publisher,
            Audit,
            Empty1,
            Empty2,
            ProductDescription,
            Risk,
            StockPerDevice,
            InstWihoutLicenses,
            LicWithoutReason,
            StockPerUser,
            TotalLicensesPerUser,
            ApprovedSoftware,
            ProductStatus,
            ApprovedVersion,
            ProductStatusUpdatedBy,
            ProductStatusUpdated,
            WillBeRetired,
            Empty3,
            OperatingSystem,
            StockPerCore,
            TotalLicensesPerCore,
            TotalLicenses,
            Certified,
            Language,
            Valid,
            Version,
            Edition,
            ProductCpe,
            VendorCpe
        }

        /// <summary>
        /// Product-name search; any text that is not only whitespace turns on the IsSearch rows and
        /// the name filter in the query.
        /// </summary>
        public string SearchedText { get; set; }

        /// <summary>
        /// Cost center; any non-empty value builds #dep and filters licences and licence items by
        /// department.
        /// </summary>
        public string CostCenter { get; set; }

        /// <summary>
        /// Default constructor: it stores the filters, looks up OverNodeId, then declares columns
        /// and loads the saved grid state. The dictionary constructor calls it with no arguments
        /// and then overwrites the filters.
        /// </summary>
        public SoftwareGrid(string costCenter = null, int? organizationId = null, string searchedText = null) 
                    : base(PROFILE_NAME)
        {
            this.ProfileType = GridProfileType.AM;

            AllowHighlight = true;
            AllowClickToUrl = true;
            CostCenter = costCenter;
            OrganizationId = organizationId;
            SearchedText = searchedText;

            ObjectService objectService = new ObjectService();
            // This lookup runs on every construction, including those from the dictionary
            // constructor, whose overNodeId value then replaces it when present and parseable.
            OverNodeId = objectService.GetFirstOverLicComputerNodeId();

            this.DisplayOptions = new TableDisplayOptions(
                showTiles: false,
                detailHorizontal: CurrentUserSettings.ProductDetailHorizontal.Value
                );

            // Columns are declared before LoadState, so LoadState runs with every column already
            // added.
            DeclareColumns();
            LoadState();
        }

		/// <summary>
		/// Rebuilds a grid from the callback parameters written by OnInitialSelect. The default
		/// constructor runs first, including LoadState, and then each key present overwrites its
		/// property. A missing key keeps the default. An organizationId or overNodeId that
		/// int.TryParse rejects leaves the value the default constructor set: null, or the service
		/// result for OverNodeId. The empty string that a null int? becomes through ToString is one
		/// such rejected value.
		/// </summary>
		public SoftwareGrid(Dictionary<string, string> additionalData) : this()
		{
			if (additionalData.ContainsKey("costCenter"))
            {
                CostCenter = additionalData["costCenter"]?.ToString();
			}

            if (additionalData.ContainsKey("searchedText"))
            {
                SearchedText = additionalData["searchedText"]?.ToString();
            }

			if (additionalData.ContainsKey("organizationId"))
            {
                if (int.TryParse(additionalData["organizationId"], out int organizationId))
                {
                    OrganizationId = organizationId;
                }
            }
            if (additionalData.ContainsKey("overNodeId"))
            {
                if (int.TryParse(additionalData["overNodeId"], out int overNodeId))
                {
                    OverNodeId = overNodeId;
                }
            }
        }

        public override bool EmptyInitialSelect() => true;

		public override string GetInitialProfileValue() => Localization.Asset_Software_StateString;

        /// <summary>
        /// Gives rows whose Valid column holds false the closed-ticket style. A missing key or any
        /// value that is not a bool, such as a database null, gives no class.
        /// </summary>
        public override string RowClass(IDictionary<string, object> rowData)
        {
            rowData.TryGetValue(ColumnIds.Valid.ToString(), out object valid);
            if (valid is bool)
            {
                bool isValid = (bool)valid;
                if (!isValid)
                {
                    return "grid-ticket-closed";
                }
            }

            return null;
        }

		/// <summary>
		/// Writes the four filters under the keys the dictionary constructor reads. Null int?
		/// values become empty strings. For example, OrganizationId null becomes "", TryParse
		/// fails, and the value stays null on the way back.
		/// </summary>
		public override void OnInitialSelect(SelectCallbackResponse response)
		{
			response.AdditionalParameters["costCenter"] = CostCenter;
            response.AdditionalParameters["organizationId"] = OrganizationId.ToString();
            response.AdditionalParameters["overNodeId"] = OverNodeId.ToString();
            response.AdditionalParameters["searchedText"] = SearchedText;
        }

        /// <summary>
        /// A null model gets the grid-only response; otherwise the model is passed on together with
        /// the grid.
        /// </summary>
        public override SelectCallbackResponse GetSelectCallbackResponse(Models.Grid.Callbacks.CallbackModel model)
        {
            if (model == null)
            {
                return new SoftwareSelectResponse(this);
            }
            else
            {
                return new SoftwareSelectResponse(model, this);
            }
        }

		/// <summary>
		/// Supplies values and CSS classes for the columns drawn by the cell views named in
		/// DeclareColumns; any other column falls through to the base. Numeric cells are parsed
		/// from the text of the row value with int.Parse.
		/// </summary>
		public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
		{
            if (dbColumn == ColumnIds.InstWihoutLicenses.ToString())
            {
                // Any installation without a licence paints the cell red. A value of 3 gives
                // customClass "cell-color cell-color-red", while 0 gives "cell-color " with a
                // trailing space.
                Dictionary<string, object> filedValue = new Dictionary<string, object>();
                int instWithoutLicenses = int.Parse(rowData[ColumnIds.InstWihoutLicenses.ToString()].ToString());
                filedValue.Add("value", instWithoutLicenses.ToString());
                filedValue.Add("customClass", $"cell-color {(instWithoutLicenses > 0 ? "cell-color-red" : "")}");
                return filedValue;
            }
            else if (dbColumn == ColumnIds.Balance.ToString())
            {
                // Balance is red only below zero: -1 is red, while 0 and 4 are not.
                Dictionary<string, object> filedValue = new Dictionary<string, object>();
                int balance = int.Parse(rowData[ColumnIds.Balance.ToString()].ToString());
                filedValue.Add("value", balance.ToString());
                filedValue.Add("customClass", $"cell-color {(balance < 0 ? "cell-color-red" : "")}");
                return filedValue;
            }
            else if (dbColumn == ColumnIds.LicWithoutReason.ToString())
            {
                // Licences assigned without a reason are red when the count is above zero.
                Dictionary<string, object> filedValue = new Dictionary<string, object>();
                int licWithoutReason = int.Parse(rowData[ColumnIds.LicWithoutReason.ToString()].ToString());
                filedValue.Add("value", licWithoutReason.ToString());
                filedValue.Add("customClass", $"cell-color {(licWithoutReason > 0 ? "cell-color-red" : "")}");
                return filedValue;
            }
            else if (dbColumn == ColumnIds.StockPerDevice.ToString())
            {
                // The query emits 999999 when a multi device licence exists (MultiPc set). That
                // value is shown as the Unlimited2 text instead of the number.
                Dictionary<string, object> filedValue = new Dictionary<string, object>();
                int licStockPerDevice = int.Parse(rowData[ColumnIds.StockPerDevice.ToString()].ToString());
                filedValue.Add("value", licStockPerDevice == 999999 ? Localization.Unlimited2 : licStockPerDevice.ToString());
                return filedValue;
            }
            else if (dbColumn == ColumnIds.StockPerUser.ToString())
            {
                // Same substitution for user stock, which the query sets to 999999 when MultiUsr
                // is set.
                Dictionary<string, object> filedValue = new Dictionary<string, object>();
                int licStockPerUser = int.Parse(rowData[ColumnIds.StockPerUser.ToString()].ToString());
                filedValue.Add("value", licStockPerUser == 999999 ? Localization.Unlimited2 : licStockPerUser.ToString());
                return filedValue;
            }
            else if (dbColumn == ColumnIds.Warning.ToString())
            {
                // Only the exact Localization.Warning text gets an icon. The other warning texts
                // the query can produce, for an unclassified, retired or rejected product, yield
                // an empty icon list. Each tuple holds the icon name, its CSS class and the
                // warning text.
                Dictionary<string, object> filedValue = new Dictionary<string, object>();
                List<Tuple<string, string, string>> icons = new();
                string value = rowData[ColumnIds.Warning.ToString()].ToString();

                if (value == Localization.Warning)
                {
                    icons.Add(new("important_20_filled", "fabric-icon__red", Localization.Warning));
                }

                filedValue.Add("icons", icons);
                return filedValue;
            }
            return base.CustomViewParameters(dbColumn, rowData);
		}

        /// <summary>
        /// Adds the grid columns. Each id must exist as an alias in the select of FormatQuery. The
        /// Warning, count and stock columns use the cell views that CustomViewParameters feeds.
        /// </summary>
        public override void DeclareColumns()
        {
            this.AddCheckboxColumn(ColumnIds.cCheckBoxSelect, EGridListHeaderDataFlag.gccfNoFilter | EGridListHeaderDataFlag.gccfAlignCenter | EGridListHeaderDataFlag.gccfPermanentCheckbox);
            this.AddDbColumn(Localization.Warning, ColumnIds.Warning, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            this.AddDbColumn(Localization.Product, ColumnIds.Product, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            this.AddDbColumn(Localization.Vendor, ColumnIds.Publisher, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            this.AddDbColumn(Localization.InstallationsWithoutAssignedLicenses, ColumnIds.InstWihoutLicenses, SqlDbType.Int, "~/Views/Shared/Grid/Cells/StringCell.cshtml", customClass: "no-padding-cell");
            this.AddDbColumn(Localization.LicenseAssignedWithoutReason, ColumnIds.LicWithoutReason, SqlDbType.Int, "~/Views/Shared/Grid/Cells/StringCell.cshtml", customClass: "no-padding-cell");
            this.AddDbColumn(Localization.Balance, ColumnIds.Balance, SqlDbType.Int, "~/Views/Shared/Grid/Cells/StringCell.cshtml", customClass: "no-padding-cell");
            this.AddDbColumn(Localization.LicensesStockPerDevice, ColumnIds.StockPerDevice, SqlDbType.Int, "~/Views/Shared/Grid/Cells/StringCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft, autoFilter: false);
            this.AddDbColumn(Localization.LicensesStockPerUser, ColumnIds.StockPerUser, SqlDbType.Int, "~/Views/Shared/Grid/Cells/StringCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft, autoFilter: false);
            this.AddDbColumn(Localization.Installations, ColumnIds.Installations, SqlDbType.Int);
            this.AddDbColumn(Localization.OperatingSystem, ColumnIds.OperatingSystem, SqlDbType.Bit);
            this.AddDbColumn(Localization.ProductType, ColumnIds.ProductType, SqlDbType.NVarChar);
            this.AddDbColumn(Localization.Audit, ColumnIds.Audit, SqlDbType.NVarChar);
            this.AddDbColumn(Localization.AlternativeApprovedSoftware, ColumnIds.ApprovedSoftware, SqlDbType.NVarChar);
            this.AddDbColumn(Localization.ApprovedVersion, ColumnIds.ApprovedVersion, SqlDbType.NVarChar);
            this.AddDbColumn(Localization.LicensesStockPerCore, ColumnIds.StockPerCore, SqlDbType.NVarChar);
            this.AddDbColumn(Localization.ProductDescription, ColumnIds.ProductDescription, SqlDbType.NVarChar);
            this.AddDbColumn(Localization.ProductStatus, ColumnIds.ProductStatus, SqlDbType.NVarChar);
            this.AddDbColumn(Localization.ProductStatusUpdated, ColumnIds.ProductStatusUpdated, SqlDbType.DateTime);
            this.AddDbColumn(Localization.ProductStatusUpdatedBy, ColumnIds.ProductStatusUpdatedBy, SqlDbType.NVarChar);
            this.AddDbColumn(Localization.CostOfMissingLicenses, ColumnIds.Risk, SqlDbType.NVarChar);
            this.AddDbColumn(Localization.ShareLicense, ColumnIds.SharedLicense, SqlDbType.NVarChar);
            this.AddDbColumn(Localization.SpecialInstallation, ColumnIds.SpecialInstallation, SqlDbType.NVarChar);
            this.AddDbColumn(Localization.TotalLicensesPerCore, ColumnIds.TotalLicensesPerCore, SqlDbType.Int);
            this.AddDbColumn(Localization.TotalLicensesPerDevice, ColumnIds.TotalLicensesPerDevice, SqlDbType.Int);
            this.AddDbColumn(Localization.TotalLicensesPerUser, ColumnIds.TotalLicensesPerUser, SqlDbType.Int);
            this.AddDbColumn(Localization.Licenses, ColumnIds.TotalLicenses, SqlDbType.Int);
            this.AddDbColumn(Localization.UnlimitedFloating, ColumnIds.UnlimitedFloating, SqlDbType.NVarChar);
            this.AddDbColumn(Localization.WillBeRetired, ColumnIds.WillBeRetired, SqlDbType.NVarChar);
            this.AddDbColumn(Localization.Certified, ColumnIds.Certified, SqlDbType.Bit);
            this.AddDbColumn(Localization.Language, ColumnIds.Language, SqlDbType.NVarChar);
            this.AddDbColumn(Localization.ValidProduct, ColumnIds.Valid, SqlDbType.Bit);
            this.AddDbColumn(Localization.Version, ColumnIds.Version, SqlDbType.NVarChar);
            this.AddDbColumn(Localization.Edition, ColumnIds.Edition, SqlDbType.NVarChar);
            this.AddDbColumn(Localization.ProductCpe, ColumnIds.ProductCpe, SqlDbType.NVarChar);
            this.AddDbColumn(Localization.VendorCpe, ColumnIds.VendorCpe, SqlDbType.NVarChar);

            // ProductId and Certified are added as data columns; ProductId is also the key of
            // DefaultSortExpression.
            AddDataColumn("ProductId", true);
            AddDataColumn(ColumnIds.Certified.ToString(), false);

            // Custom product columns. CustomColumnsJoin adds their ProductCust table, aliased CPC,
            // only when a CPC column is visible.
            AddCustomColumns("ProductCust", PrefixProduct, "", "", "");
        }

		public override string DefaultSortExpression()
        {
            // Highest product ids first; ProductId is a column of the outer select.
            return "ProductId DESC";
        }

        /// <summary>
        /// Trida implementujici <c>SelectCallbackResponse</c> pro musim modul.
        /// </summary>
        public class SoftwareSelectResponse : SelectCallbackResponse
        {
            public SoftwareSelectResponse(SoftwareGrid grid) 
                        : base(grid)
            {
            }

            public SoftwareSelectResponse(Mimerex.WebApp.Models.Grid.Callbacks.CallbackModel model, SoftwareGrid grid) 
                        : base(model, grid)
            {
            }

            /// <summary>
            /// Builds the outer select over #plai, which WrapQueryWithTempTable later creates in
            /// front of this text. Warning takes the first case that matches: an Error flag from
            /// any #plai row; then the unclassified-state text when the NonClasProdStateWarn
            /// property value is 1 and the product state id is 1; then the texts for state ids 5
            /// and 6; otherwise an empty string.
            /// </summary>
            protected override void FormatQuery()
            {
                string searchedText = ((SoftwareGrid)_grid).SearchedText;
                // With search on, the name filter on p.FullName goes inside the derived table, and
                // the outer where also lets through rows with IsSearch = 1. A matching product
                // with no installations or licences therefore still shows. Without search, only
                // products with installations or device or user licences remain.
                bool useSearch = !String.IsNullOrWhiteSpace(searchedText);
                
                // Balance example: LicPcStockCnt 2, LicUsrStockCnt 1, StockCoreCnt 0, WastedLicCnt
                // 1 and InstNotLicCnt 5 give 2+1+0+1-5 = -1, so Risk is 1 × nPrice. Any MultiFloat
                // licence forces Balance to 0 and Risk to null. TotalLicenses adds the core,
                // device and user totals. The tProperty join is inner, so a NonClasProdStateWarn
                // row must exist for any product to appear. The 1=1 gives the search fragment a
                // condition to attach to.
                _query = $@"select 
    *, 
    case when Balance<0 then -Balance*nPrice else null end Risk
from (
    select
        case 
            when sums.Error=1 then '{Localization.Warning}'
            when prop.bPropertyValue=1 and p.ProductStateId in (1) then '{Localization.ProductStatusIsUnclassified}'
		    when p.ProductStateId = 5 then '{Localization.ProductWasRetired}'
		    when p.ProductStateId = 6 then '{Localization.UserOfProductWasRejected}'
            else ''
        end Warning,
        case 
            when p.lintProductCategoryId = 1 then cast(1 as bit)
            else cast(0 as bit)
        end OperatingSystem,
        sums.ProductId,
        p.FullName Product,
        c.txtName Publisher,
        sums.InstCnt Installations,
        sums.LicPcAllCnt TotalLicensesPerDevice,
        case when sums.MultiPc=0 then sums.LicPcStockCnt else 999999 end StockPerDevice,
        cast(sums.InstNotLicCnt as int) InstWihoutLicenses,
        sums.WastedLicCnt LicWithoutReason,
        sums.LicTransCnt SharedLicense,
        sums.LicTrialCnt SpecialInstallation,
        sums.LicUsrAllCnt TotalLicensesPerUser,
        sums.StockCoreCnt as StockPerCore,
        sums.TotalCoreCnt as TotalLicensesPerCore,
        sums.TotalCoreCnt + sums.LicPcAllCnt + sums.LicUsrAllCnt TotalLicenses,
        case when sums.MultiUsr=0 then sums.LicUsrStockCnt else 999999 end StockPerUser,
        case when sums.MultiFloat=1 then 0 else sums.LicPcStockCnt+sums.LicUsrStockCnt+sums.StockCoreCnt+sums.WastedLicCnt-sums.InstNotLicCnt end Balance,
        cast(case when sums.MultiFloat=1 then 1 else 0 end as bit) UnlimitedFloating,
        sums.IsSearch,
        dlt.txtText ProductType,
        p.txtDescription ProductDescription,
        p.nPrice,
        case when pp.lintProductPackId is null and pp2.lintProductId is not null then 1 else 0 end InPack,
        p.lintProductTypeId,
        p.lintProductCategoryId,
        p.bolValid Valid,
        p.SamTypeId,
        st.Name Audit,
        p.ProductStateId,
	    ps.ProductState ProductStatus,
        p.SupportedVersion ApprovedVersion,
        p.txtVersion Version,
        p.txtEdition Edition,
        p.ProductRejectedFrom WillBeRetired,
        p.ProductStateModifiedPersonId,
        prsn.sPerson ProductStatusUpdatedBy,
        p.ProductStateModifiedDate ProductStatusUpdated,
        p.AlternateApprovedProduct ApprovedSoftware,
        case when p.txtCertifiedBy = '__ALC__' then CAST(1 as bit) else CAST(0 as bit) end as Certified,
        lang.txtText as [Language],
        p.ProductCpe,
        c.VendorCpe
        {SelectCustomColumns()}	
    from #plai sums
        join tProperty prop on prop.sProperty='NonClasProdStateWarn'
        join tblProduct p on p.intProductId=sums.ProductId
        left join tblDict lang on lang.lintNameLangId = p.lintLangId
        join SamType st on st.id=p.SamTypeId
        join tblDict dlt on dlt.lintProductTypeId=p.lintProductTypeId
        join ProductState ps on ps.id=p.ProductStateId
        left join tPerson prsn on prsn.iPersonId=p.ProductStateModifiedPersonId
        left join tblCompany c on c.intCompanyId=p.lintProducerCompanyId
        left join (select lintProductPackId from tblProductPack group by lintProductPackId) pp on pp.lintProductPackId=sums.ProductId
        left join (select lintProductId from tblProductPack group by lintProductId) pp2 on pp2.lintProductId=sums.ProductId
        {CustomColumnsJoin()}
    {(useSearch ? $"where (1=1 {StringLib.LikeFilterWoDiacritics("p.FullName", searchedText)})" : "")}
) v
where (v.Installations>0 or v.TotalLicensesPerDevice>0 or v.TotalLicensesPerUser>0 {(useSearch ? "or v.IsSearch = 1" : "")})";

                // These parameters are read by the temp-table script. An organizationId of 0 is
                // sent as null, because that case filters on a null organization and never reads
                // the parameter.
                _whereParameters.Add("costCenter", ((SoftwareGrid)_grid).CostCenter, DbType.String);
				_whereParameters.Add("organizationNodeId", (((SoftwareGrid)_grid).OrganizationId == 0 ? null : ((SoftwareGrid)_grid).OrganizationId), DbType.Int32);
                _whereParameters.Add("overNodeId", ((SoftwareGrid)_grid).OverNodeId, DbType.Int32);
            }

			/// <summary>
			/// Returns the ProductCust join, aliased CPC, only when the active view shows a CPC
			/// custom column; otherwise it returns an empty string.
			/// </summary>
			private string CustomColumnsJoin()
			{
				if (!_grid.ActiveView.IsAnyCustomColumnVisible("CPC")) return "";

				return "left join ProductCust CPC on CPC.ProductId = p.intProductId";
			}

			/// <summary>
			/// Only a positive OrganizationId builds and joins #org; null, 0 and negative values do
			/// not.
			/// </summary>
			private bool UseOrganizationFilter()
            {
                return (((SoftwareGrid)_grid).OrganizationId.HasValue ? (((SoftwareGrid)_grid).OrganizationId.Value > 0) : false);
            }

            private string GetOrganizationFilter()
            {
                if (((SoftwareGrid)_grid).OrganizationId.HasValue)
                {
                    if (((SoftwareGrid)_grid).OrganizationId.Value == 0)
                    {
                        return "and lh.OrganizationNodeId is null";
                    }
                    else
                    {
                        return "and lh.OrganizationNodeId=@organizationNodeId";
                    }
                }
                return "";
            }

            /// <summary>
            /// Any non-empty CostCenter, including whitespace, turns the cost-center filter on.
            /// </summary>
            private bool UseCostCenterFilter()
            {
                return !String.IsNullOrEmpty(((SoftwareGrid)_grid).CostCenter);
            }

            /// <summary>
            /// Only a positive OverNodeId turns on the node-id limit.
            /// </summary>
            private bool UseOverLicenseFilter()
            {
                return (((SoftwareGrid)_grid).OverNodeId.HasValue ? (((SoftwareGrid)_grid).OverNodeId.Value > 0) : false);
            }

            /// <summary>
            /// The temp-table script is added after the base wrapping, so it ends up in front of
            /// the whole wrapped query rather than inside it.
            /// </summary>
            protected override void WrapQuery()
            {
                base.WrapQuery();

                WrapQueryWithTempTable();
            }

            /// <summary>
            /// The possible-values query is built from the same text that reads #plai, so it gets
            /// the same script in front.
            /// </summary>
            protected override void WrapQueryForPossibleValues()
            {
                base.WrapQueryForPossibleValues();

                WrapQueryWithTempTable();
            }

            /// <summary>
            /// Prepends the script that fills #plai with one row per product, creating #dep and
            /// #org first when needed, then appends the current _query. The filter flags are
            /// evaluated once and spliced into each branch as extra joins or conditions. insert
            /// #plai has no column list and union all matches by position. Every branch must
            /// therefore keep the 17 columns in the order of the installations branch, and the
            /// aggregate select must follow the #plai column order.
            /// </summary>
            private void WrapQueryWithTempTable()
            {
                bool useCostCenter = UseCostCenterFilter();
                bool useOrganization = UseOrganizationFilter();
                bool useOverLicense = UseOverLicenseFilter();
                string organizationFilter = GetOrganizationFilter();

                string swPerofilesQuery = "";
                // The software-profile branch is added only when IsSwProfileUsedOnAnyComputer
                // reports a profile in use.
                bool isSwProfileUsedOnAnyComputer = SoftwareProfile.IsSwProfileUsedOnAnyComputer();
                if (isSwProfileUsedOnAnyComputer)
                {
                    // Adds Error-only rows, so these products get the warning text but no counts.
                    // One source is products that a node's profile marks Disallowed or Required
                    // and that have no current installation on that node. The other is current
                    // installations on nodes that have a profile and bSwAllAllowed = 0, where the
                    // profile does not list the product. The aliases here are ignored in favour of
                    // the first branch's names.
                    swPerofilesQuery = $@"        union all

        -- sw profiles
        select 
            swp.liProductId ProductId, 
            0 Inst,
            0 LicAll,
            0 LicStock,
            0 instNotLic,
            0 WastedLic,
            1 Error,
            0 MultiFloat,
            0 MultiPc,
            0 LicTrans,
            0 LicTrial,
            0 LicUsrAll,
            0 LicUsrStock,
            0 TotalCoreCnt,
            0 StockCoreCnt,
            0 MultiUsr,
            0 IsSearch
        from (
                select 
                    pr.liProductId,
                    pr.liNodeId
                from vSwProfileProduct_Node pr
                    join tblNode n on n.intNodeId=pr.liNodeId and n.IsRemoved=0 and n.IsDiscarded=0
                    left join tblInstHist ih on ih.lintComputerNodeId=pr.liNodeId and ih.lintProductId=pr.liProductId and ih.Uninstalled is null
                where pr.liSwPresenceId in ({(int)SwPresence.Disallowed},{(int)SwPresence.Required})
                    and ih.lintProductId is null

                union all

                select
                    ih.lintProductId,
                    n.intNodeId
                from tblInstHist ih
                    join tblNode n on n.intNodeId=ih.lintComputerNodeId and n.IsRemoved=0 and n.IsDiscarded=0
                    left join vSwProfileProduct_Node pr on pr.liNodeId=ih.lintComputerNodeId and ih.lintProductId=pr.liProductId
                where n.bSwAllAllowed=0 and n.liSwProfileId is not null
                    and pr.liProductId is null
            ) swp
            {(useCostCenter ? "join #dep dep on dep.NodeId=swp.liNodeId" : "")}
            {(useOrganization ? "join #org org on org.NodeId=swp.liNodeId" : "")}
        {(useOverLicense ? "where swp.liNodeId<@overNodeId" : "")}";
                }

                bool useSearch = !String.IsNullOrWhiteSpace(((SoftwareGrid)_grid).SearchedText);
                string searchQuery = "";
                if (useSearch)
                {
                    // When searching, every tblProduct row is added with IsSearch = 1 and zero
                    // counts. max(IsSearch) therefore marks all products, and the name filter in
                    // FormatQuery picks the matches.
                    searchQuery = @"        union all

        -- add all products if we search by product name
        select
            intProductId ProductId,
            0 Inst,
            0 LicPcAll,
            0 LicPcStock,
            0 InstNotLic,
            0 WastedLic,
            0 Error,
            0 MultiFloat,
            0 MultiPc,
            0 LicShared,
            0 LicSpec,
            0 LicUsrAll,
            0 LicUsrStock,
            0 TotalCoreCnt,
            0 StockCoreCnt,
            0 MultiUsr,
            1 IsSearch
        from tblProduct";
                }

                string costCenterDepTemp = "";
                if (useCostCenter)
                {
                    // #dep holds live computer nodes whose NodeCust.CostCenter equals @costCenter.
                    // A node is kept only when its class, or a NodeColumnInheritance row with an
                    // InheritedFromNodeId, links it to the kind whose code is
                    // DBNodeTablesCustomCols.TableKindCode. Each temp table is dropped first if
                    // present, so the script can run again in the same session.
                    costCenterDepTemp = $@"if object_id('tempdb..#dep') is not null drop table #dep
create table #dep (NodeId int primary key) 
insert #dep
select
	n.intNodeId
from tblKind k
	join (
		select
			n.intNodeId,
			ck.KindId
		from ClassKind ck
			join tblNode n on n.lintClassId=ck.ClassId

		union

		select
			nci.NodeId,
			nci.KindId
		from NodeColumnInheritance nci
        where nci.InheritedFromNodeId is not null
	) p on p.KindId=k.intKindId
	join tblNode n on n.intNodeId=p.intNodeId and n.IsRemoved=0 and n.IsDiscarded=0
	join tblClass c on c.intClassId=n.lintClassId and c.bComputer=1
	join NodeCust nc on nc.NodeId=p.intNodeId
where k.intKindCode={DBNodeTablesCustomCols.TableKindCode}
	and nc.CostCenter=@costCenter";
                }

                string organizationTemp = "";
                if (useOrganization)
                {
                    // #org holds live computer nodes that have @organizationNodeId as a parent in
                    // tblNodeParent. option (recompile) makes SQL Server plan this insert for the
                    // actual parameter value.
                    organizationTemp = @"if object_id('tempdb..#org') is not null drop table #org
create table #org (NodeId int primary key)

insert #org
select 
	n.intNodeId
from tblNode n
	join tblNodeParent np on np.lintParentNodeId=@organizationNodeId and np.lintNodeId=n.intNodeId
	join tblClass c on c.intClassId=n.lintClassId and c.bComputer=1
where n.IsRemoved=0 and n.IsDiscarded=0
option (recompile)";
                }

                // The wasted-device branch groups by product and licence item before joining the
                // item back. Each item's LicensesCount is therefore summed once, even when several
                // coverage rows match. The special-installation branch counts a tblLicTrans or
                // tblInstTrial row only while a current installation exists on a live computer.
                StringBuilder sb = new StringBuilder(2000);
                // The installations branch gives one row per current installation on a live
                // computer. InstNotLic is 1 when the coverage subquery, vInstTrial and vLicTrans
                // all fail to match, and Error also needs a product type other than NT_PC.
                // Coverage through a pack counts only when ProductPackId is null,
                // CoverPackPartsWithoutPackageInstalled is 1, or the pack is installed. Licence
                // example: a device licence of 10 with three items of count 1, two assigned, gives
                // 7 from the header part plus 3 total and 2 assigned from the items part, so Total
                // 10 and Stock 8.
                sb.AppendLine($@"{costCenterDepTemp}
{organizationTemp}

if object_id('tempdb..#plai') is not null drop table #plai
create table #plai (ProductId int unique, InstCnt int, LicPcAllCnt int, LicPcStockCnt int, InstNotLicCnt int, WastedLicCnt int,
    MultiFloat bit, MultiPc bit, Error bit, LicTransCnt int, LicTrialCnt int, LicUsrAllCnt int, LicUsrStockCnt int,
    TotalCoreCnt int, StockCoreCnt int, MultiUsr bit, IsSearch bit)

insert #plai
select 
    ProductId,
    sum(Inst) InstCnt,
    sum(LicPcAll) LicPcAllCnt,
    sum(LicPcStock) LicPcStockCnt,
    sum(InstNotLic) InstNotLicCnt,
    sum(WastedLic) WastedLicCnt,
    max(MultiFloat) MultiFloat,
    max(MultiPc) MultiPc,
    max(Error) Error,
    sum(LicTrans) LicTransCnt,
    sum(LicTrial) LicTrialCnt,
    sum(LicUsrAll) LicUsrAllCnt,
    sum(LicUsrStock) LicUsrStockCnt,
    sum(TotalCoreCnt) TotalCoreCnt,
    sum(StockCoreCnt) StockCoreCnt,
    max(MultiUsr) MultiUsr,
    max(IsSearch) IsSearch
from (
        -- installations
        select
            ih.lintProductId ProductId,
            1 Inst,
            0 LicPcAll,
            0 LicPcStock,
            case when isnull(coalesce(lpc.ProductId,it.lintProductId,lt.lintProductId),0)=0 then 1 else 0 end InstNotLic,
            0 WastedLic,
            case when p.lintProductTypeId!={(int)NodeType.NT_PC} and isnull(coalesce(lpc.ProductId,it.lintProductId,lt.lintProductId),0)=0 then 1 else 0 end Error,
            0 MultiFloat,
            0 MultiPc,
            0 LicTrans,
            0 LicTrial,
            0 LicUsrAll,
            0 LicUsrStock,
            0 TotalCoreCnt,
            0 StockCoreCnt,
            0 MultiUsr,
            0 IsSearch
        from tblInstHist ih
            join tblNode n on n.intNodeId=ih.lintComputerNodeId and n.IsRemoved=0 and n.IsDiscarded=0
            join tblClass cl on cl.intClassId=n.lintClassId and cl.bComputer=1
            {(useCostCenter ? "join #dep dep on dep.NodeId=ih.lintComputerNodeId" : "")}
            {(useOrganization ? "join #org org on org.NodeId=ih.lintComputerNodeId" : "")}
            join tblProduct p on p.intProductId=ih.lintProductId
            left join vInstTrial it on it.lintComputerNodeId=ih.lintComputerNodeId and it.lintProductId=ih.lintProductId
            left join vLicTrans lt on lt.NodeId=ih.lintComputerNodeId and lt.lintProductId=ih.lintProductId
            left join (
                --per device
                select
	                lhi.NodeId ComputerId,
	                lpc.ProductId
                from tblLicHist lh
	                join tblLicHistItem lhi on lhi.lintLicHistId=lh.intLicHistId and lhi.NodeId is not null
	                join LicProductCoverage lpc on lpc.LicHistId=lh.intLicHistId
                    left join tblInstHist pih on pih.lintProductId=lpc.ProductPackId and pih.lintComputerNodeId=lhi.NodeId and pih.Uninstalled is null
                where lh.IsValid=1
                    and lh.LicKindId!={(int)LicenceKind.User}
                    and (lpc.ProductPackId is null or lh.CoverPackPartsWithoutPackageInstalled=1 or pih.intInstHistId is not null)

                union

                --per user
                select
                    pc.intNodeId,
                    lpc.ProductId
                from tblLicHist lh
                    join LicProductCoverage lpc on lpc.LicHistId=lh.intLicHistId
                    join tblLicHistItem lhi on lhi.lintLicHistId=lh.intLicHistId
                    join tblNodeParent np on np.lintParentNodeId=lhi.NodeId
                    join tblNode pc on pc.intNodeId=np.lintNodeId
                    join tblClass c on c.intClassId=pc.lintClassId and c.bComputer=1
                    left join tblInstHist pih on pih.lintProductId=lpc.ProductPackId and pih.lintComputerNodeId=lhi.NodeId and pih.Uninstalled is null
                where lh.LicKindId={(int)LicenceKind.User}
                    and (lpc.ProductPackId is null or lh.CoverPackPartsWithoutPackageInstalled=1 or pih.intInstHistId is not null)
            ) lpc on lpc.ComputerId=ih.lintComputerNodeId and lpc.ProductId=ih.lintProductId
        where ih.Uninstalled is null
            {(useOverLicense ? "and ih.lintComputerNodeId<@overNodeId" : "")}

        union all

        -- licence Total a Stock DEV i USR
        select 
            t.lintProductId,
            0 Inst,
            sum(t.TotalDevCnt) TotalDevCnt,
            sum(t.TotalDevCnt)-sum(t.AssDevCnt) StockDevCnt,
            0 InstNotLic,
            0 WastedLic,
            0 Error,
            max(MultiFloat) MultiFloat,
            max(MultiDev) MultiPc,
            0 LicTrans,
            0 LicTrial,
            sum(t.TotalUsrCnt) LicUsrAll,
            sum(t.TotalUsrCnt)-sum(t.AssUsrCnt) LicUsrStock,
            sum(t.TotalCoreCnt) TotalCoreCnt,
            sum(t.TotalCoreCnt)-sum(t.AssCoreCnt) StockCoreCnt,
            max(MultiUsr) MultiUsr,
            0 IsSearch
        from (
            select
                lh.lintProductId,
                case when lh.LicTypeId={(int)LicenceType.Multi} then 1 else 0 end bolMulti,
                case when lh.LicKindId not in ({(int)LicenceKind.User},{(int)LicenceKind.Core}) then lh.LicenseCount-isnull(lhi.AllItmCnt,0) else 0 end TotalDevCnt,
                case when lh.LicKindId={(int)LicenceKind.User} then lh.LicenseCount-isnull(lhi.AllItmCnt,0) else 0 end TotalUsrCnt,
                case when lh.LicKindId={(int)LicenceKind.Core} then lh.LicenseCount-isnull(lhi.AllItmCnt,0) else 0 end TotalCoreCnt,
                0 AssDevCnt,
                0 AssUsrCnt,
                0 AssCoreCnt,
                case when lh.LicTypeId IN ({(int)LicenceType.Multi},{(int)LicenceType.Float}) then 1 else 0 end MultiFloat,
                case when lh.LicKindId not in ({(int)LicenceKind.User},{(int)LicenceKind.Core}) and lh.LicTypeId={(int)LicenceType.Multi} then 1 else 0 end MultiDev,
                case when lh.LicKindId={(int)LicenceKind.User} and lh.LicTypeId={(int)LicenceType.Multi} then 1 else 0 end MultiUsr
            from tblLicHist lh
                -- all items are substracted (are added in next union)
                left join (
                    select
                        lhi.lintLicHistId,
                        sum(LicensesCount) AllItmCnt
                    from tblLicHistItem lhi 

                    group by lhi.lintLicHistId
                ) lhi on lhi.lintLicHistId=lh.intLicHistId
            where lh.IsValid=1
                {organizationFilter}
                {(useCostCenter ? "and lh.txtDepartment=@costCenter" : "")}

            union all 

            -- items for specific cost centre or NULL cost centre
            select
                lh.lintProductId,
                case when lh.LicTypeId={(int)LicenceType.Multi} then 1 else 0 end bolMulti,
                case when lh.LicKindId not in ({(int)LicenceKind.User},{(int)LicenceKind.Core}) then count(*) else 0 end TotalDevCnt,
                case when lh.LicKindId={(int)LicenceKind.User} then count(*) else 0 end TotalUsrCnt,
                case when lh.LicKindId={(int)LicenceKind.Core} then sum(LicensesCount) else 0 end TotalCoreCnt,
                case when lh.LicKindId not in ({(int)LicenceKind.User},{(int)LicenceKind.Core}) then count(lhi.NodeId) else 0 end AssDevCnt,
                case when lh.LicKindId={(int)LicenceKind.User} then count(lhi.NodeId) + count(lhi.ExternalObjectId) else 0 end AssUsrCnt,
                case when lh.LicKindId={(int)LicenceKind.Core} then sum(lhi.LicensesCount) else 0 end AssCoreCnt,
                case when lh.LicTypeId IN ({(int)LicenceType.Multi},{(int)LicenceType.Float}) then 1 else 0 end MultiFloat,
                case when lh.LicKindId not in ({(int)LicenceKind.User},{(int)LicenceKind.Core}) and lh.LicTypeId={(int)LicenceType.Multi} then 1 else 0 end MultiDev,
                case when lh.LicKindId={(int)LicenceKind.User} and lh.LicTypeId={(int)LicenceType.Multi} then 1 else 0 end MultiUsr
            from tblLicHistItem lhi
                join tblLicHist lh on lh.intLicHistId=lhi.lintLicHistId
            where lh.IsValid=1
                {organizationFilter}
                {(useCostCenter ? "and lhi.txtDepartment=@costCenter" : "")}
                {(useOverLicense ? "and lhi.NodeId<@overNodeId" : "")}
            group by lh.lintProductId, lh.LicKindId, lh.LicTypeId
        ) t
        group by t.lintProductId

        union all

        -- wasted DEV
        select
            t.ProdId,
            0 Inst,
            0 LicAll,
            0 LicStock,
            0 InstNotLic,
            sum(lhi.LicensesCount),
            1 Error,
            0 MultiFloat,
            0 MultiPc,
            0 LicTrans,
            0 LicTrial,
            0 LicUsrAll,
            0 LicUsrStock,
            0 TotalCoreCnt,
            0 StockCoreCnt,
            0 MultiUsr,
            0 IsSearch
        from (
            select
                lh.lintProductId ProdId,
                lhi.intLicHistItemId
            from tblLicHist lh
                join tblLicHistItem lhi on lhi.lintLicHistId = lh.intLicHistId and (lhi.NodeId is not null or lhi.ExternalObjectId is not null)
                join LicProductCoverage lpc on lpc.LicHistId=lh.intLicHistId
                left join tblInstHist pih on pih.lintProductId=lpc.ProductPackId and pih.lintComputerNodeId=lhi.NodeId and pih.Uninstalled is null    --instalace baliku
                left join tblInstHist ih on ih.lintProductId=lpc.ProductId and ih.lintComputerNodeId=lhi.NodeId and ih.Uninstalled is null
                    and (lpc.ProductPackId is null or lh.CoverPackPartsWithoutPackageInstalled=1 or pih.intInstHistId is not null)
            where lh.IsValid=1
                and lh.LicKindId!={(int)LicenceKind.User}
                and lh.LicTypeId!={(int)LicenceType.Using}
                and lh.NoProductInstallation=0
                {organizationFilter}
                {(useCostCenter ? "and lhi.txtDepartment=@costCenter" : "")}
                {(useOverLicense ? "and lhi.NodeId<@overNodeId" : "")}
            group by lh.lintProductId, lhi.intLicHistItemId
            having max(ih.intInstHistId) is null
            ) t
            join tblLicHistItem lhi on lhi.intLicHistItemId=t.intLicHistItemId
        group by t.ProdId

        union all

        -- wasted USR
        select
            lh.lintProductId,
            0 Inst,
            0 LicPcAll,
            0 LicPcStock,
            0 InstNotLic,
            1 WastedLic,
            1 Error,
            0 MultiFloat,
            0 MultiPc,
            0 LicShared,
            0 LicSpec,
            0 LicUsrAll,
            0 LicUsrStock, 		
            0 TotalCoreCnt,
            0 StockCoreCnt,		
            0 MultiUsr,
            0 IsSearch
        from tblLicHist lh
            join tblLicHistItem lhi on lhi.lintLicHistId=lh.intLicHistId and (lhi.NodeId is not null or lhi.ExternalObjectId is not null)
            join LicProductCoverage lpc on lpc.LicHistId=lh.intLicHistId
            left join (
                select
                    np.lintParentNodeId,
                    pc.intNodeId
                from tblNodeParent np
                    join tblNode pc on pc.intNodeId=np.lintNodeId
                    join tblClass c on c.intClassId=pc.lintClassId and c.bComputer=1
            ) pcs on pcs.lintParentNodeId=lhi.NodeId
            left join tblInstHist pih on pih.lintProductId=lpc.ProductPackId and pih.lintComputerNodeId=pcs.intNodeId and pih.Uninstalled is null
            left join tblInstHist ih on ih.lintProductId=lpc.ProductId and ih.lintComputerNodeId=pcs.intNodeId and ih.Uninstalled is null
                and (lpc.ProductPackId is null or lh.CoverPackPartsWithoutPackageInstalled=1 or pih.intInstHistId is not null)
        where lh.LicKindId={(int)LicenceKind.User}
            and lh.NoProductInstallation=0
            and lh.IsValid=1
            {organizationFilter}
            {(useCostCenter ? "and lhi.txtDepartment=@costCenter" : "")}
            {(useOverLicense ? "and lhi.NodeId<@overNodeId" : "")}
        group by lh.intLicHistId, lh.lintProductId,lhi.intLicHistItemId,lh.lintProductId,lhi.NodeId
        having count(ih.intInstHistId)=0

        union all

        -- special instalation and shared license
        select
            ltt.lintProductId,
            0,
            0,
            0,
            0,
            0,
            0,
            0,
            0,
            ltt.LicTrans,
            ltt.LicTrial,
            0,
            0,
            0,
            0,
            0,
            0 IsSearch
        from (
                select lintProductId, NodeId, 1 LicTrans, 0 LicTrial from tblLicTrans
                union
                select lintProductId, lintComputerNodeId, 0, 1 from tblInstTrial
            ) ltt
            join tblInstHist ih on ih.lintComputerNodeId=ltt.NodeId and ih.lintProductId=ltt.lintProductId and ih.Uninstalled is null
            join tblNode n on n.intNodeId=ih.lintComputerNodeId and n.IsRemoved=0 and n.IsDiscarded=0
            join tblClass cl on cl.intClassId=n.lintClassId and cl.bComputer=1
            {(useCostCenter ? "join #dep dep on dep.NodeId=ih.lintComputerNodeId" : "")}
            {(useOrganization ? "join #org org on org.NodeId=ih.lintComputerNodeId" : "")}
        {(useOverLicense ? "where ih.lintComputerNodeId<@overNodeId" : "")}

        {swPerofilesQuery}

        {searchQuery}
    ) vsum
group by vsum.ProductId");
                // The data script comes first and the select from FormatQuery and the base
                // wrapping follows, so #plai exists before it is read.
                sb.AppendLine(_query);
                _query = sb.ToString();
            }
        }
    }
}
