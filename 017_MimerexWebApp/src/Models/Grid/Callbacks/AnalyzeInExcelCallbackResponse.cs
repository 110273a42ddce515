/*
 * Stores the incoming callback model in the cache under the analyze-in-Excel key, then reports the
 * grid's session and view state back as JSON. ExecuteAsync does its work synchronously and returns
 * an already completed task.
 */
using Mimerex.WebApp.Infrastructure;
using Microsoft.AspNetCore.Mvc.Rendering;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Models.Grid.Callbacks
{
    public class AnalyzeInExcelCallbackResponse: CallbackResponse
    {
        public AnalyzeInExcelCallbackResponse(CallbackModel model, WebGrid grid): base(model, grid)
        {
        }

        public override Task ExecuteAsync()
        {
            API.Utils.CacheUtil.UpdateOrCreateItem(CacheIdUtils.AnalyzeInExcel(), _model, 60);
            return Task.CompletedTask;
        }

        public override string GetJson()
        {
            // The anonymous object's property names become the JSON keys, so renaming one changes
            // what the client receives.
            return JsonConvert.SerializeObject(new
            {
                state = StateString,
                sessionId = SessionId,
                viewUnsaved = ViewNewNotSaved,
                additionalParameters = AdditionalParameters,
                callback = Callback
            });
        }
    }
}
