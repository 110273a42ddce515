/*
 * Runs the agent's auto-update, observing a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.AgentService.Services;

public interface IAmAgentAutoUpdateService
{
    Task UpdateAsync(CancellationToken cancellationToken);
}
