using Newtonsoft.Json;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Models.Grid.Callbacks;

/// <summary>
/// Applies the view the browser posted (and its command) to the grid and saves the grid's state,
/// without loading rows.
/// </summary>
public class UpdateViewCallbackResponse : CallbackResponse
{
    public UpdateViewCallbackResponse(CallbackModel model, WebGrid grid) : base(model, grid)
    {
    }

    public override Task ExecuteAsync()
    {
        UpdateRequestedView();
        return Task.CompletedTask;
    }

    public override string GetJson()
    {
        return JsonConvert.SerializeObject(new
        {
            view = RequestedView,
            stateString = StateString,
            viewRestored = ViewRestored,
            viewNewNotSaved = ViewNewNotSaved,
            additional = AdditionalParameters,
            callback = Callback
        });
    }
}
