/*
 * Holds the models behind attendance work intervals, which are stored as tWorkTime rows.
 * AttendanceInsertWorkModel loads an existing interval by id, or prepares a new one from a day,
 * month and year, and InsertWork then saves it. AttendanceWorkingOverMidnightModel reads when a
 * person's current attendance began and ends it through tPerson. AttendanceColleaguesGrid lists
 * people whose workload covers the present moment, with their current start, today's work time and
 * open note, and its SQL lives in the nested select response. Database work runs in
 * ConnectionScope scopes with Dapper, and writes are wrapped in explicit transactions.
 */
using System.Data;
using Dapper;
using Dapper.Contrib.Extensions;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Models.Common;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// Edit model for one or two work intervals of a person; intervalId 0 means a new row, and the
    /// second interval is always inserted as a new row.
    /// </summary>
    public class AttendanceInsertWorkModel
    {
        public int iPersonId { get; set; }

        public CustomDateTimeModel StartInterval { get; set; }
        public CustomDateTimeModel StartInterval2 { get; set; }
        public CustomDateTimeModel EndInterval { get; set; }
        public CustomDateTimeModel EndInterval2 { get; set; }

        public int intervalId { get; set; }
        public int interval2Id { get; set; }

        public string notes { get; set; }
        public string notes2 { get; set; }

        public AttendanceInsertWorkModel() // For web API registration!!! 
        {

        }

        /// <summary>
        /// Start and end both begin at the given date with the current clock time, converted to
        /// UTC. If an interval id is given, the stored row's start, stop and notes replace those
        /// values.
        /// </summary>
        public AttendanceInsertWorkModel(int personId, int? day, int? month, int? year, int? intervalId)
        {
            this.iPersonId = personId;
            this.StartInterval = new CustomDateTimeModel();
            this.EndInterval = new CustomDateTimeModel();

            DateTime now = DateTime.Now;
            // A day of 0 stands for today's day number, so with day 0 on the 17th the 17th of the
            // given month is used. A null day stays null and skips the date step.
            if (day == 0)
                day = now.Day;
            if (day != null && month != null && year != null)
            {
                // The date is built only when all three parts are present, so start and end both
                // receive the same moment.
                this.EndInterval.Value = this.StartInterval.Value = new DateTime(year.Value, month.Value, day.Value, now.Hour, now.Minute, now.Second).ToUtc();
            }

            // If no row matches the id, the date-built values are kept, but intervalId is still
            // stored, so InsertWork will later try to update that id.
            if (intervalId != null)
            {
                this.intervalId = intervalId.Value;
                using (ScopeInfo sc = ConnectionScope.Get())
                {
                    // isnull turns a missing note into an empty string, so notes is never null
                    // after a match.
                    dynamic interval = sc.Connection.Query(@"select dStart, dStop, isnull(mNotes,'') mNotes from tWorkTime where iWorkTimeId = @intervalId",
                        new { intervalId }, sc.Transaction).FirstOrDefault();

                    if (interval != null)
                    {
                        this.StartInterval.Value = interval.dStart;
                        this.EndInterval.Value = interval.dStop;
                        this.notes = interval.mNotes;
                    }
                }
            }

        }


        /// <summary>
        /// Removes one interval row inside its own short transaction.
        /// </summary>
        public static void DeleteInterval(int intervalId)
        {
            using (ScopeInfo sc = ConnectionScope.Get())
            {
                sc.BeginTransaction();
                sc.Connection.Execute("delete tWorkTime where iWorkTimeId = @workTimeId", new { workTimeId = intervalId }, sc.Transaction);
                sc.CommitTransaction();
            }
        }

        /// <summary>
        /// Can be navigated from the grid and also from the daily leadsheet
        /// </summary>
        public void InsertWork()
        {
            // The primary interval and the optional second interval are written in one
            // transaction, so both are committed together at the end.
            using (ScopeInfo sc = ConnectionScope.Get())
            {
                tWorkTime work = new tWorkTime();
                sc.BeginTransaction();
                // A non-zero id loads the stored row so that its creation fields are kept.
                // Otherwise creation time, creator and owner are filled in for a new row.
                if (intervalId != 0)
                {
                    work = sc.Connection.Get<tWorkTime>(intervalId, sc.Transaction); //for Daily leadsheet
                }
                else
                {
                    work.dCreated = DateTime.UtcNow;
                    work.liCreatedPersonId = PersonPrincipal.CurrentPersonId;
                    work.liPersonId = this.iPersonId;
                }
                work.dModified = DateTime.UtcNow;
                // StartInterval must hold a value here. The end is optional.
                work.dStart = this.StartInterval.Value.Value;
                // With an end, the stop time and the person who stopped it are recorded. Without
                // one, all stop fields are cleared so the interval stays open.
                if (this.EndInterval.HasValue)
                {
                    work.dStop = this.EndInterval.Value.Value;
                    work.dStopped = DateTime.UtcNow;
                    work.liStoppedPersonId = PersonPrincipal.CurrentPersonId;
                }
                else
                {
                    work.dStop = null;
                    work.dStopped = null;
                    work.liStoppedPersonId = null;
                }
                work.mNotes = this.notes;
                work.liModifiedPersonId = PersonPrincipal.CurrentPersonId;

                // The same id test chooses between updating the loaded row and inserting the new
                // one.
                if (intervalId != 0)
                {
                    sc.Connection.Update<tWorkTime>(work, sc.Transaction);
                }
                else
                {
                    sc.Connection.Insert<tWorkTime>(work, sc.Transaction);
                }

                // The second interval is used only when StartInterval2 exists and has a value. It
                // is always inserted as a fresh row for the same person, and EndInterval2 must
                // then be non-null.
                if (StartInterval2 != null && StartInterval2.HasValue)
                {
                    work = new tWorkTime();
                    work.dCreated = work.dModified = DateTime.UtcNow;
                    work.dStart = this.StartInterval2.Value.Value;
                    if (this.EndInterval2.HasValue)
                    {
                        work.dStop = this.EndInterval2.Value.Value;
                        work.dStopped = DateTime.UtcNow;
                        work.liStoppedPersonId = PersonPrincipal.CurrentPersonId;
                    }
                    else
                    {
                        work.dStop = null;
                        work.dStopped = null;
                        work.liStoppedPersonId = null;
                    }
                    work.mNotes = this.notes2;
                    work.liModifiedPersonId = PersonPrincipal.CurrentPersonId;
                    work.liPersonId = this.iPersonId;

                    sc.Connection.Insert<tWorkTime>(work, sc.Transaction);
                }

                // Nothing is committed until both writes have succeeded.
                sc.CommitTransaction();
            }
        }
    }

    /// <summary>
    /// Model for ending an attendance that has run past midnight, either at a chosen time or
    /// without one.
    /// </summary>
    public class AttendanceWorkingOverMidnightModel
    {
        public CustomDateTimeModel StartWork { get; set; }
        public CustomDateTimeModel EndWork { get; set; }

        /// <summary>
        /// The getter joins the start's date and time parts with a space.
        /// </summary>
        public string TimeString { get { return StartWork.Date + " " + StartWork.Time; } set { StartWork.Value.Value.ToString("G"); } }
        public bool bStopWorkAtDate { get; set; } // Radio button to insert time manual or today with actual time
        public bool bStopWorkNow { get; set; } // Radio button to insert actual time without selecting date

        public AttendanceWorkingOverMidnightModel() // For web API registration!!! 
        {
        }

        /// <summary>
        /// Stop-at-date is preselected, and the start shown is the person's running attendance
        /// start as reported by tPerson.
        /// </summary>
        public AttendanceWorkingOverMidnightModel(int personId)
        {
            tPerson person = new tPerson();
            this.StartWork = new CustomDateTimeModel();
            this.EndWork = new CustomDateTimeModel();
            bStopWorkAtDate = true;
            bStopWorkNow = false;

            StartWork.Value = person.AttendanceStarted(personId);
        }

        public void StopWork()
        {
            // Only bStopWorkAtDate is read here. When it is false, null is passed as the stop
            // time.
            if (bStopWorkAtDate)
            {
                // SpecifyKind relabels EndWork's time as Unspecified without shifting its clock
                // value.
                DateTime specifiedTime = DateTime.SpecifyKind(EndWork.Value.Value, DateTimeKind.Unspecified);
                tPerson.AttendanceTurnOff(PersonPrincipal.CurrentPersonId, specifiedTime);
            }
            else
                tPerson.AttendanceTurnOff(PersonPrincipal.CurrentPersonId, null);
        }
    }

    /// <summary>
    /// Grid of colleagues with current workload, showing portrait, current work start, today's work
    /// time and open note.
    /// </summary>
    public class AttendanceColleaguesGrid : WebGrid
    {
        /// <summary>
        /// Profile key under which the grid's saved state is looked up.
        /// </summary>
        public const string ProfileName = "Console\\AttendanceMonthReportList";

        public AttendanceColleaguesGrid(Dictionary<string, string> additionalData)
            : base(ProfileName)
        {
            this.ShowViews = false;
            DeclareColumns();
        }
        public AttendanceColleaguesGrid()
            : base(ProfileName)
        {
            this.ShowViews = false;
            DeclareColumns();
        }

        public override bool CountTotalItems => true;
        
        /// <summary>
        /// Falls back to a built-in state when the default profile has none. That state shows four
        /// columns with fixed widths and sorts the first column ascending.
        /// </summary>
        public override string GetInitialProfileValue()
        {
            string xLoadedState = LoadDefaultStateFromDefaultProfile();

            if (xLoadedState == null)
                xLoadedState = @"#cpp:<State><GridCtrl TreeVisible=/q0/q TreeWidth=/q0/q AutoRefresh=/q0/q AutoRefreshPeriod=/q0/q FindFlags=/q0/q><View View=/qAttendanceColleagues/q ViewTemplateId=/q-1/q Filter=/q0/q Selected=/q1/q><Column ColumnId=/q0/q Visible=/q1/q Width=/q189/q SortOrder=/q1/q SortAsc=/q1/q //><Column ColumnId=/q1/q Visible=/q1/q Width=/q213/q SortOrder=/q-1/q //><Column ColumnId=/q2/q Visible=/q1/q Width=/q227/q SortOrder=/q-1/q //><Column ColumnId=/q3/q Visible=/q1/q Width=/q752/q SortOrder=/q-1/q //><Column ColumnId=/q-1/q Visible=/q0/q Width=/q0/q //><//View><//GridCtrl><//State>;";

            return xLoadedState;
        }


        public override void DeclareColumns()
        {
            // Column keys must match the aliases of the select query. The worker column renders
            // through the portrait cell view.
            this.AddColumn(Localization.Employee, "worker", SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/PortraitCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            this.AddColumn(Localization.CurrentWorkStartedAt, "StartWork", SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            this.AddColumn(Localization.TodayWorkTime, "WorkTime", SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            this.AddColumn(Localization.Notes, "Note", SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            
            //Columns that are not showed or have special data
            base.AddDataColumn("liPersonId", false, null, false);
            // These hidden columns are loaded only to feed the portrait data built in
            // CustomViewParameters.
            base.AddDataColumn("PersonPortraitHash", false, null, false);
        }

        public override string DefaultSortExpression() => "worker ASC";
        
        /// <summary>
        /// For the worker column, the person id, name and portrait hash from the row become the
        /// portrait cell's parameters. Other columns use the base behaviour.
        /// </summary>
        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            if (dbColumn == "worker")
                return PortraitModel.GetPortraitCellData(rowData["liPersonId"], rowData["worker"], rowData["PersonPortraitHash"], DisplayOptions.ShowTiles);
            
            return base.CustomViewParameters(dbColumn, rowData);
        }

        /// <summary>
        /// Without a callback model, the response is built from the grid alone.
        /// </summary>
        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model == null)
                return new AttendanceColleaguesSelectResponse(this);

            return new AttendanceColleaguesSelectResponse(model, this);
        }

        public class AttendanceColleaguesSelectResponse : SelectCallbackResponse
        {
            public AttendanceColleaguesSelectResponse(AttendanceColleaguesGrid grid) : base(grid)
            {

            }

            public AttendanceColleaguesSelectResponse(CallbackModel model, AttendanceColleaguesGrid grid) : base(model, grid)
            {

            }

            protected override void FormatQuery()
            {
                // People come from tWorkLoad rows that started by now and have not ended, and a
                // null dEnd counts as one month ahead, so it is still current. Each person's time
                // zone falls back to the DefaultTimeZone property. The left join attaches open
                // tWorkTime rows that started by now, so a person without one gets an empty Note.
                _query = @"select 
    	            p.liPersonId, 
                    PersonPortraitHash,
    	            tPerson.sPerson worker,
    	            dbo.fnStartWorkTime(GETUTCDATE(), isnull(tPerson.TimeZone, (select sPropertyValue from tProperty where sProperty='DefaultTimeZone')), p.liPersonId) StartWork,
    	            dbo.fnWorkTimeToday(GETUTCDATE(), isnull(tPerson.TimeZone, (select sPropertyValue from tProperty where sProperty='DefaultTimeZone')), p.liPersonId) WorkTime,	
    	            isnull(n.mNotes,'') Note	
                from( select 
    			            distinct liPersonId
    		            from tWorkLoad 
    		            where dStart<=GETUTCDATE() AND
    				            ISNULL(dEnd,DATEADD(MM,1,GETUTCDATE()))>=GETUTCDATE()) as p
                left join tPerson on tPerson.iPersonId=p.liPersonId 
                left join tWorkTime n on p.liPersonId = n.liPersonId and n.dStart is not null and dStart<=GETUTCDATE() and 
                isnull(dStop,GETUTCDATE())>=dbo.fnLastLocalMidnightUtc(GETUTCDATE(), isnull(tPerson.TimeZone, (select sPropertyValue from tProperty where sProperty='DefaultTimeZone'))) and dStop is null";

            }
        }
    }
}
