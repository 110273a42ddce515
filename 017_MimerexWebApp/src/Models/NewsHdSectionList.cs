/*
 * Lists the help-desk sections the current person is linked to as solver, operator, manager or
 * exceptional solver, in a multi-select grid. GetSelectCallbackResponse creates a
 * NewsSelectResponse. Its FormatQuery builds the SQL text, splices in the grid's custom columns
 * and registers the three query parameters from the grid's ShowRemoved flag and the signed-in
 * person. The public constructors set the display flags and declare the columns. The protected
 * ones, for derived grids, only switch on multi-select.
 */
using System.Collections.Generic;
using System.Linq;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Dapper;
using System.Data;
using Mimerex.WebApp.Models.Database;
using static Mimerex.WebApp.Models.Grid.WebGrid;

namespace Mimerex.WebApp.Models
{
    public class NewsHdSectionList : HdSectionList
    {
        /// <summary>
        /// Declared with new, so inside this class ColumnIds refers to this member list and not to
        /// the base grid's enum of the same name.
        /// </summary>
        new private enum ColumnIds
        {
            sIcon,
            sHdSection,
            nHdSectionOrder,
            mHdSectionDesc,
            bHdSectionFolder,
            sHdSectionEmail,
            sHdSectionMessageTagPrefix,
            sHdSectionMessageTagSuffix,
            sHdSectionType,
            sHdSectionApprovalSchema,
            sHdSectionShort,
            sHdSectionPhone,
            sHdSectionImageFile,
            sHdSectionImapServer,
            nHdSectionImapPort,
            bHdSectionImapSsl,
            sHdSectionMailboxLogin,
            bHdSectionReadOnlyUnread,
            bHdSectionMarkRead,
            sHdSectionMessageFolder,
            bHdSectionMessageRemove,
            sHdSectionNewTicketShowFields,
            sHdSectionNewTicketUrl,
            sHdSectionShowFields,
            nHdSectionReopenDays,
            bHdSectionUserRead,
            sHdSectionWorkflowUrl,
            IconName,
        }

        /// <summary>
        /// Leaves the grid in the same state as the parameterless constructor below: views hidden,
        /// multi-select, QueryAll on, then columns declared.
        /// </summary>
        public NewsHdSectionList(Dictionary<string, string> additionalData) : base("Console\\HdSectionListCtrl")
        {
            ShowViews = false;
            Mode = SelectMode.Multi;
            QueryAll = true;
            DeclareColumns();
        }

        public NewsHdSectionList() : base("Console\\HdSectionListCtrl")
        {
            ShowViews = false;
            Mode = SelectMode.Multi;
            QueryAll = true;
            DeclareColumns();
        }

        /// <summary>
        /// Only sets multi-select mode, so a subclass passing its own state name must set ShowViews
        /// and QueryAll and declare columns itself.
        /// </summary>
        protected NewsHdSectionList(string name) : base(name)
        {
            Mode = SelectMode.Multi;
        }

        protected NewsHdSectionList(Dictionary<string, string> additionalData, string name) : base(name)
        {
            Mode = SelectMode.Multi;
        }

        /// <summary>
        /// A null model gives a response built from the grid alone; otherwise the callback model is
        /// handed on with the grid.
        /// </summary>
        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model == null)
            {
                return new NewsSelectResponse(this);                        
            }
            return new NewsSelectResponse(model, this);
        }
        
        public class NewsSelectResponse : SelectResponse
        {
            public NewsSelectResponse(NewsHdSectionList grid) : base(grid)
            {
            }
            public NewsSelectResponse(CallbackModel model, NewsHdSectionList grid) : base(model, grid)
            {
            }

            protected override void FormatQuery()
            {
                _query = string.Format(@"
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
                FROM vHdSectionLoc as S 
	                LEFT JOIN vTicketTypeLoc Type ON Type.id=S.TicketTypeId AND Type.TicketTypeLocaleId = @iLocaleId
	                LEFT JOIN tHdSectionCust CHDSECTION ON CHDSECTION.liHdSectionId=S.iHdSectionId 
                WHERE (S.dHdSectionRemoved IS NULL OR @Removed = 1) 
	                AND (
                            iHdSectionId IN 
                            (
                                SELECT iHdSectionId
	                FROM
	                    (
                                        SELECT
		                    HdSectionId iHdSectionId, 
		                    PersonId iPersonId 
	                    FROM HdSectionSolver
	                    UNION
	                    SELECT 
		                    HdSectionId iHdSectionId, 
		                    PersonId iPersonId 
	                    FROM vHdSectionOperator
	                    UNION
	                    SELECT 
		                    HdSectionId iHdSectionId, 
		                    PersonId iPersonId 
	                    FROM HdSectionManager
                                        UNION
                                        SELECT 
                                                SectionId iHdSectionId,
                                                PersonId iPersonId 
                                        FROM vHdSectionExceptionalSolver
                                    ) ST
	                WHERE ST.iPersonId = @personId
                            )
                        )
                    AND S.HomePage != 1 
                    AND (S.liHdSectionParentHdSectionId != (SELECT top 1 HPsec.iHdSectionId from vHdSectionLoc HPsec WHERE HPsec.HomePage = 1) or S.liHdSectionParentHdSectionId is null or (SELECT top 1 HPsec.iHdSectionId from vHdSectionLoc HPsec WHERE HPsec.HomePage = 1) is null)
                    AND S.iHdSectionLocaleId = @iLocaleId", SelectCustomColumns());

                // Parameter names must match @Removed, @personId and @iLocaleId in the text above.
                // @iLocaleId is used twice, in the type join and in the final filter, so types and
                // sections come from one locale. Example: ShowRemoved false binds 0, so only rows
                // whose dHdSectionRemoved is NULL pass.
                _whereParameters.Add("Removed", _grid.ShowRemoved, DbType.Boolean);
                _whereParameters.Add("personId", PersonPrincipal.CurrentPersonId, DbType.Int32);
                _whereParameters.Add("iLocaleId", PersonPrincipal.CurrentPerson.LocaleId(), DbType.Int32);
            }
        }
    }
}
