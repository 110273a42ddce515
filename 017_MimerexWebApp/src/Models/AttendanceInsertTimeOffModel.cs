/*
 * Records and removes a person's days off, and lists the time-off kinds that can be picked. The
 * constructor pre-fills a one-day request from a calendar date and the current time of day.
 * InsertTimeOff then runs two SQL batches inside one scope transaction. The first checks whether
 * the requested range has any weekday, and the second writes one tTimeOff row per eligible day.
 * DeleteTimeoff removes a single row in its own transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models;

public class AttendanceInsertTimeOffModel
{
    /// <summary>
    /// Id/name pair built from a tTimeOffKind row by the All property.
    /// </summary>
    public class TimeOffKindItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public int iPersonId { get; set; }

    public string timeOffKind { get; set; }

    public CustomDateTimeModel startInterval { get; set; }

    public CustomDateTimeModel endInterval { get; set; }

    public int timeOffKindId { get; set; }

    public string notes { get; set; }

    public bool bHalf { get; set; }

    public AttendanceInsertTimeOffModel() { }

    /// <summary>
    /// Passing day 0 selects today's day-of-month in the given month and year. The current hour,
    /// minute and second are kept, and the result is converted with ToUtc and set as both start and
    /// end. Kind Id 2 is preselected, so a kind with Id 2 must exist, or reading Name fails on a
    /// null item.
    /// </summary>
    public AttendanceInsertTimeOffModel(int personId, int day, int month, int year)
    {
        iPersonId = personId;
        startInterval = new CustomDateTimeModel();
        endInterval = new CustomDateTimeModel();
        var now = DateTime.Now;
        if (day == 0) day = now.Day;
        var stch = new DateTime(year, month, day, now.Hour, now.Minute, now.Second);
        // Both intervals get the same UTC instant, so a new request covers exactly one day until
        // the end is changed.
        endInterval.Value = startInterval.Value = stch.ToUtc();
        timeOffKindId = 2;
        timeOffKind = All.Where(i => i.Id == 2).FirstOrDefault().Name;
    }

    public static void DeleteTimeoff(int timeOffId)
    {
        using (var scope = ConnectionScope.Get())
        {
            scope.BeginTransaction();
            scope.Connection.Execute("delete tTimeOff where iTimeOffId = @timeOffId", 
                new { timeOffId }, scope.Transaction);
            scope.CommitTransaction();
        }
    }
    
    /// <summary>
    /// Returns false without inserting when the range has no weekday. Otherwise it returns true,
    /// even if every day was skipped because it was already fully booked.
    /// </summary>
    public bool InsertTimeOff()
    {
        using (var scope = ConnectionScope.Get())
        {
            scope.BeginTransaction();

            // A full-day request with no end covers only the start day. After this assignment both
            // fields refer to the same object.
            if (!bHalf && !endInterval.HasValue) 
                endInterval = startInterval;

            // The batch walks local days from start to end, stopping at the first day that is not
            // Saturday or Sunday. The expression (weekday + @@DATEFIRST) % 7 gives 0 for Saturday
            // and 1 for Sunday under any DATEFIRST setting. When a weekday is found, "select 1" is
            // emitted before the final "select 0", and Dapper reads only the first result set. So
            // the value is 1 if the range has a weekday and 0 otherwise. A half day checks the
            // start day only.
            var planIntervalsCount = scope.Connection.Query<int>(@"declare @intervalLength int, @startDate datetime, @endDate datetime, @tzuid nvarchar(128)

set @tzuid = isnull((select TimeZone from tPerson where iPersonId = @personId),(select sPropertyValue from tProperty where sProperty = N'DefaultTimeZone'))
set @startDate = dbo.fnLocalTime(convert(datetime, @startInterval, 120), @tzuid)
set @endDate = dbo.fnLocalTime(convert(datetime, @endInterval, 120), @tzuid)

set @intervalLength = DATEDIFF(D,@startDate,@endDate)+1

declare @dayOfInterval int
set @dayOfInterval = 0

declare @actDate datetime
set @actDate = @startDate

declare @holiday int
set @holiday = 0

while @dayOfInterval <@intervalLength
begin
	select @holiday = case /*when exists(select * from tBankHoliday where dBankHoliday = @actDate and liBankHolidayRegionId = @personHolidayRegionId) --svatek
						   then 0*/
						   when (DATEPART(dw, @actDate) + @@DATEFIRST) % 7 <= 1 --vikend
						   then 0
						   else 1
						   end					   
	if @holiday=1
        begin
            set @dayOfInterval = @intervalLength
		    select 1
        end
	else
        begin
		    set @dayOfInterval = @dayOfInterval+1
            set @actDate = DATEADD(D,1,@actDate)
        end
		
end

select 0",
                    new
                    {
                        personId = iPersonId,
                        startInterval = startInterval.Value.Value,
                        endInterval = bHalf ? startInterval.Value.Value : endInterval.Value.Value,
                        personHolidayRegionId = AttendanceModel.GetPersonHolidayRegionId(iPersonId)
                    }, scope.Transaction, commandType: System.Data.CommandType.Text).FirstOrDefault();
            
            // A range made only of weekend days, such as Saturday to Sunday, inserts nothing.
            if (planIntervalsCount == 0)
                return false;

            // Both dates are moved to the person's time zone, or the default one, and cut to
            // midnight. Each weekday gets a row only if its existing booking plus the new portion
            // is at most one day. For example, an existing half day plus a new half day totals 1.0
            // and is inserted, while an existing full day plus a half totals 1.5 and is skipped.
            scope.Connection.Execute(@"declare @tzuid nvarchar(128)
DECLARE @dTimeOff datetime
set @tzuid = isnull((select TimeZone from tPerson where iPersonId = @iPersonId),(select sPropertyValue from tProperty where sProperty = N'DefaultTimeZone'))
SELECT @dTimeOff = DATEADD(D, 0, DATEDIFF(dd, 0, dbo.fnLocalTime(convert(datetime, @dStartDate, 120), @tzuid)))
SELECT @dEndDate = DATEADD(D, 0, DATEDIFF(dd, 0, dbo.fnLocalTime(convert(datetime, @dEndDate, 120), @tzuid)))
WHILE @dTimeOff <= @dEndDate 
BEGIN 
    SET XACT_ABORT ON 
    BEGIN TRANSACTION 
    IF  ((DATEPART(dw, @dTimeOff) + @@DATEFIRST) % 7) > 1 
        --AND
        --(select case when exists(select * from tBankHoliday where dBankHoliday=@dTimeOff and liBankHolidayRegionId = @personHolidayRegionId)
        --        then 1 
        --        else 0
        --        end) = 0
        AND
        (SELECT ISNULL(SUM(CASE WHEN tTimeOff.bHalf = 1 THEN 0.5 ELSE 1.0 END),0) + (CASE WHEN @bHalf = 1 THEN 0.5 ELSE 1.0 END) 
        FROM tTimeOff 
        WHERE dTimeOff=@dTimeOff AND liPersonId=@iPersonId
        ) <= 1.0 
        BEGIN 
            INSERT INTO tTimeOff(liPersonId, liTimeOffKindId, dTimeOff, bHalf, mNotes, dCreated, liCreatedPersonId,dModified, liModifiedPersonId) 
            VALUES (@iPersonId,@liTimeOffKindId,@dTimeOff,@bHalf,@mNotes, GETUTCDATE(),@iCreatedPersonId, GETUTCDATE(),@iCreatedPersonId) 
        END  
    COMMIT TRANSACTION 
    SELECT @dTimeOff = DATEADD(day, 1, @dTimeOff) 
END", new
    {
        iPersonId = this.iPersonId,
        liTimeOffKindId = timeOffKindId,
        bHalf = bHalf,
        mNotes = notes,
        iCreatedPersonId = PersonPrincipal.CurrentPersonId,
        dStartDate = startInterval.Value.Value,
        dEndDate = bHalf ? startInterval.Value.Value : endInterval.Value.Value,
        personHolidayRegionId = AttendanceModel.GetPersonHolidayRegionId(iPersonId)
    }, scope.Transaction);
            scope.CommitTransaction();

            return true;


        }
    }

    /// <summary>
    /// Queries tTimeOffKind.GetAll on every read, and the empty list is replaced by the projected
    /// one.
    /// </summary>
    public IEnumerable<TimeOffKindItem> All {
        get {
            var result = new List<TimeOffKindItem>();
            var all = tTimeOffKind.GetAll();
            result = all.Select(rt => new TimeOffKindItem
            {
                Id = rt.iTimeOffKindId,
                Name = rt.sTimeOffKind
            }).ToList();

            return result;
        }

    }
       }
