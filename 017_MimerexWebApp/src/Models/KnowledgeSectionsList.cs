/*
 * Lists help desk sections in a multi-select grid whose rows come from one parameterized SQL
 * query. The grid sets itself up in its constructors. When a select callback arrives, it hands
 * itself to a nested response object whose FormatQuery builds the SQL text and binds its
 * parameters. That query reads the grid's ShowRemoved flag and the current person from
 * PersonPrincipal, so the rows depend on who is signed in and on their locale. Extra columns from
 * SelectCustomColumns are spliced into the select list.
 */
using System.Data;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;

namespace Mimerex.WebApp.Models
{
    public class KnowledgeSectionsList : HdSectionList
    {
            public override bool EmptyInitialSelect()
            {
                return true;   // forces load on every new page (e.g. on change design)
            }

            /// <summary>
            /// Without a callback model the response is built from the grid alone; otherwise the
            /// posted model is passed along with the grid.
            /// </summary>
            public override Grid.Callbacks.SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model = null)
            {
                if (model == null)
                {
                    return new KnowledgeSectionsListSelectResponse(this);
                }
                return new KnowledgeSectionsListSelectResponse(model, this);
            }

            public const string PROFILE_NAME = "WebApp\\KnowledgeSectionsList";

            /// <summary>
            /// The public constructors fix the profile name, hide views, allow multi-select, query
            /// all rows and declare columns before setting NoNextLoad.
            /// </summary>
            public KnowledgeSectionsList(Dictionary<string, string> additionalData)
                : base(PROFILE_NAME)
            {
                ShowViews = false;
                Mode = SelectMode.Multi;
                QueryAll = true;
                DeclareColumns();
                NoNextLoad = true;
            }

            public KnowledgeSectionsList()
                : base(PROFILE_NAME)
            {
                ShowViews = false;
                Mode = SelectMode.Multi;
                QueryAll = true;
                DeclareColumns();
                NoNextLoad = true;
            }

            /// <summary>
            /// Subclasses pass their own profile name here and get only multi-select and
            /// NoNextLoad, so they must handle views, QueryAll and column declaration themselves.
            /// </summary>
            protected KnowledgeSectionsList(string name)
                : base(name)
            {
                Mode = SelectMode.Multi;
                NoNextLoad = true;
            }

            protected KnowledgeSectionsList(Dictionary<string, string> additionalData, string name)
                : base(name)
            {
                Mode = SelectMode.Multi;
                NoNextLoad = true;
            }

            /// <summary>
            /// Uses the state stored in the default profile when one exists; a null result falls
            /// back to the localized KnowledgeSectionsList text.
            /// </summary>
            public override string GetInitialProfileValue()
            {
                var state = LoadDefaultStateFromDefaultProfile();
                return state == null ? Localization.KnowledgeSectionsList : state;
            }

            public class KnowledgeSectionsListSelectResponse : SelectCallbackResponse
            {
                private const int RequiredRolesForSections = 15;

                public KnowledgeSectionsListSelectResponse(KnowledgeSectionsList grid) : base(grid)
                {
                }

                public KnowledgeSectionsListSelectResponse(CallbackModel model, KnowledgeSectionsList grid) : base(model, grid)
                {
                }

                protected override void FormatQuery()
                {

                    // Only sections returned by ftHdSectionAccess for the current person join in,
                    // filtered to the person's locale. Removed sections appear only when @Removed
                    // is 1. The home page section and its direct children are dropped. The
                    // explicit IS NULL checks keep sections with no parent, and keep everything
                    // when no home page exists, because a != comparison with NULL is never true in
                    // SQL. Text from SelectCustomColumns lands at {0}, after IconName and before
                    // FROM, and only that text can refer to the CHDSECTION join.
                    _query = String.Format(@"
	            SELECT S.iHdSectionId,
                    S.LocalizedSection sHdSection,
                    S.LocalizedSectionShort sHdSectionShort,
                    S.LocalizedSectionDesc mHdSectionDesc,
                    S.nHdSectionOrder,
                    S.liHdSectionParentHdSectionId,
                    S.sHdSectionEmail,
                    S.sHdSectionMessageTagPrefix,
                    S.sHdSectionMessageTagSuffix,
                    S.bHdSectionDefault,
                    S.sHdSectionPhone,
                    S.sHdSectionImapServer,
                    S.sHdSectionUserShowFields,
                    S.nHdSectionUserReopenDays,
                    S.bHdSectionMessageRemove,
                    S.sHdSectionMailboxLogin,
                    S.sHdSectionMailboxPassword,
                    S.bHdSectionHdTicketUserRead,
                    S.UserManagerCanReadTickets,
                    S.bHdSectionFolder,
                    S.sHdSectionNewHdTicketUrl,
                    S.sHdSectionHdTicketCustomWorkflowUrl,
                    S.dHdSectionRemoved,
                    S.bHdSectionMessageReadOnlyUnread,
                    S.bHdSectionMessageMarkRead,
                    S.sHdSectionMessageFolder,
                    S.bHdSectionImapSsl,
                    S.TicketTypeId,
                    S.ImapPort,
                    S.UseFeedback,
                    S.CustomFeedbackUrl,
                    S.TileColor,
                    S.TileType,
                    S.LibraryIconId,
                    S.DefaultLanguageId,
                    S.DefaultTimeZone,
                    S.CreateNewFollowingRequest,
                    S.CreateNewFollowingRequestToSection,
                    S.ShowInServiceCatalog,
                    S.TargetHdSectionId,
		            dbo.fnHdSectionWithoutLast(iHdSectionId) as sHdSectionSort, 
	                Type.LocalizedType,
                    S.IconName
		            {0}
	            FROM ftHdSectionAccess(@userId, @requiredRoles , 0) AvailableSections
	                join vHdSectionLoc S on AvailableSections.SectionId = S.iHdSectionId 
	                LEFT JOIN vTicketTypeLoc Type ON Type.id=S.TicketTypeId AND Type.TicketTypeLocaleId = @iLocaleId
		            LEFT JOIN tHdSectionCust CHDSECTION ON CHDSECTION.liHdSectionId=S.iHdSectionId 
	            WHERE (S.dHdSectionRemoved IS NULL OR @Removed = 1) 
	            AND S.HomePage != 1 
                AND (S.liHdSectionParentHdSectionId != (SELECT top 1 HPsec.iHdSectionId from vHdSectionLoc HPsec WHERE HPsec.HomePage = 1) or S.liHdSectionParentHdSectionId is null or (SELECT top 1 HPsec.iHdSectionId from vHdSectionLoc HPsec WHERE HPsec.HomePage = 1) is null)                    
                AND S.iHdSectionLocaleId = @iLocaleId", SelectCustomColumns());

                    // Each name must match an @ placeholder in the query text above. For example,
                    // with ShowRemoved false, @Removed is 0, so only rows with a null
                    // dHdSectionRemoved pass.
                    _whereParameters.Add("Removed", _grid.ShowRemoved, DbType.Boolean);
                    _whereParameters.Add("userId", PersonPrincipal.CurrentPersonId, DbType.Int32);
                    _whereParameters.Add("iLocaleId", PersonPrincipal.CurrentPerson.LocaleId(), DbType.Int32);
                    _whereParameters.Add("requiredRoles", RequiredRolesForSections,DbType.Int32);
                }
            }
    }
}
