/*
 * A single cancellable call that runs translations; it is separate from ITranslationService.
 */
using System.Threading.Tasks;
using System.Threading;

namespace Mimerex.Service.Services.Interfaces
{
    public interface ITranslationsService
    {
        Task TranslateAsync(CancellationToken cancellationToken);
    }
}
