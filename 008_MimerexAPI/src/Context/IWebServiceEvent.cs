/*
 * Declares a sink for act, ticket and approval events. Each act and ticket event carries the
 * entity itself and an optional author person id, which defaults to null.
 */
using Mimerex.API.Common.Model.Database;
using System.CodeDom;

namespace Mimerex.API.Context;

internal interface IWebServiceEvent
{
	void AddActCreatedEvent(tAct act, int? authorPersonId = null);

	/// <summary>
	/// Both overloads take the changed columns, either as a sequence of names or as a single
	/// string, so callers holding one column need not wrap it in a collection.
	/// </summary>
	void AddActChangedEvent(tAct act, IEnumerable<string> changedColumns, int? authorPersonId = null);
	void AddActChangedEvent(tAct act, string changedColumns, int? authorPersonId = null);

	void AddActRemovedEvent(tAct act, int? authorPersonId = null);

	void AddTicketCreatedEvent(tHdTicket ticket, int? authorPersonId = null);

	void AddTicketChangedEvent(tHdTicket ticket, IEnumerable<string> changedColumns, int? authorPersonId = null);
	void AddTicketChangedEvent(tHdTicket ticket, string changedColumns, int? authorPersonId = null);

	/// <summary>
	/// Approval events name the ticket by id, with one approval item id for approve and reject and
	/// a sequence of item ids for adding or cancelling approvers.
	/// </summary>
	void AddOnApprovedEvent(int ticketId, int approvalItemId);

	void AddOnRejectedEvent(int ticketId, int approvalItemId);

	void AddOnApproverAddedEvent(int ticketId, IEnumerable<int> approvalItemIds);

	void AddOnApproverCanceledEvent(int ticketId, IEnumerable<int> approvalItemIds);
}
