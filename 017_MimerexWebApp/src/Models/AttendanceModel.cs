/*
 * Computes one person's monthly attendance summary and the permission checks around it, for an
 * attendance page with a month-report tab and a colleagues tab. Calculate turns the selected local
 * month into UTC bounds and then runs raw SQL through Dapper on pooled ConnectionScope
 * connections. LoadTimeOffsToDataSetUtc counts days off per kind. GetWorkedTimeFloatHours sums
 * logged hours, GetWorkLoadAtInterval derives the hours the person was expected to work, and
 * GetDisposedOvertimes subtracts overtime already disposed of. The results are stored as display
 * strings on the instance. The static Can* checks are cached per pair of target person and current
 * user, and they decide what the month-report grid may edit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Globalization;
using System.Threading;

using System.Threading.Tasks;
using Mimerex.API;
using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Mimerex.API.Utils;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Dapper;
using Mimerex.WebApp.Controllers;

using Microsoft.AspNetCore.Http;
using Mimerex.WebApp.Models.Database;
using Microsoft.AspNetCore.Mvc.Rendering;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Infrastructure.Data;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// View model keyed by personId, month and year, the only inputs Calculate and the query
    /// helpers read from the instance.
    /// </summary>
    public class AttendanceModel
    {
        /// <summary>
        /// Id of the person whose attendance is shown. The time-off, work-time, workload and
        /// disposal queries all filter on it, while conversions between local and UTC time use the
        /// signed-in user's settings.
        /// </summary>
        [Display(ResourceType = typeof(Localization), Name = "Employee")]
        public int personId { get; set; }

        public int month { get; set; }

        public int year { get; set; }

        /// <summary>
        /// Grid for the month report, built only when the month-report tab is active, so it stays
        /// null otherwise.
        /// </summary>
        public AttendanceMonthReportGrid AMRGrid { get; set; }

        /// <summary>
        /// Grid for the colleagues tab. The full constructor always creates it and loads its state.
        /// </summary>
        public AttendanceColleaguesGrid ACGrid { get; set; }

        /// <summary>
        /// Set by the full constructor and used to skip Calculate and the month grid when another
        /// tab is shown.
        /// </summary>
        public bool IsMonthReportTab { get; set; }
        
        /// <summary>
        /// Display strings filled by Calculate and LoadTimeOffsToDataSetUtc. They stay null until
        /// those run, and the day counts also stay null when the time-off query returns no row.
        /// </summary>
        public string workTime { get; set; }
        public string workLoad { get; set; }
        public string illness { get; set; }
        public string vocation { get; set; }
        public string paidTimeOff { get; set; }
        public string unpaindTimeOff { get; set; }
        public string overtimeMonthYear { get; set; }
        public string overtimeYear { get; set; }
        public string overTimeAll { get; set; }
        public DateTime workTimeInMonth { get; set; }
        public bool InsertWork { get; set; }
        public bool InsertTimeOff { get; set; }
        public string ExhaustedVacation { get; set; }
        /// <summary>
        /// Region id returned by GetPersonHolidayRegionId when no usable per-person custom value
        /// exists.
        /// </summary>
        private const string DefaultRegionValue = "1";

        /// <summary>
        /// Row shape for the bank-holiday and time-off union query in GetWorkLoadAtInterval, one
        /// row per non-weekend date found in the covered interval.
        /// </summary>
        public class WorkTimeOff
        {
            public DateTime dDate;
            /// <summary>
            /// Stays at the DateTime default (year 1) when the left join finds no bank holiday for
            /// the date, which is how GetWorkLoadAtInterval tells a time-off day from a holiday.
            /// </summary>
            public DateTime dBankHoliday;
            public DateTime dTimeOff;
            public bool bHalf;
        }

        public AttendanceModel() { }

        /// <summary>
        /// Calling .Value on a null argument throws InvalidOperationException, so callers must pass
        /// all three values.
        /// </summary>
        public AttendanceModel(int? personId, int? month, int? year)
        {
            this.personId = personId.Value;
            this.month = month.Value;
            this.year = year.Value;            
        }

        /// <summary>
        /// Copies the key fields from a posted model and then builds the grids for the requested
        /// tab. The ctx parameter is not read here.
        /// </summary>
        public AttendanceModel(AttendanceModel model, bool monthReportTab, HttpContext ctx)
        {
            this.personId = model.personId;
            this.month = model.month;
            this.year = model.year;
            this.IsMonthReportTab = monthReportTab;

            // Calculate must run before the month grid is built, because it sets InsertWork and
            // InsertTimeOff, which the grid constructor receives.
            if (IsMonthReportTab)
            {
                Calculate();

                // The grid gets the permission flags just computed, so whether rows can be edited
                // follows the current user's rights over this person.
                AMRGrid = new AttendanceMonthReportGrid(personId, month, year, InsertWork, InsertTimeOff);
                AMRGrid.LoadState();
            }

            // Built for both tabs, so the colleagues grid is available even while the month report
            // is shown.
            ACGrid = new AttendanceColleaguesGrid();
            ACGrid.LoadState();
        }

        /// <summary>
        /// Fills every summary string for the selected month. Three UTC bounds are used for the
        /// month, year-to-date and all-time overtime figures, and they all end at the first day of
        /// the following month.
        /// </summary>
        public void Calculate()
        {
            DateTime intervalStartLocal = new DateTime(year, month, 1);
            DateTime intervalEndLocal;
            // December wraps to January 1 of the next year. For example, month 12 of 2023 gives
            // the interval from 2023-12-01 to 2024-01-01, the end being exclusive.
            if (month == 12)
            {
                intervalEndLocal = new DateTime(year + 1, 1, 1); 
            }
            else
            {                
                intervalEndLocal = new DateTime(year, month + 1, 1);
            }
            DateTime intervalStartLocalYear = new DateTime(year, 1, 1);
            //start date for all overtime
            DateTime intervalStartLocalAll = new DateTime(2009, 1, 1);

            // The bounds are local midnights in the signed-in user's time zone, converted to UTC
            // for the queries on tWorkTime, tWorkLoad and WorkOvertimeDisposal.
            DateTime intervalStartUtc = PersonPrincipal.CurrentPerson.ConvertLocalDateToUtc(intervalStartLocal);
            DateTime intervalEndUtc = PersonPrincipal.CurrentPerson.ConvertLocalDateToUtc(intervalEndLocal);
            DateTime intervalStartUtcYear = PersonPrincipal.CurrentPerson.ConvertLocalDateToUtc(intervalStartLocalYear);
            DateTime intervalStartUtcAll = PersonPrincipal.CurrentPerson.ConvertLocalDateToUtc(intervalStartLocalAll);
            
            // Sets illness, vocation, paidTimeOff and unpaindTimeOff for the month. It has no
            // effect on the hour figures below.
            LoadTimeOffsToDataSetUtc(intervalStartUtc, intervalEndUtc);

            // Hours are rounded to two decimals before being split into whole hours and minutes.
            // For example, 7.33 gives "07:20 (7.33)" because 0.33*60 = 19.8 is formatted as 20,
            // and 7.75 gives "07:45 (7.75)".
            double hourInFloat = Math.Round(GetWorkedTimeFloatHours(intervalStartUtc, intervalEndUtc), 2);
            this.workTime = String.Format("{0:00}:{1:00} ({2:0.00})", ((int)(hourInFloat)), ((hourInFloat - ((int)(hourInFloat))) * 60), hourInFloat);
            
            // With limitIntervalByNow false, the workload covers the whole month, including days
            // that have not come yet, so it is the full monthly target.
            hourInFloat = Math.Round(GetWorkLoadAtInterval(intervalStartUtc, intervalEndUtc, false, DateTime.UtcNow), 2);
            this.workLoad = String.Format("{0:00}:{1:00}", ((int)(hourInFloat)), ((hourInFloat - ((int)(hourInFloat))) * 60));
                        
            // Overtime is worked hours minus the expected hours up to the end of today minus
            // disposed hours. Worked time stops at the current UTC time and workload at the end of
            // the local day, so future days never count as missing hours.
            hourInFloat = Math.Round(GetWorkedTimeFloatHours(intervalStartUtc, intervalEndUtc)-GetWorkLoadAtInterval(intervalStartUtc, intervalEndUtc, true, DateTime.UtcNow) - GetDisposedOvertimes(intervalStartUtc, intervalEndUtc), 2);
            // Casting to int truncates toward zero, so any value between -1 and 0 would lose its
            // sign. The explicit "-" keeps it: -0.5 becomes "-00:30", while -1.5 already gives
            // "-01" and minutes Math.Abs(-0.5*60) = 30, so "-01:30".
            this.overtimeMonthYear = hourInFloat < 0 && hourInFloat > -1
                                     ? String.Format("-{0:00}:{1:00}", ((int)(hourInFloat)), Math.Abs(((hourInFloat - ((int)(hourInFloat))) * 60)))
                                     : String.Format("{0:00}:{1:00}", ((int)(hourInFloat)), Math.Abs(((hourInFloat - ((int)(hourInFloat))) * 60)));
            // Same figure from January 1 of the selected year to the end of the selected month.
            hourInFloat = Math.Round(GetWorkedTimeFloatHours(intervalStartUtcYear, intervalEndUtc) - GetWorkLoadAtInterval(intervalStartUtcYear, intervalEndUtc, true, DateTime.UtcNow) - GetDisposedOvertimes(intervalStartUtcYear, intervalEndUtc), 2);
            this.overtimeYear = hourInFloat < 0 && hourInFloat > -1
                                     ? String.Format("-{0:00}:{1:00}", ((int)(hourInFloat)), Math.Abs(((hourInFloat - ((int)(hourInFloat))) * 60)))
                                     : String.Format("{0:00}:{1:00}", ((int)(hourInFloat)), Math.Abs(((hourInFloat - ((int)(hourInFloat))) * 60)));                        

            // Same figure from the fixed start date above to the end of the selected month.
            hourInFloat = Math.Round(GetWorkedTimeFloatHours(intervalStartUtcAll, intervalEndUtc) - GetWorkLoadAtInterval(intervalStartUtcAll, intervalEndUtc, true, DateTime.UtcNow) - GetDisposedOvertimes(intervalStartUtcAll, intervalEndUtc), 2);
            this.overTimeAll = hourInFloat < 0 && hourInFloat > -1
               ? String.Format("-{0:00}:{1:00}", ((int)(hourInFloat)), Math.Abs(((hourInFloat - ((int)(hourInFloat))) * 60)))
               : String.Format("{0:00}:{1:00}", ((int)(hourInFloat)), Math.Abs(((hourInFloat - ((int)(hourInFloat))) * 60))); 

            // The two flags are cached per pair of target person and current user, so repeated
            // page loads do not query the database each time.
            InsertWork = CanInsertWork(personId);
            InsertTimeOff = CanInsertTimeOff(personId);            

            // One decimal place, because half days count as 0.5.
            ExhaustedVacation = String.Format("{0:0.0}", GetExhaustedVacation());                 

        }

        /// <summary>
        /// Counts the time-off records of kind 2 for this person in the selected year, from January
        /// through the selected month inclusive. Kind 2 is the kind LoadTimeOffsToDataSetUtc
        /// reports as vocation. A half day counts 0.5, so 4 full days and 2 half days give 5.0, and
        /// COALESCE returns 0 when there are no records.
        /// </summary>
        private double GetExhaustedVacation()
        {
            using(var scope = ConnectionScope.Get())
            {
                // The filter uses YEAR and MONTH of the stored date directly, without converting
                // time zones, unlike the UTC-based queries in Calculate.
                var exhausedVacation =  scope.Connection.QueryFirstOrDefault<double>(@"
                SELECT COALESCE(SUM(CASE WHEN bHalf = 0 THEN 1 ELSE 0.5 END), 0) AS exhausedVacation
                FROM tTimeOff
                WHERE liTimeOffKindId = @timeOffKind
	                AND liPersonId = @liPersonId
	                AND YEAR(dTimeOff) = @year
	                AND MONTH(dTimeOff) <= @month;"
                , new { timeOffKind = 2, liPersonId = personId, year = year, month = month });

                return exhausedVacation;
            }
        }


        /// <summary>
        /// Looks up the person's bank-holiday region from the BankHolidayRegionId custom column of
        /// tPersonCust. It falls back to DefaultRegionValue when the column is not defined exactly
        /// once or when the value is null or empty.
        /// </summary>
        internal static string GetPersonHolidayRegionId(int personId)
        {
            var holidayRegionProperty = CustomColumn.GetAllColumns("tPersonCust").Where(s => s.sColumn == "BankHolidayRegionId");
            // The value is read only when exactly one column with this name is found. If none is
            // found, or more than one, the lookup is skipped.
            if(holidayRegionProperty.Count() == 1)
            {
                var regionid = CustomColumn.GetValue("tPersonCust", "BankHolidayRegionId", personId,
                    new System.Globalization.CultureInfo(PersonPrincipal.CurrentPerson.LocaleId()),
                    DbProperty.DefaultTimeZone,
                    true, true, false, true);
                // An empty custom value is treated the same as a missing column.
                if(!string.IsNullOrEmpty(regionid)) { return regionid; }
                return DefaultRegionValue;
            }
            return DefaultRegionValue;
        }

        /// <summary>
        /// Options 1 to 12 for the month drop-down. The one matching the model's month is marked
        /// selected, and a month outside that range leaves none selected.
        /// </summary>
        public IEnumerable<SelectListItem> AllMonths
        {
            get
            {
                var items = new List<SelectListItem>();
                for (int i = 1; i <= 12; i++)
                {
                    var item = new SelectListItem();
                    item.Selected = this.month == i;
                    item.Value = i.ToString();
                    item.Text = i.ToString();
                    items.Add(item);
                }
                return items;

            }
        }

        /// <summary>
        /// Years from next year down to the all-time overtime start year, newest first. A year
        /// outside that range leaves no option selected.
        /// </summary>
        public IEnumerable<SelectListItem> AllYears
        {
            get
            {
                var items = new List<SelectListItem>();
                // The upper bound comes from the server's local clock, not from the user's time
                // zone.
                for (int i = (DateTime.Now.Year + 1); i >= 2009; i--)
                {
                    var item = new SelectListItem();
                    item.Selected = this.year == i;
                    item.Value = i.ToString();
                    item.Text = i.ToString();
                    items.Add(item);
                }
                return items;
            }
        }


        /// <summary>
        /// Sums the hours of WorkOvertimeDisposal records for this person whose date falls in the
        /// half-open interval [start, end), skipping rows with a RemovedDate.
        /// </summary>
        private double GetDisposedOvertimes(DateTime intervalStartUtc, DateTime intervalEndUtc)
        {
            var time = 0.0;
            using(var scope = ConnectionScope.Get())
            {
                var res = scope.Connection.Query(@"
                    SELECT SUM(Hours) as time
                    FROM WorkOvertimeDisposal 
                    WHERE PersonId = @personId AND RemovedDate IS NULL AND (Date >= @intervalStart AND Date < @intervalEnd)",
                    new { intervalStart = intervalStartUtc, intervalEnd = intervalEndUtc, personId }
                ).FirstOrDefault();

                // SUM returns NULL when no rows match, which leaves the result at 0.
                if(res.time != null) time = (double)res.time;
            }

            return time;
        }

        /// <summary>
        /// True when the current user may insert work records for iPersonId. The user qualifies as
        /// the person's direct manager in tPerson, as the person themself, as a member of the
        /// 'Attendance administrators' role (compared case- and accent-insensitively), or as a
        /// manager listed in PersonManager.
        /// </summary>
        public static bool CanInsertWork(int iPersonId)
        {
            // The key combines the target id and the current user's id, so each pair gets its own
            // cached answer for the two-hour span passed to CacheUtil.
            return CacheUtil.GetOrCreateCachedItem($"CanInsertWork_P{iPersonId}_M{PersonPrincipal.CurrentPersonId}", delegate
            {
                using (var scope = ConnectionScope.Get())
                {

                    // The administrator EXISTS clause does not depend on the tPerson row, so for
                    // an administrator every tPerson row matches and any target passes. Only
                    // whether some row comes back matters.
                    var canSeeOrAdmin =
                    scope.Connection.Query(@"
                SELECT 1 
                FROM tPerson 
                WHERE (iPersonId = @iPersonId AND liPersonManagerPersonId = @liPersonManagerPersonId) 
                OR (iPersonId = @iPersonId AND @liPersonManagerPersonId = @iPersonId)
                OR EXISTS (
                    SELECT 1 
                    FROM tRolePerson trp 
                    JOIN tRole tr ON trp.liRolePersonRoleId = tr.iRoleId 
                    WHERE tr.sRole = 'Attendance administrators' COLLATE Latin1_General_CI_AI AND trp.liRolePersonPersonId = @liPersonManagerPersonId
                )
                OR EXISTS (
                    SELECT 1 
                    FROM PersonManager 
                    WHERE ManagerPersonId = @liPersonManagerPersonId AND EmployeePersonId = @iPersonId
                )",
                        new { iPersonId = iPersonId, liPersonManagerPersonId = PersonPrincipal.CurrentPersonId }, scope.Transaction
                    ).FirstOrDefault();
                    // FirstOrDefault yields null when no row matched, which means the user has no
                    // right.
                    if (canSeeOrAdmin != null)
                    {
                        return true;
                    }
                    return false;
                }
            }, TimeSpan.FromHours(2.0));
        }

        /// <summary>
        /// Same rules as CanInsertWork, except that self-insertion is allowed only when the person
        /// has no manager set in tPerson.
        /// </summary>
        public static bool CanInsertTimeOff(int iPersonId)
        {
                return CacheUtil.GetOrCreateCachedItem($"CanInsertTimeOff_P{iPersonId}_M{PersonPrincipal.CurrentPersonId}", delegate
                {
                using (var scope = ConnectionScope.Get())
                {
                    // Same structure as the CanInsertWork query, with the extra condition
                    // liPersonManagerPersonId IS NULL on the self branch.
                    var canSeeOrAdmin =
                    scope.Connection.Query(@"
                SELECT 1 
                FROM tPerson 
                WHERE (iPersonId = @iPersonId AND liPersonManagerPersonId = @liPersonManagerPersonId)
                OR (iPersonId = @iPersonId AND @liPersonManagerPersonId = @iPersonId AND liPersonManagerPersonId IS NULL)
                OR EXISTS (
                    SELECT 1 
                    FROM tRolePerson trp 
                    JOIN tRole tr ON trp.liRolePersonRoleId = tr.iRoleId 
                    WHERE tr.sRole = 'Attendance administrators' COLLATE Latin1_General_CI_AI AND trp.liRolePersonPersonId = @liPersonManagerPersonId
                )
                OR EXISTS (
                    SELECT 1 
                    FROM PersonManager 
                    WHERE ManagerPersonId = @liPersonManagerPersonId AND EmployeePersonId = @iPersonId
                )",
                            new { iPersonId = iPersonId, liPersonManagerPersonId = PersonPrincipal.CurrentPersonId }, scope.Transaction
                        ).FirstOrDefault();
                    if (canSeeOrAdmin != null)
                        {
                            return true;
                        }
                        return false;
                }
            }, TimeSpan.FromHours(2.0));
        }

        public static bool CanInsertWorkingHours(int iPersonId)
        {
            return CacheUtil.GetOrCreateCachedItem($"CanInsertWorkingHours_P{iPersonId}_M{PersonPrincipal.CurrentPersonId}", delegate
            {
                using (var scope = ConnectionScope.Get())
                {
                    // The outer iPersonId condition wraps the whole OR group, unlike the other two
                    // checks, where the EXISTS clauses stand alone.
                    var canSeeOrAdmin =
                    scope.Connection.Query(@"
                SELECT 1
                FROM tPerson 
                WHERE 
                (iPersonId = @iPersonId AND (liPersonManagerPersonId = @liPersonManagerPersonId OR 
                (@liPersonManagerPersonId = @iPersonId AND liPersonManagerPersonId IS NULL) OR 
                EXISTS (
                    SELECT 1 
                    FROM tRolePerson trp 
                    JOIN tRole tr ON trp.liRolePersonRoleId = tr.iRoleId 
                    WHERE tr.sRole = 'Attendance administrators' COLLATE Latin1_General_CI_AI AND trp.liRolePersonPersonId = @liPersonManagerPersonId
                ) OR 
                EXISTS (
                    SELECT 1 
                    FROM PersonManager 
                    WHERE ManagerPersonId = @liPersonManagerPersonId AND EmployeePersonId = @iPersonId
                )))",
                new { iPersonId = iPersonId, liPersonManagerPersonId = PersonPrincipal.CurrentPersonId }, scope.Transaction
            ).FirstOrDefault();
                    if (canSeeOrAdmin != null)
                    {
                        return true;
                    }
                    return false;
                }
            }, TimeSpan.FromHours(2.0));
        }

        /// <summary>
        /// Sums this person's logged tWorkTime hours that overlap the interval. Each record is
        /// clipped to the interval, whose end is capped at the current UTC time, and an open record
        /// (null dStop) counts up to that cap. For example, a record from 08:00 still open at 10:30
        /// adds DATEDIFF 150 minutes / 60.0 = 2.5 hours.
        /// </summary>
        private double GetWorkedTimeFloatHours(DateTime intervalStartUtc, DateTime intervalEndUtc)
        {            
            double time = 0.0;
            using (var scope = ConnectionScope.Get())
            {
                // The interval end is capped at now, so records still running and months in the
                // future never add time past the current moment.
                var res = scope.Connection.Query(@"
                    declare @intervalEnd2 datetime
                    set @intervalEnd2 = case when @intervalEnd>getutcdate() then getutcDate() else @intervalEnd end

                    select isnull(sum(DATEDIFF(mi,    
                    case when dStart<@intervalStart
                            then @intervalStart 
                            else dStart 
                            end, 
                    case when isnull(dStop,@intervalEnd2)>@intervalEnd2 
                            then @intervalEnd2 
                            else isnull(dStop,@intervalEnd2) 
                            end 
                    )/60.0),0) workedTime  
                    from tWorkTime  
                    where 
                    dStart<@intervalEnd2 and isnull(dStop,@intervalEnd2)>@intervalStart and liPersonId=@personId",
                    new { intervalStart = intervalStartUtc, intervalEnd = intervalEndUtc, personId = personId }
                ).FirstOrDefault();
                // Guards the dynamic column before casting to double, since the query's ISNULL
                // already makes the value 0 when nothing matches.
                if (res.workedTime != null)
                {
                    time = (double)res.workedTime;
                }
            }
           
            return time;
        }

        /// <summary>
        /// Lists active people who have a workload running now or starting within the next month,
        /// optionally filtered by a name substring. The match ignores case and accents, and a null
        /// or empty pattern matches everyone. Each result is a dynamic row with id, name and
        /// portrait hash, ordered by name.
        /// </summary>
        public static async Task<IEnumerable<object>> GetUsersWithWorkingHours(CancellationToken cancellationToken, string Pattern = "")
        {
            using var scope = ConnectionScope.Get();
            // Buffered flag: the rows are fully read before the scope is disposed at the end of
            // the method.
            return await scope.Connection.QueryAsync(new CommandDefinition(
                        commandText: $@"
                SELECT DISTINCT tPerson.iPersonId, tPerson.sPerson, tPerson.PersonPortraitHash 
	            FROM tPerson 
	            INNER JOIN tWorkLoad ON tPerson.iPersonId = tWorkLoad.liPersonId 
	            where ((dStart<=GETUTCDATE() and isnull(dEnd,GETUTCDATE())>=GETUTCDATE()) 
	            or (dStart<=dateadd(M,1,GETUTCDATE()) and dStart>GETUTCDATE()) 
	            or (isnull(dEnd,GETUTCDATE())>=GETUTCDATE() and isnull(dEnd,GETUTCDATE())<GETUTCDATE())) 
                AND (sPerson LIKE N'%' + @Pattern + N'%' COLLATE Latin1_General_CI_AI OR @Pattern IS NULL OR @Pattern = '')
                AND dPersonRemoved IS NULL
				AND bPersonAccountDisabled = 0
				AND bHidden = 0
	            ORDER BY sPerson",
                        parameters: new
                        {
                            Pattern
                        },
                        transaction: scope.Transaction,
                        flags: CommandFlags.Buffered,
                        cancellationToken: cancellationToken
                    ));
        }

        /// <summary>
        /// Lists people in the role whose RoleBehaviorId is 2 who have either no workload at all or
        /// no workload that is still running, where a null end or an end not yet passed counts as
        /// running. It uses the same name filter and the same dynamic row shape as
        /// GetUsersWithWorkingHours.
        /// </summary>
        public static async Task<IEnumerable<object>> GetAttendanceComboBoxItemsAsync(CancellationToken cancellationToken, string Pattern = "")
        {
            using (var scope = ConnectionScope.Get())  
            {
                // Unlike GetUsersWithWorkingHours, this query does not exclude disabled accounts,
                // because that condition is commented out in the SQL.
                return await scope.Connection.QueryAsync(new CommandDefinition(
                    commandText: $@"
                SELECT DISTINCT
                tPerson.iPersonId,
                tPerson.sPerson,
                tPerson.PersonPortraitHash
                FROM tPerson
                LEFT JOIN tRolePerson ON tPerson.iPersonId = liRolePersonPersonId
                LEFT JOIN (
                    SELECT liPersonId,
                           COUNT(*) AS TotalWorkloads,
                           SUM(CASE WHEN dEnd IS NULL OR dEnd >= GETUTCDATE() THEN 1 ELSE 0 END) AS ActiveWorkloads
                    FROM tWorkLoad
                    GROUP BY liPersonId
                ) AS WorkloadStatus ON tPerson.iPersonId = WorkloadStatus.liPersonId
                WHERE liRolePersonRoleId = (SELECT iRoleId FROM tRole WHERE RoleBehaviorId = 2) 
                    AND (sPerson LIKE N'%' + @Pattern + N'%' COLLATE Latin1_General_CI_AI OR @Pattern IS NULL OR @Pattern = '')
                    AND (
                        WorkloadStatus.liPersonId IS NULL OR
                        WorkloadStatus.ActiveWorkloads = 0
                    )
                    AND dPersonRemoved IS NULL
                    --AND bPersonAccountDisabled = 0
                    AND bHidden = 0
                ORDER BY sPerson",
                    parameters: new
                    {
                        Pattern
                    },
                    transaction: scope.Transaction,
                    flags: CommandFlags.Buffered,
                    cancellationToken: cancellationToken
                ));
            }
        }

        /// <summary>
        /// Returns the hours the person was expected to work in the interval, summed over all of
        /// their tWorkLoad rows. For each row it counts the covered days, removes weekends, removes
        /// bank holidays and days off, and multiplies by iWorkHoursPerDay.
        /// </summary>
        private double GetWorkLoadAtInterval(DateTime intervalStartUtc, DateTime intervalEndUtc, bool limitIntervalByNow, DateTime nowUtc)
        {
            double time = 0.0;
            // Caps the interval at the start of tomorrow in the user's local time, converted back
            // to UTC, so the whole of today counts but later days do not.
            if (limitIntervalByNow)
            {
                nowUtc = PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(nowUtc);
                nowUtc = nowUtc.Date;
                nowUtc = nowUtc.AddDays(1.0);
                nowUtc = DateTime.SpecifyKind(nowUtc, DateTimeKind.Unspecified);
                nowUtc = PersonPrincipal.CurrentPerson.ConvertLocalDateToUtc(nowUtc);
                // An interval that starts tomorrow or later has no expected hours yet.
                if (intervalStartUtc >= nowUtc)
                {
                    return 0.0;
                }
                // Only the end is trimmed; the start of the interval is unchanged.
                if (intervalEndUtc > nowUtc)
                {
                    intervalEndUtc = nowUtc;
                }
            }
            using (var scope = ConnectionScope.Get())
            {
                // Every workload of the person is examined, including ones outside the interval.
                // The clamping below reduces those to an empty span.
                var workLoadIds = scope.Connection.Query<int>("select iWorkLoadId from tWorkLoad where liPersonId=@PersonId", new { PersonId = this.personId }, scope.Transaction).ToArray();
                if (workLoadIds != null)
                {
                    foreach (var workLoadId in workLoadIds)
                    {
                        string workLoadIdString = workLoadId.ToString();
                        // Clamps the workload's start and end into [intervalStart, intervalEnd],
                        // with a null dEnd meaning open-ended. A workload entirely outside the
                        // interval collapses to zero length, so it adds nothing.
                        var row = scope.Connection.Query(@"select (case when dStart>@intervalEnd then @intervalEnd when dStart<@intervalStart then @intervalStart else dStart end) intervalStart, 
                                case when dEnd IS null then @intervalEnd when dEnd>@intervalEnd then @intervalEnd when dEnd<@intervalStart then @intervalStart else dEnd end intervalEnd, 
                                iWorkHoursPerDay from tWorkLoad where iWorkLoadId=@workLoadId", new { intervalStart = intervalStartUtc, intervalEnd = intervalEndUtc, workLoadId = workLoadId.ToString() }, scope.Transaction
                            ).FirstOrDefault();
                        if (row != null)
                        {
                            // From here the bounds hold local time, because bank-holiday and
                            // time-off dates are compared as local calendar dates.
                            DateTime coveredIntervalStartUtc = PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(row.intervalStart);
                            DateTime coveredIntervalEndUtc = PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(row.intervalEnd);
                            double workHoursPerDay = (double)row.iWorkHoursPerDay;
                            TimeSpan span = coveredIntervalEndUtc - coveredIntervalStartUtc;
                            // span.Days drops partial days, so a covered span of 30 days 23 hours
                            // counts as 30.
                            double spanDays = span.Days;
                            // UNION collects the distinct holiday and time-off dates in the
                            // covered range, and the left joins attach the holiday flag and the
                            // half-day flag. The DATEPART + @@DATEFIRST modulo test drops
                            // Saturdays and Sundays whatever the server's first-day setting, so
                            // weekend dates are not subtracted twice.
                            var rows = scope.Connection.Query<WorkTimeOff>(@"select ddate, dBankHoliday, dTimeOff, bHalf from ( 
                                select * from ( 
                                select dBankHoliday as ddate from tBankHoliday 
                                where dBankHoliday>=@intervalStartLocal and dBankHoliday<@intervalEndLocal and liBankHolidayRegionId = @personHolidayRegionId
                                union 
                                select dTimeOff as ddate from tTimeOff 
                                where dTimeOff>=@intervalStartLocal and dTimeOff<@intervalEndLocal and liPersonId=@personId 
                                ) as base 
                                left join (select dBankHoliday from tBankHoliday where liBankHolidayRegionId = @personHolidayRegionId) hol on base.ddate = hol.dBankHoliday 
                                left join (select liPersonId, dTimeOff, bHalf from tTimeOff) timeoff on base.ddate = timeoff.dTimeOff and timeoff.liPersonId=@personId 
                                where ((DATEPART(dw, ddate) + @@DATEFIRST) % 7) > 1 
                                ) as altogether", new
                            {
                                intervalStartLocal = coveredIntervalStartUtc,
                                intervalEndLocal = coveredIntervalEndUtc,
                                personId = personId,
                                personHolidayRegionId = GetPersonHolidayRegionId(personId),
                            }, scope.Transaction).ToArray();
                            // Each weekend day in the span is removed by walking it day by day
                            // from the local start.
                            int n = (int)spanDays;
                            for (int i = 0; i < n; i++)
                            {
                                DateTime date = coveredIntervalStartUtc.AddDays(i);
                                if (date.DayOfWeek == DayOfWeek.Sunday || date.DayOfWeek == DayOfWeek.Saturday)
                                {
                                    spanDays -= 1.0;
                                }
                            }
                            // Worked example: 30 covered days with 8 weekend days, one bank
                            // holiday and one half day off give 30 - 8 - 1 - 0.5 = 20.5 days. At 8
                            // hours per day that is 164 hours.
                            foreach (WorkTimeOff row2 in rows)
                            {
                                // A default year means the date came only from tTimeOff, so a half
                                // day removes 0.5 and a full day removes 1.
                                if (row2.dBankHoliday.Year == 1)
                                {
                                    if (row2.bHalf)
                                    {
                                        spanDays -= 0.5;
                                    }
                                    else
                                    {
                                        spanDays -= 1.0;
                                    }
                                }
                                else
                                {
                                    // A bank holiday removes a whole day, whatever the time-off
                                    // record for that date says.
                                    spanDays -= 1.0;
                                }
                            }
                            // Each workload adds its own share, so overlapping workloads add their
                            // hours together.
                            time += spanDays * workHoursPerDay;
                        } 
                    }
                }
            }
            return time;
        }

        /// <summary>
        /// Fills the four day-off counters for the interval. The UTC bounds are converted back to
        /// local dates, then the query counts tTimeOff records per kind (1 illness, 2 holiday shown
        /// as vocation, 3 paid, 4 unpaid), subtracting 0.5 for each half-day record.
        /// </summary>
        private void LoadTimeOffsToDataSetUtc(DateTime intervalStartUtc, DateTime intervalEndUtc)
        {

            DateTime convertedFromStart = PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(intervalStartUtc);
            DateTime convertedFromEnd = PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(intervalEndUtc);

            // Dropping the time of day makes the bounds plain calendar dates, matching dTimeOff.
            // The range is half-open, so the following month's first day is excluded.
            convertedFromStart = new DateTime(convertedFromStart.Year, convertedFromStart.Month, convertedFromStart.Day);
            convertedFromEnd = new DateTime(convertedFromEnd.Year, convertedFromEnd.Month, convertedFromEnd.Day);
            using (var scope = ConnectionScope.Get())
            {
                //illness
                var row = scope.Connection.Query(@"declare @illness float
                    set @illness = (select count(liTimeOffKindId) from tTimeOff where liPersonId=@personId and liTimeOffKindId=1 and dTimeOff>=@intervalStart and dTimeOff<@intervalEnd)
                    set @illness = @illness-0.5*(select count(liTimeOffKindId) from tTimeOff where liPersonId=@personId and bHalf=1 and liTimeOffKindId=1 and dTimeOff>=@intervalStart and dTimeOff<@intervalEnd)

                    declare @holiday float  
                    set @holiday = (select count(liTimeOffKindId) from tTimeOff where liPersonId=@personId and liTimeOffKindId=2 and dTimeOff>=@intervalStart and dTimeOff<@intervalEnd) 
                    set @holiday = @holiday-0.5*(select count(liTimeOffKindId) from tTimeOff where liPersonId=@personId and bHalf=1 and liTimeOffKindId=2 and dTimeOff>=@intervalStart and dTimeOff<@intervalEnd) 

                    declare @paidOff float  
                    set @paidOff = (select count(liTimeOffKindId) from tTimeOff where liPersonId=@personId and liTimeOffKindId=3 and dTimeOff>=@intervalStart and dTimeOff<@intervalEnd) 
                    set @paidOff = @paidOff-0.5*(select count(liTimeOffKindId) from tTimeOff where liPersonId=@personId and bHalf=1 and liTimeOffKindId=3 and dTimeOff>=@intervalStart and dTimeOff<@intervalEnd) 

                    declare @unpaidOff float  
                    set @unpaidOff = (select count(liTimeOffKindId) from tTimeOff where liPersonId=@personId and liTimeOffKindId=4 and dTimeOff>=@intervalStart and dTimeOff<@intervalEnd) 
                    set @unpaidOff = @unpaidOff-0.5*(select count(liTimeOffKindId) from tTimeOff where liPersonId=@personId and bHalf=1 and liTimeOffKindId=4 and dTimeOff>=@intervalStart and dTimeOff<@intervalEnd) 

                    declare @workloadTimeFullDay float  
                    set @workloadTimeFullDay = (select isNull(sum(iWorkHoursPerDay),0) from tWorkLoad,(select dTimeOff from tTimeOff where liPersonId=@personId and bHalf=0 and dTimeOff>=@intervalStart and dTimeOff<@intervalEnd) as dayOffDates 
                                            where liPersonId=@personId and dTimeOff>=dStart and dTimeOff<isNull(dEnd,DATEADD(D,1,dTimeOff)))

                    declare @workloadTimeHalfDay float  
                    set @workloadTimeHalfDay = (select isNull(sum(iWorkHoursPerDay),0) from tWorkLoad,(select dTimeOff from tTimeOff where liPersonId=@personId and bHalf=1 and dTimeOff>=@intervalStart and dTimeOff<@intervalEnd) as dayOffDates 
                                            where liPersonId=@personId and dTimeOff>=dStart and dTimeOff<isNull(dEnd,DATEADD(D,1,dTimeOff)))

                    select @illness illness, @holiday holiday, @paidOff paidOff, @unpaidOff unpaidOff, (@workloadTimeFullDay+(@workloadTimeHalfDay*0.5)) workloadTime ",
                    new { intervalStart = convertedFromStart, intervalEnd = convertedFromEnd, personId = personId }
                ).FirstOrDefault();
                // Each count is a whole-record count minus half of the half-day records. For
                // example, 3 illness records of which one is a half day give 3 - 0.5 = 2.5, shown
                // as "2.5".
                if (row != null)
                {
                    this.illness = String.Format("{0:0.0}", (double)row.illness);
                    this.vocation = String.Format("{0:0.0}", (double)row.holiday);
                    this.paidTimeOff = String.Format("{0:0.0}", (double)row.paidOff);
                    this.unpaindTimeOff = String.Format("{0:0.0}", (double)row.unpaidOff);
                }                
            }
        }

        /// <summary>
        /// True when the current user manages this person through PersonManager or belongs to the
        /// 'Attendance administrators' role. The person themself gets no access through this check.
        /// The answer is cached per pair of target person and current user for two hours.
        /// </summary>
        public bool CanSeeOvertimeDisposal()
        {
            return CacheUtil.GetOrCreateCachedItem($"CanSeeOvertimeDisposal_P{personId}_M{PersonPrincipal.CurrentPersonId}", delegate
            {
                    using (var scope = ConnectionScope.Get())
                    {
                        // The CASE always yields exactly one row, so FirstOrDefault returns the
                        // computed bit. It would fall back to false only if no row came back.
                        var access = scope.Connection.Query<bool>(@"SELECT Access = CAST(CASE WHEN 
                @CurrentPersonId IN (SELECT ManagerPersonId FROM PersonManager WHERE EmployeePersonId = @PersonId) OR
                @CurrentPersonId IN (
                SELECT trp.liRolePersonPersonId 
                FROM tRolePerson trp 
                JOIN tRole tr ON trp.liRolePersonRoleId = tr.iRoleId 
                WHERE tr.sRole = 'Attendance administrators' COLLATE Latin1_General_CI_AI AND trp.liRolePersonPersonId = @CurrentPersonId)
                THEN 1 ELSE 0 END AS bit)
                "    , new
                        {
                            CurrentPersonId = PersonPrincipal.CurrentPersonId,
                            PersonId = personId
                        }, scope.Transaction).FirstOrDefault();
                        return access;
                }
            }, TimeSpan.FromHours(2.0));
        }
    }
}
