/*
 * Declares removal by ticket id and marking an act read for a person.
 */
namespace Mimerex.API.SD.Repository.Interfaces;

public interface IPersonEventDisplayRepository
{
	void RemoveTicketApprovalItem(int ticketId);
	void MarkActAsRead(int actId, int personId);
}
