/*
 * A web grid listing one person's work loads, bound to the "Hd\PersonAttendanceCtrl" profile. Each
 * constructor sets the person id, turns on highlighting and click-to-URL, declares the columns and
 * then loads saved state. LoadState comes after DeclareColumns, so saved state is applied once the
 * columns exist. On the first select, the person id is written into the response's additional
 * parameters. Later callbacks build a WorkLoadsSelectResponse, whose FormatQuery filters rows by
 * that person id. WorkLoadsModel pairs a grid with the person's id and name for a view.
 */
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using System;
using System.Collections.Generic;
using Mimerex.WebApp.Resources;
using System.Data;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.WebApp.Models.WorkLoads
{
	public class WorkLoadsGrid : WebGrid
	{
		public const string PROFILE_NAME = "Hd\\PersonAttendanceCtrl";

		public int PersonId { get; private set; }
		public WorkLoadsGrid() : base(PROFILE_NAME)
		{
			AllowHighlight = true;
			AllowClickToUrl = true;

			DeclareColumns();
			LoadState();
		}
		public WorkLoadsGrid(Dictionary<string, string> additionalData) : base(PROFILE_NAME)
		{
			// A missing or non-numeric PersonId entry gives 0.
			PersonId = (additionalData.ContainsKey("PersonId") && int.TryParse(additionalData["PersonId"], out var result)) ? result : 0;
			AllowHighlight = true;
			AllowClickToUrl = true;
			DeclareColumns();
			LoadState();
		}

		public WorkLoadsGrid(int personId) : base(PROFILE_NAME)
		{
			PersonId = personId;
			AllowHighlight = true;
			AllowClickToUrl = true;
			DeclareColumns();
			LoadState();
		}

		/// <summary>
		/// Returning true leaves the first select empty.
		/// </summary>
		public override bool EmptyInitialSelect() => true;

		public override string GetInitialProfileValue() => Localization.Admin_UsersWorkLoads_StateString;

		public override void OnInitialSelect(SelectCallbackResponse response)
		{
			// Carries the person id with the response so it is available beyond this grid
			// instance.
			response.AdditionalParameters["PersonId"] = PersonId.ToString();
		}

		/// <summary>
		/// With no callback model the response is built from the grid alone; otherwise from the
		/// model and the grid.
		/// </summary>
		public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model) => (model == null) ? new WorkLoadsSelectResponse(this) : new WorkLoadsSelectResponse(model, this);

		public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
		{
			// Date columns get a formatWithoutTime key, so start and end show as dates only; every
			// other column uses the base parameters.
			if (dbColumn == "dStart" || dbColumn == "dEnd")
			{
				return new Dictionary<string, object>()
				{
					["value"] = rowData[dbColumn],
					["formatWithoutTime"] = null,
				};
			}

			return base.CustomViewParameters(dbColumn, rowData);
        }

        public override void DeclareColumns()
		{
			// ColumnIds values follow the declaration order: dStart 0, dEnd 1, iWorkHoursPerDay 2.
			AddDbColumn<ColumnIds>(
				Localization.WorkLoadStarted,
				ColumnIds.dStart,
				SqlDbType.DateTime,
				"~/Views/Shared/Grid/Cells/DateTimeCell.cshtml",
				ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
			);

			AddDbColumn<ColumnIds>(
				Localization.EndedToDay,
				ColumnIds.dEnd,
				SqlDbType.DateTime,
				"~/Views/Shared/Grid/Cells/DateTimeCell.cshtml",
				ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
			);

			AddDbColumn<ColumnIds>(
				Localization.WorkLoadHoursPerDay,
				ColumnIds.iWorkHoursPerDay,
				SqlDbType.Int,
				null,
				ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft
			);

			// The hidden id column lets a clicked row be resolved to its record without being
			// shown: it is the row's key.
			AddDataColumn(nameof(tWorkLoad.iWorkLoadId), true);
		}

		/// <summary>
		/// The default sort is ascending id when no other sort applies.
		/// </summary>
		public override string DefaultSortExpression() => $@"{nameof(tWorkLoad.iWorkLoadId)} ASC";

		public class WorkLoadsSelectResponse : SelectCallbackResponse
		{
			public WorkLoadsSelectResponse(WorkLoadsGrid grid) : base(grid) { }

			public WorkLoadsSelectResponse(CallbackModel model, WorkLoadsGrid grid) : base(model, grid) { }

			protected override void FormatQuery()
			{
				// dEnd-1 turns the stored exclusive end back into the last working day, the same
				// one-day shift EditWorkLoadModel.Get applies. A null dEnd stays null.
				_query = $@"SELECT iWorkLoadId, dStart, dEnd-1 dEnd, iWorkHoursPerDay FROM tWorkLoad WHERE liPersonId = @personId";
				_whereParameters.Add("personId", ((WorkLoadsGrid)_grid).PersonId, DbType.Int32);
			}
		}

		public enum ColumnIds
		{
			dStart = 0,
			dEnd,
			iWorkHoursPerDay,
			cCheckBoxSelect
		}
	}

	public class WorkLoadsModel
	{
		public int PersonId { get; set; }

		public string Name { get; set; }

		public WorkLoadsGrid Grid;
		public WorkLoadsModel()
		{
			// Without an id the grid's PersonId stays 0.
			Grid = new WorkLoadsGrid();
		}
		public WorkLoadsModel(int id, string name)
		{
			Grid = new WorkLoadsGrid(id);
			
			Name = name;
			PersonId = id;
		}
	}
}
