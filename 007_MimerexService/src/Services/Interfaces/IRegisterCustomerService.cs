/*
 * A single cancellable call that handles customer registration.
 */
using System.Threading.Tasks;
using System.Threading;

namespace Mimerex.Service.Services.Interfaces
{
    internal interface IRegisterCustomerService
    {
        Task RegisterCustomerIfNeeded(CancellationToken cancellationToken);
    }
}
