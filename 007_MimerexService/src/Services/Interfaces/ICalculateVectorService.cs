/*
 * Vector computation contract; CalculateAsync takes the same sdAssistantEnabled and
 * kbAssistantEnabled pair as the section vector queries.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Interfaces
{
    internal interface ICalculateVectorService
    {
        Task CalculateAsync(bool sdAssistantEnabled, bool kbAssistantEnabled, CancellationToken cancellationToken);
        Task RecalculateAsync(CancellationToken cancellationToken);
    }
}
