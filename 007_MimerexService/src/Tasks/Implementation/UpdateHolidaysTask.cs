/*
 * Refreshes holidays and operating hours about once a month. The cron schedule is derived from the
 * last update time, and Action stamps that time after each attempt. If no update has happened yet,
 * the target date is tomorrow.
 */
using Mimerex.API.Common.Service;
using Mimerex.Service.Services;
using Mimerex.Service.Utils;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks.Implementation;

internal class UpdateHolidaysTask : PeriodicAtTimeTask
{
    private readonly IUpdateHolidaysService updateHolidaysService;
    private readonly IPropertyService propertyService;

    public UpdateHolidaysTask(ILogger<UpdateHolidaysTask> logger, IServiceScopeFactory serviceScopeFactory,
        IActivationKeyService activationKeyService, IUpdateHolidaysService updateHolidaysService,
        IPropertyService propertyService) : base(logger, serviceScopeFactory, activationKeyService)
    {
        this.updateHolidaysService = updateHolidaysService;
        this.propertyService = propertyService;
    }


    protected override string Schedule
    {
        get
        {
            var lastUpdate = propertyService.Holidays_LastUpdate;

            var nextElement = GetNextUpdateTime(lastUpdate);

            // The hour range 0 to 5, the target day and month, and a wildcard go into the
            // expression; e.g. a last update on 15 March yields day "15" and month "4".
            return CronUtils.GetExpressionWithRandomMinuteHourRange(0, 5, nextElement.Day.ToString(), nextElement.Month.ToString(), "*");
        }
    }

    public override async Task Action(CancellationToken cancellationToken)
    {
        logger.LogTrace("Starting update of holidays and operating hours.");

        try
        {
            await updateHolidaysService.UpdateOpeningHoursAsync(cancellationToken);
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "An error occurred while updating operating hours.");
        }

        // The time is stamped outside the try, so a failed update also moves the next scheduled
        // date a month ahead.
        propertyService.Holidays_LastUpdate = DateTime.Now;

        logger.LogTrace("Finished update of holidays and operating hours.");
    }

    private static DateTime GetNextUpdateTime(DateTime? lastUpdate)
    {
        if (lastUpdate == null)
        {
            return DateTime.Now.AddDays(1);
        }

        // AddMonths clamps to the last day of the month, so 31 January becomes 28 or 29 February.
        return ((DateTime)lastUpdate).AddMonths(1);
    }
}
