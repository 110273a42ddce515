/*
 * Builds the model for the "diary" tab of an object detail page from the object id alone. The
 * model is created synchronously. The cancellation token is checked once, and the model is
 * returned through Task.FromResult without loading anything.
 */
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Service.AM.Object.TabDetails.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.AM.Object.TabDetails
{
    public class ObjectDiaryTabDetailService : IObjectTabDetailService
    {
        public string TabName => "diary";

        public async Task<DetailBaseTabDetailModel> CreateTabDetailAsync(ObjectDetailContentModel model, CancellationToken cancellationToken)
        {
            ObjectDetailDiaryTabModel tab = new ObjectDetailDiaryTabModel(model.Id);
            cancellationToken.ThrowIfCancellationRequested();
            DetailBaseTabDetailModel detailBaseTabDetailModel = await Task.FromResult(tab);
            return detailBaseTabDetailModel;
        }
    }
}
