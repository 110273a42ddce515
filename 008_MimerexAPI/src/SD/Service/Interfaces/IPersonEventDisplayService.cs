/*
 * Removes a ticket's approval item and marks an act as read, optionally for a given person.
 */
namespace Mimerex.API.SD.Service.Interfaces;

interface IPersonEventDisplayService
{
    void RemoveTicketApprovalItem(int ticketId);
    void MarkActAsRead(int actId, int? personId = null);
}
