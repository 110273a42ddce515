/*
 * Runs ticket planning for one template, synchronously or asynchronously, or through RunAllAsync
 * with a CancellationToken.
 */
namespace Mimerex.API.SD.Service.Interfaces
{
    public interface ITicketPlanningService
    {
        void RunForTemplate(int templateId);
        Task RunAllAsync(CancellationToken cancellationToken);
        Task RunForTemplateAsync(int templateId, CancellationToken cancellationToken);
    }
}
