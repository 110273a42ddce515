/*
 * Builds the monthly attendance grid for one person: one row per day comes from a database table
 * function queried by the nested select response, with the month, year, person, current viewer and
 * holiday region as parameters. When a day's records cell is rendered, the person's work intervals
 * and time offs for the whole month are fetched once and cached in fields. They are then filtered
 * to that row's day and passed with the row's values into an AttendanceIntervalsModel for the
 * attendance cell view. The grid's settings come either from a string dictionary or from direct
 * arguments. OnInitialSelect writes them back under the same keys the dictionary constructor
 * reads.
 */
using System.Data;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;
using System.Data.SqlTypes;
using System.Linq;
using System.Collections.Generic;
using System;

namespace Mimerex.WebApp.Models
{
	public class AttendanceMonthReportGrid : WebGrid
	{
		public const string ProfileName = "Console\\AttendanceMonthReportList";
		public int personId;
		public int month;
		public int year;
		public bool insertWork;
		public bool insertTimeOff;

		public override bool CountTotalItems => true;

		/// <summary>
		/// Lazily filled on first access and then reused for every row rendered by this instance,
		/// so a month's intervals are loaded once rather than once per day.
		/// </summary>
		IEnumerable<tWorkTime> _allIntervals;
		public IEnumerable<tWorkTime> AllIntervals
		{
			get
			{
				if (_allIntervals == null)
					_allIntervals = tWorkTime.Get(personId, month, year);

				return _allIntervals;
			}
		}

		IEnumerable<tTimeOff> _timeOff;
		public IEnumerable<tTimeOff> AllTimeOffs
		{
			get
			{
				if (_timeOff == null)
					_timeOff = tTimeOff.Get(personId, month, year);
				 
				return _timeOff;
			}
		}

		/// <summary>
		/// Not cached: every records cell rendered calls GetAll again.
		/// </summary>
		public IEnumerable<tTimeOffKind> TimeOffKind
		{
			get
			{
				return tTimeOffKind.GetAll();
			}
		}

		/// <summary>
		/// Every key must be present and parseable; a missing key throws KeyNotFoundException and a
		/// malformed value throws FormatException before any column is declared.
		/// </summary>
		public AttendanceMonthReportGrid(Dictionary<string, string> additionalData)
			: base(ProfileName)
		{
			personId = int.Parse(additionalData["personId"]);
			month = int.Parse(additionalData["month"]);
			year = int.Parse(additionalData["year"]);
			insertWork = bool.Parse(additionalData["insertWork"]);
			insertTimeOff = bool.Parse(additionalData["insertTimeOff"]);
			AllowHighlight = true;
			ShowViews = false;
			DeclareColumns();
		}

		public AttendanceMonthReportGrid(int personId, int month, int year, bool insertWork, bool insertTimeOff)
			: base(ProfileName)
		{
			this.personId = personId;
			this.month = month;
			this.year = year;
			this.insertWork = insertWork;
			this.insertTimeOff = insertTimeOff;
			AllowHighlight = true;
			ShowViews = false;
			DeclareColumns();
		}

		/// <summary>
		/// A default profile state takes precedence; the fixed state string is used only when none
		/// is stored.
		/// </summary>
		public override string GetInitialProfileValue()
		{
			var initialState = LoadDefaultStateFromDefaultProfile();

			if (initialState == null)
				return
					"#cpp:<State><GridCtrl TreeVisible=/q0/q TreeWidth=/q0/q AutoRefresh=/q0/q AutoRefreshPeriod=/q0/q FindFlags=/q0/q><View View=/qAttendanceMonthReport/q ViewTemplateId=/q-1/q Filter=/q0/q Selected=/q1/q><Column ColumnId=/q0/q Visible=/q1/q Width=/q210/q SortOrder=/q1/q SortAsc=/q1/q //><Column ColumnId=/q1/q Visible=/q1/q Width=/q1205/q SortOrder=/q-1/q //><Column ColumnId=/q-1/q Visible=/q0/q Width=/q0/q //><//View><//GridCtrl><//State>;";

			return initialState;
		}

		public override void DeclareColumns()
		{
			// The first two columns are the visible Date and Records columns; the rest are hidden
			// data columns that feed row formatting and the custom cell parameters.
			AddColumn(Localization.Date, "day", SqlDbType.DateTime, "Grid/Cells/DateTimeCell", ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
			AddColumn(Localization.Records, "string", SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/AttendanceCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter);
			
			AddCheckboxColumn();
			AddDataColumn("id", true);
			AddDataColumn("holiday");
			AddDataColumn("day");
			AddDataColumn("string");
			AddDataColumn("isWeekend");
			AddDataColumn("workTime");
			AddDataColumn("doLink");
			AddDataColumn("lastMidnight");
			AddDataColumn("nextMidnight");
			AddDataColumn("coverWithWorkLoad");
			AddDataColumn("tolerance");
		}

		public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
		{
            // The date cell gets two format strings: "ddd" for the short weekday name and "d" for
            // the short date.
            if (dbColumn == "day")
            {
                var result = new Dictionary<string, object>
                {
                    ["formatDay"] = "ddd",
                    ["formatDate"] = "d",
                    ["value"] = rowData["day"]
                };
                return result;
            }
            else if(dbColumn == "string")
            {
                // A single UTC time is used for every interval test on this row. For a day that
                // has started, an interval matches if it overlaps the range from lastMidnight to
                // nextMidnight, and an interval with no stop counts if it began before
                // nextMidnight. For example, 22:00 the previous evening to 02:00 matches. For a
                // day still in the future, only intervals lying wholly inside the range match. An
                // interval with no stop then fails the lifted comparison and is excluded.
                DateTime utcNow = DateTime.UtcNow;
                IEnumerable<tWorkTime> workTimesForDay = AllIntervals
                    .Where(i => (i.liPersonId == personId) && 
                    ((utcNow > (DateTime)rowData["lastMidnight"]) && ((i.dStop > (DateTime)rowData["lastMidnight"] || i.dStop == null) && i.dStart < (DateTime)rowData["nextMidnight"]) ||
                       (((DateTime)rowData["lastMidnight"]) < utcNow && utcNow < ((DateTime)rowData["nextMidnight"]) && ((i.dStop > (DateTime)rowData["lastMidnight"] || i.dStop == null) && i.dStart < (DateTime)rowData["nextMidnight"])) ||
                       (utcNow < (DateTime)rowData["lastMidnight"] && (i.dStart > (DateTime)rowData["lastMidnight"] && i.dStop < (DateTime)rowData["nextMidnight"]))
                      ));
                // Time offs are matched by exact date, using the date part of the row's day value.
                IEnumerable<tTimeOff> timeOffsForDay = AllTimeOffs.Where(i => i.dTimeOff == ((DateTime)rowData["day"]).Date);
                // These are unboxing casts, so each row value must already have exactly that type,
                // such as a double for workTime and an int for tolerance, or the cast throws
                // InvalidCastException.
                var result = new Dictionary<string, object>
                {
                    ["Intervals"] = new AttendanceIntervalsModel(workTimesForDay, timeOffsForDay, TimeOffKind,
                     (DateTime)rowData["day"], personId, (double)rowData["workTime"], (string)rowData["holiday"], (bool)rowData["doLink"], (DateTime)rowData["lastMidnight"], (DateTime)rowData["nextMidnight"], (bool)rowData["coverWithWorkLoad"], (int)rowData["tolerance"], insertWork)
                };
                return result;
            }

			return base.CustomViewParameters(dbColumn, rowData);
		}

		public override string RowClass(IDictionary<string, object> rowData)
		{
			// A weekend or any non-empty holiday name marks the row with the holiday style;
			// otherwise the base class decides.
			if ((bool)rowData["isWeekend"] || !String.IsNullOrEmpty((string)rowData["holiday"]))
				return "attendance-grid-holiday";

			return base.RowClass(rowData);
		}

		public override string DefaultSortExpression()
		{
			return "day ASC";
		}

		public override void OnInitialSelect(SelectCallbackResponse response)
		{
			response.AdditionalParameters["personId"] = personId.ToString();
			response.AdditionalParameters["month"] = month.ToString();
			response.AdditionalParameters["year"] = year.ToString();
			response.AdditionalParameters["insertWork"] = insertWork.ToString();
			response.AdditionalParameters["insertTimeOff"] = insertTimeOff.ToString();
		}

		public override bool EmptyInitialSelect()
		{
			return true;
		}

		/// <summary>
		/// Without a callback model the response is built from the grid alone; otherwise it is
		/// built from both.
		/// </summary>
		public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
		{
			if (model == null)
				return new AttendanceMonthReportSelectResponse(this);

			return new AttendanceMonthReportSelectResponse(model, this);
		}

		public override string TooltipText(string dbColumn, IDictionary<string, object> rowData)
		{
			// The records cell shows no tooltip; other columns fall back to the base behaviour.
			if (dbColumn == "string")
				return "";

			return base.TooltipText(dbColumn, rowData);
		}

		#region Inner classes
		public class AttendanceMonthReportSelectResponse : SelectCallbackResponse
		{
			public AttendanceMonthReportSelectResponse(AttendanceMonthReportGrid grid)
				: base(grid) { }

			public AttendanceMonthReportSelectResponse(CallbackModel model, AttendanceMonthReportGrid grid)
				: base(model, grid) { }

			protected override void FormatQuery()
			{
				// The function's columns are selected along with an empty [string] column, so the
				// Records column has a value to bind while its content is built in
				// CustomViewParameters.
				_query = @"select *, '' as [string] from dbo.ftAttendanceMonthReport(@month, @year, @personId, @curPersonId, @holidayRegionId)";

				_whereParameters.Add("month", ((AttendanceMonthReportGrid)_grid).month, DbType.Int32);
				_whereParameters.Add("year", ((AttendanceMonthReportGrid)_grid).year, DbType.Int32);
				_whereParameters.Add("personId", ((AttendanceMonthReportGrid)_grid).personId, DbType.Int32);
				_whereParameters.Add("curPersonId", PersonPrincipal.CurrentPersonId, DbType.Int32);
				// The holiday region is looked up for the viewed person, not the current viewer,
				// and is sent as a string parameter.
				_whereParameters.Add("holidayRegionId", AttendanceModel.GetPersonHolidayRegionId(((AttendanceMonthReportGrid)_grid).personId), DbType.String);
			}
		}
		#endregion Inner classes
	}
}
