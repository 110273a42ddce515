/*
 * Builds the model for the "objectRules" tab of an object detail page from the object id alone.
 * The model is created synchronously. The token is checked once for cancellation, and the result
 * is wrapped with Task.FromResult without loading data.
 */
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Service.AM.Object.TabDetails.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.AM.Object.TabDetails
{
    public class ObjectObjectRulesTabDetailService : IObjectTabDetailService
    {
        public string TabName => "objectRules";

        public async Task<DetailBaseTabDetailModel> CreateTabDetailAsync(ObjectDetailContentModel model, CancellationToken cancellationToken)
        {
            ObjectDetailObjectRulesTabModel tab = new ObjectDetailObjectRulesTabModel(model.Id);
            cancellationToken.ThrowIfCancellationRequested();
            DetailBaseTabDetailModel detailBaseTabDetailModel = await Task.FromResult(tab);
            return detailBaseTabDetailModel;
        }
    }
}
