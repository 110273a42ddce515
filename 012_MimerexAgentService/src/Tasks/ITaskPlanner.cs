/*
 * Task planner that starts asynchronously and can be stopped.
 */
using System.Threading;
using System.Threading.Tasks;
using NCrontab;

namespace Mimerex.AgentService.Tasks;

public interface ITaskPlanner
{
    Task StartAsync(CancellationToken cancellationToken);

    void Stop();
}
