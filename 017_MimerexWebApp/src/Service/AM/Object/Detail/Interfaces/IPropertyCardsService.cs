/*
 * Builds the PropertyCardsViewModel for an object id in one asynchronous, cancellable call.
 */
using Mimerex.WebApp.ViewModels.AM.Object;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.AM.Object.Detail.Interfaces
{
    public interface IPropertyCardsService
    {
        Task<PropertyCardsViewModel> GetPropertyCardsAsync(int objectId, CancellationToken cancellationToken);
    }
}
