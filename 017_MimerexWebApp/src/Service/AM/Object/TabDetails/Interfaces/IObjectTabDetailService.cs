/*
 * Describes one tab-detail builder: it exposes a read-only TabName and creates a
 * DetailBaseTabDetailModel from an ObjectDetailContentModel.
 */
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.Detail;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.AM.Object.TabDetails.Interfaces
{
    public interface IObjectTabDetailService
    {
        string TabName { get; }

        Task<DetailBaseTabDetailModel> CreateTabDetailAsync(ObjectDetailContentModel model, CancellationToken cancellationToken);
    }
}
