/*
 * Builds the attendance summary for one person and day. It compares the work time passed in with
 * the hours reported in tAct, and turns the work intervals and time-offs into display labels. The
 * constructor stores the inputs, sorting intervals by start and time-offs by date. It then calls
 * GetContent, which reads LastMidnight, NextMidnight, PersonId, WorkTime and Tolerance, so those
 * must be set before GetContent runs. Times are given in hours and Tolerance in minutes, and
 * labels are shown in the current user's local time.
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

public class AttendanceIntervalsModel
{
    public DateTime Day { get; set; }

    public int Id { get; set; }

    public int PersonId { get; set; }

    public int Tolerance { get; set; }

    public double WorkTime { get; set; }

    public double ReportTime { get; set; }

    public decimal  UnreportTime { get; set; }

    public bool DoLink { get; set; }

    public DateTime LastMidnight { get; set; }

    public DateTime NextMidnight { get; set; }

    public bool CoverWithWorkLoad { get; set; }

    public bool InsertWork { get; set; }

    public bool InsertTimeOff { get; set; }

    public bool OutOfTolerance { get; set; }

    public string Holiday { get; set; }

    public string WorkTimeLabel { get; set; }

    public string ReportTimeLabel { get; set; }

    public string UnreportTimeLabel { get; set; }

    public string Warning { get; set; }

    public string WorkTimeOrOutOfWork { get; set; }

    public List<tWorkTime> Intervals { get; set; }  

    public List<tTimeOff> TimeOffs { get; set; }

    public IEnumerable<tTimeOffKind> TimeOffKind { get; set; }

    public string[] timeOffsLabel { get; set; }

    public string[] IntervalsLabel { get; set; }

    public string[] IntervalsNote { get; set; }

    public int[] IntervalsId { get; set; }
   
    public AttendanceIntervalsModel() { }

    public AttendanceIntervalsModel(IEnumerable<tWorkTime> intervals, IEnumerable<tTimeOff> timeOffs, IEnumerable<tTimeOffKind> timeOffKind, DateTime day, int personId,
        double workTime, string holiday, bool doLink, DateTime lastMidnight, DateTime nextMidnight, bool coverWithWorkLoad, int tolerance, bool? insertWork = null)
    {
        Day = day;
        Id = day.Day;
        PersonId = personId;
        WorkTime = workTime;
        Holiday = holiday;
        DoLink = doLink;
        Intervals = intervals.OrderBy(i => i.dStart).ToList();
        TimeOffs = timeOffs.OrderBy(i => i.dTimeOff).ToList();
        TimeOffKind = timeOffKind;
        Tolerance = tolerance;
        LastMidnight = lastMidnight;
        NextMidnight = nextMidnight;
        CoverWithWorkLoad = coverWithWorkLoad;
        // When insertWork is omitted, permission comes from AttendanceModel.CanInsertWork for the
        // person.
        InsertWork = insertWork ?? AttendanceModel.CanInsertWork(PersonId);
        // The property starts as null, so += simply assigns. A covered day reads "WorkTime:".
        // Positive work time outside the workload reads "OutOfWorkLoad WorkTime:". Anything else
        // reads just OutOfWorkLoad.
        WorkTimeOrOutOfWork += CoverWithWorkLoad ? string.Format("{0}:", Localization.WorkTime) : workTime > 0 ? string.Format("{0} {1}:", Localization.OutOfWorkLoad, Localization.WorkTime) : Localization.OutOfWorkLoad;
        GetContent();
    }

    public void GetContent()
    {
        using (var scope = ConnectionScope.Get())
        {
            // Sums reported work plus travel hours on non-removed acts within the window from
            // LastMidnight up to, but not including, NextMidnight. The isnull wrapper yields 0
            // when there are no rows.
            var reportTime = scope.Connection.Query<dynamic>("select isnull(sum(isnull(nActWorkHours,0)+isnull(nActTravelHours,0)),0) ReportTime " +
                                                             "from tAct where liActFromPersonId=@personId and dAct>=@dayStart and dAct<@dayEnd and dActRemoved is null",
                                                             new {personId = PersonId, dayStart = LastMidnight, dayEnd = NextMidnight }, transaction: scope.Transaction).FirstOrDefault();
            if (reportTime != null)
                ReportTime = (double)reportTime.ReportTime;
            ReportTime = Math.Round(ReportTime, 2);
            // Hours are formatted as hh:mm, with the fraction turned into rounded minutes. For
            // example, 7.75 gives "07:45" and 1.33 gives "01:20".
            ReportTimeLabel = string.Format($"{{0:00}}:{{1:00}}", (int)(ReportTime), (ReportTime - (int)ReportTime) * 60);

            // WorkTime is rounded to two decimals here; the labels, differences
            // and warnings below all use this rounded value.
            WorkTime = Math.Round(WorkTime, 2);
            if (CoverWithWorkLoad || WorkTime != 0)
                WorkTimeLabel = string.Format($"{{0:00}}:{{1:00}}", (int)WorkTime, (WorkTime - (int)WorkTime) * 60);
            else
                WorkTimeLabel = "";

            // Positive means more is reported than worked. Decimal keeps the fraction arithmetic
            // below exact for the two-decimal values.
            UnreportTime = (decimal) ReportTime - (decimal) WorkTime;
           
            // Between -1 and 0 the integer part is 0, which has no sign, so the minus is added by
            // hand. For example, -0.5 gives "-00:30", while -1.5 formats as "-01:30" on its own.
            if (UnreportTime < 0 && UnreportTime > -1)
                UnreportTimeLabel = string.Format("-{0:00}:{1:00}", (int) UnreportTime, Math.Abs((UnreportTime - (int) UnreportTime) * 60));
            else
                UnreportTimeLabel = string.Format("{0:00}:{1:00}", (int) UnreportTime, Math.Abs((UnreportTime - (int) UnreportTime) * 60));

            
            // For a future day, a warning appears only if work or report time is nonzero. A
            // difference beyond Tolerance minutes gives the unreported warning, and otherwise the
            // future-work notice. Days up to today warn only beyond tolerance. For example, with
            // work 8, report 7.5 and tolerance 15, the gap is 30 minutes, which is more than 15.
            if (Day.Date > DateTime.Now.Date)
            {
                if (WorkTime != 0 || ReportTime != 0)
                {
                    if ((int)Math.Abs(UnreportTime * 60) > Tolerance)
                        Warning = Localization.AttendanceUnreportedTimeWarning;
                    if ((int) Math.Abs(UnreportTime * 60) <= Tolerance)
                        Warning = Localization.AttendanceFutureWork;
                }
            }
            else if (Day.Date <= DateTime.Now.Date)
                Warning = Math.Abs(WorkTime - ReportTime) * 60 > Tolerance ? Localization.AttendanceUnreportedTimeWarning : "";
        
            OutOfTolerance = Math.Abs(WorkTime - ReportTime) * 60 > Tolerance;
            InsertTimeOff = AttendanceModel.CanInsertTimeOff(PersonId);

            // Three parallel arrays share the interval's index after sorting by start.
            IntervalsLabel = new string[Intervals.Count];
            IntervalsNote = new string[Intervals.Count];
            IntervalsId = new int[Intervals.Count];

            if (Intervals.Count > 0)
            {
                string label;
                int i = 0;
                foreach (var item in Intervals)
                {
                    label = "";
                    
                    // The date is shown in addition to the time only when the interval crosses the
                    // day's edges. An interval with no stop leaves the label ending in " - ".
                    if (item.dStart < LastMidnight)
                        label += PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(item.dStart).ToString("d") + " " + PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(item.dStart).ToString("t");
                    else
                        label += PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(item.dStart).ToString("t");
                    label += " - ";
                    
                    if (item.dStop != null && item.dStop > NextMidnight)
                        label += PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(item.dStop.Value).ToString("d") + " " + PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(item.dStop.Value).ToString("t");
                    else if (item.dStop != null)
                        label += PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(item.dStop.Value).ToString("t");
                    
                    IntervalsId[i] = item.iWorkTimeId;
                    IntervalsLabel[i] = label;
                    IntervalsNote[i] = item.mNotes;
                    i++;
                }
            }

            // Each label reads "Kind: 1.0 Day (note)", or 0.5 for a half day, with the note in
            // parentheses only when present. The kind lookup expects a matching tTimeOffKind entry
            // for every time-off.
            timeOffsLabel = new string[TimeOffs.Count];
            if (TimeOffs.Count > 0)
            {
                int i = 0;
                var note = "";
                foreach (var timeOff in TimeOffs)
                {
                    if (!string.IsNullOrEmpty(timeOff.mNotes))
                        note = "(" + timeOff.mNotes + ")";
                    else
                        note = "";
                    var halfDay = timeOff.bHalf ? 0.5 : 1.0;
                    timeOffsLabel[i] = $"{TimeOffKind.Where(r => r.iTimeOffKindId == timeOff.liTimeOffKindId).FirstOrDefault()
                            .sTimeOffKind}: {halfDay:0.0} {Localization.Day} {note}";
                    i++;
                }
            }

        }

    }
}
