/*
 * Lists custom applications in an admin grid and carries the model for one application.
 * ApplicationsSelectResponse builds a query that rolls each app's scripts up into compile, warning
 * and certification flags and turns them into localized State and Type text. ApplicationsGrid
 * shows those as columns and declares the raw flags as data columns. CustomViewParameters then
 * uses those flags to pick the Fabric icons for the State and Type cells. AppModel answers the
 * certified and warning questions for an app whose scripts are already loaded.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.Admin.Applications
{
    [AccessAuthorize(Roles = "CustomApplicationsManager, Administrator")]
    public class ApplicationsGrid : WebGrid
    {
        public enum ColumnIds
        {
            id,
            Name,
            Description,
            IsEnabled,
            IsCompilable,
            State,
            Type,
            Version,
            UniqueId,
        }

        public const string PROFILE_NAME = "Admin\\CustomApplicationsList";
        public override bool CountTotalItems => true;

        public ApplicationsGrid() : base(PROFILE_NAME)
        {
            AllowHighlight = true;
            DeclareColumns();
            LoadState();
        }

        /// <summary>
        /// Repeats the setup of the parameterless constructor without chaining to it, so a change
        /// to one must be copied to the other.
        /// </summary>
        public ApplicationsGrid(Dictionary<string, string> additionalData) : base(PROFILE_NAME)
        {
            AllowHighlight = true;

            DeclareColumns();
            LoadState();
        }

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string GetInitialProfileValue()
        {
            return Localization.Admin_Applications_StateString;
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model != null)
                return new ApplicationsSelectResponse(model, this);
            else
                return new ApplicationsSelectResponse(this);
        }

        /// <summary>
        /// State and Type share the icon cell view, which gets its icons and showText from
        /// CustomViewParameters. The flags added as data columns at the end are read there from
        /// rowData.
        /// </summary>
        public override void DeclareColumns()
        {
            AddDbColumn(Localization.State, ColumnIds.State, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Type, ColumnIds.Type, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Name, ColumnIds.Name, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Description, ColumnIds.Description, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Version, ColumnIds.Version, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.UniqueId, ColumnIds.UniqueId, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            AddDataColumn("id", true);
            AddDataColumn("IsEnabled");
            AddDataColumn("IsCompilable");
            AddDataColumn("Warning");
            AddDataColumn("IsCertified");
        }

        public override string DefaultSortExpression()
        {
            return "[Name] ASC";
        }

        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            switch (dbColumn)
            {
                case nameof(ColumnIds.State):
                    {
                        var res = new Dictionary<string, object>();
                        var icons = new List<System.Tuple<string, string, string>>();
                        // IsEnabled is cast straight to bool. IsCompilable and Warning go through
                        // Convert.ToBoolean because the query returns them as tinyint.
                        var isEnable = (bool)rowData["IsEnabled"];
                        var isCompilable = System.Convert.ToBoolean(rowData["IsCompilable"]);
                        var warning = System.Convert.ToBoolean(rowData["Warning"]);

                        // Precedence matches the State CASE in the query: disabled wins, then
                        // failed compilation, then warnings. An enabled app with neither problem
                        // gets no icon. For example, an app that is enabled and compilable but has
                        // a warning gets only the dark yellow warning icon.
                        if (!isEnable)
                        {
                            icons.Add(new System.Tuple<string, string, string>("prohibited_20_regular", "icon-red", Localization.ApplicationIsDisabled));
                        }
                        else
                        {
                            if (!isCompilable)
                            {
                                icons.Add(new System.Tuple<string, string, string>("dismiss_circle_20_filled", "icon-red", Localization.SomeScriptsCantBeCompiled));
                            }
                            else if (warning)
                            {
                                icons.Add(new System.Tuple<string, string, string>("warning_20_filled", "icon-darkYellow", Localization.ApplicationHasWarnings));
                            }
                        }

                        // True exactly when one of the branches above added an icon, so a healthy
                        // app shows no state text.
                        res.Add("showText", !isEnable || !isCompilable || warning);
                        res.Add("icons", icons);

                        return res;
                    }
                case nameof(ColumnIds.Type):
                    {
                        var res = new Dictionary<string, object>();
                        var icons = new List<System.Tuple<string, string, string>>();
                        // The query casts IsCertified to bit, so the direct cast to bool holds.
                        // Every row gets exactly one icon here, and its text is always shown.
                        var isCertified = (bool)rowData["IsCertified"];

                        if (isCertified)
                        {
                            icons.Add(new System.Tuple<string, string, string>("shield_task_20_regular", "fabric-icon__green", Localization.Certified));
                        }
                        else
                        {
                            icons.Add(new System.Tuple<string, string, string>("hexagon_20_regular", string.Empty, Localization.Custom));
                        }

                        res.Add("showText", true);
                        res.Add("icons", icons);

                        return res;
                    }
                default:
                    return base.CustomViewParameters(dbColumn, rowData);
            }
        }

        public class ApplicationsSelectResponse : SelectCallbackResponse
        {
            public ApplicationsSelectResponse(ApplicationsGrid grid) : base(grid)
            {
            }

            public ApplicationsSelectResponse(CallbackModel model, ApplicationsGrid grid) : base(model, grid)
            {
            }

            /// <summary>
            /// Doubles single quotes so localized text can sit inside a quoted SQL literal; for
            /// example, Can't becomes Can''t. A null value stays null and interpolates as an empty
            /// string.
            /// </summary>
            private static string SqlText(string value)
            {
                return value?.Replace("'", "''");
            }

            protected override void FormatQuery()
            {
                // Subquery B groups each app with its scripts. For an app without scripts, the
                // left join leaves the script columns null, and ISNULL turns the aggregates into
                // compilable 1, warning 0 and certified 0. With scripts, a single IsCompilable of
                // 0 makes the app 0, and a single Warning of 1 makes it 1. Any Codesign with a
                // length above zero makes IsCertified 1 through the cast to bit.
                _query = $@"
select 
A2.id,
A2.Description,
A2.Name,
A2.IsEnabled,
B.IsCompilable,
case
when A2.IsEnabled = 1 and B.IsCompilable = 1 and B.Warning = 0 then '{SqlText(Localization.Enabled)}'
when A2.IsEnabled = 1 and B.IsCompilable = 0 then '{SqlText(Localization.SomeScriptsCantBeCompiled)}'
when A2.IsEnabled = 1 and B.Warning = 1 then '{SqlText(Localization.ApplicationHasWarnings)}'
else '{SqlText(Localization.ApplicationIsDisabled)}'
end State,
[Type] = case
when B.IsCertified = 0 then '{SqlText(Localization.Custom)}'
else '{SqlText(Localization.Certified)}'
end,
B.IsCertified,
B.Warning,
UniqueId, 
Version
from Apps.App A2 
left join 
(select A.id, ISNUll(min(cast(S.IsCompilable as tinyint)),1) IsCompilable,
cast(ISNULL(max(ISNULL(LEN(S.Codesign), 0)), 0) as bit) IsCertified,
ISNUll(max(cast(S.Warning as tinyint)),0) Warning
from Apps.App A 
left join Apps.Script S on A.id = S.AppId
group by A.id) B on A2.id = B.id
";
            }
        }
    }
    /// <summary>
    /// Database App entity extended with its scripts. Scripts must be assigned before the check
    /// methods run, because Any throws on a null source.
    /// </summary>
    public class AppModel : Mimerex.API.Common.Model.Database.App
    {
        public IEnumerable<Mimerex.API.Common.Model.Database.Script> Scripts { get; set; }

        public AppModel() : base()
        {
        }

        /// <summary>
        /// True when at least one script carries a non-empty Codesign, and false for an empty
        /// script list. This is the in-memory counterpart of the IsCertified flag in the grid
        /// query.
        /// </summary>
        public bool IsCertified()
        {
            return Scripts.Any(script => !string.IsNullOrEmpty(script.Codesign));
        }

        public bool HasAnyWarning()
        {
            return Scripts.Any(script => script.Warning);
        }

    }
}
