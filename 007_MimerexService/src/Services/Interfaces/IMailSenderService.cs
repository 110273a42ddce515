/*
 * A single cancellable RunAll call covers the mail sending work.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Interfaces
{
    public interface IMailSenderService
    {
        Task RunAll(CancellationToken cancellationToken);
    }
}
