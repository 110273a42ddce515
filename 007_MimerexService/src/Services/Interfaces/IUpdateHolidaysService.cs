/*
 * A single cancellable call that updates holiday data.
 */
using System.Threading.Tasks;
using System.Threading;

namespace Mimerex.Service.Services.Interfaces
{
    internal interface IUpdateHolidaysService
    {
        Task UpdateHolidaysAsync(CancellationToken cancellationToken);
    }
}
