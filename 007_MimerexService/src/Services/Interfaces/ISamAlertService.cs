/*
 * SAM alert operations; two methods return an int, and only PlanExtraDetectionsForSamAlerts takes
 * a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Interfaces
{
    internal interface ISamAlertService
    {
        Task<int> CheckResolvedMissingLicenses();
        bool IsActivated();
        Task<int> PlanExtraDetectionsForSamAlerts(CancellationToken cancellationToken);
    }
}
