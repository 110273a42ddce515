/*
 * Declares a factory that returns an ITicketTypeService on each call.
 */
namespace Mimerex.API.SD.Service.Interfaces
{
    internal interface ITicketTypeServiceFactory
    {
        ITicketTypeService CreateTicketTypeService();
    }
}
