using System;
using System.Collections.Generic;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Repository.Interfaces
{
    /// <summary>
    /// Represents repository handling database layer of <see cref="tHdTicketApprovalItem"/> objects.
    /// </summary>
    public interface ITicketApprovalItemRepository
    {
        /// <summary>
        /// Saves provided ticket approval item to database.
        /// </summary>
        /// <param name="approvalItem">Ticket approval item object to save</param>
        void Create(tHdTicketApprovalItem approvalItem);

        /// <summary>
        /// Gets ticket approval item by given id.
        /// </summary>
        /// <param name="approvalItemId">Ticket approval item id</param>
        /// <returns>Ticket approval item object</returns>
        tHdTicketApprovalItem GetById(int approvalItemId);

        /// <summary>
        /// Updates provided ticket approval item in database.
        /// </summary>
        /// <param name="approvalItem">Ticket approval item object to update</param>
        void Update(tHdTicketApprovalItem approvalItem);

        /// <summary>
        /// Gets last used item id.
        /// </summary>
        /// <param name="schemaId">Id of process</param>
        /// <param name="ticketId">Id of ticket </param>
        /// <returns>Id of last used step</returns>
        int? GetLastItemIdBySchema(int schemaId, int ticketId);

        /// <summary>
        /// Gets list of tickets approval ids who waits for expiration.
        /// </summary>
        /// <param name="expirationTime">Date time to expire</param>
        /// <returns>List of ticket approval ids</returns>
        IEnumerable<int> GetTicketIdsForExpiration(DateTime expirationTime);

        /// <summary>
        /// Gets current approval item id.
        /// </summary>
        /// <param name="ticketId">Ticket id</param>
        /// <returns>Approval item id</returns>
        int? GetTicketCurrentApprovalItemId(int ticketId);

        /// <summary>
        /// Gets approval items for ticket.
        /// </summary>
        /// <param name="ticketId">ID of ticket</param>
        /// <returns>Active approval items</returns>
        IEnumerable<tHdTicketApprovalItem> GetActive(int ticketId);

        /// <summary>
        /// Gets approval items for ticket.
        /// </summary>
        /// <param name="ticketId">ID of ticket</param>
        /// <param name="approvalResult">Result of the approval items</param>
        /// <returns>Approval items where status Result</returns>
        IEnumerable<tHdTicketApprovalItem> GetCurrent(int ticketId, tHdTicketApprovalItem.ApprovalResult? approvalResult = null);

        /// <summary>
        /// Gets approvals which operator can approve for selected ticket.
        /// </summary>
        /// <param name="ticketId">Ticket Id</param>
        /// <param name="personId">Person Id</param>
        /// <returns>List of approval items</returns>
        IEnumerable<tHdTicketApprovalItem> GetItemsToApprove(int ticketId, int personId);

        /// <summary>
        /// Gets id of person who is absent in approval.
        /// </summary>
        /// <param name="approvalItemId">Approval item id</param>
        /// <param name="delegateId">Delegate id</param>
        /// <returns>Person id who is absent</returns>
        int GetAbsentApproverId(int approvalItemId, int delegateId);

        /// <summary>
        /// Gets approval authorities.
        /// </summary>
        /// <param name="personId">Id of person</param>
        /// <param name="approvalItemId">Id of approval item</param>
        /// <param name="teams">Represents flag if data should be gathered from Teams repo</param>
        IEnumerable<tPerson> GetApprovalAuthorities(int? personId, int approvalItemId, bool teams = false);

        /// <summary>
        /// Gets end of actual step for ticket.
        /// </summary>
        /// <param name="approvalItemId">Approval item id</param>
        /// <returns>Datetime of end of ticket step</returns>
        DateTime? GetEndOfPrevousStep(int approvalItemId);
    }
}
