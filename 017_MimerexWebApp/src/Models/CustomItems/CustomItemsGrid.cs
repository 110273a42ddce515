/*
 * Shows custom item definitions from the tColumn table in a sortable grid, and wraps one such grid
 * in a simple model. The constructor sets display options, declares the columns and then loads
 * saved state. GetInitialProfileValue builds the default saved layout: one view over every row
 * plus one view per table name, and some of those table views depend on activation flags. Select
 * callbacks go to the nested response class. Its query leaves out three tables and every row whose
 * Removed value is set. CustomViewParameters rewrites the Length cell for display.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Resources;
using System.Collections.Generic;
using System.Data;

namespace Mimerex.WebApp.Models.CustomItems
{
    [AccessAuthorize(Roles = "Administrator,SettingsManager")]
    public class CustomItemsGrid : WebGrid
    {
        
        /// <summary>
        /// The numbers here are the column ids used in the layout strings of GetInitialProfileValue
        /// and GetDefaultView, which refer to ids 1 through 10. Renumbering a member changes which
        /// column those saved layouts size, sort or filter.
        /// </summary>
        public enum ColumnIds
        {
            CheckBoxSelect = 0,
            sTitle = 1,
            Type = 2,
            Length = 3,
            Multiline = 4,
            bUseColumnValue = 5,
            Localize = 6,
            nOrder = 7,
            sColumn = 8,
            sTable = 9,
            Precision = 10, 
            IncludeInIntegrations = 11
        }

        /// <summary>
        /// The escaped backslash means the name holds a single backslash at run time.
        /// </summary>
        public const string PROFILE_NAME = "WebApp\\CustomItemsGrid";
        public override bool CountTotalItems => true;

        public CustomItemsGrid() : base(PROFILE_NAME)
        {
            AllowHighlight = true;
            AllowClickToUrl = true;
            // Columns are declared before LoadState runs, so the declared columns are already in
            // place when saved state is loaded.
            DeclareColumns();
            LoadState();
        }
        public CustomItemsGrid(Dictionary<string, string> additionalData): this() { }

        public override bool EmptyInitialSelect() => true;
        public override string GetInitialProfileValue()
        {
            // The first view has no filter and sorts ascending on column 1 (sTitle), which matches
            // DefaultSortExpression. Column 10 (Precision) is placed between columns 6 and 7.
            // Column 11 (IncludeInIntegrations) has no entry in any layout. The IsSdActivated flag
            // adds four table views and IsAmActivated adds three. When both flags are off, only
            // the unfiltered view and the User and Organization views remain.
            return $"#cpp:<State><GridCtrl TreeVisible=/q0/q TreeWidth=/q0,33/q AutoRefresh=/q0/q AutoRefreshPeriod=/q30/q FindFlags=/q1/q><Tree Tree=/qBasic tree/q TreeTemplateId=/q0/q Selected=/q1/q //>\r\n            " +
                $"<View View=/q{Localization.All}/q><Column Id=/q1/q ColumnId=/q1/q Visible=/q1/q Width=/q221/q SortOrder=/q1/q SortAsc=/q1/q //>" +
                    $"<Column Id=/q2/q ColumnId=/q2/q Visible=/q1/q Width=/q65/q //>" +
                    $"<Column Id=/q3/q ColumnId=/q3/q Visible=/q1/q Width=/q50/q //>" +
                    $"<Column Id=/q4/q ColumnId=/q4/q Visible=/q1/q Width=/q107/q //>" +
                    $"<Column Id=/q5/q ColumnId=/q5/q Visible=/q1/q Width=/q151/q //>" +
                    $"<Column Id=/q6/q ColumnId=/q6/q Visible=/q1/q Width=/q185/q //>" +
                    $"<Column Id=/q10/q ColumnId=/q10/q Visible=/q1/q Width=/q100/q //>" +
                    $"<Column Id=/q7/q ColumnId=/q7/q Visible=/q1/q Width=/q97/q //>" +
                    $"<Column Id=/q8/q ColumnId=/q8/q Visible=/q1/q Width=/q162/q //>" +
                    $"<Column Id=/q9/q ColumnId=/q9/q Visible=/q1/q Width=/q113/q //>" +
                $"<//View>\r\n            " +
                $"{GetDefaultView(Localization.User, "tPersonCust")}\r\n            " +
                $"{GetDefaultView(Localization.Organization, "tAccountCust")}\r\n            \r\n            " +
                $"{(ActivationHelper.IsSdActivated ? $"{GetDefaultView(Localization.Request, "tHdTicketCust")}\r\n            " +
                $"{GetDefaultView(Localization.Service, "tHdSectionCust")}\r\n            " +
                $"{GetDefaultView(Localization.SLA, "tSlaCust")}\r\n            " +
                $"{GetDefaultView(Localization.Status, "TicketStateCust")}" : string.Empty)}\r\n            \r\n            " +
                $"{(ActivationHelper.IsAmActivated ? $"{GetDefaultView(Localization.License, "LicHistCust")}\r\n            " +
                $"{GetDefaultView(Localization.Product, "ProductCust")}\r\n            " +
                $"{GetDefaultView(Localization.ObjectRelation, "NodeRelationCust")}\r\n            " : string.Empty)}" +
            $"<//GridCtrl><//State>;";
        }

        /// <summary>
        /// Builds the same column layout as the unfiltered view, with slightly different widths.
        /// The tableFilter value is set as the value filter of column 9, which is sTable in
        /// ColumnIds, so each named view is tied to one table name. For example,
        /// GetDefaultView(Localization.User, "tPersonCust") puts "tPersonCust" in column 9's Filter
        /// attribute. This method is static and reads no instance state.
        /// </summary>
        static string GetDefaultView(string name, string tableFilter)
        {
            return
            $"<View View=/q{name}/q Filter=/q1/q>" +
                $"<Column Id=/q1/q ColumnId=/q1/q Visible=/q1/q Width=/q221/q SortOrder=/q1/q SortAsc=/q1/q //>" +
                    $"<Column Id=/q2/q ColumnId=/q2/q Visible=/q1/q Width=/q65/q //>" +
                    $"<Column Id=/q3/q ColumnId=/q3/q Visible=/q1/q Width=/q55/q //>" +
                    $"<Column Id=/q4/q ColumnId=/q4/q Visible=/q1/q Width=/q104/q //>" +
                    $"<Column Id=/q5/q ColumnId=/q5/q Visible=/q1/q Width=/q151/q //>" +
                    $"<Column Id=/q6/q ColumnId=/q6/q Visible=/q1/q Width=/q184/q //>" +
                    $"<Column Id=/q10/q ColumnId=/q10/q Visible=/q1/q Width=/q100/q //>" +
                    $"<Column Id=/q7/q ColumnId=/q7/q Visible=/q1/q Width=/q97/q //>" +
                    $"<Column Id=/q8/q ColumnId=/q8/q Visible=/q1/q Width=/q162/q //>" +
                    $"<Column Id=/q9/q ColumnId=/q9/q Visible=/q1/q Width=/q113/q Filter=/q&quot/;{tableFilter}&quot/;/q ValuesFilter=/q1/q //>" +
                $"<//View>";
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            // A null model picks the constructor that takes only the grid. Otherwise the model is
            // passed on to the base response.
            if (model == null)
            {
                return new CustomItemsSelectResponse(this);
            }

            return new CustomItemsSelectResponse(model, this);
        }
        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            // Only the Length column is handled here; every other column goes to the base
            // implementation.
            if (dbColumn == "Length")
            {
                string value = "";
                // A null length leaves the value empty. The cast needs the value to be a boxed
                // int, which comes from MaxLength in the query. A negative length shows as "max",
                // so -1 becomes "max" and 50 becomes "50".
                if (rowData["Length"] != null)
                    value = (int)rowData["Length"] >= 0 ? rowData["Length"].ToString() : "max";
                return new Dictionary<string, object>() {
                    { "value", value }
                };
            }
            return base.CustomViewParameters(dbColumn, rowData);
        }
        public override void DeclareColumns()
        {
            AddCheckboxColumn(ColumnIds.CheckBoxSelect, EGridListHeaderDataFlag.gccfNoFilter | EGridListHeaderDataFlag.gccfAlignCenter | EGridListHeaderDataFlag.gccfPermanentCheckbox);
            AddDbColumn(Localization.CustomItem, ColumnIds.sTitle, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Type, ColumnIds.Type, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            // The column is declared NVarChar with a string cell view because its display value
            // can be the text "max" instead of a number.
            AddDbColumn(Localization.Length, ColumnIds.Length, SqlDbType.NVarChar, viewName: "~/Views/Shared/Grid/Cells/StringCell.cshtml", flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            // The order of these declarations differs from the layout order. For example,
            // IncludeInIntegrations is declared here between Length and Multiline.
            AddDbColumn(Localization.IncludeInIntegrations, ColumnIds.IncludeInIntegrations, SqlDbType.Bit, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.MultilineText, ColumnIds.Multiline, SqlDbType.Bit, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.UseColumnValues, ColumnIds.bUseColumnValue, SqlDbType.Bit, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.AllowTranslationOfColumnValues, ColumnIds.Localize, SqlDbType.Bit, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Order2, ColumnIds.nOrder, SqlDbType.Int, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Column, ColumnIds.sColumn, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Table, ColumnIds.sTable, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.DecimalPlaces, ColumnIds.Precision, SqlDbType.Int, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            // iColumnId is returned by the query but has no ColumnIds member. It is added as a
            // separate data column.
            AddDataColumn("iColumnId", true, null, false);
        }
        public override string DefaultSortExpression()
        {
            return "sTitle ASC";
        }

        public class CustomItemsSelectResponse : SelectCallbackResponse
        {
            public CustomItemsSelectResponse(CustomItemsGrid grid) : base(grid)
            {
            }

            public CustomItemsSelectResponse(CallbackModel model, CustomItemsGrid grid) : base(model, grid)
            {
            }

            protected override void FormatQuery()
            {
                // The selected names match the ColumnIds member names. MaxLength is aliased to
                // Length, which is the key CustomViewParameters reads. Precision is bracketed in
                // the SQL. Rows from tHdTicket, tblLicHist and tblLicHistItem are left out, and so
                // is any row whose Removed is not NULL.
                _query = @"
SELECT iColumnId, sTable, sColumn, sTitle, Multiline, Type, MaxLength as Length,
	bUseColumnValue, nOrder, Localize, [Precision], IncludeInIntegrations
FROM tColumn
WHERE (sTable NOT IN ('tHdTicket', 'tblLicHist', 'tblLicHistItem')) AND (Removed IS NULL)
                ";
            }
        }
    }

    public class CustomItemsModel
    {
        public CustomItemsGrid Grid { get; set; }
        public CustomItemsModel()
        {
            // The grid is created right away, so building this model also runs DeclareColumns and
            // LoadState.
            Grid = new CustomItemsGrid();
        }
    }
}
