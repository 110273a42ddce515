/*
 * A single call that updates articles; the cancellation token is optional.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Interfaces
{
    public interface ISharePointExtractorService
    {
        Task UpdateArticlesAsync(CancellationToken cancellationToken = default);
    }
}
