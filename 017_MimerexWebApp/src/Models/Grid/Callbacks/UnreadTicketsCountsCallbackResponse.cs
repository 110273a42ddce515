using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Mimerex.WebApp.Models.Grid.Callbacks;

/// <summary>
/// "unreadTicketsCount": for each view that counts unread tickets (only the active one when
/// UpdateOnlyActiveView), the grid's own select runs as a count and gives the view's unread count,
/// which the view keeps as UnreadTicketsCountCached.
/// </summary>
public class UnreadTicketsCountsCallbackResponse : CallbackResponse
{
    public bool UpdateOnlyActiveView { get; set; }

    public Dictionary<Guid, int?> UnreadTicketsCounts { get; } = new Dictionary<Guid, int?>();

    public UnreadTicketsCountsCallbackResponse(CallbackModel model, WebGrid grid) : base(model, grid)
    {
    }

    public override async Task ExecuteAsync()
    {
        var activeView = _grid.ActiveView;
        var views = (UpdateOnlyActiveView ? new[] { activeView } : _grid.Views.ToArray())
            .Where(v => v != null && v.UnreadTicketsCountEnabled)
            .ToList();

        foreach (var view in views)
        {
            var select = _grid.GetSelectCallbackResponse(new CallbackModel
            {
                callback = "select",
                command = "show",
                getCountOnly = true,
                additionalData = new Dictionary<string, string> { ["__setViewId"] = view.ViewId.ToString() }
            });
            await select.ExecuteAsync();

            view.UnreadTicketsCountCached = select.UnreadTicketsCount;
            UnreadTicketsCounts[view.ViewId] = select.UnreadTicketsCount;
        }

        // Counting shows each view in turn; the one the user has open stays the active one.
        if (activeView != null)
        {
            _grid.ActiveView = activeView;
        }
    }

    public override string GetJson()
    {
        return JsonConvert.SerializeObject(new
        {
            callback = Callback,
            unreadTicketsCounts = UnreadTicketsCounts
        });
    }
}

/// <summary>
/// The same counts for a grid whose selects run optimized (the grid's GetSelectCallbackResponse
/// picks the optimized select).
/// </summary>
public class OptimizedUnreadTicketsCountsCallbackResponse : UnreadTicketsCountsCallbackResponse
{
    public OptimizedUnreadTicketsCountsCallbackResponse(CallbackModel model, WebGrid grid) : base(model, grid)
    {
    }
}
