/*
 * Builds the model for the "relatedTickets" tab of an object detail page from the object id alone.
 * The model is created synchronously. The token is checked once for cancellation, and the result
 * is wrapped with Task.FromResult without any data access.
 */
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Service.AM.Object.TabDetails.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.AM.Object.TabDetails
{
    public class ObjectRelatedTicketsTabDetailService : IObjectTabDetailService
    {
        public string TabName => "relatedTickets";

        public async Task<DetailBaseTabDetailModel> CreateTabDetailAsync(ObjectDetailContentModel model, CancellationToken cancellationToken)
        {
            ObjectDetailRelatedTicketsTabModel result = new ObjectDetailRelatedTicketsTabModel(model.Id);
            cancellationToken.ThrowIfCancellationRequested();
            DetailBaseTabDetailModel detailBaseTabDetailModel = await Task.FromResult(result);
            return detailBaseTabDetailModel;
        }
    }
}
