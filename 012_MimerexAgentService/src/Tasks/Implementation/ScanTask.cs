/*
 * Runs agent scans either for a remote server or from the command line, depending on whether the
 * process was started from a console. Action first checks and sets flags on the shared
 * ScanAutoUpdateSyncService under its lock, so a scan does not start while an auto update is
 * flagged, and it clears the scan flag again in a finally block. In service mode the server is
 * polled for scan settings, and each compressed result is sent back base64-encoded. In console
 * mode the requested hardware and software scans are written to .scan files. Both paths build the
 * agent's identity through GetAgentDataAsync and pass it to the scan service.
 */
using Mimerex.AgentService.Models.RestApiModels;
using Mimerex.AgentService.Services;
using Mimerex.AgentService.Services.Implementations;
using Mimerex.AgentService.Utils;
using System.Reflection;
using static Mimerex.AgentService.Utils.CmdLine;

namespace Mimerex.AgentService.Tasks.Implementation
{
    /// <summary>
    /// The PeriodicAfterPreviousTask base does the scheduling, and this class supplies the period,
    /// the anchor moment and the Action run on each tick.
    /// </summary>
    public class ScanTask : PeriodicAfterPreviousTask, IScanTask
    {
        private readonly IScanService scanService;
        private readonly ScanAutoUpdateSyncService scanAutoUpdateSyncService;
        private readonly IAgentDataService agentDataService;
        private readonly IRestApiClient restApiClient;
        private readonly IIdentifierService identifierService;
        /// <summary>
        /// Seconds per minute, used to turn the contact interval, which is in minutes, into
        /// PeriodSeconds.
        /// </summary>
        private const int UpdateDelaySeconds = 60;

        // CmdLine helper
        private static readonly CmdLine CmdLine = new();

        public ScanTask(ILogger<ScanTask> logger,
                        IScanService scanService,
                        ScanAutoUpdateSyncService scanAutoUpdateSyncService,
                        IAgentDataService agentDataService,
                        IRestApiClient restApiClient,
                        IIdentifierService identifierService) : base(logger)
        {
            this.scanService = scanService;
            this.scanAutoUpdateSyncService = scanAutoUpdateSyncService;
            this.agentDataService = agentDataService;
            this.restApiClient = restApiClient;
            this.identifierService = identifierService;
            // The first run is set a fixed 60 seconds after construction, whatever the contact
            // interval is.
            NextRun = DateTime.Now.AddSeconds(60);
        }

        /// <summary>
        /// Recomputed from the current agent state on every read, so a changed interval applies
        /// from the next period; for example 15 minutes gives 60 * 15 = 900 seconds, and 0 gives a
        /// 0-second period.
        /// </summary>
        protected override int PeriodSeconds => UpdateDelaySeconds * IntervalValueInMinutes();

        /// <summary>
        /// Selects PreviousEnded as the moment from which the base scheduler measures the period.
        /// </summary>
        protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

        // Run the scan unless an auto update is in progress
        public override async Task Action(CancellationToken cancellationToken)
        {
            logger.LogTrace("Scan task started.");

            // Ensure no update is in progress, otherwise mark the scan as running
            lock (scanAutoUpdateSyncService.ConditionsLock)
            {
                // Checking and setting inside one lock means an auto update cannot begin between
                // the two steps; when an update is flagged the tick is skipped, and since this
                // return is outside the try, the scan flag is left untouched.
                if (scanAutoUpdateSyncService.IsAutoUpdateInProgress)
                {
                    return;
                }
                scanAutoUpdateSyncService.IsScanInProgress = true;
            }

            // Read before the try so that the catch block can still decide whether to report the
            // failure on the console.
            bool runningFromConsole = CmdLine.RunningFromConsole();
            try
            {
                if (runningFromConsole)
                {
                    // Running from console, use manual scan logic
                    await RunCmdScanAsync(cancellationToken);
                    return;
                }
                // Running as service, use scheduled scan logic
                await RunScheduledScanAsync(cancellationToken);
            }
            catch (Exception ex)
            {
                // Scan exceptions are logged and swallowed here, so they do not propagate out of
                // Action; only the console path also sets a nonzero exit code.
                logger.LogError(ex, "Error during scan task: {Message}", ex.Message);
                if (runningFromConsole)
                {
                    Environment.ExitCode = 1;
                    LogHelper.WriteRedLine("Error during manual scan from command line. Please see application log for more details.");
                }
                return;
            }
            finally
            {
                // Cleared under the same lock as the check above, after success, failure or
                // cancellation alike, so a failed scan does not leave the flag set.
                lock (scanAutoUpdateSyncService.ConditionsLock)
                {
                    scanAutoUpdateSyncService.IsScanInProgress = false;

                    logger.LogTrace("Scan task ended.");
                }
            }
        }

        private int IntervalValueInMinutes()
        {
            var agentData = agentDataService.GetState();
            return agentData.RestApiContactIntervalMinutes;
        }

        // Run scan triggered by rest api server
        private async Task RunScheduledScanAsync(CancellationToken cancellationToken)
        {
            // The agent identity is gathered once and reused for every request in this run, and
            // the loop keeps taking requests until IsScanRequestedAsync returns null, so several
            // queued scans are handled in one tick.
            logger.LogInformation("{RunScheduledScanAsync} - Running...", nameof(RunScheduledScanAsync));

            // Get all needed data for api
            var agent = await GetAgentDataAsync(cancellationToken);

            // Check if scan was requested
            while (await restApiClient.IsScanRequestedAsync(agent, cancellationToken) is { } nextScheduledScanSettings)
            {
                // Processing a scheduled scan
                logger.LogInformation("Processing scan request with ID: {ScanId}", nextScheduledScanSettings.ScanId);

                // Executing the next scan
                var gzipData = await scanService.ScanAsync(nextScheduledScanSettings, agent, cancellationToken);
                // The scan result comes back gzip-compressed and is sent as base64 text; a null
                // hostname is sent as an empty string.
                string b64EncodedData = GzipToBase64(gzipData);

                // Sending scan data
                await restApiClient.SendScanAsync(agent.Hostname ?? string.Empty, nextScheduledScanSettings.ScanId, b64EncodedData, cancellationToken);
                logger.LogInformation("Completed scan request with ID: {ScanId}", nextScheduledScanSettings.ScanId);
            }
        }

        // Run manual scan from command line
        private async Task RunCmdScanAsync(CancellationToken cancellationToken)
        {
            logger.LogInformation("{RunCmdScanAsync} - Running...", nameof(RunCmdScanAsync));

            // Parsing cmd line parameters
            CmdLine.Parse(CmdLine.GetParams());

            // Check if at least one scan parameter is present
            if (CmdLine[CmdParam.DeviceScan].IsPresent || CmdLine[CmdParam.SoftwareNormalScan].IsPresent || CmdLine[CmdParam.SoftwareFullScan].IsPresent)
            {
                // Create a new ScanSettings instance based on the command-line parameters
                var scanSettings = new ScanSettings();
                // Agent data is fetched only when at least one scan flag is present, and the
                // blocks below change the single ScanSettings instance one after another.
                var agent = await GetAgentDataAsync(cancellationToken);
                // When no output folder parameter is given, the files are written to the
                // application's base directory.
                string outputFolderPath = CmdLine[CmdParam.OutputFolder].Value ?? AppContext.BaseDirectory;
                byte[] gzippedData;
                // The three blocks are independent, so any combination runs, in the order
                // hardware, software, full software, and each one writes its own file.
                if (CmdLine[CmdParam.DeviceScan].IsPresent)
                {
                    scanSettings.ScanType = ScanType.Hw;
                    gzippedData = await scanService.ScanAsync(scanSettings, agent, cancellationToken);
                    await SaveToDiskAsync(gzippedData, outputFolderPath, agent.Hostname, scanSettings.ScanType.ToString().ToLower(), scanSettings.SwFull, cancellationToken);
                }
                if (CmdLine[CmdParam.SoftwareNormalScan].IsPresent)
                {
                    scanSettings.ScanType = ScanType.Sw;
                    gzippedData = await scanService.ScanAsync(scanSettings, agent, cancellationToken);
                    await SaveToDiskAsync(gzippedData, outputFolderPath, agent.Hostname, scanSettings.ScanType.ToString().ToLower(), scanSettings.SwFull, cancellationToken);
                }
                // SwFull is set only here, after the earlier blocks have used the shared settings,
                // so the first two scans keep the SwFull value the new ScanSettings started with.
                if (CmdLine[CmdParam.SoftwareFullScan].IsPresent)
                {
                    scanSettings.ScanType = ScanType.Sw;
                    scanSettings.SwFull = true;
                    gzippedData = await scanService.ScanAsync(scanSettings, agent, cancellationToken);
                    await SaveToDiskAsync(gzippedData, outputFolderPath, agent.Hostname, scanSettings.ScanType.ToString().ToLower(), scanSettings.SwFull, cancellationToken);
                }
            }
            else
            {
                // A missing scan flag is reported through the exit code, not through an exception,
                // so Action's catch is not reached.
                Environment.ExitCode = 1;
                LogHelper.WriteRedLine("Error: At least one parameter (/dd, /dsw, /dssw) is required to perform a manual scan.");
            }
        }

        private async Task<AgentData> GetAgentDataAsync(CancellationToken cancellationToken)
        {
            logger.LogInformation("{GetAgentDataAsync} - Processing Agent data.", nameof(GetAgentDataAsync));

            // Every identifier is queried from IIdentifierService on each call, and only the DNS
            // domain lookup is asynchronous; AgentVersion is the four-part assembly version, or
            // null if any link of that chain is missing.
            var agent = new AgentData
            {
                MimerexAgentDeviceId = identifierService.GetAgentId(),
                Hostname = identifierService.GetHostName(),
                BiosSerialNumber = identifierService.GetBiosSerialNumber(),
                MacAddresses = identifierService.GetMacAddresses().ToArray(),
                Model = identifierService.GetModel(),
                ChassisTypeId = identifierService.GetChassisType(),
                AgentVersion = Assembly.GetExecutingAssembly()?.GetName()?.Version?.ToString(4),
                DnsDomain = await identifierService.GetDnsDomainAsync(cancellationToken)
            };

            return agent;
        }

        // Convert gzip data to base64 for sending
        private string GzipToBase64(byte[] gzipData)
        {
            logger.LogInformation("{GzipToBase64} - Transforming Gzip data to base64.", nameof(GzipToBase64));
            return Convert.ToBase64String(gzipData);
        }

        private async Task SaveToDiskAsync(byte[] compressedData, string outputFolderPath, string? hostname, string scanType, bool swFull, CancellationToken cancellationToken)
        {
            logger.LogInformation("{SaveToDiskAsync} - Preparing to save data to disk.", nameof(SaveToDiskAsync));

            try
            {
                string complietedPath = outputFolderPath;
                // The name joins the hostname, the lower-case scan type and an optional _full
                // suffix; for example host PC1 with a full software scan gives PC1_sw_full.scan, a
                // null hostname becomes <Unknown>, and an existing file with the same name is
                // overwritten.
                string filePath = Path.Combine(complietedPath, $"{hostname ?? "<Unknown>"}_{scanType}{(swFull ? "_full" : string.Empty)}.scan");
                await File.WriteAllBytesAsync(filePath, compressedData, cancellationToken);
                logger.LogDebug("{SaveToDiskAsync} - Data successfully saved to {filePath}.", nameof(SaveToDiskAsync), filePath);

                LogHelper.WriteGreenLine("Scan data saved to file: " + filePath);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "{SaveToDiskAsync} - Error occurred while saving data to disk.", nameof(SaveToDiskAsync));
                // Rethrown after logging, so Action's catch sets the console exit code and the
                // remaining scans in RunCmdScanAsync do not run.
                throw;
            }
        }
    }
}
