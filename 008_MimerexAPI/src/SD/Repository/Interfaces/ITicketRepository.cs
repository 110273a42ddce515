/*
 * Declares the ticket data-access contract used by the services: lookups, updates and checks keyed
 * by integer ticket id, notification-variable dictionaries, per-person read state, and a region of
 * Task-returning queries that mostly yield id lists or counts. The interface holds no state of its
 * own. Every member takes the ticket or person identifiers it works on, so callers pass ids rather
 * than loaded entities, except for Update and Create, which take a tHdTicket.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;

namespace Mimerex.API.SD.Repository.Interfaces
{
    public interface ITicketRepository
    {
        tHdTicket GetById(int ticketId);
        IEnumerable<tHdTicket> GetByIds(IEnumerable<int> ids);
        void Update(tHdTicket ticket);
        bool IsRemoved(int id);
        /// <summary>
        /// ExistsAll returns one bool for the whole id set, so a caller cannot learn from it which
        /// id was missing; use Exists or ExistsAsync per id when that matters.
        /// </summary>
        bool Exists(int id);
        bool ExistsAll(IEnumerable<int> ids);
        void Remove(int id);
        bool HasClosedAllChildRequests(int ticketId);
        (BackResolutionState BackResolution, System.DateTime BackDeadline) CheckBackResolutionDeadline(int ticketId, System.DateTime? resolved);
        string GetTicketNameTemplate(int sectionId);
        string GetTicketStateChangeTemplate(int stateId, int localeId);
        void ReopenByRequester(int ticketId);
        /// <summary>
        /// Unlike ReopenByRequester, this takes the acting person's id and returns a bool, so the
        /// caller has to check the result.
        /// </summary>
        bool ReopenBySolver(int ticketId, int personId);
        bool CanMoveToState(int ticketId, int stateId);
        bool IsSolverInactive(int ticketId);
        int GetNextId();
        /// <summary>
        /// Create returns void rather than an id; GetNextId is the member here that yields an int
        /// id without an existing ticket.
        /// </summary>
        void Create(tHdTicket ticket);
        IEnumerable<string> GetRequesterEmails(int ticketId);
        bool CanRequesterReopen(int ticketId);
        void SetWaitForReply(int ticketId, string email);
        /// <summary>
        /// Takes two column value ids, not raw impact and urgency levels, and returns the result as
        /// an int.
        /// </summary>
        int CalcPriority(int impactColumnValueId, int urgencyColumnValueId);
        void UpdateFts(int ticketId);
        bool IsRequestedForDifferent(int ticketId);
        void RecalcNextActionDeadline(int ticketId);
        string GetFeedbackLinkId(int ticketId);
        tHdTicket GetByFeedbackLinkId(System.Guid feedbackLinkId);
        string ForeignKeyInfo(int ticketId, string columnName);
        void UpdateTicketAlert(int ticketId);
        NotificationModel GetNotificationInfo(int ticketId, int localeId);
        IDictionary<string, object> GetRequesterNotificationVariables(int ticketId);
        IDictionary<string, object> GetRequestedForNotificationVariables(int ticketId);
        IDictionary<string, object> GetSolverNotificationVariables(int ticketId);
        IEnumerable<tPerson> GetUsersFromQuery(string query, int ticketId);
        int GetCreatedTicketCountByUserInLastDay(int ticketId);
        (bool instantState, bool waitingForRequesterForSLA) GetSlaPausingStatus(int ticketId);
        /// <summary>
        /// condition is passed as a string; teams defaults to false here and in
        /// GetApprovalAuthorities.
        /// </summary>
        IEnumerable<tPerson> GetMainSolvers(int ticketId, string condition, bool teams = false);
        IEnumerable<tPerson> GetApprovalAuthorities(int ticketId, bool teams = false);
        TicketDetailsModel GetTicketDetailsModel(int ticketId, int currentPersonId, int localeId);

        void MarkAsRead(int ticketId, int personId);
        void MarkAsUnread(int ticketId, int personId);
        /// <summary>
        /// Only personId is required; ticketId, actId and approvalItemId default to null, so
        /// callers pass any subset of them.
        /// </summary>
        void RecalcUnreadEvents(int personId, int? ticketId = null, int? actId = null, int? approvalItemId = null);

        #region Async Methods

        /// <summary>
        /// Takes a batch of ticket ids, which is the IEnumerable&lt;int&gt; shape the
        /// GetTicketIds...Async queries below return; the Task carries no result.
        /// </summary>
        Task RecalcSlaPausedHoursAsync(IEnumerable<int> ticketIds, CancellationToken cancellationToken);

        Task<IEnumerable<int>> GetTicketIdsWithSlaAsync(int slaId, CancellationToken cancellationToken);

        Task<IEnumerable<int>> GetTicketIdsInSectionAsync(int sectionId, CancellationToken cancellationToken);

        Task<IEnumerable<int>> GetTicketIdsWithProcessAsync(int processId, CancellationToken cancellationToken);

        Task<int> GetTicketCountWithInternalTargetWithinLast12MonthsAsync(CancellationToken cancellationToken);

        Task<int> GetCountAsync(CancellationToken cancellationToken);

        Task<int> GetCountCreatedThroughAsync(tActKind.ActKind actKindId, CancellationToken cancellationToken);

        Task<int> GetAverageCountCreatedInMonthAsync(CancellationToken cancellationToken);

        Task<int> GetCountLinkedToNodeAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Counts against a caller-supplied set of service ids.
        /// </summary>
        Task<int> GetCountConnectedToExternalApplicationAsync(IEnumerable<int> serviceIds, CancellationToken cancellationToken);

        tHdTicket GetByActId(int actId);

        Task<IEnumerable<int>> GetIdsByPersonAsync(int personId, IEnumerable<int> filterTicketIds, CancellationToken cancellationToken);

        Task<IEnumerable<int>> GetIdsByRequesterAsync(int personId, IEnumerable<int> filterTicketIds, CancellationToken cancellationToken);

        /// <summary>
        /// Returns int?, so callers must handle a null requester id.
        /// </summary>
        Task<int?> GetRequesterIdAsync(int ticketId, CancellationToken cancellationToken);

        void SetAIDescription(int ticketId, string description);

        /// <summary>
        /// The only async member in this interface whose cancellation token has a default; it takes
        /// two model ids and an int top.
        /// </summary>
        Task<IEnumerable<TicketEmbedding>> GetEmbeddingsToReindexAsync(int prevModelId, int newModelId, int top, CancellationToken cancellationToken = default);

        /// <summary>
        /// Async counterpart of MarkAsRead, taking the same ticket and person ids.
        /// </summary>
        Task MarkAsReadAsync(int ticketId, int personId, CancellationToken cancellationToken);

        Task<int> GetMergedTicketIdAsync(int id, CancellationToken cancellationToken);

        Task<bool> ExistsAsync(int id, CancellationToken cancellationToken);

        Task<int> GetTeamViewerAttendedConnectionRequestCountAsync(CancellationToken cancellationToken);

        #endregion
    }
}
