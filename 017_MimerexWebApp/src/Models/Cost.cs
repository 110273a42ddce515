/*
 * Turns work time, travel time and travel distance entered on a form into values stored on tAct
 * rows, and back again. Times are held as text such as "1:30", parsed into TimeSpan on read and
 * formatted on write. Distance is held as a double, with zero treated as empty. UpdateAct writes
 * one act, and UpdateActs spreads the totals over several acts and saves each one. UpdateTicket
 * applies the values to a ticket's starting act, and SplitToMultipleTickets builds a per-ticket
 * share. Hours.Validate separately checks whether a string converts to a date/time.
 */
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Model;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.Common.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Models;

public static class Hours
{
    /// <summary>
    /// Checks whether the input can be converted to a date/time value
    /// </summary>
    public static bool Validate(string input)
    {
        // Conversion uses the current culture, and any exception from converting or formatting
        // counts as invalid.
        try
        {
            var x = Convert.ToDateTime(input);
            var d = x.ToString("HH:mm");
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}


/// <summary>
/// Form model for Cost
/// </summary>
public class WorkTimeCostModel
{
    // Locale sensitive string result of user input
    public string WorkTimeText { get; set; }

    // Locale sensitive string result of user input
    public string TravelTimeText { get; set; }

    private double? travelDistance;
    /// <summary>
    /// Reading rounds to two decimals, so 12.3456 reads as 12.35. Setting 0 stores null, so a zero
    /// distance reads back as null.
    /// </summary>
    public double? TravelDistance
    {
        get
        {
            if (travelDistance.HasValue)
                return Math.Round(travelDistance.Value, 2, MidpointRounding.AwayFromZero);

            return null;
        }
        set
        {
            if (value == 0)
            {
                travelDistance = null;
            }
            else
            {
                travelDistance = value;
            }
        }
    }

    // indicates that some time should be counted but might be free for Client
    // = shown in reports but not charged
    public bool DontCharge { get; set; }

    // allow show only questionmark: don't count / count, on screens where it might not be useful to see/edit the time
    public bool? ShowOnlyNoCharge { get; set; }

    public DateTime? Date { get; set; }
    public int? ActId { get; set; }

    /// <summary>
    /// Backed by WorkTimeText. Text that does not parse reads as null, and assigning null clears
    /// the text.
    /// </summary>
    public TimeSpan? WorkTime
    {
        get { return Parse(WorkTimeText); }
        set
        {
            if (value.HasValue)
                WorkTimeText = Format(value.Value);
            else
                WorkTimeText = null;
        }
    }

    public TimeSpan? TravelTime
    {
        get { return Parse(TravelTimeText); }
        set
        {
            if (value.HasValue)
                TravelTimeText = Format(value.Value);
            else
                TravelTimeText = null;
        }
    }

    /// <summary>
    /// Hours include whole days, so spans over a day keep counting: 1 day 2 h 5 min gives "26:05".
    /// Seconds are dropped.
    /// </summary>
    public static string Format(TimeSpan span)
    {
        return (span.Days * 24 + span.Hours).ToString() + ":" + span.ToString("mm");
    }

    /// <summary>
    /// Accepts digits only, as "minutes" or "hours:minutes". Minutes may exceed 59, so "90" and
    /// "1:30" both give 1 h 30 min.
    /// </summary>
    static System.Text.RegularExpressions.Regex _parser = new System.Text.RegularExpressions.Regex("^(?:(?<hours>[0-9]+):)?(?<mins>[0-9]+)$");
    static private TimeSpan? Parse(string text)
    {
        if (string.IsNullOrEmpty(text)) return null;
            
        // Digit strings too large for int, or hours too large for TimeSpan, throw and end up as
        // null.
        try
        {
            var match = _parser.Match(text);

            if (match.Success)
            {
                var h = match.Groups["hours"].Success ? int.Parse(match.Groups["hours"].Value) : 0;
                var m = match.Groups["mins"].Success ? int.Parse(match.Groups["mins"].Value) : 0;
                    
                return new TimeSpan(h, m, 0);
            };
        }
        catch
        {
            return null;
        }

        return null;
    }

    /// <summary>
    /// Empty text fields pass, and non-empty ones must parse. The distance check uses the stored
    /// value before rounding.
    /// </summary>
    public bool Validate()
    {
        if (!string.IsNullOrEmpty(WorkTimeText))
        {
            if (!Parse(WorkTimeText).HasValue) return false;
        }
        if (!string.IsNullOrEmpty(TravelTimeText))
        {
            if (!Parse(TravelTimeText).HasValue) return false;
        }

        if (travelDistance.HasValue  && travelDistance < 0)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Same rules as Validate, but the first failing field throws a ValidationException keyed by
    /// its form field name instead of returning false.
    /// </summary>
    public bool TryValidate()
    {
        if (!string.IsNullOrEmpty(WorkTimeText))
        {
            if (!Parse(WorkTimeText).HasValue)
                throw new ValidationException("Cost.WorkTimeText", Resources.Localization.InvalidCostFormat);
        }
        if (!string.IsNullOrEmpty(TravelTimeText))
        {
            if (!Parse(TravelTimeText).HasValue)
                throw new ValidationException("Cost.TravelTimeText", Resources.Localization.InvalidCostFormat);
        }

        if (travelDistance.HasValue && travelDistance < 0)
        {
            throw new ValidationException("Cost.travelDistance", Resources.Localization.InvalidFormat);
        }       
        return true;
    }

    public WorkTimeCostModel()
    {
        DontCharge = false;
        Date = DateTime.Today;
    }

    /// <summary>
    /// Fields are copied only for an existing act with an id above zero; otherwise the model keeps
    /// defaults, with Date left null. Stored decimal hours become text, so 1.5 gives "1:30".
    /// </summary>
    public WorkTimeCostModel(tAct act)
    {
        if (act is not null && act.iActId > 0)
        {
            TravelTime = act.nActTravelHours is null ? null : TimeSpan.FromHours(act.nActTravelHours.Value);
            WorkTime = act.nActWorkHours is null ? null : TimeSpan.FromHours(act.nActWorkHours.Value);
            TravelDistance = act.nActTravelKm;
            DontCharge = act.bNoCharge;
            Date = act.dAct.Value.ToUserLocal().Date;
            ActId = act.iActId;
        }
    }

    public WorkTimeCostModel(double? workTime, double? travelTime, double? travelDistance)
    {
        TravelTime = travelTime is null ? null : TimeSpan.FromHours(travelTime.Value);
        WorkTime = workTime is null ? null : TimeSpan.FromHours(workTime.Value);
        TravelDistance = travelDistance;
    }

    /// <summary>
    /// True when ShowOnlyNoCharge is true. Otherwise it depends on the current person holding the
    /// WorkTime global role.
    /// </summary>
    public bool Visible
    {
        get
        {
            if (ShowOnlyNoCharge.HasValue)
                if (ShowOnlyNoCharge.Value) return true;

            return PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.WorkTime, true);
        }
    }

    public bool ShowAutoTimeButton
    {
        get { return PersonPrincipal.CurrentPerson.IsWorking(); }
    }

    /// <summary>
    /// Times are written as decimal hours, so "1:30" stores 1.5. Text that does not parse stores
    /// null.
    /// </summary>
    public void UpdateAct(tAct act)
    {
        act.nActTravelHours = TravelTime is null ? null : TravelTime.Value.TotalHours;
        act.nActWorkHours = WorkTime is null ? null : WorkTime.Value.TotalHours;
        act.nActTravelKm = TravelDistance;
        act.bNoCharge = DontCharge;
    }

    /// <summary>
    /// Distributes time and travel costs of total to multiple acts
    /// </summary>
    /// <param name="acts"></param>
    public void UpdateActs(List<tAct> acts)
    {
        if (!acts.Any())
            return;

        double? totalWorkTime = WorkTime is null ? null : WorkTime.Value.TotalHours;
        double? totalTravelTime = TravelTime is null ? null : TravelTime.Value.TotalHours;
        double? totalTravelKm = TravelDistance is null ? null : TravelDistance.Value;
        // i counts the acts still to process, including the current one. Each share is therefore
        // the remaining total divided by i.
        int i = acts.Count;
        for (int idx = 0; idx < acts.Count; idx++)
        {
            var act = acts[idx];

            double result; // to store time split value

            // time
            if (totalWorkTime.HasValue)
            {
                // Each share is rounded to whole minutes and then subtracted, so rounding
                // differences carry into later acts. For example, 20 minutes over 3 acts gives 7
                // first, and the remaining 13 are then split over the other 2.
                result = RoundToMin(totalWorkTime.Value / i);

                totalWorkTime -= result; // save remaining time for next cycles
                act.nActWorkHours = result;
            }
            else act.nActWorkHours = null;

            // travel time
            if (totalTravelTime.HasValue)
            {
                result = RoundToMin(totalTravelTime.Value / i);

                totalTravelTime -= result; // save remaining time for next cycles
                act.nActTravelHours = result;
            }
            else
                act.nActTravelHours = null;

            // travel Km
            if (totalTravelKm.HasValue)
            {
                // Distance uses the same remaining-total scheme but is not rounded.
                result = totalTravelKm.Value / (double)i;

                totalTravelKm -= result;  // save remaining Km for next cycles
                act.nActTravelKm = result;
            }
            else
                act.nActTravelKm = null;

            // act cost is DontCharge
            act.bNoCharge = DontCharge;

            // DB save
            using (ScopeInfo si = ConnectionScope.Get())
            {
                // Each act is saved through its own connection scope as it is processed.
                si.Connection.Update(act, si.Transaction);
            }
            i--;
        }
    }

    /// <summary>
    /// Converts to minutes, keeps the whole part and adds one when the fraction is 0.5 or more. For
    /// example, 0.2575 h is 15.45 min, which gives 15 min, or 0.25 h.
    /// </summary>
    private double RoundToMin(double dTime)
    {
        var accurateMin = dTime * 60.0; // convert time to minutes

        var intMin = (int)accurateMin;

        // round to higher value only if above point 5
        var roundedMin = (((accurateMin - intMin) >= 0.5) ? intMin + 1 : intMin);

        return roundedMin / 60.0; // convert back to hours (decimal format)
    }

    public void UpdateTicket(int ticketId)
    {
        int actId = -1;
        using (ScopeInfo si = ConnectionScope.Get())
        {
            // When no ticket row matches, FirstOrDefault gives 0, and that value is passed to
            // tAct.Get.
            actId = si.Connection.Query<int>(@"
                SELECT liHdTicketStartingActId
				FROM tHdTicket
				WHERE iHdTicketId = @id",
        new { id = ticketId }, si.Transaction).FirstOrDefault();
        }

        tAct act = tAct.Get(actId);

        // The model's values are copied onto the starting act before act.Update saves it.
        UpdateAct(act);

        act.Update();
    }

    public CostModel ToApiCostModel()
    {
        // TravelDistance goes through the rounding getter, so the API model receives two decimals.
        return new CostModel
        {
            TravelTime = TravelTime,
            WorkTime = WorkTime,
            TravelDistance = TravelDistance,
            DontCharge = DontCharge
        };
    }

    /// <summary>
    /// Splits the worktime cost model evenly across multiple tickets
    /// </summary>
    /// <returns>Cost model holding the share of a single ticket</returns>
    public WorkTimeCostModel SplitToMultipleTickets(int ticketCount)
    {
        // Each total is divided by ticketCount without rounding, so 3 h of work over 2 tickets
        // gives "1:30". The new model keeps DontCharge and gets today's Date from the default
        // constructor.
        double? workHours = WorkTime?.TotalHours;
        double? travelHours = TravelTime?.TotalHours;
        double? travelKm = TravelDistance;
        WorkTimeCostModel lastActTimeModel = new()
        {
            WorkTime = workHours is null ? null : TimeSpan.FromHours(workHours.Value / ticketCount),
            TravelTime = travelHours is null ? null : TimeSpan.FromHours(travelHours.Value / ticketCount),
            TravelDistance = travelKm is null ? null : (travelKm.Value) / ticketCount,
            DontCharge = DontCharge
        };

        return lastActTimeModel;
    }
}
