/*
 * Exposes database maintenance as two entry points. One awaits the purge of performance data, and
 * the other runs the full maintenance pass synchronously.
 */
using System;
using System.Threading.Tasks;
using Mimerex.API.Common;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Services.Implementation
{
    public class DbOptimizationService : ServiceBase, IDbOptimizationService
    {
        public DbOptimizationService(ILogger<DbOptimizationService> logger) : base(logger) { }

        public async Task PurgePerfData()
        {
            logger.LogTrace("");
            await DbMaintenance.PurgePerfData();
        }

        public void RunAll()
        {
            logger.LogTrace("");
            // This call blocks the calling thread until the whole maintenance run finishes.
            DbMaintenance.Run();
        }
    }
}
