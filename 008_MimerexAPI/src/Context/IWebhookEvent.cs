/*
 * Declares webhook ticket events that can be added, moved from one save-point name to another, or
 * cleared for a save-point name.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.Context;

internal interface IWebhookEvent
{
	void AddTicketChangedEvent(tHdTicket ticket, IEnumerable<string> changedColumns, int? authorPersonId = null);
	void AddTicketChangedEvent(tHdTicket ticket, string changedColumn, int? authorPersonId = null);
	void AddTicketTransitionsToStatusEvent(tHdTicket ticket, int? authorPersonId = null);
	/// <summary>
	/// Takes the old name first and the new name second.
	/// </summary>
	void ChangeSavePoint(string savePointNameOld, string savePointNameNew);
	void ClearAllEvents(string savePointName);
}
