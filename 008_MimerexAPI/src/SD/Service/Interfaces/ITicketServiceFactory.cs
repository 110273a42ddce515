/*
 * Supplies ITicketService instances through a single Create method.
 */
namespace Mimerex.API.SD.Service.Interfaces;

interface ITicketServiceFactory
{
    ITicketService Create();
}
