/*
 * Lists the tickets tied to one object id as a variant of the tickets grid, whose select adds an
 * ObjectId query parameter. The id travels as "objectId" in the callback's additional parameters
 * and is read back by the dictionary constructor, so a rebuilt grid targets the same object. Only
 * select and row-refresh callbacks are answered; row refresh is supported and total item counting
 * is switched off. Both constructors load their saved state themselves.
 */
using Mimerex.API.Common.Model;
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

public class RelatedTicketsGrid : TicketsGrid
{
    public const string PROFILE_NAME = "Console\\HdTicketListCtrl_TicketsRelatedToNode";

    public int ObjectId { get; private set; }

    public override bool RefreshRowSupported => true;
    public override bool CountTotalItems => false;

    /// <summary>
    /// The parameterless form passes the current person's id as the object id.
    /// </summary>
    public RelatedTicketsGrid() : this(Infrastructure.PersonPrincipal.CurrentPersonId)
    {
    }

    public RelatedTicketsGrid(int objectId) : base(PROFILE_NAME)
    {
        ObjectId = objectId;
        Mode = ViewMode.mSearch;

        DeclareColumns();
        ViewOptions.AllowedUnreadTicketsCount = 0;
        ViewOptions.RelationsBrowsing = false;

        DisplayOptions = new TableDisplayOptions(TableViewSettings.GetDisplaySettings(FullName) == TableDisplayMode.Full, false, false, false, true, false);

        AllowClickToUrl = true;

        LoadState();
    }

    public RelatedTicketsGrid(Dictionary<string, string> additionalData) : base(additionalData, PROFILE_NAME)
    {
        // A missing or non-numeric objectId yields 0.
        ObjectId = additionalData.ContainsKey("objectId") && int.TryParse(additionalData["objectId"], out var v) ? v : 0;
        ViewOptions.AllowedUnreadTicketsCount = 0;
        ViewOptions.RelationsBrowsing = false;
        Mode = ViewMode.mSearch;

        DeclareColumns();
        LoadState();
    }

    public override void OnInitialSelect(SelectCallbackResponse response)
    {
        response.AdditionalParameters["objectId"] = ObjectId.ToString();
    }

    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
    {
        if (model == null)
            return new RelatedTicketsSelectResponse(this);
        else
            return new RelatedTicketsSelectResponse(model, this);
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
                resp = new RelatedTicketsSelectResponse(model, this);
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
        // Always returns the localized default profile, with no name substitution.
        return Localization.TicketsRelatedToNode_DefaultProfile;
    }

    public class RelatedTicketsSelectResponse : TicketsSelectResponse
    {
        public RelatedTicketsSelectResponse(RelatedTicketsGrid grid) : base(grid)
        {
        }

        public RelatedTicketsSelectResponse(CallbackModel model, RelatedTicketsGrid grid) : base(model, grid)
        {
        }

        protected override void FormatQuery()
        {
            base.FormatQuery();

            // Binds ObjectId after the base has built its parameters, then sets _archiveFromModel
            // to false for this list.
            _whereParameters.Add("ObjectId", ((RelatedTicketsGrid)_grid).ObjectId);
            _archiveFromModel = false;
        }

        protected override string GetAdditionalFilters()
		{
            return "";
        }
    }
}
