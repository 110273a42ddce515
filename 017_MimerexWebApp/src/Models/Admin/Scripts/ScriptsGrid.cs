/*
 * Lists the scripts of one application in an admin grid that only the named roles can reach. AppId
 * comes from a constructor argument or from the "AppId" entry of additionalData. The initial
 * select writes it back under that same key, and the select query filters on it as a bound
 * parameter. The hidden IsCompilable and Warning columns drive the State cell.
 * CustomViewParameters turns them into an error or warning icon, and the SQL gives the matching
 * sort text with the same precedence.
 */
using System.CodeDom.Compiler;
using System.Data;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Infrastructure.Attributes;

namespace Mimerex.WebApp.Models.Admin.Scripts
{
    [AccessAuthorize(Roles = "CustomApplicationsManager, Administrator")]
    public class ScriptsGrid : WebGrid
    {
        /// <summary>
        /// The same profile name goes to the base class from every constructor.
        /// </summary>
        public const string PROFILE_NAME = "Admin\\CustomScriptsList";

        public int AppId { get; set; }

        /// <summary>
        /// The State check in CustomViewParameters compares against the string "State", so it
        /// relies on this member's name.
        /// </summary>
        public enum ColumnIds
        {
            id,
            AppId,
            Name,
            IsCompilable,
            LastChanged,
            IsLibCode,
            State
        }

        public ScriptsGrid() : base(PROFILE_NAME)
        {
            AllowHighlight = true;
            DeclareColumns();
            LoadState();
        }

        public ScriptsGrid(int appId) : base(PROFILE_NAME)
        {
            // AppId is set before LoadState runs, matching the order in the other constructors.
            AppId = appId;
            AllowHighlight = true;
            DeclareColumns();
            LoadState();
        }

        public ScriptsGrid(Dictionary<string, string> additionalData) : base(PROFILE_NAME)
        {
            AllowHighlight = true;

            // If the key is missing, AppId stays 0. If the value is not an integer, int.Parse
            // throws a FormatException.
            if (additionalData.ContainsKey("AppId"))
            {
                //this is case of initial load state with parameter from app details 
                AppId = int.Parse(additionalData["AppId"]);
            }

            DeclareColumns();
            LoadState();
        }

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string GetInitialProfileValue()
        {
            return Localization.Admin_Scripts_StateString;
        }

        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            // AppId is sent as a string under the same "AppId" key that the dictionary constructor
            // reads.
            response.AdditionalParameters["AppId"] = AppId.ToString();
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model == null)
            {
                return new ScriptsSelectResponse(this);
            }
            else
            {
                return new ScriptsSelectResponse(model, this);
            }
        }

        public override void DeclareColumns()
        {
            // State uses the icon cell view. The columns added below are data-only and feed the
            // row logic.
            AddDbColumn(Localization.State, ColumnIds.State, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Name, ColumnIds.Name, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.DateOfChange, ColumnIds.LastChanged, SqlDbType.DateTime, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.CodeLibrary, ColumnIds.IsLibCode, SqlDbType.Bit, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDataColumn("id", true);
            AddDataColumn("AppId");
            // IsCompilable and Warning have to be declared here because CustomViewParameters reads
            // both from rowData.
            AddDataColumn("IsCompilable");
            AddDataColumn("Warning");
        }

        public override string DefaultSortExpression()
        {
            return "[Name] ASC";
        }

        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            if (dbColumn == "State")
            {
                var dict = new Dictionary<string, object>();
                var iconsData = new List<Tuple<string, string, string>>();

                var isCompilable = Convert.ToBoolean(rowData["IsCompilable"]);
                var hasWarning = Convert.ToBoolean(rowData["Warning"]);

                // A failed compile takes precedence over a warning, so a row with IsCompilable=0
                // and Warning=1 shows only the red icon. A row that compiles with Warning=1 shows
                // the yellow icon. When both are fine there are no icons and showText is false.
                if (!isCompilable)
                {
                    iconsData.Add(new Tuple<string, string, string>("dismiss_circle_20_filled", "icon-red", Localization.ScriptCouldntBeCompiled));
                }
                else if (hasWarning)
                {
                    iconsData.Add(new Tuple<string, string, string>("warning_20_filled", "icon-darkYellow", Localization.SomeScriptsHaveWarning));
                }

                dict.Add("showText", !isCompilable || hasWarning);
                dict.Add("icons", iconsData);

                return dict;
            }
            else
            {
                return base.CustomViewParameters(dbColumn, rowData);
            }
        }

        public class ScriptsSelectResponse : SelectCallbackResponse
        {
            public ScriptsSelectResponse(ScriptsGrid grid) : base(grid)
            {
            }

            public ScriptsSelectResponse(CallbackModel model, ScriptsGrid grid) : base(model, grid)
            {
            }

            protected override void FormatQuery()
            {
                // S.* brings in IsCompilable, Warning and AppId for the data columns. The CASE
                // sets State text in the same order as the icons, and a clean row gets a single
                // space so sorting by State groups the rows.
                _query = $@"
select 
S.*,
case
when S.IsCompilable = 0 then '{Localization.ScriptCouldntBeCompiled}'
when S.Warning = 1 then '{Localization.SomeScriptsHaveWarning}'
else  ' '
end State
from Apps.Script S
where AppId = @appId
";
                // The grid's AppId is bound to @appId at query time, not written into the SQL
                // text.
                _whereParameters.Add("appId", ((ScriptsGrid)_grid).AppId);
            }
        }
    }
}
