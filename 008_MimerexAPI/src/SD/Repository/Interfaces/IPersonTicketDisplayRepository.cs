namespace Mimerex.API.SD.Repository.Interfaces;

/// <summary>
/// Tracks which persons have a ticket shown.
/// </summary>
public interface IPersonTicketDisplayRepository
{
	/// <summary>
	/// Removes the display records of the ticket for every person.
	/// </summary>
	void RemoveByTicketId(int ticketId);
	void Create(int ticketId, int personId);

	/**
	 * Markes ticket as not displayed only for notForPerson parameter, other users ticket visibility remains unchanged
	 */
	void MarkTicketNotDisplayed(int ticketId, int notForPersonId);
}
