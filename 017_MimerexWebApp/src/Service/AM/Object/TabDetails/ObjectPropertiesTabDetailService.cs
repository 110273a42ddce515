/*
 * Builds the model for the "property" tab of an object detail page, carrying only the object id.
 * The model is created synchronously. The token is checked once for cancellation, and the result
 * is wrapped with Task.FromResult, with no data loaded here.
 */
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Service.AM.Object.TabDetails.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.AM.Object.TabDetails
{
    public class ObjectPropertiesTabDetailService : IObjectTabDetailService
    {
        public string TabName => "property";

        public async Task<DetailBaseTabDetailModel> CreateTabDetailAsync(ObjectDetailContentModel model, CancellationToken cancellationToken)
        {
            ObjectDetailPropertiesTabModel result = new ObjectDetailPropertiesTabModel(model.Id);
            cancellationToken.ThrowIfCancellationRequested();
            DetailBaseTabDetailModel detailBaseTabDetailModel = await Task.FromResult(result);
            return detailBaseTabDetailModel;
        }
    }
}
