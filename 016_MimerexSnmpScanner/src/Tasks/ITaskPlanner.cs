/*
 * Declares a planner that starts asynchronously with a cancellation token and stops synchronously.
 */
using Mimerex.Snmp.Scanner.Models.Options;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using NCrontab;
using NLog;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Snmp.Scanner.Tasks
{
    public interface ITaskPlanner
    {
        Task StartAsync(CancellationToken cancellationToken);
        /// <summary>
        /// Takes no token and returns void, so stopping cannot be awaited.
        /// </summary>
        void Stop();
    }
}
