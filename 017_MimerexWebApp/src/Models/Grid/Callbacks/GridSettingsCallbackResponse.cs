/*
 * Renders the table-settings partial view for the requested view into an HTML string. It then
 * returns that string with the grid state as JSON. UpdateRequestedView runs first so the partial
 * sees the current view, and rendering can be cancelled through the grid's token.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Grid;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Mimerex.WebApp.Models.Grid.Callbacks
{
    public class GridSettingsCallbackResponse : CallbackResponse
    {
        const string ViewName = "Grid/_TableSettings";

        public string Render { get; private set; }

        public GridSettingsCallbackResponse(CallbackModel model, WebGrid grid) : base(model, grid) { }

        public override async Task ExecuteAsync()
        {
            UpdateRequestedView();
            Render = await RenderViewAsync(ViewName, RequestedView, _grid.currentCancellationToken);
        }

        /// <summary>
        /// Render is null unless ExecuteAsync has completed.
        /// </summary>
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
}
