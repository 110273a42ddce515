/*
 * Forwards software library requests to the static SwLib API. Unknown software is sent for
 * recognition and software scan issues are reported, each awaited with the caller's cancellation
 * token and no added handling.
 */
using Mimerex.API.AM.Model.SwLibrary;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.API.AM;

namespace Mimerex.WebApp.Service.AM
{
    public class SwLibService : ISwLibService
    {
        public async Task SendForRecognition(AddUnknownSwRequest request, CancellationToken cancellationToken)
        {
            await SwLib.CreateUnknownSwRequest(request, cancellationToken);
        }
        public async Task ReportSwScanIssueAsync(SwScanIssue issue, CancellationToken cancellationToken)
        {
            await SwLib.ReportSWScanIssueAsync(issue, cancellationToken);
        }
    }
}
