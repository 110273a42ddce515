/*
 * Backs an admin grid listing the alert rules of one SLA, identified by iSlaId. Constructors set
 * the id, declare the columns and then load state. OnInitialSelect stores the id under "iSlaId",
 * and the dictionary constructor parses it back when a callback rebuilds the grid. The nested
 * response builds a query filtered by SLA and localized by the current UI culture.
 * CustomViewParameters supplies per-cell data for the hour columns and severity icons, drawing on
 * hidden data columns declared with the visible ones.
 */
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Mimerex.WebApp.Models.Slas
{
    [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager")]
    public class SlaAlertRulesGrid : WebGrid
    {
        public new const string PROFILE_NAME = "Hd\\SlaAlertRuleListCtrl";

        public enum ColumnIds
        {
            cIcon = 0,
            sToRole,
            sInactiveRole,
            fInactiveHours,
            FirstReactionExpireHours,
            fDeadlineExpireHours,
            fRepeatEveryHours,
            fSummarySendHour,
            InternalTargetExpireHours,
            cCheckBoxSelect,
            SendByEmail,
            Severity
        }

        public int iSlaId { get; set; }

        public SlaAlertRulesGrid()
            : base(SlaAlertRulesGrid.PROFILE_NAME)
        {
            this.AllowHighlight = true;
            this.AllowClickToUrl = true;

            DeclareColumns();
            LoadState();
        }

        public SlaAlertRulesGrid(int slaId)
            : base(SlaAlertRulesGrid.PROFILE_NAME)
        {
            this.AllowHighlight = true;
            this.AllowClickToUrl = true;

            iSlaId = slaId;

            DeclareColumns();
            LoadState();
        }

        /// <summary>
        /// Reads back the value OnInitialSelect wrote. int.Parse throws if "iSlaId" is missing or
        /// is not an integer.
        /// </summary>
        public SlaAlertRulesGrid(Dictionary<string, string> additionalData)
            : base(SlaAlertRulesGrid.PROFILE_NAME)
        {
            this.AllowHighlight = true;
            this.AllowClickToUrl = true;

            this.iSlaId = int.Parse(additionalData["iSlaId"]);

            DeclareColumns();
            LoadState();
        }

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string GetInitialProfileValue()
        {
            return Localization.Admin_SlaAlertRules_StateString;
        }

        /// <summary>
        /// Uses the key the dictionary constructor parses, so the SLA id survives the callback
        /// round trip.
        /// </summary>
        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            response.AdditionalParameters["iSlaId"] = this.iSlaId.ToString();
        }

        /// <summary>
        /// A null model picks the grid-only constructor; otherwise the callback model is passed on
        /// too.
        /// </summary>
        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model != null)
                return new SlaAlertRulesSelectResponse(model, this);
            else
                return new SlaAlertRulesSelectResponse(this);
        }

        public class SlaAlertRulesSelectResponse : SelectCallbackResponse
        {
            public SlaAlertRulesSelectResponse(SlaAlertRulesGrid grid)
                : base(grid)
            {

            }

            public SlaAlertRulesSelectResponse(CallbackModel model, SlaAlertRulesGrid grid)
                : base(model, grid)
            {
            }

            /// <summary>
            /// Role names come from vStringLoc rows whose locale equals the current UI culture's
            /// LCID, so a string with no entry in that language comes back null. Inactive role
            /// string 9 gets a localized suffix appended. SeverityOrder inverts the severity id so
            /// that sorting follows rank: id 1 maps to 3, id 2 to 2, id 3 to 1, and anything else,
            /// including no severity, maps to 0. AlertSeverity and Severity carry the same name.
            /// </summary>
            protected override void FormatQuery()
            {
                _query = $@"
select
	sar.id,
	tr.LocalizedString sToRole,
	case when sar.liInactiveRoleStringId=9 then ir.LocalizedString + N' {Localization.RequestWithoutSolverOrSolverGroup}' else ir.LocalizedString end as sInactiveRole,
	fInactiveHours,
    FirstReactionExpireHours,
	fDeadlineExpireHours,
	InternalTargetExpireHours,
	fRepeatEveryHours,
	fSummarySendHour,
    tas.TicketAlertSeverity as AlertSeverity,
    sar.TicketAlertSeverityId as AlertSeverityId,
    sar.SendByEmail,
    tas.TicketAlertSeverity as Severity,
    case when TicketAlertSeverityId = 1 then 3
         when TicketAlertSeverityId = 2 then 2
         when TicketAlertSeverityId = 3 then 1
         else 0
    end as SeverityOrder
from tSlaAlertRule sar
	left join vStringLoc tr on tr.iStringId=sar.liToRoleStringId AND tr.StringLocaleId = @langId
	left join vStringLoc ir on ir.iStringId=sar.liInactiveRoleStringId AND ir.StringLocaleId = @langId
    left join TicketAlertSeverity tas on tas.id = sar.TicketAlertSeverityId
where liSlaId=@slaId";
                _whereParameters.Add("slaId", ((SlaAlertRulesGrid)_grid).iSlaId, DbType.Int32);
                // LCID is the Windows locale number of the UI culture, for example 1033 for en-US.
                _whereParameters.Add("langId", CultureInfo.CurrentUICulture.LCID, DbType.Int32);
            }
        }

        /// <summary>
        /// Each hour column gets its own value plus one flag for its cell view. The inactivity,
        /// first-reaction, deadline, internal-target and repeat columns get "unlimited"; the
        /// summary send hour gets "convertToUserTime". Columns not matched here fall through to the
        /// base class.
        /// </summary>
        public override System.Collections.Generic.Dictionary<string, object> CustomViewParameters(string dbColumn, System.Collections.Generic.IDictionary<string, object> rowData)
        {
            if (dbColumn == "fInactiveHours")
            {
                return new Dictionary<string, object>() { { "value", rowData["fInactiveHours"] }, { "unlimited", true } };
            }
            else if (dbColumn == "FirstReactionExpireHours")
            {
                return new Dictionary<string, object>() { { "value", rowData["FirstReactionExpireHours"] }, { "unlimited", true } };
            }
            else if (dbColumn == "fDeadlineExpireHours")
            {
                return new Dictionary<string, object>() { { "value", rowData["fDeadlineExpireHours"] }, { "unlimited", true } };
            }
            else if (dbColumn == "InternalTargetExpireHours")
            {
                return new Dictionary<string, object>() { { "value", rowData["InternalTargetExpireHours"] }, { "unlimited", true } };
            }
            else if (dbColumn == "fRepeatEveryHours")
            {
                return new Dictionary<string, object>() { { "value", rowData["fRepeatEveryHours"] }, { "unlimited", true } };
            }
            else if (dbColumn == "fSummarySendHour")
            {
                return new Dictionary<string, object>() { { "value", rowData["fSummarySendHour"] }, { "convertToUserTime", true } };
            }
            else if (dbColumn == "Severity")
            {
                // Builds at most one icon from AlertSeverityId: 1 gives a filled icon with the
                // high class, 2 a filled icon with the medium class, and 3 a regular icon with the
                // low class. Any other id leaves the list empty. Each tuple holds the icon name,
                // the CSS class and the severity name.
                Dictionary<string, object> viewBagData = new Dictionary<string, object>();
                var iconList = new List<Tuple<string, string, string>>();

                if ((int)rowData["AlertSeverityId"] == 1)
                {
                    iconList.Add(new Tuple<string, string, string>("warning_20_filled", "alert-icon-high", rowData["AlertSeverity"].ToString()));
                }
                if ((int)rowData["AlertSeverityId"] == 2)
                {
                    iconList.Add(new Tuple<string, string, string>("warning_20_filled", "alert-icon-medium", rowData["AlertSeverity"].ToString()));
                }
                if ((int)rowData["AlertSeverityId"] == 3)
                {
                    iconList.Add(new Tuple<string, string, string>("warning_20_regular", "alert-icon-low", rowData["AlertSeverity"].ToString()));
                }

                // showText is false, so the icons are passed without the text flag turned on.
                viewBagData.Add("showText", false);
                viewBagData.Add("icons", iconList);
                return viewBagData;
            }

            return base.CustomViewParameters(dbColumn, rowData);
        }

        public override void DeclareColumns()
        {
            // Column definition reused only for the severity column, which needs its index and
            // sort set after creation.
            ColumnDefinition column = null;
            this.AddCheckboxColumn(ColumnIds.cCheckBoxSelect);

            // Severity is added by name through AddColumn rather than through a ColumnIds value,
            // so its index is set by hand below.
            column = this.AddColumn(
                Localization.AlertSeverity,
                "Severity",
                SqlDbType.NVarChar,
                "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml",
                ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            // 11 is the value of ColumnIds.Severity, counting from cIcon = 0.
            column.Index = 11;
            // Sorting uses SeverityOrder, not the name. Ascending order therefore lists unset
            // severities (0) first, then ids 3, 2 and 1.
            column.OrderBy = "[SeverityOrder]";

            this.AddDbColumn(
                Localization.WarningReceiver,
                ColumnIds.sToRole,
                SqlDbType.NVarChar,
                null,
                ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            this.AddDbColumn(
                Localization.InactiveUsers,
                ColumnIds.sInactiveRole,
                SqlDbType.NVarChar,
                null,
                ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            // The hour columns render through TimeCell with the parameters built in
            // CustomViewParameters.
            this.AddDbColumn(
                Localization.InactiveHours,
                ColumnIds.fInactiveHours,
                SqlDbType.Int,
                "Grid/Cells/TimeCell",
                ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            this.AddDbColumn(
                Localization.FirstReactionExpires,
                ColumnIds.FirstReactionExpireHours,
                SqlDbType.Int,
                "Grid/Cells/TimeCell",
                ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);


            this.AddDbColumn(
                Localization.DeadlineExpires,
                ColumnIds.fDeadlineExpireHours,
                SqlDbType.Int,
                "Grid/Cells/TimeCell",
                ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            this.AddDbColumn(
                Localization.InternalTargetExpires,
                ColumnIds.InternalTargetExpireHours,
                SqlDbType.Int,
                "Grid/Cells/TimeCell",
                ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            this.AddDbColumn(
                Localization.Repeats,
                ColumnIds.fRepeatEveryHours,
                SqlDbType.Int,
                "Grid/Cells/TimeCell",
                ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            this.AddDbColumn(
                Localization.SendWhen,
                ColumnIds.fSummarySendHour,
                SqlDbType.Int,
                "Grid/Cells/TimeCell",
                ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            this.AddDbColumn(
                Localization.SendAlertByMail,
                ColumnIds.SendByEmail,
                SqlDbType.Bit,
                null,
                ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            // id is the only hidden column added with true as its second argument. AlertSeverityId
            // and AlertSeverity feed the severity icons in CustomViewParameters.
            AddDataColumn("id", true);
            AddDataColumn("AlertSeverityId");
            AddDataColumn("AlertSeverity");
        }

        public override string DefaultSortExpression()
        {
            return "sToRole ASC";
        }
    }
}
