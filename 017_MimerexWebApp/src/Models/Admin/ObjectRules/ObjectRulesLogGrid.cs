/*
 * Shows a log of rule runs, one row per ObjectRuleLog entry. The row's rule, its object and the
 * object it was moved from appear as links when their ids exist. The constructor declares columns
 * and then loads saved state. The nested response builds one fixed query that joins each log row
 * to its rule, node, node type, matching history entry and a message template. The default sort
 * puts the newest entries first.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Resources;
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Mimerex.WebApp.Models.Admin.ObjectRules
{
    [AccessAuthorize(Roles = "Administrator, AssetAdministrator, SettingsManager")]
    public class ObjectRulesLogGrid : WebGrid
    {
        public const string PROFILE_NAME = "Admin\\ObjectRulesLogGrid";

        public enum ColumnIds
        {
            CheckBoxSelect,
            Date, RuleName,
            ObjectType,
            NodeName,
            FromNodeName,
            Message
        }

        /// <summary>
        /// additionalData is ignored, since this grid has no node scope.
        /// </summary>
        public ObjectRulesLogGrid(Dictionary<string, string> additionalData) : this()
        {
        }

        public ObjectRulesLogGrid() : base(PROFILE_NAME)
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
            return Localization.Admin_ObjectRulesLog_StateString;
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            return model == null ? new ObjectRulesLogSelectResponse(this) : new ObjectRulesLogSelectResponse(model, this);
        }

        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            if (dbColumn == ColumnIds.RuleName.ToString())
            {
                // RuleId comes from a LEFT JOIN, so it is null when the rule row is gone. The cell
                // then gets plain text with a null url and no openNewTab entry.
                var ruleId = rowData["RuleId"];
                return ruleId != null ? new Dictionary<string, object>() {
                    { "text", rowData["RuleName"] },
                    { "openNewTab", true },
                    { "url",  UrlHelper.DefaultAction("Index", "ObjectRule", new { Id = (int)ruleId })}
                } : new Dictionary<string, object>() {
                    { "text", rowData["RuleName"] },
                    { "url",  null }
                };
            }
            else if (dbColumn == ColumnIds.NodeName.ToString())
            {
                // NodeId comes straight from the log row, and null gives an unlinked name.
                var nodeId = rowData["NodeId"];
                return nodeId != null ? new Dictionary<string, object>() {
                    { "text", rowData["NodeName"] },
                    { "openNewTab", true },
                    { "url",  UrlHelper.DefaultAction("Index", "Object", new { Id = (int)nodeId })}
                } : new Dictionary<string, object>() {
                    { "text", rowData["NodeName"] },
                    { "url",  null }
                };
            }
            else if (dbColumn == ColumnIds.FromNodeName.ToString())
            {
                // Same as NodeName, but for the node the object was moved from.
                var fromNodeId = rowData["FromNodeId"];
                return fromNodeId != null ? new Dictionary<string, object>() {
                    { "text", rowData["FromNodeName"] },
                    { "openNewTab", true },
                    { "url",  UrlHelper.DefaultAction("Index", "Object", new { Id = (int)fromNodeId })}
                } : new Dictionary<string, object>() {
                    { "text", rowData["FromNodeName"] },
                    { "url",  null }
                };
            }

            return base.CustomViewParameters(dbColumn, rowData);
        }

        public override void DeclareColumns()
        {
            AddCheckboxColumn(ColumnIds.CheckBoxSelect, EGridListHeaderDataFlag.gccfNoFilter | EGridListHeaderDataFlag.gccfAlignCenter | EGridListHeaderDataFlag.gccfPermanentCheckbox);
            // Date is the matched history entry's time, so it is NULL when no history row pairs
            // with the log row.
            AddDbColumn(Localization.Date, ColumnIds.Date, SqlDbType.DateTime, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Rule, ColumnIds.RuleName, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/LinkCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.ObjectType, ColumnIds.ObjectType, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Object, ColumnIds.NodeName, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/LinkCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Message, ColumnIds.Message, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.MovedFrom, ColumnIds.FromNodeName, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/LinkCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            // The log row id plus the three link ids read by CustomViewParameters.
            AddDataColumn("id", true);
            AddDataColumn("RuleId");
            AddDataColumn("NodeId");
            AddDataColumn("FromNodeId");
        }

        public override string DefaultSortExpression()
        {
            return "[Date] DESC";
        }

        public class ObjectRulesLogSelectResponse : SelectCallbackResponse
        {
            public ObjectRulesLogSelectResponse(ObjectRulesLogGrid grid) : base(grid)
            {
            }

            public ObjectRulesLogSelectResponse(CallbackModel model, ObjectRulesLogGrid grid) : base(model, grid)
            {
            }

            protected override void WrapQuery()
            {
                base.WrapQuery();
            }

            protected override void FormatQuery()
            {
                // The history join pairs log and history entries by position. ROW_NUMBER numbers
                // history rows per (rule, node) by time, and the correlated COUNT gives this log
                // row's position among log rows with the same rule and node. For example, the
                // third log row for rule 5 and node 10 matches history row number 3. In Message,
                // $1, $2 and $3 are replaced with the two history node names and the rule name,
                // and a NULL value is replaced with the whole template text.
                _query =
@"select
	orl.id,
	obr.id as RuleId,
	th.dteDateTime AS [Date],
	obr.[Name] AS RuleName,
	orl.NodeId,
	td.txtText AS ObjectType,
	orl.NodeName,
	orl.FromNodeId,
	orl.FromNodeName,
	replace(replace(replace(t.mString,'$1',ISNULL(txtOp2NodeName, t.mString)),'$2',ISNULL(txtOpNodeName, t.mString)),'$3',ISNULL(obr.[Name], t.mString)) as [Message]
from ObjectRuleLog orl 
LEFT JOIN ObjectRule obr ON obr.id = orl.ObjectRuleId 
LEFT JOIN tblNode tn ON tn.intNodeId = orl.NodeId
LEFT JOIN tblDict td on tn.lintClassId = td.lintClassId
LEFT JOIN (SELECT h.*, ROW_NUMBER() OVER (PARTITION BY h.ObjectRuleId, h.lintNodeId ORDER BY h.dteDateTime) AS RuleMoveNo FROM tblHistory h) th ON th.ObjectRuleId = orl.ObjectRuleId AND th.lintNodeId = orl.NodeId
	AND th.RuleMoveNo = (SELECT COUNT(*) FROM ObjectRuleLog o2 WHERE o2.ObjectRuleId = orl.ObjectRuleId AND o2.NodeId = orl.NodeId AND o2.id <= orl.id)
LEFT JOIN tString t ON t.iStringId = 154";
            }
        }
    }
}
