/*
 * Shows the states of one process as a multi-select grid: every TicketState row of that process
 * except the given state and except rows marked Removed, sorted by Order. ProcessId and StateId
 * are set by a constructor, either directly or parsed from a string dictionary. They are written
 * into the initial select response, and the nested select response reads them again when it binds
 * the query parameters. All three constructors run the same configuration sequence, declaring
 * columns before loading the default state.
 */
using Mimerex.WebApp.Models.Grid;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Models.Grid.Callbacks;
using System.Collections.Generic;
using System.Data;
using Mimerex.API.Utils;
using Mimerex.WebApp.Resources;


namespace Mimerex.WebApp.Models.Processes
{
	public class AllowedStatesList : WebGrid
	{
		public const string PROFILE_NAME = @"WebApp\AllowedStatesList";

	    public int ProcessId { get; set; }
	    public int StateId { get; set; }

	    public override void OnInitialSelect(SelectCallbackResponse response)
	    {
	        // Uses the same keys, processId and stateId, that the dictionary constructor looks up.
	        response.AdditionalParameters["processId"] = this.ProcessId.ToString();
	        response.AdditionalParameters["stateId"] = this.StateId.ToString();
	    }

	    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
	    {
	        if (model == null)
	            return new AllowedStatesListSelectResponse(this);
	        return new AllowedStatesListSelectResponse(model, this);
	    }

        public AllowedStatesList(Dictionary<string, string> additionalData) : base(PROFILE_NAME)
        {
            int parsed;

            // A missing key or a non-integer value leaves the property at 0. For example,
            // {"processId":"7","stateId":"x"} gives ProcessId 7 and StateId 0, so every
            // non-removed state of process 7 is listed. A null dictionary throws at ContainsKey.
            if (additionalData.ContainsKey("processId") && int.TryParse(additionalData["processId"], out parsed))
            {
                this.ProcessId = parsed;
            }

            if (additionalData.ContainsKey("stateId") && int.TryParse(additionalData["stateId"], out parsed))
            {
                this.StateId = parsed;
            }

            this.ShowViews = false;
            this.Mode = SelectMode.Multi;

            this.QueryAll = true;
            this.DeclareColumns();
            this.NoNextLoad = true;
            this.LoadDefaultState();
        }

        /// <summary>
        /// Leaves ProcessId and StateId at 0, so they must be set through the properties before the
        /// query is formatted if a real process is meant.
        /// </summary>
        public AllowedStatesList() : base(PROFILE_NAME)
        {                     
            this.ShowViews = false;
            this.Mode = SelectMode.Multi;
            
            this.QueryAll = true;
            this.DeclareColumns();
            this.NoNextLoad = true;
            this.LoadDefaultState();
        }

        public AllowedStatesList(int processId, int stateId) : base(PROFILE_NAME)
        {
            this.ProcessId = processId;
            this.StateId = stateId;

            this.ShowViews = false;
            this.Mode = SelectMode.Multi;

            this.QueryAll = true;
            this.DeclareColumns();
            this.NoNextLoad = true;
            this.LoadDefaultState();
        }


		public override string GetInitialProfileValue()
		{
			return Localization.Admin_Process_AllowedStates_StateString;
		}
		
	    private enum ColumnIds
        {
            TicketState,
        }

		public override void DeclareColumns()
		{
            AddDbColumn<ColumnIds>(Localization.State, ColumnIds.TicketState, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDataColumn("id", true);
            AddDataColumn("TicketState");
            AddDataColumn("Order");
        }

        /// <summary>
        /// Order is bracketed because ORDER is a reserved SQL keyword, just as in the query's
        /// select list.
        /// </summary>
        public override string DefaultSortExpression()
		{
			return "[Order] ASC";
		}
        
        public class AllowedStatesListSelectResponse : SelectCallbackResponse
        {
            public AllowedStatesListSelectResponse(AllowedStatesList grid) : base(grid)
            { }

            public AllowedStatesListSelectResponse(CallbackModel model, AllowedStatesList grid) : base(model, grid)
            { }

            protected override void FormatQuery()
            {
                _query = $@"
	select id, TicketState, [Order]
from TicketState
where TicketTypeId = @processId and id <>@stateId and Removed is null";

                // Both values are read from the owning grid each time the query is formatted and
                // are bound as Int32 parameters rather than placed in the SQL text.
                _whereParameters.Add("stateId", (_grid as AllowedStatesList).StateId, dbType: DbType.Int32);
                _whereParameters.Add("processId", (_grid as AllowedStatesList).ProcessId, dbType: DbType.Int32);
            }
        }
    }
}
