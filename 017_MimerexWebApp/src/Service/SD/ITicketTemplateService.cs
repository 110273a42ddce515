/*
 * Declares a lookup that returns a ticket template's columns as an untyped object.
 */
namespace Mimerex.WebApp.Service.SD;

public interface ITicketTemplateService
{
    object GetTicketTemplateColumns(int ticketTemplateId);
}
