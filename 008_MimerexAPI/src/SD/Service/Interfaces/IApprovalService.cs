/*
 * Declares approval actions on a ticket (approve, cancel, reject, expire and cancel selected
 * items), plus lookup of tickets due for expiration, automatic approval checks, and item creation
 * and reads. Four of the actions accept an ignoreRequiredColumns flag defaulting to false.
 */
using System.Collections.Generic;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;

namespace Mimerex.API.SD.Service.Interfaces
{
    public interface IApprovalService
    {
        /// <summary>
        /// Approve alone among the actions returns an int; personId and nextApprovalStep default to
        /// null, and all three flags default to false.
        /// </summary>
        int Approve(int ticketId, HtmlTextModel message, int? personId = null, int? nextApprovalStep = null, bool finishApproval = false, bool ignoreRequiredColumns = false, bool ignoreRights = false);
        void Cancel(int ticketId, bool ignoreRequiredColumns = false);
        void Reject(int ticketId, HtmlTextModel statement, int? personId = null, bool ignoreRequiredColumns = false);
        void Expire(int ticketId, bool ignoreRequiredColumns = false);
        void CancelItems(int ticketId, IEnumerable<int> approvalItemIds);
        IEnumerable<int> GetTicketIdsForExpiration();
        int CheckAutomaticApproval(ApprovalSchemaStepModel approvalStep, tHdTicket ticket, int approvalItemId, bool isApprovalStarting);
        /// <summary>
        /// All eight parameters are required; expirationHours is a double.
        /// </summary>
        tHdTicketApprovalItem CreateApprovalItem(int? approverPersonId, int? schemaItemId, double expirationHours, System.DateTime approvalBegin, int approvalId, int actId, int ticketId, int personId);
        IEnumerable<tHdTicketApprovalItem> GetCurrentApprovalItems(int ticketId);
        tHdTicketApprovalItem GetApprovalItemById(int approvalItemId);
    }
}
