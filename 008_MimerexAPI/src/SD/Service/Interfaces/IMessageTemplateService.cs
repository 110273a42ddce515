/*
 * Declares template evaluation against a ticket for requesters, approvers and related-ticket
 * rules, each returning a string. It also declares generating an unevaluated comment act and
 * reading the latest approval result or important message.
 */
using System.Globalization;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;

namespace Mimerex.API.SD.Service.Interfaces
{
    public interface IMessageTemplateService
    {
        tAct GenerateUnevaluatedComment(int approvalId, int ticketId, int personId, bool ignoreRights = false);
        /// <summary>
        /// All five parameters after ticketId are optional, defaulting to null or false.
        /// </summary>
        string EvaluateForRequester(string template, int ticketId, CultureInfo language = null, HtmlTextModel requesterNotice = null, bool isAfterApproval = false, bool formatDateTimeToUniversalSortable = false, int? ticketStateId = null);
        string EvaluateForApprover(string template, int ticketId, int? actId, HtmlTextModel commentForApprover, CultureInfo language = null);
        string EvaluateForRelatedTicketRule(string template, int ticketId, MessageDataBaseModel templateData);

        string GetLastApprovalResultWithComment(int ticketId);
        string GetLatestImportantMessage(int ticketId);
    }
}
