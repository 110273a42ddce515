/*
 * Delegates holiday updates to the holiday sync service with trace logging, passing the
 * cancellation token through. Any exception from the sync reaches the caller, since nothing here
 * catches it.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.Logging;
using Mimerex.API.SD.Service.Interfaces;

namespace Mimerex.Service.Services;

internal class UpdateHolidaysService : ServiceBase, IUpdateHolidaysService
{
    private readonly IHolidaySyncService holidaySyncService;

    public UpdateHolidaysService(
        ILogger<UpdateHolidaysService> logger,
        IHolidaySyncService holidaySyncService) : base(logger)
    {
        this.holidaySyncService = holidaySyncService;
    }

    public async Task UpdateHolidaysAsync(CancellationToken cancellationToken)
    {
        logger.LogTrace("");
        await holidaySyncService.UpdateHolidaysAsync(cancellationToken);
    }
}
