/*
 * Refreshes holidays and operating hours about once a month, at a cron slot derived from the
 * Holidays_LastUpdate property. Action stores the current time in that property after every
 * attempt. The next Schedule read then moves the slot one month on, even after a failed update.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Mimerex.Service.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks;

internal class UpdateHolidaysTask : PeriodicAtTimeTask
{
    private readonly IUpdateHolidaysService updateHolidaysService;
    private readonly IPropertyService propertyService;

    public UpdateHolidaysTask(
        ILogger<UpdateHolidaysTask> logger, IServiceScopeFactory serviceScopeFactory, IActivationKeyService activationKeyService,
        IUpdateHolidaysService updateHolidaysService,IPropertyService propertyService)
        : base(logger, serviceScopeFactory, activationKeyService)
    {
        this.updateHolidaysService = updateHolidaysService;
        this.propertyService = propertyService;
    }

    /// <summary>Set time range between 00 and 05 for update, to decrease amount of server activity in same time</summary>
    protected override string Schedule
    {
        get
        {
            // Schedule is rebuilt from the property on each read, so the day and month follow the
            // latest stored update time.
            DateTime? lastUpdate = propertyService.Holidays_LastUpdate;
            DateTime nextUpdateTime = GetNextUpdateTime(lastUpdate);
            // Only the day and month of the next update time go into the expression; the hour
            // range 0 to 5 and the minute are left to CronUtils.
            return CronUtils.GetExpressionWithRandomMinuteHourRange(0, 5, nextUpdateTime.Day.ToString(), nextUpdateTime.Month.ToString());
        }
    }

    public override async Task Action(CancellationToken cancellationToken)
    {
        logger.LogTrace("Starting update of holidays and operating hours.");

        try
        {
            await updateHolidaysService.UpdateHolidaysAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while updating operating hours.");
        }

        // This runs after the catch as well. A failed update is therefore not retried until the
        // following month's slot. The time comes from local DateTime.Now.
        propertyService.Holidays_LastUpdate = DateTime.Now;
        logger.LogTrace("Finished update of holidays and operating hours.");
    }
    
    /// <summary>
    /// With no previous update the result is tomorrow, otherwise one month after the last update.
    /// AddMonths clamps to the end of a shorter month, so the 31st followed by a 30-day month gives
    /// the 30th.
    /// </summary>
    private static DateTime GetNextUpdateTime(DateTime? lastUpdate)
    {
        if (lastUpdate == null)
        {
            return DateTime.Now.AddDays(1);
        }

        return lastUpdate.Value.AddMonths(1);
    }
}
