/*
 * Lists all processes in an admin grid whose class carries an AccessAuthorize attribute naming the
 * Administrator, SectionAdmin and SettingsManager roles. The constructor declares the columns and
 * loads the saved state. The nested select response builds rows from a single SQL query that
 * derives summary text per process: type label, first change state, auto-close flag, first
 * approval state with its trigger, health impact and related-request rules. Localized words used
 * inside the SQL are passed as parameters, and two columns appear only when the matching feature
 * is activated.
 */
using System.Collections.Generic;
using System.Data;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;


namespace Mimerex.WebApp.Models.Processes
{
    [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager")]
	public class ProcessesGrid : WebGrid
	{
		public const string PROFILE_NAME = @"Hd\CTicketTypeListCtrl.State";

		/// <summary>
		/// Each member except cCheckBoxSelect has a same-named column in the query's outer select;
		/// cCheckBoxSelect backs the checkbox column.
		/// </summary>
		public enum ColumnIds
		{
			TicketType,
			Custom,
			Description,
			FirstChangeState,
			FirstApprovalState,
		    BackResolveDeadlineHours,
            AutoClose,
            ObjectHealthImpact,
            RelatedTicketRules,
            cCheckBoxSelect,
            
        }

		public override bool CountTotalItems { get { return true; } }
		
		public ProcessesGrid(): base(PROFILE_NAME)
		{
			this.AllowHighlight = true;
            this.AllowClickToUrl = true;
            this.DeclareColumns();
			this.LoadState();
		}

        /// <summary>
        /// The dictionary is ignored, so construction is identical to the parameterless
        /// constructor.
        /// </summary>
        public ProcessesGrid(Dictionary<string, string> additionalData)
            : this()
        {
        }

        public override bool EmptyInitialSelect()
        {
            return true;
        }
		public override string GetInitialProfileValue()
		{
            return Localization.Admin_Processes_StateString;
		}

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model == null)
                return new ProcessesSelectResponse(this);
            return new ProcessesSelectResponse(model, this);
        }

        public class ProcessesSelectResponse : SelectCallbackResponse
        {
            public ProcessesSelectResponse(ProcessesGrid grid) : base(grid)
            { }

            public ProcessesSelectResponse(CallbackModel model, ProcessesGrid grid) : base(model, grid)
            { }

            /// <summary>
            /// The LEFT JOIN on approval states can yield one row per approval state. The WHERE
            /// clause keeps a row only if the process has no approval state or the joined state
            /// ranks first by Order among its process's non-removed approval states. For example,
            /// approval states with Order 3 and 5 get ranks 1 and 2, so only the Order 3 row
            /// survives, and FirstApprovalState shows its name, the trigger in parentheses, and '
            /// ...' because two exist. Without an approval state, FirstApprovalState is NULL, since
            /// concatenating with NULL yields NULL.
            /// </summary>
            protected override void FormatQuery()
            {
                // Custom picks one of two tString entries depending on whether
                // TicketTypeBehaviorId is 1. FirstChangeState and AutoClose read the process's
                // non-removed state with TicketStateBehaviorId 2 and 3 respectively, and each
                // expects at most one such state. AutoClose maps CloseAfterSolution 0 and 1 to the
                // localized No and Yes, and anything else, including no state, to an empty string.
                // RelatedTicketRules shows the alphabetically first state name that has rules with
                // a non-removed template, plus ' ...' when more than one such rule exists.
                _query = @"
 SELECT [id],
[TicketType],
[Custom],
[Description],
[FirstChangeState],
[FirstApprovalState],
[TicketTypeBehaviorId],
[BackResolveDeadlineHours],
[AutoClose],
[ObjectHealthImpact],
[RelatedTicketRules]
FROM (
SELECT 
	TT.id,
	TT.TicketType,
	TT.[Description],
	TT.BackResolveDeadlineHours,
    TicketTypeBehaviorId,
	Custom = CASE WHEN TicketTypeBehaviorId = 1 THEN(SELECT mString FROM tString WHERE iStringId = 24) 
		ELSE(SELECT mString FROM tString WHERE iStringId = 23) END, 
	FirstChangeState = (SELECT TicketState FROM TicketState WHERE TicketStateBehaviorId = 2 and TicketTypeId = TT.id and Removed is null), 
	AutoClose = CASE (SELECT CloseAfterSolution FROM TicketState WHERE TicketStateBehaviorId = 3 and TicketTypeId = TT.id and Removed is null)
		WHEN 0 THEN @No
		WHEN 1 THEN @Yes
		ELSE '' END,
	FirstApprovalState = (Approval.TicketState + ' (' + CASE WHEN ApprovalAutoStart = 1 THEN @Automatically + 
		CASE WHEN ApprovalSchemaId IS NOT NULL THEN(SELECT sApprovalSchema FROM tApprovalSchema WHERE iApprovalSchemaId = ApprovalSchemaId) 
		ELSE(SELECT sPerson FROM tPerson WHERE iPersonId = ApprovalPersonId) END 
		ELSE @Manually END) 
		+ ')' + (CASE WHEN (SELECT Count(*) FROM TicketState OAS WHERE OAS.TicketTypeId = TT.id AND IsApprovalState = 1 and Removed is null) > 1 THEN ' ...' ELSE '' END),
    NHI.Name ObjectHealthImpact,
	RelatedTicketRules = RS.TicketState + CASE WHEN RS.RulesCount > 1 THEN ' ...' ELSE '' END
FROM TicketType TT 
	LEFT JOIN TicketState Approval ON TT.id = Approval.TicketTypeId and Approval.IsApprovalState = 1 and Approval.Removed is null
    LEFT JOIN TicketTypeNodeHealthImpact NHI ON TT.TicketTypeNodeHealthImpactId = NHI.id
	LEFT JOIN (SELECT TS.TicketTypeId, MIN(TS.TicketState) TicketState, COUNT(TS.id) RulesCount 
				FROM TicketState TS
				JOIN RelatedTicketRule RTR ON TS.id = RTR.TicketStateId
                JOIN TicketTemplate TT ON TT.id = RTR.TicketTemplateId and TT.RemovedDate IS NULL
				GROUP BY TS.TicketTypeId) AS RS ON RS.TicketTypeId = TT.id
WHERE (Approval.id IS NULL OR  
	Approval.id NOT IN (
		SELECT TS.id 
		FROM TicketState TS 
			INNER JOIN(
				SELECT 
					id, [Order], 
					ROW_NUMBER() OVER(PARTITION BY TicketTypeId ORDER BY[Order]) AS rn 
				FROM TicketState 
				WHERE IsApprovalState = 1 and Removed is null
			) tmp ON tmp.id = TS.id 
		WHERE rn > 1))
) GC  
";

                // These fill @Automatically, @Manually, @Yes and @No in the query, so the summary
                // text follows the current localization.
                _whereParameters.Add("Automatically", Localization.Automatically);
                _whereParameters.Add("Manually", Localization.Manually);
                _whereParameters.Add("Yes", Localization.Yes);
                _whereParameters.Add("No", Localization.No);
            }
        }

        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            switch (dbColumn)
            {
                default:
                    return base.CustomViewParameters(dbColumn, rowData);
            }
        }

        /// <summary>
        /// The checkbox column comes first, then the columns that are always present.
        /// ObjectHealthImpact and RelatedTicketRules are added only when their features are
        /// activated, although the query computes them either way. TicketTypeBehaviorId and id are
        /// data columns taken from the query's outer select.
        /// </summary>
        public override void DeclareColumns()
		{
			AddCheckboxColumn<ColumnIds>(ColumnIds.cCheckBoxSelect, EGridListHeaderDataFlag.gccfNoFilter 
				| EGridListHeaderDataFlag.gccfAlignCenter
				| EGridListHeaderDataFlag.gccfPermanentCheckbox);
            
            AddDbColumn<ColumnIds>(Localization.Name, ColumnIds.TicketType, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
			AddDbColumn<ColumnIds>(Localization.Type, ColumnIds.Custom, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
			AddDbColumn<ColumnIds>(Localization.Description, ColumnIds.Description, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
			AddDbColumn<ColumnIds>(Localization.FirstChangeState, ColumnIds.FirstChangeState, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
			AddDbColumn<ColumnIds>(Localization.FirstApprovalState, ColumnIds.FirstApprovalState, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
			AddDbColumn<ColumnIds>(Localization.BackResolveDeadlineHours, ColumnIds.BackResolveDeadlineHours, SqlDbType.Float, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
			AddDbColumn<ColumnIds>(Localization.AutoClose, ColumnIds.AutoClose, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            if (ActivationHelper.IsConfigurationManagementActivated)
            {
                AddDbColumn<ColumnIds>(Localization.ObjectHealthImpact, ColumnIds.ObjectHealthImpact, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            }

            if (ActivationHelper.IsSDAdvancedWorkflowActivated)
            {
                AddDbColumn<ColumnIds>(Localization.AutomaticRequestCreationInStates, ColumnIds.RelatedTicketRules, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            }

            this.AddDataColumn("TicketTypeBehaviorId", true);
			this.AddDataColumn("id", true);
		}
		public override string DefaultSortExpression()
		{
			return "TicketType ASC";
		}

    }
}
