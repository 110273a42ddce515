/*
 * Backs a form that edits the recurrence plan of a stored ticket template: whether it runs, which
 * daily, weekly, monthly or yearly pattern it follows, and when it stops. The id constructor seeds
 * defaults from the current date, overlays the stored row, and turns its fields into the choice
 * strings and dropdown lists the form binds to. After binding, Validate maps those strings back
 * onto the mode flags and records errors in the model state. Execute then writes only the fields
 * of the chosen mode inside a transaction, resets the creation counters when the plan differs from
 * the stored one, and afterwards calls TicketPlanning for the template.
 */
using Mimerex.API.Internal;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Dapper;
using Dapper.Contrib.Extensions;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Collections.Generic;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// Inherits the template's stored columns, so the same properties serve as form fields, as the
    /// values compared with the database row, and as the values written back to it.
    /// </summary>
    public class TicketTemlateScheduleModel : TicketTemplate
    {
        /// <summary>
        /// Chosen mode, as one of "daily", "weekly", "monthly" or "yearly". Validate derives the
        /// Daily, Weekly, Monthly and Yearly flags from it, and any other string leaves all four
        /// false.
        /// </summary>
        public string RepetitionMethod { get; set; }
        /// <summary>
        /// Sub-choice inside the daily mode, named after the field it uses: "DailyEveryXDays",
        /// "DailyEveryWeekday" or "DailyAfterClosing". The weekly, monthly and yearly strings below
        /// follow the same naming.
        /// </summary>
        public string DailyRepetition { get; set; }
        public string WeeklyRepetition { get; set; }
        public string MonthlyRepetition { get; set; }
        public string YearlyRepetition { get; set; }
        /// <summary>
        /// How the plan ends: "count" keeps EndAfter and "date" keeps EndDate. With "unlimited" or
        /// any other string, Execute stores both as null.
        /// </summary>
        public string RepetitionEnd { get; set; }
        /// <summary>
        /// SLA default read from the template's column values in LoadStuff; it is 0 when none is
        /// set.
        /// </summary>
        public int SlaId { get; set; }

        /// <summary>
        /// Dropdown items built by FillStaticLists, with the current value marked as selected;
        /// Validate and Execute do not read them.
        /// </summary>
        public List<SelectListItem> MonthlyEveryXDayInWeekList { get; set; }
        public List<SelectListItem> MonthlyDayInWeekList { get; set; }
        public List<SelectListItem> YearlyDayInMonthOnMonthList { get; set; }
        public List<SelectListItem> YearlyEveryXDayInWeekList { get; set; }
        public List<SelectListItem> YearlyDayInWeekList { get; set; }
        public List<SelectListItem> YearlyDayInWeekOnMonthList { get; set; }
        /// <summary>
        /// Date wrappers the form edits. Validate and Execute take the start and end dates from
        /// their Value rather than from the inherited properties.
        /// </summary>
        public CustomDateTimeModel CustomStartDate { get; set; }
        /// <summary>
        /// Starts true in SetDefaults and is cleared only when Validate rejects the start date.
        /// </summary>
        public bool CustomStartDateValid { get; set; }        
        public CustomDateTimeModel CustomEndDate { get; set; }
        public bool Popup { get; set; }

        /// <summary>
        /// Builds the model from date-based defaults alone, without reading the database. The
        /// wrappers take whatever StartDate and EndDate the base type holds at that point.
        /// </summary>
        public TicketTemlateScheduleModel() 
        {
            SetDefaults();
            FillStaticLists();
            CustomStartDate = new CustomDateTimeModel(StartDate, true, false);
            CustomEndDate = new CustomDateTimeModel(EndDate, true, false);
            Popup = false;
        }

        /// <summary>
        /// Order matters here. Defaults come first so LoadStuff can overwrite them. The lists come
        /// next, so their selected items reflect the loaded values. The date wrappers come last, so
        /// they hold the loaded StartDate and EndDate.
        /// </summary>
        public TicketTemlateScheduleModel(int id)
        {
            // Must be set before LoadStuff, which reads the row by this id.
            this.id = id;
            SetDefaults();
            LoadStuff();
            FillStaticLists();
            CustomStartDate = new CustomDateTimeModel(StartDate, true, false);
            CustomEndDate = new CustomDateTimeModel(EndDate, true, false);
            Popup = false;
        }

        /// <summary>
        /// Fills every schedule field with a starting value derived from the current local date.
        /// LoadStuff later replaces only the fields of the mode that is stored, so the rest keep
        /// these proposals.
        /// </summary>
        void SetDefaults()
        {
            Daily = true;
            DailyEveryXDays = 1;
            DailyAfterClosing = 1;
            WeeklyEveryXDays = 1;
            var now = DateTime.Now;
            // Ticks only today's weekday, so a new weekly plan proposes the current day.
            switch (now.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    WeeklyMonday = true;
                    break;
                case DayOfWeek.Tuesday:
                    WeeklyTuesday = true;
                    break;
                case DayOfWeek.Wednesday:
                    WeeklyWednesday = true;
                    break;
                case DayOfWeek.Thursday:
                    WeeklyThursday = true;
                    break;
                case DayOfWeek.Friday:
                    WeeklyFriday = true;
                    break;
                case DayOfWeek.Saturday:
                    WeeklySaturday = true;
                    break;
                case DayOfWeek.Sunday:
                    WeeklySunday = true;
                    break;
            }
            WeeklyAfterClosing = 1;
            MonthlyDayInMonth = now.Day;
            MonthlyDayInMonthEveryXMonths = 1;
            // Week of the month computed from the day number. Day 10 gives 10 / 7 + 1 = 2, days 1
            // to 6 give 1, and days 28 to 31 give 5, which the dropdown labels as the last
            // occurrence.
            MonthlyEveryXDayInWeek = (now.Day / 7) + 1;
            // Uses the DayOfWeek number, in which Sunday is 0 and Saturday is 6.
            MonthlyDayInWeek = (int)now.DayOfWeek;
            MonthlyDayInWeekEveryXMonths = 1;
            MonthlyAfterClosing = 1;
            YearlyDayInMonth = now.Day;
            YearlyDayInMonthOnMonth = now.Month;
            YearlyEveryXDayInWeek = (now.Day / 7) + 1;
            YearlyDayInWeek = (int)now.DayOfWeek;
            YearlyDayInWeekOnMonth = now.Month;
            YearlyAfterClosing = 1;
            CustomStartDateValid = true;
            // Proposes ten occurrences; RepetitionEnd itself is left unset here.
            EndAfter = 10;
        }

        /// <summary>
        /// Must run after the values are final, because each list marks as selected the item equal
        /// to the current value. A null value falls back to 1.
        /// </summary>
        void FillStaticLists()
        {
            MonthlyEveryXDayInWeekList = new List<SelectListItem>();
            FillWithEveryXDayInWeek(MonthlyEveryXDayInWeekList, MonthlyEveryXDayInWeek.GetValueOrDefault(1));
            MonthlyDayInWeekList = new List<SelectListItem>();
            FillWithDayInWeek(MonthlyDayInWeekList, MonthlyDayInWeek.GetValueOrDefault(1));
            YearlyDayInMonthOnMonthList = new List<SelectListItem>();
            FillWithMonth(YearlyDayInMonthOnMonthList, YearlyDayInMonthOnMonth.GetValueOrDefault(1));
            YearlyEveryXDayInWeekList = new List<SelectListItem>();
            FillWithEveryXDayInWeek(YearlyEveryXDayInWeekList, YearlyEveryXDayInWeek.GetValueOrDefault(1));
            YearlyDayInWeekList = new List<SelectListItem>();
            FillWithDayInWeek(YearlyDayInWeekList, YearlyDayInWeek.GetValueOrDefault(1));
            YearlyDayInWeekOnMonthList = new List<SelectListItem>();
            FillWithMonth(YearlyDayInWeekOnMonthList, YearlyDayInWeekOnMonth.GetValueOrDefault(1));
        }

        /// <summary>
        /// Adds options 1 to 4, shown as "1." to "4.", then option 5 with the localized last label.
        /// A selected value outside 1 to 5 leaves no item selected.
        /// </summary>
        void FillWithEveryXDayInWeek(List<SelectListItem> list, int selected)
        {
            for (int i = 1; i < 5; i++)
            {
                var s = new SelectListItem();
                s.Text = i.ToString() + ".";
                s.Value = i.ToString();
                s.Selected = i == selected;
                list.Add(s);
            }
            var ss = new SelectListItem();
            ss.Text = Localization.Last;
            ss.Value = "5";
            ss.Selected = 5 == selected;
            list.Add(ss);
        }

        /// <summary>
        /// Adds values 1 to 7 for Monday through Sunday, 8 for a plain day and 9 for a weekday, in
        /// lower case except the weekday label. For example, selected 3 marks Wednesday.
        /// </summary>
        void FillWithDayInWeek(List<SelectListItem> list, int selected)
        {
            for (int i = 1; i < 10; i++)
            {
                var s = new SelectListItem();
                switch (i)
                {
                    case 1: s.Text = Localization.Monday.ToLower(); break;
                    case 2: s.Text = Localization.Tuesday.ToLower(); break;
                    case 3: s.Text = Localization.Wednesday.ToLower(); break;
                    case 4: s.Text = Localization.Thursday.ToLower(); break;
                    case 5: s.Text = Localization.Friday.ToLower(); break;
                    case 6: s.Text = Localization.Saturday.ToLower(); break;
                    case 7: s.Text = Localization.Sunday.ToLower(); break;
                    case 8: s.Text = Localization.Day.ToLower(); break;
                    case 9: s.Text = Localization.WeekDay; break;
                }
                s.Value = i.ToString();
                s.Selected = i == selected;
                list.Add(s);
            }
        }

        /// <summary>
        /// Adds the twelve months in calendar order with values 1 to 12, taking their names from
        /// the localized resources.
        /// </summary>
        void FillWithMonth(List<SelectListItem> list, int selected)
        {
            for (int i = 1; i < 13; i++)
            {
                var s = new SelectListItem();
                switch (i)
                {
                    case 1: s.Text = Localization.January; break;
                    case 2: s.Text = Localization.February; break;
                    case 3: s.Text = Localization.March; break;
                    case 4: s.Text = Localization.April; break;
                    case 5: s.Text = Localization.May; break;
                    case 6: s.Text = Localization.June; break;
                    case 7: s.Text = Localization.Jule; break;
                    case 8: s.Text = Localization.August; break;
                    case 9: s.Text = Localization.September; break;
                    case 10: s.Text = Localization.October; break;
                    case 11: s.Text = Localization.November; break;
                    case 12: s.Text = Localization.December; break;
                }
                s.Value = i.ToString();
                s.Selected = i == selected;
                list.Add(s);
            }
        }

        /// <summary>
        /// Reads the stored template by id and derives the choice strings from which of its fields
        /// are filled. It copies the stored schedule over the defaults only when planning is on.
        /// </summary>
        void LoadStuff()
        {
            using (var scope = ConnectionScope.Get())
            {
                var t = scope.Connection.Get<TicketTemplate>(id);
                // Precedence is weekly, then monthly, then yearly, with daily as the fallback. A
                // row with both Weekly and Monthly set reads as "weekly", and a row with no flag
                // set reads as "daily".
                RepetitionMethod = t.Weekly ? "weekly" : (t.Monthly ? "monthly" : (t.Yearly ? "yearly" : "daily"));
                // DailyEveryWeekday wins first, then a DailyAfterClosing above 0, otherwise every
                // X days. A null DailyAfterClosing counts as 0.
                DailyRepetition = !t.DailyEveryWeekday ? (t.DailyAfterClosing.GetValueOrDefault(0) > 0 ? "DailyAfterClosing" : "DailyEveryXDays") : "DailyEveryWeekday";
                WeeklyRepetition = t.WeeklyAfterClosing.GetValueOrDefault(0) > 0 ? "WeeklyAfterClosing" : "WeeklyEveryXDays";
                // A positive MonthlyDayInWeek picks the day-in-week form, then a positive
                // MonthlyAfterClosing, otherwise the fixed day of the month; the yearly line
                // applies the same order.
                MonthlyRepetition = t.MonthlyDayInWeek.GetValueOrDefault(0) > 0 ? "MonthlyDayInWeek" : (t.MonthlyAfterClosing.GetValueOrDefault(0) > 0 ? "MonthlyAfterClosing" : "MonthlyDayInMonth");
                YearlyRepetition = t.YearlyDayInWeek.GetValueOrDefault(0) > 0 ? "YearlyDayInWeek" : (t.YearlyAfterClosing.GetValueOrDefault(0) > 0 ? "YearlyAfterClosing" : "YearlyDayInMonth");
                // A positive EndAfter wins over an EndDate; with neither set, the plan is
                // unlimited.
                RepetitionEnd = t.EndAfter.GetValueOrDefault(0) > 0 ? "count" : (t.EndDate.HasValue ? "date" : "unlimited");
                SlaId = GetSlaIdSetOnTemplate(id);

                Name = t.Name;
                HdSectionId = t.HdSectionId;
                Planning = t.Planning;
                // Without planning, the schedule fields keep the date-based defaults, so turning
                // planning on in the form starts from those proposals.
                if (Planning)
                {
                    UserId = t.UserId;
                    StartDate = t.StartDate;
                    if (RepetitionEnd == "count")
                        EndAfter = t.EndAfter;
                    else if (RepetitionEnd == "date")
                        EndDate = t.EndDate;
                    Daily = t.Daily;
                    if (Daily)
                    {
                        if (DailyRepetition == "DailyEveryXDays")
                            DailyEveryXDays = t.DailyEveryXDays;
                        // Assigned in every daily case, so it is true only when the weekday choice
                        // was derived.
                        DailyEveryWeekday = DailyRepetition == "DailyEveryWeekday";
                        if (DailyRepetition == "DailyAfterClosing")
                            DailyAfterClosing = t.DailyAfterClosing;
                    }
                    Weekly = t.Weekly;
                    if (Weekly)
                    {
                        if (WeeklyRepetition == "WeeklyEveryXDays")
                        {
                            WeeklyEveryXDays = t.WeeklyEveryXDays;
                            WeeklyMonday = t.WeeklyMonday;
                            WeeklyTuesday = t.WeeklyTuesday;
                            WeeklyWednesday = t.WeeklyWednesday;
                            WeeklyThursday = t.WeeklyThursday;
                            WeeklyFriday = t.WeeklyFriday;
                            WeeklySaturday = t.WeeklySaturday;
                            WeeklySunday = t.WeeklySunday;
                        }
                        else
                            WeeklyAfterClosing = t.WeeklyAfterClosing;
                    }
                    Monthly = t.Monthly;
                    if (Monthly)
                    {
                        if (MonthlyRepetition == "MonthlyDayInMonth")
                        {
                            MonthlyDayInMonth = t.MonthlyDayInMonth;
                            MonthlyDayInMonthEveryXMonths = t.MonthlyDayInMonthEveryXMonths;
                        }
                        if (MonthlyRepetition == "MonthlyDayInWeek")
                        {
                            MonthlyEveryXDayInWeek = t.MonthlyEveryXDayInWeek;
                            MonthlyDayInWeek = t.MonthlyDayInWeek;
                            MonthlyDayInWeekEveryXMonths = t.MonthlyDayInWeekEveryXMonths;
                        }
                        else
                            MonthlyAfterClosing = t.MonthlyAfterClosing;
                    }
                    Yearly = t.Yearly;
                    if (Yearly)
                    {
                        // Only the fields of the derived yearly sub-choice are copied; the other
                        // yearly fields keep their defaults.
                        if (YearlyRepetition == "YearlyDayInMonth")
                        {
                            YearlyDayInMonth = t.YearlyDayInMonth;
                            YearlyDayInMonthOnMonth = t.YearlyDayInMonthOnMonth;
                        }
                        else if (YearlyRepetition == "YearlyDayInWeek")
                        {
                            YearlyEveryXDayInWeek = t.YearlyEveryXDayInWeek;
                            YearlyDayInWeek = t.YearlyDayInWeek;
                            YearlyDayInWeekOnMonth = t.YearlyDayInWeekOnMonth;
                        }
                        else
                            YearlyAfterClosing = t.YearlyAfterClosing;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the template's default value for the column named liHdTicketSlaId. No matching row
        /// gives null from QueryFirstOrDefault, and both that and a null value return 0.
        /// </summary>
        int GetSlaIdSetOnTemplate(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                var s = scope.Connection.QueryFirstOrDefault<int?>(@"
                            select DefaultValue from TicketTemplateColumnValue TTCV 
left join tColumn T on T.iColumnId = TTCV.ColumnId 
where T.sColumn = 'liHdTicketSlaId' and TTCV.TicketTemplateId = @id", new { id }, scope.Transaction);
                return s.HasValue ? s.Value : 0;
            }
        }

        /// <summary>
        /// Call after model binding and before Execute. It rewrites the mode flags and the
        /// inherited dates from the bound form values, then adds errors. Every check is skipped
        /// when planning is off.
        /// </summary>
        public void Validate(ModelStateDictionary ModelState)
        {
            Daily = RepetitionMethod == "daily";
            Weekly = RepetitionMethod == "weekly";
            Monthly = RepetitionMethod == "monthly";
            Yearly = RepetitionMethod == "yearly";

            // Copies the wrappers' values so the checks below and IsPlanningChanged see the dates
            // the form submitted.
            StartDate = CustomStartDate.Value;
            EndDate = CustomEndDate.Value;


            if (Planning)
            {
                // requester
                if (UserId == null)
                    ModelState.AddModelError("UserId", Localization.ChooseRequester);

                if (Daily)
                {
                    if (DailyRepetition == "DailyEveryXDays" && DailyEveryXDays == null)
                        ModelState.AddModelError("DailyEveryXDays", Localization.InvalidValue);
                    if (DailyRepetition == "DailyAfterClosing" && DailyAfterClosing == null)
                        ModelState.AddModelError("DailyAfterClosing", Localization.InvalidValue);
                }
                if (Weekly)
                {
                    if (WeeklyRepetition == "WeeklyEveryXDays" && WeeklyEveryXDays == null)
                        ModelState.AddModelError("WeeklyEveryXDays", Localization.InvalidValue);
                    if (WeeklyRepetition == "WeeklyAfterClosing" && WeeklyAfterClosing == null)
                        ModelState.AddModelError("WeeklyAfterClosing", Localization.InvalidValue);
                }
                if (Monthly)
                {
                    // GetValueOrDefault turns a null into 0, so an empty field also fails the 1 to
                    // 31 range. Day 31 passes here for every month.
                    if (MonthlyRepetition == "MonthlyDayInMonth" && (MonthlyDayInMonth.GetValueOrDefault(0) > 31 || MonthlyDayInMonth.GetValueOrDefault(0) < 1))
                        ModelState.AddModelError("MonthlyDayInMonth", Localization.InvalidValue);
                    if (MonthlyRepetition == "MonthlyDayInMonth" && MonthlyDayInMonthEveryXMonths == null)
                        ModelState.AddModelError("MonthlyDayInMonthEveryXMonths", Localization.InvalidValue);
                    if (MonthlyRepetition == "MonthlyDayInWeek" && MonthlyDayInWeekEveryXMonths == null)
                        ModelState.AddModelError("MonthlyDayInWeekEveryXMonths", Localization.InvalidValue);
                    if (MonthlyRepetition == "MonthlyAfterClosing" && MonthlyAfterClosing == null)
                        ModelState.AddModelError("MonthlyAfterClosing", Localization.InvalidValue);
                }
                if (Yearly)
                {
                    if (YearlyRepetition == "YearlyDayInMonth")
                    {
                        try
                        {
                            // The DateTime constructor throws for an impossible month or day, and
                            // that exception serves as the check. 2017 is not a leap year, so
                            // February 29 is rejected. A null month or day becomes 0 and fails
                            // too.
                            var d = new DateTime(2017, YearlyDayInMonthOnMonth.GetValueOrDefault(0), YearlyDayInMonth.GetValueOrDefault(0));
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            ModelState.AddModelError("YearlyDayInMonth", Localization.InvalidValue);
                        }
                    }
                    if (YearlyRepetition == "YearlyAfterClosing" && YearlyAfterClosing == null)
                        ModelState.AddModelError("YearlyAfterClosing", Localization.InvalidValue);
                }

                // A start date that is missing, or more than a day before the current UTC time, is
                // rejected only when IsPlanningChanged finds a difference from the stored row. An
                // existing plan with a past start can therefore be saved again as it is.
                if (StartDate == null || StartDate < DateTime.UtcNow.AddDays(-1))
                {
                    using (var scope = ConnectionScope.Get())
                    {
                        var t = scope.Connection.Get<TicketTemplate>(id);
                        if (IsPlanningChanged(t))
                        {
                            ModelState.AddModelError("CustomStartDate", Localization.InvalidStartDate);
                            CustomStartDateValid = false;
                        }
                    }
                }

                // Only the end field that matches the chosen end kind is required; "unlimited"
                // needs neither.
                if (RepetitionEnd == "count")
                {
                    if (EndAfter == null)
                        ModelState.AddModelError("EndAfter", Localization.InvalidValue);
                }
                if (RepetitionEnd == "date")
                {
                    if (EndDate == null)
                        ModelState.AddModelError("CustomEndDate", Localization.InvalidValue);
                }
            }
        }

        /// <summary>
        /// Compares each schedule field of the stored row with this model and returns true at the
        /// first difference. Two nullable values are equal only when both are null or both hold the
        /// same value, so null against 0 counts as a change. UserId, Name and HdSectionId are not
        /// compared, so editing only those is not a plan change.
        /// </summary>
        bool IsPlanningChanged(TicketTemplate t)
        {
            if (t.Planning != Planning) return true;
            if (t.StartDate != StartDate) return true;
            if (t.EndDate != EndDate) return true;
            if (t.EndAfter != EndAfter) return true;
            if (t.Daily != Daily) return true;
            if (t.DailyAfterClosing != DailyAfterClosing) return true;
            if (t.DailyEveryWeekday != DailyEveryWeekday) return true;
            if (t.DailyEveryXDays != DailyEveryXDays) return true;
            if (t.Weekly != Weekly) return true;
            if (t.WeeklyAfterClosing != WeeklyAfterClosing) return true;
            if (t.WeeklyEveryXDays != WeeklyEveryXDays) return true;
            if (t.WeeklyFriday != WeeklyFriday) return true;
            if (t.WeeklyMonday != WeeklyMonday) return true;
            if (t.WeeklySaturday != WeeklySaturday) return true;
            if (t.WeeklySunday != WeeklySunday) return true;
            if (t.WeeklyThursday != WeeklyThursday) return true;
            if (t.WeeklyTuesday != WeeklyTuesday) return true;
            if (t.WeeklyWednesday != WeeklyWednesday) return true;
            if (t.Monthly != Monthly) return true;
            if (t.MonthlyAfterClosing != MonthlyAfterClosing) return true;
            if (t.MonthlyDayInMonth != MonthlyDayInMonth) return true;
            if (t.MonthlyDayInMonthEveryXMonths != MonthlyDayInMonthEveryXMonths) return true;
            if (t.MonthlyDayInWeek != MonthlyDayInWeek) return true;
            if (t.MonthlyDayInWeekEveryXMonths != MonthlyDayInWeekEveryXMonths) return true;
            if (t.MonthlyEveryXDayInWeek != MonthlyEveryXDayInWeek) return true;
            if (t.Yearly != Yearly) return true;
            if (t.YearlyAfterClosing != YearlyAfterClosing) return true;
            if (t.YearlyDayInMonth != YearlyDayInMonth) return true;
            if (t.YearlyDayInMonthOnMonth != YearlyDayInMonthOnMonth) return true;
            if (t.YearlyDayInWeek != YearlyDayInWeek) return true;
            if (t.YearlyDayInWeekOnMonth != YearlyDayInWeekOnMonth) return true;
            if (t.YearlyEveryXDayInWeek != YearlyEveryXDayInWeek) return true;

            return false;
        }

        /// <summary>
        /// Saves the form into the stored row inside one transaction. It expects Validate to have
        /// passed, since the values are written as they are.
        /// </summary>
        public void Execute()
        {
            using (var scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();
                var t = scope.Connection.Get<TicketTemplate>(id, scope.Transaction);
                // Compares the model's values before the mode filtering below, so an edited field
                // of an inactive mode also counts as a change.
                var planningChanged = IsPlanningChanged(t);
                if (planningChanged)
                {
                    // A changed plan clears the last creation date, the next date and the created
                    // count, so the row no longer carries the progress of the old plan.
                    t.LastTicketCreationDate = null;
                    t.NextDate = null;
                    t.TicketCreatedCount = 0;
                }

                // Each field is kept only when planning is on and its mode and sub-choice are
                // selected; every other field is stored as null or false. For example, weekly with
                // every X days keeps WeeklyEveryXDays and the ticked days, and nulls
                // WeeklyAfterClosing.
                t.Planning = Planning;
                t.UserId = Planning ? UserId : null;
                t.StartDate = Planning ? CustomStartDate.Value : null;
                t.EndAfter = Planning && RepetitionEnd == "count" ? EndAfter : null;
                t.EndDate = Planning && RepetitionEnd == "date" ? CustomEndDate.Value : null;

                
                // t.Daily is assigned first and reused, so the daily sub-fields also become null
                // or false when planning is off; the weekly, monthly and yearly groups repeat this
                // pattern.
                t.Daily = Planning && Daily;
                t.DailyEveryXDays = t.Daily && DailyRepetition == "DailyEveryXDays" ? DailyEveryXDays : null;
                t.DailyEveryWeekday = t.Daily && DailyRepetition == "DailyEveryWeekday";
                t.DailyAfterClosing = t.Daily && DailyRepetition == "DailyAfterClosing" ? DailyAfterClosing : null;

                t.Weekly = Planning && Weekly;
                t.WeeklyEveryXDays = t.Weekly && WeeklyRepetition == "WeeklyEveryXDays" ? WeeklyEveryXDays : null;
                t.WeeklyMonday = t.Weekly && WeeklyRepetition == "WeeklyEveryXDays" && WeeklyMonday;
                t.WeeklyTuesday = t.Weekly && WeeklyRepetition == "WeeklyEveryXDays" && WeeklyTuesday;
                t.WeeklyWednesday = t.Weekly && WeeklyRepetition == "WeeklyEveryXDays" && WeeklyWednesday;
                t.WeeklyThursday = t.Weekly && WeeklyRepetition == "WeeklyEveryXDays" && WeeklyThursday;
                t.WeeklyFriday = t.Weekly && WeeklyRepetition == "WeeklyEveryXDays" && WeeklyFriday;
                t.WeeklySaturday = t.Weekly && WeeklyRepetition == "WeeklyEveryXDays" && WeeklySaturday;
                t.WeeklySunday = t.Weekly && WeeklyRepetition == "WeeklyEveryXDays" && WeeklySunday;
                t.WeeklyAfterClosing = t.Weekly && WeeklyRepetition == "WeeklyAfterClosing" ? WeeklyAfterClosing : null;

                t.Monthly = Planning && Monthly;
                t.MonthlyDayInMonth = t.Monthly && MonthlyRepetition == "MonthlyDayInMonth" ? MonthlyDayInMonth : null;
                t.MonthlyDayInMonthEveryXMonths = t.Monthly && MonthlyRepetition == "MonthlyDayInMonth" ? MonthlyDayInMonthEveryXMonths : null;
                t.MonthlyEveryXDayInWeek = t.Monthly && MonthlyRepetition == "MonthlyDayInWeek" ? MonthlyEveryXDayInWeek : null;
                t.MonthlyDayInWeek = t.Monthly && MonthlyRepetition == "MonthlyDayInWeek" ? MonthlyDayInWeek : null;
                t.MonthlyDayInWeekEveryXMonths = t.Monthly && MonthlyRepetition == "MonthlyDayInWeek" ? MonthlyDayInWeekEveryXMonths : null;
                t.MonthlyAfterClosing = t.Monthly && MonthlyRepetition == "MonthlyAfterClosing" ? MonthlyAfterClosing : null;

                t.Yearly = Planning && Yearly;
                t.YearlyDayInMonth = t.Yearly && YearlyRepetition == "YearlyDayInMonth" ? YearlyDayInMonth : null;
                t.YearlyDayInMonthOnMonth = t.Yearly && YearlyRepetition == "YearlyDayInMonth" ? YearlyDayInMonthOnMonth : null;
                t.YearlyEveryXDayInWeek = t.Yearly && YearlyRepetition == "YearlyDayInWeek" ? YearlyEveryXDayInWeek : null;
                t.YearlyDayInWeek = t.Yearly && YearlyRepetition == "YearlyDayInWeek" ? YearlyDayInWeek : null;
                t.YearlyDayInWeekOnMonth = t.Yearly && YearlyRepetition == "YearlyDayInWeek" ? YearlyDayInWeekOnMonth : null;
                t.YearlyAfterClosing = t.Yearly && YearlyRepetition == "YearlyAfterClosing" ? YearlyAfterClosing : null;


                scope.Connection.Update(t, scope.Transaction);
                scope.CommitTransaction();
                // Runs after the commit, so the updated row is committed before
                // TicketPlanning.RunForTemplate is called for it. An unchanged plan or planning
                // that is turned off does not trigger the call.
                if (Planning && planningChanged)
                    TicketPlanning.RunForTemplate(id);
            }
        }
    }
}
