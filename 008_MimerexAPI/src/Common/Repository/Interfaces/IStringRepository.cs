/*
 * Reads strings by id, either localized and synchronous or asynchronous without a locale.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.Common.Repository.Interfaces
{
    public interface IStringRepository
    {
        string GetByIdLocalized(int id, int localeId);

        Task<string> GetByIdAsync(int id, CancellationToken cancellationToken);
    }
}
