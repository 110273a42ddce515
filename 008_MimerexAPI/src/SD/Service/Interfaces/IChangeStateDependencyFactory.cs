/*
 * Declares a factory that hands out the resolve, close and remove ticket services.
 */
namespace Mimerex.API.SD.Service.Interfaces;

internal interface IChangeStateDependencyFactory
{
    IResolveTicketService CreateResolveTicketService();
    ICloseTicketService CreateCloseTicketService();
    IRemoveTicketService CreateRemoveTicketService();
}
