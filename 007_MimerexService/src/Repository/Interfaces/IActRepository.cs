/*
 * Asynchronous, cancellable clearing of an act's waiting-for-user state by act id.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Repository.Interfaces
{
  public interface IActRepository
  {
    Task ClearWaitingForUserAsync(int actId, CancellationToken cancellationToken);
  }
}
