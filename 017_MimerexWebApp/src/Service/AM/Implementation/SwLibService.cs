/*
 * Passes unknown-software recognition requests and software scan issue reports to the static SwLib
 * API, awaiting each call with the caller's cancellation token.
 */
using Mimerex.API.AM;
using Mimerex.API.AM.Model.SwLibrary;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.AM.Implementation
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
