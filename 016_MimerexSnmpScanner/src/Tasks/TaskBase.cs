/*
 * Common base for polling tasks: RunAsync drives the loop, Action does one unit of work, and the
 * virtual hooks let a subclass stop itself or force a run.
 */
using Microsoft.Extensions.Logging;

namespace Mimerex.Snmp.Scanner.Tasks
{
    public abstract class TaskBase
    {
        protected readonly ILogger<TaskBase> logger;
        protected virtual int CheckPeriodSeconds => 5;

        public TaskBase(ILogger<TaskBase> logger)
        {
            this.logger = logger;
        }

        public abstract Task RunAsync(CancellationToken cancellationToken);
        public abstract Task Action(CancellationToken cancellationToken);

        /// <summary>
        /// Returning false makes the derived RunAsync loops return, ending the task.
        /// </summary>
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
