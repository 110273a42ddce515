/*
 * Lists data queries in an admin grid with a checkbox, a computed State column, name, description
 * and hidden flag. The nested select response builds SQL that derives State from IsEnabled and
 * ErrorMessage, using localized text. The grid then reads those same two hidden data columns for
 * each row to choose the row CSS class and the state icons. Rows sort by name by default, and the
 * grid asks for a total item count.
 */
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using System;
using System.Collections.Generic;
using System.Data;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.Admin.DataQueries;

public class DataQueriesGrid : WebGrid
{
    public const string PROFILE_NAME = "Admin\\DataQueriesGrid";

    public enum ColumnIds { cCheckBoxSelect = 0, IsEnabled = 1, Name, Description, HideInMenus }

    public override bool CountTotalItems { get { return true; } }

    public DataQueriesGrid() : base(PROFILE_NAME)
    {
        AllowHighlight = true;
        DeclareColumns();
        LoadState();
    }

    /// <summary>
    /// The dictionary is ignored, so this builds exactly the same grid as the parameterless
    /// constructor.
    /// </summary>
    public DataQueriesGrid(Dictionary<string, string> additionalData) : this() { }

    public override bool EmptyInitialSelect()
    {
        return true;
    }

    public override string GetInitialProfileValue()
    {
        return Resources.Localization.Admin_DataQueries_StateString;
    }

    /// <summary>
    /// A null model gives a response built from the grid alone. Otherwise the model is passed
    /// through as well.
    /// </summary>
    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
    {
        if (model == null)
        {
            return new DataQueriesSelectResponse(this);
        }
        return new DataQueriesSelectResponse(model, this);
    }

    /// <summary>
    /// Disabled rows get the class with a trailing space, and enabled rows get an empty string. The
    /// cast requires the IsEnabled data column to be present and boolean in every row.
    /// </summary>
    public override string RowClass(IDictionary<string, object> rowData)
    {
        var rowClass = "";
        if ((bool)rowData["IsEnabled"] == false)
        {
            rowClass += "grid-ticket-closed ";
        }

        return rowClass;
    }

    /// <summary>
    /// Only the State cell gets custom parameters; any other column falls back to the base. An
    /// error message wins over the disabled flag. A disabled row with an error shows only the
    /// warning icon carrying the message. A disabled row without an error shows the prohibited
    /// icon. An enabled row without an error gets no icon and showText false.
    /// </summary>
    public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
    {
        if (dbColumn == "State")
        {
            var parameters = new Dictionary<string, object>();
            var isEnabled = (bool)rowData["IsEnabled"];
            var errorMessage = !string.IsNullOrEmpty((string)rowData["ErrorMessage"]);
            // Each tuple holds the icon name, the CSS class and the text shown with that icon.
            var icons = new List<Tuple<string, string, string>>();
            if (errorMessage)
            {
                icons.Add(new Tuple<string, string, string>("warning_20_regular", "fabric-icon__red", (string)rowData["ErrorMessage"]));
            }
            else
            {
                if (!isEnabled)
                {
                    icons.Add(new Tuple<string, string, string>("prohibited_20_regular", "fabric-icon__red", Resources.Localization.Disabled));
                }
            }

            parameters.Add("showText", !isEnabled || errorMessage);
            parameters.Add("icons", icons);

            return parameters;
        }

        return base.CustomViewParameters(dbColumn, rowData);
    }

    public override void DeclareColumns()
    {
        var columnDefinition = AddColumn("", "", System.Data.SqlDbType.NVarChar,
            "~/Views/Shared/Grid/Cells/CheckboxCell.cshtml",
            flags: ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter | ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox);

        // Index sets the column's position. The columns here get 0 to 4 in the order they are
        // added.
        columnDefinition.Index = 0;
        // State has no table column of its own. It is the CASE alias computed in FormatQuery.
        columnDefinition = AddColumn(Resources.Localization.State, "State", System.Data.SqlDbType.NVarChar,
            "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml",
                flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
        columnDefinition.Index = 1;
        columnDefinition = AddColumn(Resources.Localization.Name, "Name", System.Data.SqlDbType.NVarChar,
                flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
        columnDefinition.Index = 2;

        columnDefinition = AddColumn(Resources.Localization.Description, "Description", System.Data.SqlDbType.NVarChar,
                flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
        columnDefinition.Index = 3;
        columnDefinition = AddColumn(Resources.Localization.AccountHidden, "Hidden", SqlDbType.Bit,
                flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
        columnDefinition.Index = 4;

        // These hidden columns fill rowData. RowClass and CustomViewParameters cast IsEnabled and
        // ErrorMessage from it, so both must stay declared here.
        AddDataColumn("id", true);
        AddDataColumn("ErrorMessage");
        AddDataColumn("IsEnabled");
    }

    public override string DefaultSortExpression()
    {
        // Builds "[Name] ASC" from the enum member name.
        return $"[{ColumnIds.Name}] ASC";
    }

    public class DataQueriesSelectResponse : SelectCallbackResponse
    {
        public DataQueriesSelectResponse(DataQueriesGrid grid) : base(grid) { }

        public DataQueriesSelectResponse(CallbackModel model, DataQueriesGrid grid)
            : base(model, grid) { }

        /// <summary>
        /// State follows a CASE. An enabled row with no error message gets the Enabled text, a
        /// disabled row with no error gets Disabled, and any row with an error message gets Error.
        /// Each localized text has its single quotes doubled before going inside the SQL literal,
        /// so a text like O'K becomes 'O''K'.
        /// </summary>
        protected override void FormatQuery()
        {
            _query = $@"
SELECT *,
        case when IsEnabled = 1 and ErrorMessage is null then '{Localization.Enabled?.Replace("'", "''")}'
		when IsEnabled = 0 and ErrorMessage is null then '{Localization.Disabled?.Replace("'", "''")}'
		else '{Localization.Error?.Replace("'", "''")}'
	end as [State]
FROM DataQuery
";
        }
    }
}
