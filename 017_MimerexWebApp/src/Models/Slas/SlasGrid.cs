/*
 * Administration grid listing SLAs, open only to the roles in AccessAuthorize. The constructor
 * declares the columns and then loads the saved state for the profile, and additionalData can turn
 * on removed rows. SlasSelectResponse builds the SQL: each SLA with its opening hours name, a
 * one-line summary of its sections and any custom columns. The custom table join is inserted only
 * when a custom column is visible, and the removed-row filter is bound as a parameter.
 */
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;
using System.Collections.Generic;
using System.Data;
using Mimerex.WebApp.Infrastructure;

namespace Mimerex.WebApp.Models.Slas
{
	[AccessAuthorize(Roles = "Administrator, SectionAdmin, SettingsManager")]
	public class SlasGrid : WebGrid
	{
		public const string PROFILE_NAME = "Hd\\SlaListCtrl";
		public override bool CountTotalItems => true;

		public SlasGrid() : base(PROFILE_NAME)
		{
			AllowHighlight = true;
			AllowClickToUrl = true;
			DeclareColumns();
			// The columns already exist when the saved profile state is loaded onto the grid.
			LoadState();
		}

		public SlasGrid(Dictionary<string, string> additionalData) : this()
		{
			if (additionalData.ContainsKey("showRemoved"))
				ShowRemoved = bool.Parse(additionalData["showRemoved"]);
		}

		public override bool EmptyInitialSelect() => true;

		public override string GetInitialProfileValue() => Localization.Admin_Slas_StateString;

		public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
		{
			return model == null
				? new SlasSelectResponse(this)
				: new SlasSelectResponse(model, this);
		}

		public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
		{
			if (dbColumn == "sOpeningHours")
			{
				// The opening hours cell becomes a link to that opening hours record, opened in a
				// new tab; liOpeningHoursId is one of the data columns declared below.
				return new Dictionary<string, object> {
					{ "text", (string)rowData["sOpeningHours"] },
					{ "url", UrlHelper.DefaultAction("Index", "OpeningHour", new { id = (int?)rowData["liOpeningHoursId"] }) },
					{ "openNewTab", true },
					{ "hiddenLink", true }
				};
			}
			else
			{
				return base.CustomViewParameters(dbColumn, rowData);
			}
		}

		public override string RowClass(IDictionary<string, object> rowData)
		{
			var result = "";

			// Removed SLAs are styled like closed rows; the trailing space lets further classes be
			// appended.
			if (rowData["dSlaRemoved"] != null)
				result += "grid-ticket-closed ";

			return result;
		}

		public override void DeclareColumns()
		{
			this.AddCheckboxColumn(ColumnIds.cCheckBoxSelect, ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter
				| ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox);

			AddDbColumn(Localization.SLA, ColumnIds.sSla, SqlDbType.NVarChar);
			AddDbColumn(Localization.Service, ColumnIds.sSlaHdSection, SqlDbType.NVarChar);
			AddDbColumn(Localization.ReactionHours2, ColumnIds.nSlaReactionHours, SqlDbType.Float);
			AddDbColumn(Localization.DeadlineHours2, ColumnIds.nSlaDeadlineHours, SqlDbType.Float);
			AddDbColumn(Localization.Contract, ColumnIds.sSlaContract, SqlDbType.NVarChar);
			AddDbColumn(Localization.Description, ColumnIds.mSlaDesc, SqlDbType.NVarChar);
			AddDbColumn(Localization.QualityIndex, ColumnIds.nSlaQuality, SqlDbType.Float);
			AddDbColumn(Localization.OpeningHours, ColumnIds.sOpeningHours, SqlDbType.NVarChar, viewName: "~/Views/Shared/Grid/Cells/LinkCell.cshtml");
			AddDbColumn(Localization.PauseSLAWhenWaitingForRequester, ColumnIds.Pause, SqlDbType.Bit);

			// dSlaRemoved feeds RowClass and liOpeningHoursId feeds the link in
			// CustomViewParameters; none of the three is a DbColumn.
			AddDataColumn("iSlaId", true);
			AddDataColumn("dSlaRemoved", false);
			AddDataColumn("liOpeningHoursId", false);

			AddCustomColumns("tSlaCust", PrefixSla, Localization.SLA);
		}

		public override string DefaultSortExpression() => "sSla ASC";

		public string ReplaceQueryMarks(string orig)
		{
			// The placeholder becomes an empty string when no custom SLA column is visible, so the
			// table is joined only when needed.
			var result = orig.Replace("[$tSlaCust_join$]", ActiveView.IsAnyCustomColumnVisible(PrefixSla) ? "LEFT JOIN tSlaCust CSLA ON CSLA.liSlaId = SLA.iSlaId" : "");
			return result;
		}

		/// <summary>
		/// The numeric values follow member order, so inserting a member shifts the ones after it.
		/// </summary>
		public enum ColumnIds
		{
			sSla,
			mSlaDesc,
			nSlaQuality,
			nSlaDeadlineHours,
			sSlaUserName,
			sSlaHdSection,
			Reserved1,
			Reserved2,
			nSlaReactionHours,
			sSlaContract,
			sIcon,
			sOpeningHours,
			Pause,
			cCheckBoxSelect
		}

		public class SlasSelectResponse : SelectCallbackResponse
		{
			public SlasSelectResponse(SlasGrid grid) : base(grid) { }
			public SlasSelectResponse(CallbackModel model, SlasGrid grid) : base(model, grid) { }

			protected override void FormatQuery()
			{
				// sSlaHdSection is the first live section by nHdSectionOrder and then name,
				// followed by the count of the others: with sections A, B and C it reads "A,
				// (2)...", and with one section just "A". With no section, TOP 1 gives NULL and
				// NULL plus '' stays NULL, so the cell is empty. Removed SLAs appear only when
				// @showRemoved is 1.
				_query = $@"
select
	sOpeningHours,
	SLA.*,
	(
		SELECT TOP 1
			sHdSection
		FROM tHdSection s
		INNER JOIN tSlaRights sr ON sr.liHdSectionId = s.iHdSectionId
		LEFT JOIN tPerson p ON p.iPersonId = sr.liSlaRightsPersonId
		WHERE sr.liSlaRightsSlaId = SLA.iSlaId and s.dHdSectionRemoved is null AND p.dPersonRemoved IS NULL
		ORDER BY nHdSectionOrder, sHdSection
	) + (
		SELECT
			CASE WHEN COUNT(DISTINCT liHdSectionId) > 1 THEN ', (' + CONVERT(nvarchar, COUNT(DISTINCT liHdSectionId) - 1) + ')...' ELSE '' END a
		FROM tHdSection s
		INNER JOIN tSlaRights sr ON sr.liHdSectionId = s.iHdSectionId
		LEFT JOIN tPerson p ON p.iPersonId = sr.liSlaRightsPersonId
		WHERE sr.liSlaRightsSlaId = SLA.iSlaId and s.dHdSectionRemoved is null AND p.dPersonRemoved IS NULL
	) as sSlaHdSection
{SelectCustomColumns()}
from tSla SLA
left join tOpeningHours OH ON OH.iOpeningHoursId = SLA.liOpeningHoursId
[$tSlaCust_join$]
where (SLA.dSlaRemoved is null or @showRemoved=1)";
				// The placeholder must be replaced before the query runs, because it is not valid
				// SQL.
				_query = ((SlasGrid)_grid).ReplaceQueryMarks(_query);
				_whereParameters.Add("showRemoved", _grid.ShowRemoved, DbType.Boolean);
			}
		}
	}
}
