/*
 * Lists the tickets of one requester as a variant of the tickets grid, whose select adds a
 * RequesterId query parameter. The wrapper model builds the grid and then loads its saved state.
 * The id round-trips as "requesterId" through the callback's additional parameters, so a grid
 * rebuilt from callback data targets the same requester. Only select and row-refresh callbacks are
 * answered.
 */
using Mimerex.API.Common.Model;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using static Mimerex.WebApp.Models.Grid.WebGrid;
using Mimerex.WebApp.Resources;
using Dapper;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Models.Tickets;

public class RequesterTicketsGridModel
{
    public RequesterTicketsGrid Grid { get; set; }

    public RequesterTicketsGridModel()
    {
        Grid = new RequesterTicketsGrid();
        Grid.LoadState();
    }

    public RequesterTicketsGridModel(Dictionary<string, string> additionalData)
    {
        Grid = new RequesterTicketsGrid(additionalData);
        Grid.LoadState();
    }
}

public class RequesterTicketsGrid : TicketsGrid
{
    public const string PROFILE_NAME = "WebApp\\RequesterTicketsGrid";

    public int RequesterId { get; private set; }
    public override bool RefreshRowSupported => true;

    /// <summary>
    /// Defaults to the current person as the requester.
    /// </summary>
    public RequesterTicketsGrid() : this(Infrastructure.PersonPrincipal.CurrentPersonId)
    {
    }

    public RequesterTicketsGrid(int requesterId) : base(PROFILE_NAME)
    {
        RequesterId = requesterId;
        Mode = ViewMode.mSearch;

        DeclareColumns();
        ViewOptions.AllowedUnreadTicketsCount = 0;

        // The fourth display flag follows the user's DetailHorizontal setting.
        DisplayOptions = new TableDisplayOptions(TableViewSettings.GetDisplaySettings(FullName) == TableDisplayMode.Full, true, true, CurrentUserSettings.DetailHorizontal.Value, false, false);
    }

    public RequesterTicketsGrid(Dictionary<string, string> additionalData) : base(additionalData, PROFILE_NAME)
    {
        // A missing or non-numeric requesterId yields 0.
        RequesterId = additionalData.ContainsKey("requesterId") && int.TryParse(additionalData["requesterId"], out var v) ? v : 0;
        ViewOptions.AllowedUnreadTicketsCount = 0;
        Mode = ViewMode.mSearch;

        DeclareColumns();
    }

    public override void OnInitialSelect(SelectCallbackResponse response)
    {
        response.AdditionalParameters["requesterId"] = RequesterId.ToString();
    }

    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
    {
        if (model == null)
            return new RequesterTicketsSelectResponse(this);
        else
            return new RequesterTicketsSelectResponse(model, this);
    }

    public override async Task<CallbackResponse> HandleCallbackAsync(CallbackModel model)
    {
        CallbackResponse resp = null;
        // A null model, and any callback other than select or refreshRowOnly, returns null.
        if (model == null)
            return null;

        switch (model.callback)
        {
            case "select":
                resp = new RequesterTicketsSelectResponse(model, this);
                await resp.ExecuteAsync();
                break;
            case "refreshRowOnly":
                resp = new RefreshRowOnlyCallbackResponse(model, this);
                await resp.ExecuteAsync();
                break;
        }

        return resp;
    }

    public override string GetInitialProfileValue()
    {
        var sPerson = PersonPrincipal.CurrentPerson.sPerson;
        // The localized template gets "%s" replaced by the current person's name, even when
        // RequesterId refers to someone else.
        return Localization.RequesterTickets_DefaultProfile.Replace("%s", sPerson);
    }

    public class RequesterTicketsSelectResponse : TicketsSelectResponse
    {
        public RequesterTicketsSelectResponse(RequesterTicketsGrid grid) : base(grid)
        {
        }

        public RequesterTicketsSelectResponse(CallbackModel model, RequesterTicketsGrid grid) : base(model, grid)
        {
        }

        protected override void FormatQuery()
        {
            base.FormatQuery();

            // Added after the base parameters, with the value taken from the grid's RequesterId.
            _whereParameters.Add("RequesterId", ((RequesterTicketsGrid)_grid).RequesterId);
        }
    }
}
