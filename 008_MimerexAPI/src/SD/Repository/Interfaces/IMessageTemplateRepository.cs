/*
 * Declares reads of data for approver and requester message templates by ticket and locale. Two
 * tuple-returning lookups give an approval result with its comment, and an act id with message
 * HTML.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;

namespace Mimerex.API.SD.Repository.Interfaces;

public interface IMessageTemplateRepository
{
	MessageForApproverDataModel GetApprovalTemplateEvaluationData(int ticketId, int? actId, int localeId);
	MessageForRequesterDataModel GetRequesterTemplateEvaluationData(int ticketId, int ticketStateId, int localeId);
	(tHdTicketApprovalItem.ApprovalResult result, string comment) GetRequesterTemplateApprovalResultComment(int ticketId);
	string GetMessageForApproverInLanguage(int ticketId, int localeId);
	(int actId, string messageHtml) GetLatestImportantMessage(int ticketId);
}
