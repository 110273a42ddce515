/*
 * Task that, once a minute, scans each configured IP range that is due. It inherits the polling
 * loop from its base class, and its 60-second period counts from the end of the previous pass.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Mimerex.Snmp.Scanner.Exceptions;
using Mimerex.Snmp.Scanner.Models.Options;
using Mimerex.Snmp.Scanner.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;


namespace Mimerex.Snmp.Scanner.Tasks.Implementation
{
    internal class ScanTask : PeriodicAfterPreviousTask
    {
        private readonly IScanService scanService;

        private readonly ScanRangeOptions scanRangeoptions;
        protected override int PeriodSeconds => 60;
        /// <summary>
        /// With PreviousEnded, a pass that ends at 10:00:45 makes the next one due at 10:01:45. The
        /// next five-second check then picks it up.
        /// </summary>
        protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

        public ScanTask(ILogger<ScanTask> logger, 
                        IScanService scanService, 
                        IOptions<ScanRangeOptions> scanRangeoptions) : base(logger)
        {
            this.scanService = scanService;
            this.scanRangeoptions = scanRangeoptions.Value;
        }

        public async override Task Action(CancellationToken cancellationToken)
        {
            // Missing or empty range options throw, and the exception leaves the base class
            // polling loop, ending the task.
            if (scanRangeoptions is null || !scanRangeoptions.Any())
            {
                throw new ScannerSettingsException("Ip ranges is not properly set.");
            }

            // Only ranges whose NextRun is already past are scanned, oldest first, and each scan
            // is awaited before the next one starts.
            var scans = scanRangeoptions.Where(x => x.NextRun < DateTime.Now).OrderBy(x => x.NextRun);
            foreach (var ipRange in scans)
            {
                await scanService.RunScan(ipRange, cancellationToken);
            }
        }
    }
}
