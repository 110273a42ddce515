/*
 * Software library operations; the download call reports its result as a bool, and both flag
 * checks mirror ISwLibRepository.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Interfaces
{
    public interface ISwLibService
    {
        Task<bool> DownloadAndUpdateLibraryAsync(CancellationToken cancellationToken);
        bool IsAutomaticUpdateEnabled();
        bool IsSearchUnknownSwEnabled();
        Task SendSwLibUnknownRegAsync(CancellationToken cancellationToken);
    }
}
