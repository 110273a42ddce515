/*
 * Shows the tickets related to one ticket, reusing the TicketsGrid machinery in related mode.
 * Select requests go either to TicketRelationsSelectCallback or to an optimized variant, chosen by
 * DbProperty.WebApp_TicketsGrid_Optimize both in HandleCallbackAsync and in
 * GetSelectCallbackResponse. The standard callback takes its query from RelationsStaticModel and
 * passes it through the grid's ReplaceQueryMarks. It then binds ticket, person, locale and mark
 * settings as parameters and wraps the final query with a temporary table filled from ftRelations.
 * The ticket id travels between requests as the "ticketId" additional parameter.
 */
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Mimerex.API;
using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Models.Tickets;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.ViewModels;

namespace Mimerex.WebApp.Models.Ticket;

public class TicketRelationsGrid : TicketsGrid
{
    public const string PROFILE_NAME = "Console\\HdTicketListCtrl_Releated";

    /// <summary>
    /// Unlike the int constructor, this one sets AllowedUnreadTicketsCount before DeclareColumns
    /// and does not set DisplayOptions.
    /// </summary>
    public TicketRelationsGrid(Dictionary<string, string> additionalData) : base(PROFILE_NAME)
    {
        TicketId = int.Parse(additionalData["ticketId"]);
        Mode = ViewMode.mRelated;
        AllowHighlight = true;
        AllowClickToUrl = true;
        ViewOptions.AllowedUnreadTicketsCount = 0;
        ShowViews = true;
        DeclareColumns();
    }

    public TicketRelationsGrid(int ticketId) : base(PROFILE_NAME)
    {
        TicketId = ticketId;
        Mode = ViewMode.mRelated;
        AllowHighlight = true;
        AllowClickToUrl = true;
        ShowViews = true;
        DeclareColumns();
        ViewOptions.AllowedUnreadTicketsCount = 0;

        // Table view is enabled when the stored display setting for this grid's FullName is
        // TableView.
        DisplayOptions = new TableDisplayOptions(TableViewSettings.GetDisplaySettings(FullName) == TableDisplayMode.TableView);
    }

    public int TicketId { get; private set; }
    public override bool CountTotalItems { get => false; }

    public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
    {
        if (dbColumn == "sHdTicket")
        {
            // Ticket name cells are built by RelationsStaticModel, using the active view's
            // RelationsBrowsing setting.
            return RelationsStaticModel.GetCustomViewParameters(rowData, ActiveView.RelationsBrowsing);
        }
        else if (dbColumn == "iHdTicketId")
        {
            // For example, id 42 gives the text "42" and a URL to the Index action with
            // "Ticket/42" as the controller argument.
            var id = (int)rowData["iHdTicketId"];
            return new Dictionary<string, object>
            {
                { "text", id.ToString() },
                { "url", UrlHelper.DefaultAction("Index", "Ticket/" + id.ToString()) },
            };
        }
        return base.CustomViewParameters(dbColumn, rowData);
    }

    public override string GetInitialProfileValue()
    {
        var stateString = LoadDefaultStateFromDefaultProfile() ?? Localization.Ticket_TicketRelationsGrid;
        return stateString;
    }

    /// <summary>
    /// A null model, or any callback other than "select", returns null without running anything.
    /// </summary>
    public async override Task<CallbackResponse> HandleCallbackAsync(CallbackModel model)
    {
        CallbackResponse resp = null;

        if (model == null)
        {
            return resp;
        }
        var callback = model.callback;
        switch (callback)
        {
            case "select":
                {
                    if (!DbProperty.WebApp_TicketsGrid_Optimize)
                    {
                        resp = new TicketRelationsSelectCallback(model, this);
                    }
                    else
                    {
                        resp = new OptimizedTicketRelationsSelectCallback(model, this);
                    }
                    // The chosen response is executed here, whereas GetSelectCallbackResponse only
                    // constructs one.
                    await resp.ExecuteAsync();
                    break;
                }
        }
        return resp;
    }

    public override void OnInitialSelect(SelectCallbackResponse response)
    {
        response.AdditionalParameters["ticketId"] = TicketId.ToString();
    }

    /// <summary>
    /// Uses the same optimization flag as HandleCallbackAsync, so initial and later selects take
    /// the same query path.
    /// </summary>
    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
    {
        if (model != null)
        {
            if (!DbProperty.WebApp_TicketsGrid_Optimize)
            {
                return new TicketRelationsSelectCallback(model, this);
            }
            return new OptimizedTicketRelationsSelectCallback(model, this);
        }
        else
        {
            if (!DbProperty.WebApp_TicketsGrid_Optimize)
            {
                return new TicketRelationsSelectCallback(this);
            }
            return new OptimizedTicketRelationsSelectCallback(this);
        }
    }

    public override string DefaultSortExpression()
    {
        return "[RelationName] ASC, [iHdTicketId] ASC";
    }
}

public class TicketRelationsSelectCallback : SelectCallbackResponse
{
    public TicketRelationsSelectCallback(TicketRelationsGrid grid) : base(grid)
    {
    }

    /// <summary>
    /// Only requests with a callback model update the stored table view settings.
    /// </summary>
    public TicketRelationsSelectCallback(CallbackModel model, TicketRelationsGrid grid) : base(model, grid)
    {
        TableViewSettings.UpdateSettings(model, grid);
    }

    protected override void FormatQuery()
    {
        // The select text depends on the columns returned by SelectCustomColumns, and the grid's
        // ReplaceQueryMarks is then applied to it.
        _query = RelationsStaticModel.QueryForTable(SelectCustomColumns());
        _query = ((TicketRelationsGrid)_grid).ReplaceQueryMarks(_query);

        _whereParameters.Add("curPersonId", PersonPrincipal.CurrentPersonId, DbType.Int32);
        _whereParameters.Add("showRemoved", _grid.ShowRemoved, DbType.Boolean);

        _whereParameters.Add("iHdTicketId", ((TicketRelationsGrid)_grid).TicketId, DbType.Int32);
        // The parent ticket id is always bound as 0 here.
        _whereParameters.Add("parentTicketId", 0, DbType.Int32);
        _whereParameters.Add("iLoginPersonId", PersonPrincipal.CurrentPersonId, DbType.Int32);
        _whereParameters.Add("iLocaleId", PersonPrincipal.CurrentPerson.LocaleId(), DbType.Int32);
        _whereParameters.Add("TicketMarkBehavior", CurrentUserSettings.TicketMarkBehavior.Value, DbType.Int32);
        _whereParameters.Add("HaveAnySectionAnyRole", PersonPrincipal.CurrentPerson.HaveAnySectionAnyRole(), DbType.Boolean);
    }

    protected override void WrapQuery()
    {
        // The base wrapping runs first, so the temp table statements end up around the fully
        // wrapped query.
        base.WrapQuery();

        WrapQueryWithTempTable();
    }

    protected override void WrapQueryForPossibleValues()
    {
        // Possible-values queries get the same wrapping, so #t exists for them as well.
        base.WrapQueryForPossibleValues();

        WrapQueryWithTempTable();
    }

    private void WrapQueryWithTempTable()
    {
        // #t is filled with the ticket ids returned by ftRelations for @iHdTicketId and
        // @curPersonId before the wrapped query runs, and it is dropped afterwards in the same
        // batch.
        _query = $"create table #t (id int) insert #t SELECT iHdTicketId FROM ftRelations(@iHdTicketId, @curPersonId, 1)" + _query + " drop table #t";
    }
}
