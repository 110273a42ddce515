/*
 * Builds the ticket detail URL, link text and route used in requester notifications. It also
 * reports whether a ticket's requester is a guest and whether the guest URL should be used.
 */
namespace Mimerex.API.Common.Service.Interfaces;

public interface ITicketRequesterUrlService
{
    string GetTicketDetailUrlForRequesterNotification(int ticketId);
    string GetTicketUrlTextForRequesterNotification(int ticketId);
    string GetTicketRouteForRequesterNotification(int ticketId);
    bool IsGuestRequester(int ticketId);
    bool ShouldUseGuestTicketUrlForRequesterNotification(int ticketId);
}
