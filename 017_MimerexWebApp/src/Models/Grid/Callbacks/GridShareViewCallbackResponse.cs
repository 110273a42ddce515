/*
 * Renders the share-view form partial for the requested view and returns its HTML with the grid
 * state as JSON. The requested view is updated before rendering, and rendering uses the grid's
 * cancellation token.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Mimerex.WebApp.Models.Grid.Callbacks;

public class GridShareViewCallbackResponse : CallbackResponse
{
    const string ViewName = "Grid/_ShareViewForm";

    public string Render { get; private set; }

    public GridShareViewCallbackResponse(CallbackModel model, WebGrid grid) : base(model, grid) { }

    public override async Task ExecuteAsync()
    {
        UpdateRequestedView();
        Render = await RenderViewAsync(ViewName, RequestedView, _grid.currentCancellationToken);
    }

    public override string GetJson()
    {
        return JsonConvert.SerializeObject(new
        {
            Uid = StateString,
            ViewNewNotSaved,
            Render,
            AdditionalParameters,
            Callback
        });
    }
}
