/*
 * Turns an ObjectDetailContentModel into a DetailBaseTabDetailModel through a factory method whose
 * signature matches IObjectTabDetailService.CreateTabDetailAsync.
 */
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.Detail;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.AM.Object.TabDetails.Interfaces
{
    public interface IObjectTabDetailFactory
    {
        Task<DetailBaseTabDetailModel> CreateTabDetailAsync(ObjectDetailContentModel model, CancellationToken cancellationToken);
    }
}
