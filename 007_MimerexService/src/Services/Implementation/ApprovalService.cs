/*
 * Times the approval lookup of ticket ids that are due for expiration and returns those ids
 * unchanged. When the performance service allows it, the call also writes a record holding the
 * ticket count, the start time and the elapsed time.
 */
using Mimerex.API.Common.Service;
using Mimerex.Global.Performance.Models;
using Mimerex.Global.Performance.Models.AppOperation;
using Mimerex.Service.Repository;
using Microsoft.Extensions.Logging;
using Rebex.Mail;
using System.Diagnostics;

namespace Mimerex.Service.Services.Implementation
{
    public class ApprovalService : ServiceBase, IApprovalService
    {
        private readonly IPerformanceService performanceService;
        private readonly API.SD.Service.IApprovalService approvalService;

        public ApprovalService(
            ILogger<ApprovalService> logger,
            IPerformanceService performanceService,
            API.SD.Service.IApprovalService approvalService) : base(logger)
        {
            this.performanceService = performanceService;
            this.approvalService = approvalService;
        }

        public IEnumerable<int> GetTicketIdsForExpiration()
        {
            // This is taken before the call, so the performance record holds the moment the
            // operation started rather than when it finished.
            DateTime dtInserted = DateTime.UtcNow;
            Stopwatch sw = new Stopwatch();

            sw.Restart();
            IEnumerable<int> ticketIds = approvalService.GetTicketIdsForExpiration();
            sw.Stop();

            // The ticket count is worked out only when a record will be written, so turning
            // recording off avoids the extra pass over the ids.
            if (performanceService.ShouldWriteRecord(OperationType.AppOp_ApprovalCheckbackTickets))
            {
                performanceService.CreateAndAddPerfRecord(
                    operationType: OperationType.AppOp_ApprovalCheckbackTickets,
                    operationData: new[]
                    {
                        new AppOperationData("TicketCount", ticketIds.Count()),
                    },
                    dtInsertedUtc: dtInserted,
                    stopwatch: sw);
            }

            return ticketIds;
        }
    }
}
