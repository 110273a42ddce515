using System.Threading.Tasks;

namespace Mimerex.WebApp.Models.Grid.Callbacks;

/// <summary>
/// "refreshRowOnly": the grid's select for the posted view and page, run again so the browser can
/// replace the rows it shows by their keys without reloading the view.
/// </summary>
public class RefreshRowOnlyCallbackResponse : CallbackResponse
{
    private SelectCallbackResponse select;

    public RefreshRowOnlyCallbackResponse(CallbackModel model, WebGrid grid) : base(model, grid)
    {
    }

    public override async Task ExecuteAsync()
    {
        select = _grid.GetSelectCallbackResponse(_model);
        await select.ExecuteAsync();
    }

    public override string GetJson()
    {
        return select?.GetJson() ?? base.GetJson();
    }
}
