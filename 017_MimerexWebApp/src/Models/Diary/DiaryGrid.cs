using System.Collections.Generic;
using System.Threading.Tasks;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Models.Tickets;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.Diary
{
    /// <summary>
    /// The diary: the tickets grid in act mode, one row per act of the tickets the person may
    /// read, with the ticket's columns beside the act's.
    /// </summary>
    public class DiaryGrid : TicketsGrid
    {
        public const string SEARCH_PROFILE_NAME = "Console\\HdTicketListCtrl_Act";

        public override bool RefreshRowSupported => false;

        public DiaryGrid() : this(SEARCH_PROFILE_NAME)
        {
            DeclareColumns();
            LoadState();
        }

        /// <summary>
        /// Rebuilds the grid from callback data.
        /// </summary>
        public DiaryGrid(Dictionary<string, string> additionalData) : this(additionalData, SEARCH_PROFILE_NAME)
        {
            DeclareColumns();
        }

        /// <summary>
        /// The diary of another profile; the caller declares the columns.
        /// </summary>
        protected DiaryGrid(string name) : base(name)
        {
            Mode = ViewMode.mAct;
            ViewOptions.AllowRelationsBrowsing = false;
            ViewOptions.AllowedUnreadTicketsCount = 0;
        }

        protected DiaryGrid(Dictionary<string, string> additionalData, string name) : base(additionalData, name)
        {
            Mode = ViewMode.mAct;
            ViewOptions.AllowRelationsBrowsing = false;
            ViewOptions.AllowedUnreadTicketsCount = 0;
        }

        /// <summary>
        /// A stored default profile, else the act columns' default layout the search diary uses too.
        /// </summary>
        public override string GetInitialProfileValue()
        {
            return LoadDefaultStateFromDefaultProfile() ?? Localization.SearchDiaryGrid_DefaultState;
        }

        public override string DefaultSortExpression()
        {
            return "dAct DESC";
        }

        /// <summary>
        /// Each row is an act: the row classes of a ticket don't apply; a removed act is greyed out,
        /// one the person hasn't read is marked unread (the diary's commands offer Mark as read for it).
        /// </summary>
        public override string RowClass(IDictionary<string, object> rowData)
        {
            var result = rowData.TryGetValue("dActRemoved", out var removed) && removed != null ? "grid-ticket-closed " : "";
            if (rowData.TryGetValue("PersonEventDisplayed", out var displayed) && displayed is bool read && !read)
                result += "grid-ticket-unread ";
            return result;
        }

        public override async Task<CallbackResponse> HandleCallbackAsync(CallbackModel model)
        {
            if (model == null || model.callback != "select")
            {
                return null;
            }

            var response = GetSelectCallbackResponse(model);
            await response.ExecuteAsync();
            return response;
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            return model == null ? new DiarySelectResponse(this) : new DiarySelectResponse(model, this);
        }

        /// <summary>
        /// The tickets' select over the acts: GetActSelect gives the acts (as A1), each joined to
        /// its ticket.
        /// </summary>
        public class DiarySelectResponse : TicketsSelectResponse
        {
            public DiarySelectResponse(DiaryGrid grid) : base(grid)
            {
            }

            public DiarySelectResponse(CallbackModel model, DiaryGrid grid) : base(model, grid)
            {
            }

            /// <summary>
            /// The acts, as a source aliased A1 with tAct's columns.
            /// </summary>
            protected virtual string GetActSelect()
            {
                return "SELECT * FROM vAct AS A1 WITH (NOLOCK)";
            }

            protected override string GetFromPart()
            {
                return $@"({GetActSelect()}) AS A1
    INNER JOIN tHdTicket AS HDT ON HDT.iHdTicketId = A1.liActHdTicketId
    LEFT JOIN tActKind AS AK ON AK.iActKindId = A1.liActKindId
    LEFT JOIN tPerson AS PACTFROM ON PACTFROM.iPersonId = A1.liActFromPersonId
    LEFT JOIN tPerson AS PACTCREATED ON PACTCREATED.iPersonId = A1.CreatedByPersonId";
            }

            protected override string GetAdditionalSelectColumns()
            {
                return @",
    A1.iActId, A1.liActKindId, AK.sActKind, '' AS sActIcon, A1.dAct, A1.sAct, A1.mActNotice, A1.mActNotice AS [Text],
    A1.liActFromPersonId, A1.sActFrom, PACTFROM.PersonPortraitHash AS ActPersonFromPortraitHash, A1.sActTo,
    A1.sActFromEmail, A1.sActFromPhone, A1.mActFromContact, A1.sActFromMobile, A1.sActFromOffice, A1.sActFromDepartment,
    A1.sActFromWorkPosition, A1.sActFromCompany, A1.sActToEmail, A1.sActCc, A1.dActRemoved, A1.bWaitingForUser, A1.bNoCharge,
    ROUND(A1.nActWorkHours, 2) AS nActWorkHoursRounded, ROUND(A1.nActTravelHours, 2) AS nActTravelHoursRounded,
    ROUND(A1.nActTravelKm, 2) AS nActTravelKmRounded, A1.liActHdTicketApprovalItemId, A1.RelationId, A1.UserRead,
    PACTCREATED.sPerson AS CreatedbyPerson,
    CASE WHEN EXISTS (SELECT 1 FROM tDocument DA WHERE DA.liDocumentActId = A1.iActId) THEN A1.iActId END AS liDocumentActId,
    CAST(1 AS bit) AS hasRightToSeeHTMLDiary,
    CAST(CASE WHEN EXISTS (SELECT 1 FROM PersonEventDisplay PED WHERE PED.PersonId = @curPersonId AND PED.ActId = A1.iActId) THEN 1 ELSE 0 END AS bit) AS PersonEventDisplayed,
    NULL AS TicketChangeId, NULL AS RelationRemoved, NULL AS SlaAlertId, NULL AS TicketNodeId, NULL AS TicketNodeRemoved,
    NULL AS TicketTaskId, NULL AS TicketTaskRemoved, NULL AS TicketTaskCompleted";
            }
        }
    }
}
