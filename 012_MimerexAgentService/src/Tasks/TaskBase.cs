/*
 * Base for the agent's background tasks: RunAsync holds the scheduling loop and calls Action for
 * the work. IsActivated and RunForced let derived classes stop the loop or trigger an immediate
 * run.
 */
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.AgentService.Tasks
{
    public abstract class TaskBase
    {
        protected readonly ILogger<TaskBase> logger;

        public abstract Task RunAsync(CancellationToken cancellationToken);
        public abstract Task Action(CancellationToken cancellationToken);

        protected TaskBase(ILogger<TaskBase> logger)
        {
            this.logger = logger;
            // Default 5-second poll used by both scheduling loops; an override of the property
            // replaces it.
            CheckPeriodSeconds = 5;
        }

        protected virtual int CheckPeriodSeconds { get; }

        public virtual bool IsActivated()
        {
            return true;
        }

        protected virtual bool RunForced()
        {
            return false;
        }
    }
}
