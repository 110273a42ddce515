/*
 * Wraps the approval lookup of ticket ids due for expiration with timing. The call is measured by
 * a stopwatch, and when the performance service allows it for this operation type, a record
 * carrying the ticket count is stored. The ids are then returned unchanged.
 */
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.Common.Service.Interfaces;
using static Mimerex.Global.Performance.Models.AppOperation;
using Mimerex.Global.Performance.Models;
using System.Diagnostics;
using Mimerex.Service.Models;

namespace Mimerex.Service.Services;

public class ApprovalService : ServiceBase, IApprovalService
{
    private readonly IPerformanceService performanceService;
    private readonly Mimerex.API.SD.Service.Interfaces.IApprovalService approvalService;

    public ApprovalService(
        ILogger<ApprovalService> logger,
        IPerformanceService performanceService,
        Mimerex.API.SD.Service.Interfaces.IApprovalService approvalService) : base(logger)
    {
        this.performanceService = performanceService;
        this.approvalService = approvalService;
    }

    public IEnumerable<int> GetTicketIdsForExpiration()
    {
        // Captured before the call, so the record's timestamp marks when the check began rather
        // than when it ended.
        var saveRecordAt = DateTime.UtcNow;
        var swPerformance = new Stopwatch();
        swPerformance.Restart();
        var ticketIds = approvalService.GetTicketIdsForExpiration();
        swPerformance.Stop();

        // Count() enumerates the returned sequence only when a record is actually written.
        if (performanceService.ShouldWriteRecord(OperationType.AS_ApprovalExpirationCheck))
        {
            performanceService.CreateAndAddPerfRecord(OperationType.AS_ApprovalExpirationCheck, [
                new AppOperationData("TicketCount", ticketIds.Count())],
                saveRecordAt, swPerformance);
        }
        return ticketIds;
    }
}
