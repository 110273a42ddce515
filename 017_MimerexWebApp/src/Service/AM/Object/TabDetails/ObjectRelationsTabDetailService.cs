/*
 * Builds the model for the "relations" tab of an object detail page. Object health is loaded only
 * when the requested tab mode is something other than Relations. In that case it is fetched for
 * the object id in the current person's locale and passed to the model together with the tab mode.
 * In Relations mode, the model gets just the id and the mode, and no health lookup is made.
 */
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.AM.Object.TabDetails.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.AM.Object.TabDetails
{
    public class ObjectRelationsTabDetailService : IObjectTabDetailService
    {
        private IObjectHealthService objectHealthService;

        private ICurrentPersonService currentPersonService;

        public string TabName => "relations";

        public ObjectRelationsTabDetailService(IObjectHealthService objectHealthService, ICurrentPersonService currentPersonService)
        {
            this.objectHealthService = objectHealthService;
            this.currentPersonService = currentPersonService;
        }

        public async Task<DetailBaseTabDetailModel> CreateTabDetailAsync(ObjectDetailContentModel model, CancellationToken cancellationToken)
        {
            if (model.TabMode != DetailTabMode.Relations)
            {
                return new ObjectDetailRelationsTabModel(model.Id, model.TabMode, await objectHealthService.GetObjectHealthAsync(model.Id, currentPersonService.GetCurrentPerson().LocaleId(), cancellationToken));
            }
            return new ObjectDetailRelationsTabModel(model.Id, model.TabMode);
        }
    }
}
