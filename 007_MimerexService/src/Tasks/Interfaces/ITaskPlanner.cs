using System.Threading.Tasks;
using System.Threading;

namespace Mimerex.Service.Tasks.Interfaces
{
    /// <summary>
    /// Defines a task planner for executing periodic tasks on Mimerex objects.
    /// </summary>
    public interface ITaskPlanner
    {
        /// <summary>
        /// The organization this planner runs tasks for.
        /// </summary>
        string Organization { get; }
        Task StartAsync(CancellationToken cancellationToken);
        /// <summary>
        /// Stops the planner synchronously, without a cancellation token.
        /// </summary>
        void Stop();
    }
}
