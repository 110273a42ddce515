/*
 * Defines a management grid for news items and the SQL that fills it. The constructors fix the
 * person whose section roles decide which rows are returned, then declare the visible and hidden
 * columns. When rows are requested, NewsManageSelectResponse builds the query and binds that
 * PersonId as @personId. CustomViewParameters then turns the Subject and author cells into a link
 * and a portrait, using the hidden data columns declared alongside them. The query returns only
 * news the person may see, and flags each row with isManagable.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Models.Common;

namespace Mimerex.WebApp.Models
{
	public class NewsManageGrid : WebGrid
	{
		/// <summary>
		/// Profile key passed to the base grid; GetInitialProfileValue falls back to a localized
		/// default when this profile has no stored state.
		/// </summary>
		public const string PROFILE_NAME = "Console\\ActListCtrl_HdNews";
		public int PersonId;

		/// <summary>
		/// Members take consecutive values from 0, which the existing comments confirm at sPerson =
		/// 23. Only some members are declared as columns, but every member keeps its position, so
		/// inserting or reordering members shifts the value of each later one (cCheckBoxSelect is
		/// currently 47).
		/// </summary>
		public enum ColumnIds : int
		{
			sActIcon,
			dAct,
			sActKind,
			sAct,
			Text,
			UserRead,
			sActFromPerson,
			sActFromPersonPhone,
			sActFromPersonMobile,
			sActFromPersonEmail,
			sActFromPersonOffice,
			sActFromPersonDepartment,
			sEmpty2,
			sActToPerson,
			sActToPersonPhone,
			sActToPersonMobile,
			sActToPersonEmail,
			sActToPersonOffice,
			sActToPersonDepartment,
			sEmpty3,
			ShowEndDate,
			Order,
			Active,
			sPerson,                // Enum value 23
			sActFromEmail,          // Enum value 24
			sActFromPhone,          // Enum value 25
			mActFromContact,        // Enum value 26
			sActFromMobile,         // Enum value 27
			sActFromOffice,         // Enum value 28
			sActFromDepartment,     // Enum value 29
			sActFromWorkPosition,   // Enum value 30
			sActFromCompany,        // Enum value 31
			sActTo,                 // Enum value 32
			sActToEmail,            // Enum value 33
			nActWorkHours,          // Enum value 34
			nActTravelHours,        // Enum value 35
			nActTravelKm,           // Enum value 36
			sActCc,                 // Enum value 37
			bNoCharge,              // Enum value 38
			nWaitingForUserHours,   // Enum value 39
			bWaitingForUser,        // Enum value 40
			CreatedByPerson,
			CreatedDate,
			SentDate,
			Important, 
			PublishToTenants,
			ShowToRequesters,


			cCheckBoxSelect
		}

		public override bool CountTotalItems
		{
			get { return true; }
		}

		public override bool EmptyInitialSelect()
		{
			return true;
		}

		/// <summary>
		/// Uses the signed-in person for filtering, like the parameterless constructor.
		/// </summary>
		public NewsManageGrid(Dictionary<string, string> additionalData)
			: base(PROFILE_NAME)
		{
			PersonId = PersonPrincipal.CurrentPersonId;

			ShowViews = true;
			AllowHighlight = true;
			AllowClickToUrl = true;
			DeclareColumns();
		}


		public NewsManageGrid() : base(PROFILE_NAME)
		{
			PersonId = PersonPrincipal.CurrentPersonId;

			ShowViews = true;
			AllowHighlight = true;
			AllowClickToUrl = true;

			DeclareColumns();
		}

		/// <summary>
		/// Lets the caller choose whose visibility and manageability the query evaluates, instead
		/// of the signed-in person.
		/// </summary>
		public NewsManageGrid(int personId)
			: base(PROFILE_NAME)
		{
			PersonId = personId;

			ShowViews = true;
			AllowHighlight = true;
			AllowClickToUrl = true;

			DeclareColumns();
		}


		/// <summary>
		/// Subject cells get link-cell data pointing at the ShowNews page with the row id, opened
		/// in a new tab. Author cells are built from the hidden AuthorPersonId and
		/// AuthorPortraitHash values. Every other column falls through to the base behaviour. The
		/// casts need Subject to be a string and id an int in the row data.
		/// </summary>
		public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
		{
			if (dbColumn == "Subject")
			{
				string text = (string)rowData["Subject"];
				int id = (int)rowData["id"];

				return new Dictionary<string, object>()
				{
					{ "text", text },
					{ "url", UrlHelper.DefaultAction("ShowNews", "News", new { id }) },
					{ "openNewTab", true }
				};
			}
			if (dbColumn == "sPerson" )
            {
				return PortraitModel.GetPortraitCellData(rowData["AuthorPersonId"], rowData["sPerson"], rowData["AuthorPortraitHash"], DisplayOptions.ShowTiles, true);
			}
			return base.CustomViewParameters(dbColumn, rowData);
		}

		/// <summary>
		/// Subject is added by its database name with the link cell template and placed at Index 3;
		/// the other visible columns take their names from ColumnIds. The trailing AddDataColumn
		/// calls carry values that are not shown as columns but are present in row data: the author
		/// fields for the portrait cell, id for the link URL, and isManagable from the query.
		/// </summary>
		public override void DeclareColumns()
		{
			AddCheckboxColumn<ColumnIds>(ColumnIds.cCheckBoxSelect,
				EGridListHeaderDataFlag.gccfNoFilter | EGridListHeaderDataFlag.gccfAlignCenter | EGridListHeaderDataFlag.gccfPermanentCheckbox);

			AddColumn(Localization.Title, "Subject", SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/LinkCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft).Index = 3;
			AddDbColumn<ColumnIds>(Localization.Text, ColumnIds.Text, System.Data.SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
			AddDbColumn<ColumnIds>(Localization.Author, ColumnIds.sPerson, System.Data.SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/PortraitCell.cshtml", flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
			AddDbColumn<ColumnIds>(Localization.OrderNews, ColumnIds.Order, System.Data.SqlDbType.Int, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignRight);
			AddDbColumn<ColumnIds>(Localization.Created, ColumnIds.CreatedDate, System.Data.SqlDbType.DateTime, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignRight);
			AddDbColumn<ColumnIds>(Localization.ShowEndDate, ColumnIds.ShowEndDate, System.Data.SqlDbType.DateTime, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignRight);
			AddDbColumn<ColumnIds>(Localization.NewsActive, ColumnIds.Active, System.Data.SqlDbType.Bit, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
			AddDbColumn<ColumnIds>(Localization.LastSentDate, ColumnIds.SentDate, System.Data.SqlDbType.DateTime, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignRight);
			AddDbColumn<ColumnIds>(Localization.Important, ColumnIds.Important, System.Data.SqlDbType.Bit, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
			AddDbColumn<ColumnIds>(Localization.PublishToTenants, ColumnIds.PublishToTenants, System.Data.SqlDbType.Bit, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
			AddDbColumn<ColumnIds>(Localization.PublishToRequesters, ColumnIds.ShowToRequesters, System.Data.SqlDbType.Bit, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
			AddDataColumn("AuthorPortraitHash", false);
			AddDataColumn("AuthorPersonId", false);

			AddDataColumn("id", true);
			AddDataColumn("isManagable", false);
            
        }

		/// <summary>
		/// A null from the default profile means no saved layout exists, so the localized default
		/// string is used instead.
		/// </summary>
		public override string GetInitialProfileValue()
		{
			string s = LoadDefaultStateFromDefaultProfile();
			if (s == null)
			{
				s = Localization.Console_ActListCtrl_HdNews;
			}
			return s;
		}

		/// <summary>
		/// Oldest ids first when no other sort is chosen.
		/// </summary>
		public override string DefaultSortExpression()
		{
			return "id ASC";
		}

		/// <summary>
		/// Sends the filtering person back to the client as a string parameter with the first
		/// select.
		/// </summary>
		public override void OnInitialSelect(SelectCallbackResponse response)
		{
			response.AdditionalParameters["personId"] = PersonId.ToString();
		}

		/// <summary>
		/// A null model means no client callback state is available, so the response is built from
		/// the grid alone.
		/// </summary>
		public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
		{
			if (model == null)
				return new NewsManageSelectResponse(this);
			else
				return new NewsManageSelectResponse(model, this);
		}


		/// <summary>
		/// Builds the SQL for this grid; the (NewsManageGrid) cast in FormatQuery needs the grid
		/// passed in to be this type.
		/// </summary>
		public class NewsManageSelectResponse : SelectCallbackResponse
		{
			public NewsManageSelectResponse(NewsManageGrid grid) : base(grid) { }
			public NewsManageSelectResponse(CallbackModel model, NewsManageGrid grid) : base(model, grid) { }

			/// <summary>
			/// Active treats a missing ShowEndDate as the current UTC time, so news with no end
			/// date is always active. A news item counts as global when exactly one NewsHdSection
			/// row has a null HdSectionId. isManagable is 1 for global news, or when the person is
			/// a solver, operator or manager of a linked, non-removed section. ShowToCurentPerson
			/// decides visibility. For global news, the person sees the item if ShowToRequesters is
			/// set and they have SLA access to any live section, or if they hold a team role in any
			/// live section. For other news, the same two tests apply to the linked sections only.
			/// Example: global news with ShowToRequesters = 0 and a person who solves in one live
			/// section fails the SLA test, passes the team test, and is returned with isManagable =
			/// 1.
			/// </summary>
			protected override void FormatQuery()
			{
				_query = @"select * 
from
( select 
	N.id,
	N.[Subject],
	ISNULL(N.[Text],'') [Text],
	cast(case when ISNULL(N.ShowEndDate, GETUTCDATE()) >= GETUTCDATE() then 1 else 0 end as bit) Active,
	N.[Order],
	N.CreatedDate,
	N.ShowEndDate,
    N.Important,
    N.PublishToTenants,
    N.ShowToRequesters,
	P.sPerson,
    P.iPersonId AuthorPersonId,
    P.PersonPortraitHash AuthorPortraitHash,
	cast((case when (select count(*) from NewsHdSection where NewsId = N.id and HdSectionId is null) = 1 then 1 
			else case when (Select count(*) from NewsHdSection where NewsId = N.id and (HdSectionId in (select ST.iHdSectionId
from
(select
HdSectionId iHdSectionId, PersonId iPersonId from HdSectionSolver
union
select HdSectionId iHdSectionId, PersonId iPersonId from vHdSectionOperator
union
select HdSectionId iHdSectionId, PersonId iPersonId from HdSectionManager) ST
left join tHdSection HDS on HDS.iHdSectionId = ST.iHdSectionId
where HDS.dHdSectionRemoved is null and ST.iPersonId = @personId))) > 0 then 1 else 0 end end) as bit) as isManagable,
 cast(case when (select count(*) from NewsHdSection where NewsId = N.id and HdSectionId is null) = 1 then 
    case when (
		select count(*) from tHdSection S where N.ShowToRequesters = 1 and S.iHdSectionId in 
			(	
				select iHdSectionId 
					from 
					vSlaAccess 
						left join tHdSection HDS on HDS.iHdSectionId = liSlaAccessHdSectionId
					where HDS.dHdSectionRemoved is null and liSlaAccessPersonId = @personId
					)) > 0 then 1 else
		case 
			when (select count(ST.iHdSectionId) from (
        		select
        			HdSectionId iHdSectionId, 
        			PersonId iPersonId 
        		from HdSectionSolver
        		union
        		select 
        			HdSectionId iHdSectionId, 
        			PersonId iPersonId 
        		from vHdSectionOperator
        		union
        		select 
        			HdSectionId iHdSectionId, 
        			PersonId iPersonId 
        		from HdSectionManager) ST
        		left join tHdSection HDS on HDS.iHdSectionId = ST.iHdSectionId
        		where HDS.dHdSectionRemoved is null and ST.iPersonId = @personId) > 0
        then 1 else 0  end  end
        else 	case 
			when (
			select count(*) from NewsHdSection where NewsId = N.id and N.ShowToRequesters = 1 and HdSectionId in 
				(	
				    select iHdSectionId 
					    from 
					    vSlaAccess 
					    left join tHdSection HDS on HDS.iHdSectionId = liSlaAccessHdSectionId
				    where HDS.dHdSectionRemoved is null and liSlaAccessPersonId = @personId
				    )) > 0 then 1 else
		case 
			when (
				select count(*) from NewsHdSection where NewsId = N.id and HdSectionId in 
				(
					select ST.iHdSectionId
						from
					(
					select HdSectionId iHdSectionId, PersonId iPersonId from HdSectionSolver
						union
					select HdSectionId iHdSectionId, PersonId iPersonId from vHdSectionOperator
						union
					select HdSectionId iHdSectionId, PersonId iPersonId from HdSectionManager
					) ST
					left join tHdSection HDS on HDS.iHdSectionId = ST.iHdSectionId
					where HDS.dHdSectionRemoved is null and ST.iPersonId = @personId
				)
				) > 0 then 1 else 0 end end end as bit)
ShowToCurentPerson,
N.SentDate
from News N
left join tPerson P on P.iPersonId = N.CreatedByPersonId
)A
where A.ShowToCurentPerson = 1";

				// Binds the single @personId value that every subquery in the SQL refers to.
				_whereParameters.Add("personId", ((NewsManageGrid)_grid).PersonId, DbType.Int32);

			}
		}
	}
}
