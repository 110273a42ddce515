/*
 * Lists object rules in an admin grid, optionally scoped to one node by a positive NodeId. Each
 * constructor sets NodeId before calling DeclareColumns, because the Name column's cell template
 * depends on it, and then calls LoadState. The nested select response builds the SQL in two steps.
 * FormatQuerySelect writes the SELECT and FROM, and FormatQueryWhere appends the filters and binds
 * @nodeId and @modules. NodeId goes to the client through OnInitialSelect, and the dictionary
 * constructor reads it back, so the scoped view survives callbacks.
 */
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Resources;
using Dapper;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Mimerex.WebApp.Models.Admin.ObjectRules
{
    [AccessAuthorize(Roles = "Administrator, AssetAdministrator, SettingsManager")]
    public class ObjectRulesGrid : WebGrid
    {
        public const string PROFILE_NAME = "Admin\\ObjectRulesGrid";

        /// <summary>
        /// CustomViewParameters compares incoming column names with these members' ToString()
        /// values, so a renamed member must still match the name the grid reports for that column.
        /// </summary>
        public enum ColumnIds
        {
            CheckBoxSelect,
            Order,
            Name,
            Status,
            Source,
            ObjectsToMove,
            Destination,
            Condition,
            Description,
            Type,
            IsCertified
        }

        public override bool CountTotalItems { get { return true; } }
        public int NodeId { get; set; }

        public ObjectRulesGrid() : base(PROFILE_NAME)
        {
            AllowHighlight = true;
            DeclareColumns();
            this.LoadState();
        }

        /// <summary>
        /// NodeId is assigned before DeclareColumns, which reads it to choose the Name cell
        /// template.
        /// </summary>
        public ObjectRulesGrid(int templateId = 0) : base(PROFILE_NAME)
        {
            NodeId = templateId;
            AllowHighlight = true;
            DeclareColumns();
            this.LoadState();
        }

        /// <summary>
        /// Lets a derived grid store its state under its own profile name while keeping this column
        /// and query setup.
        /// </summary>
        public ObjectRulesGrid(string profileName, int templateId = 0) : base(profileName)
        {
            NodeId = templateId;
            AllowHighlight = true;
            DeclareColumns();
            this.LoadState();
        }

        /// <summary>
        /// A missing "NodeId" key gives 0, and a non-numeric value makes int.Parse throw
        /// FormatException.
        /// </summary>
        public ObjectRulesGrid(Dictionary<string, string> additionalData) : this(additionalData.ContainsKey("NodeId") ? int.Parse(additionalData["NodeId"]) : 0)
        {
        }

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string GetInitialProfileValue()
        {
            return Localization.Admin_ObjectRules_StateString;
        }

        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            // Stored as text under the same "NodeId" key that the dictionary constructor parses,
            // for example "42" becomes 42.
            response.AdditionalParameters["NodeId"] = NodeId.ToString();
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            // A null model means there is no callback payload, so the grid-only response
            // constructor is used.
            return model == null ? new ObjectRulesSelectResponse(this) : new ObjectRulesSelectResponse(model, this);
        }

        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            // Cases: error set gives a red error icon and showText is !status; disabled without
            // error gives the prohibited icon and shows text; enabled without error gives no icon
            // and hides text.
            if (dbColumn == ColumnIds.Status.ToString())
            {
                Dictionary<string, object> result = new Dictionary<string, object>();

                List<System.Tuple<string, string, string>> iconsMap = new List<System.Tuple<string, string, string>>();
                // Status holds obr.IsEnabled, so the cast expects a bool in the row data.
                bool status = (bool)rowData[ColumnIds.Status.ToString()];
                object error = rowData["Error"];

                if (error != null)
                {
                    iconsMap.Add(new System.Tuple<string, string, string>("dismiss_circle_20_filled", "fabric-icon__red", Localization.Error));
                }
                else if (!status)
                {
                    iconsMap.Add(new System.Tuple<string, string, string>("prohibited_20_regular", "fabric-icon__red", Localization.Disabled));
                }

                result.Add("showText", !status);
                result.Add("icons", iconsMap);
                return result;
            }
            else if (NodeId > 0 && dbColumn == ColumnIds.Name.ToString())
            {
                return new Dictionary<string, object>() {
                    { "text", rowData["Name"] },
                    { "openNewTab", true },
                    { "url",  UrlHelper.DefaultAction("Index", "ObjectRule", new { Id = (int)rowData["RuleId"] })}
                };
            }
            else if (dbColumn == ColumnIds.Type.ToString())
            {
                Dictionary<string, object> result = new Dictionary<string, object>();

                List<System.Tuple<string, string, string>> iconsMap = new List<System.Tuple<string, string, string>>();
                // IsCertified is a bit computed in the query from MimerexModuleId, while the
                // visible text is the Type column's localized label.
                if ((bool)rowData["IsCertified"])
                {
                    iconsMap.Add(new System.Tuple<string, string, string>("shield_task_20_regular", "fabric-icon__green", Localization.Certified));
                }
                else
                {
                    iconsMap.Add(new System.Tuple<string, string, string>("hexagon_20_regular", string.Empty, Localization.CustomRule));
                }

                result.Add("showText", true);
                result.Add("icons", iconsMap);
                return result;
            }

            return base.CustomViewParameters(dbColumn, rowData);
        }

        public override void DeclareColumns()
        {
            AddCheckboxColumn(ColumnIds.CheckBoxSelect, EGridListHeaderDataFlag.gccfNoFilter | EGridListHeaderDataFlag.gccfAlignCenter | EGridListHeaderDataFlag.gccfPermanentCheckbox);

            // Must agree with the Name branch of CustomViewParameters, which supplies link
            // parameters under the same condition.
            if (NodeId > 0)
            {
                AddDbColumn(Localization.Name, ColumnIds.Name, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/LinkCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            }
            else
            {
                AddDbColumn(Localization.Name, ColumnIds.Name, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            }

            AddDbColumn(Localization.Order2, ColumnIds.Order, SqlDbType.Int, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Status, ColumnIds.Status, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.From, ColumnIds.Source, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.MoveObjects, ColumnIds.ObjectsToMove, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.To, ColumnIds.Destination, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Condition, ColumnIds.Condition, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Description, ColumnIds.Description, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Type, ColumnIds.Type, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            // Hidden per-row values read by CustomViewParameters (RuleId, Error, IsCertified) or
            // returned for other consumers (IsMaxOrder, NodeId).
            AddDataColumn("RuleId", true);
            AddDataColumn("IsMaxOrder");
            AddDataColumn("NodeId");
            AddDataColumn("Error");
            AddDataColumn("IsCertified");
        }

        public override string DefaultSortExpression()
        {
            // Status is the IsEnabled bit, so descending order lists enabled rules first.
            return "[Status] DESC";
        }

        public class ObjectRulesSelectResponse : SelectCallbackResponse
        {
            /// <summary>
            /// Resolved from the DI container when the response is built, and used only by
            /// FormatQueryWhere.
            /// </summary>
            private readonly IMimerexModuleService mimerexModuleService = DIContainerAccessor.Get<IMimerexModuleService>();

            public ObjectRulesSelectResponse(ObjectRulesGrid grid) : base(grid)
            {
            }

            public ObjectRulesSelectResponse(CallbackModel model, ObjectRulesGrid grid) : base(model, grid)
            {
            }

            /// <summary>
            /// Doubles single quotes so localized labels stay valid inside SQL string literals, for
            /// example "it's" becomes "it''s". A null label stays null and interpolates as empty
            /// text.
            /// </summary>
            private static string SqlText(string value)
            {
                return value?.Replace("'", "''");
            }

            protected override void FormatQuery()
            {
                // Order matters: FormatQuerySelect replaces _query, and FormatQueryWhere appends
                // to it.
                FormatQuerySelect();
                FormatQueryWhere();
            }

            protected void FormatQuerySelect()
            {
                // Source is the "Anywhere" label when any mapping has FromAllObjects, otherwise
                // the comma-joined names of source objects, otherwise the names of source types,
                // otherwise NULL. STRING_AGG skips the NULL names that the left joins produce.
                // IsMaxOrder compares against MAX([Order]) over the whole ObjectRule table,
                // removed rows included.
                _query = $@"
SELECT
    @nodeId AS NodeId,
    obr.id AS RuleId,
    obr.Name, 
    obr.[Order], 
    obr.Description, 
    obr.Condition,
    obr.IsEnabled AS Status,
    obr.Error,
    Type = case when obr.MimerexModuleId is not null then '{SqlText(Localization.Certified)}' else '{SqlText(Localization.CustomRule)}' end,
    IsCertified = cast(case when obr.MimerexModuleId is not null then 1 else 0 end as bit),
    CASE 
        WHEN obr.ToObjectTypeId IS NOT NULL THEN (select txtText from tblDict where lintClassId = obr.ToObjectTypeId)
        ELSE (select txtName from tblNode where intNodeId = obr.ToObjectId)
    END AS [Destination],

    CASE
        WHEN EXISTS(select 1 from ObjectRuleMapping obrm where obrm.ObjectRuleId = obr.id AND obrm.FromAllObjects = 1) THEN '{SqlText(Localization.Anywhere)}'
        WHEN EXISTS(select 1 from ObjectRuleMapping obrm where obrm.ObjectRuleId = obr.id AND obrm.FromObjectId IS NOT NULL) THEN 
            (SELECT STRING_AGG(txt, ', ') AS all_values
            FROM (
             SELECT tn.txtName as txt from ObjectRuleMapping obrm left join tblNode tn ON tn.intNodeId = obrm.FromObjectId where obrm.ObjectRuleId = obr.id 
            ) AS all_text)
        WHEN EXISTS(select 1 from ObjectRuleMapping obrm where obrm.ObjectRuleId = obr.id AND obrm.FromObjectTypeId IS NOT NULL) THEN 
            (SELECT STRING_AGG(txt, ', ') AS all_values
            FROM (
             SELECT td.txtText as txt from ObjectRuleMapping obrm left join tblDict td ON td.lintClassId = obrm.FromObjectTypeId where obrm.ObjectRuleId = obr.id 
            ) AS all_text)
    END AS [Source],

    CASE
        WHEN EXISTS(select 1 from ObjectRuleMapping obrm where obrm.ObjectRuleId = obr.id AND obrm.ObjectsOfAllTypes = 1) THEN '{SqlText(Localization.AllObjects)}'
        ELSE
            (SELECT STRING_AGG(txt, ', ') AS all_values
            FROM (
             SELECT td.txtText as txt from ObjectRuleMapping obrm left join tblDict td ON td.lintClassId = obrm.ObjectsOfTypeId where obrm.ObjectRuleId = obr.id 
            ) AS all_text)
    END AS ObjectsToMove,

    CASE 
        WHEN obr.[Order] = (SELECT MAX([Order]) FROM ObjectRule) THEN 1 
        ELSE 0 
    END AS IsMaxOrder

FROM ObjectRule obr 
";
            }

            protected void FormatQueryWhere()
            {
                int nodeId = ((ObjectRulesGrid)_grid).NodeId;
                // When the list is non-empty, only rules whose MimerexModuleId is in it are kept,
                // so rules with a NULL module are excluded. Dapper expands the list for IN
                // @modules.
                var modulesOutsideAutopilot = mimerexModuleService.GetModulesOutsideAutopilot();

                // "WHERE 1=1" lets each added condition start with "and", including conditions
                // that derived responses append.
                _query +=
$@"
WHERE 1=1
" + (nodeId > 0 ? "" : " and obr.Removed IS NULL") + @"
" + (modulesOutsideAutopilot.Any() ? " and obr.MimerexModuleId IN @modules" : "");

                // @nodeId feeds the NodeId column in the select and the template grid's @classId
                // lookup.
                _whereParameters.Add("nodeId", nodeId, DbType.Int32);
                // Bound even when the list is empty and the IN clause is absent.
                _whereParameters.Add("modules", modulesOutsideAutopilot);
            }
        }
    }
}
