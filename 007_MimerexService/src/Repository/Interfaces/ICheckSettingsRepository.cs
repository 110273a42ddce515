/*
 * Two asynchronous counts: requesters without a main solver and sections using EWS Exchange
 * Online.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Repository.Interfaces
{
  public interface ICheckSettingsRepository
  {
    Task<int> GetRequestersWithoutMainSolverCountAsync(CancellationToken cancellationToken);
    Task<int> GetSectionsEwsExchangeOnlineCountAsync(CancellationToken cancellationToken);
  }
}
