/*
 * Static facade over IScanService via ActionInvoker: one asynchronous method creates manual scan
 * requests, and two synchronous ones forward profile assignment and the LastSWScan query.
 */
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mimerex.API.AM
{
    public static class Scan
    {
        public static async Task AddManualScanRequestsAsync(IEnumerable<int> computerIds, int profileId, System.Threading.CancellationToken cancellationToken)
        {
            // The caller's cancellation token is passed straight on to
            // CreateManualScanRequestsAsync, and this method adds no handling of its own.
            await ActionInvoker<IScanService>.InvokeActionAsync(async Service => await Service.CreateManualScanRequestsAsync(computerIds, profileId, cancellationToken));
        }

        public static void SetScanProfile(IEnumerable<int> computerIds, int profileId)
        {
            ActionInvoker<IScanService>.InvokeAction(Service => Service.SetScanProfile(computerIds, profileId));
        }

        public static DateTime? LastSWScan(int computerId)
        {
            return ActionInvoker<IScanService>.InvokeAction(Service => Service.LastSWScan(computerId));
        }

    }
}
