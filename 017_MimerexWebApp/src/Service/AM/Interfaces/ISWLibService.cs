/*
 * Sends an AddUnknownSwRequest or a SwScanIssue to an implementation through two asynchronous,
 * cancellable calls, neither of which returns a result.
 */
using Mimerex.API.AM.Model.SwLibrary;

namespace Mimerex.WebApp.Service.AM.Interfaces
{
    public interface ISwLibService
    {
        Task SendForRecognition(AddUnknownSwRequest request, CancellationToken cancelationToken);
        Task ReportSwScanIssueAsync(SwScanIssue issue, CancellationToken cancelationToken);
    }
}
