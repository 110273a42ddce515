/*
 * Scan task action, run asynchronously with cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.AgentService.Tasks;

public interface IScanTask
{
    Task Action(CancellationToken cancellationToken);
}
