/*
 * Serves the asset agent's calls. It reports the agent version and the installer for auto-update,
 * gives an agent its next scheduled scan, and accepts finished scan results. Version and installer
 * reads are cached in static fields shared by all instances. Each cache is keyed by the file's
 * last write time and guarded by its own lock. The scan calls first check the agent's auth key,
 * then record the computer's last call and check-in, and then either fetch a scan definition or
 * store uploaded scan content. Scan content goes to an Azure blob container when a storage
 * connection string is found, and otherwise to a folder on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Azure.Identity;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;
using Microsoft.AspNetCore.Http;
using Mimerex.API;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common;
using Mimerex.API.Internal;
using Mimerex.API.Utils;
using Mimerex.API.AM;
using Mimerex.API.AM.Model.Detection;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Repositories.AM.Interfaces;
using Mimerex.RestApi.Services.AM.Interfaces;
using Mimerex.RestApi.Services.Common;
using TService = Mimerex.RestApi.Services.Common.Interfaces.ITenantService;
using static Mimerex.API.Common.Model.Database.tblKind;
using Mimerex.Global.Connection;
using WixToolset.Dtf.WindowsInstaller;
using Database = WixToolset.Dtf.WindowsInstaller.Database;
using System.Runtime.InteropServices;
using Microsoft.AspNetCore.Http.Features;
using AgentData = Mimerex.RestApi.Models.AM.AgentData;

using Agent = Mimerex.RestApi.Models.AM.Agent;
using ObjectProperty = Mimerex.API.AM.ObjectProperty;
namespace Mimerex.RestApi.Services.AM
{
    public class AgentService : BaseService, IAgentService
    {
        private readonly IWebHostEnvironment _environment;
        private readonly IAgentRepository _agentRepository;
        private readonly IComputerService _computerService;
        private readonly IConfiguration _configuration;
        private readonly TService _tenantService;
        private readonly IDetectionRepository _detectionRepository;
        private const string StorageConnectionConfigurationName = "StorageConnectionString";

        /// <summary>
        /// The two caches use separate locks, so a version read and an installer read never wait on
        /// each other. The cache tuples below are static, so every request and every instance sees
        /// the same values.
        /// </summary>
        private static readonly Lock InstallerCacheLock = new();
        private static readonly Lock VersionCacheLock = new();
        /// <summary>
        /// Null means nothing is cached. Otherwise it holds the installer's UTC last write time at
        /// read time and its base64 content; a differing timestamp forces a reread.
        /// </summary>
        private static (DateTime fileDateTime, string content)? cachedInstaller = null;
        /// <summary>
        /// Same scheme as the installer cache, holding the version string read from the MSI or the
        /// text file.
        /// </summary>
        private static (DateTime fileDateTime, string version)? cachedVersion = null;

        public AgentService(IWebHostEnvironment environment, IAgentRepository agentRepository, IComputerService computerService, IConfiguration configuration, TService tenantService, IDetectionRepository detectionRepository)
        {
            _environment = environment;
            _agentRepository = agentRepository;
            _computerService = computerService;
            _configuration = configuration;
            _tenantService = tenantService;
            _detectionRepository = detectionRepository;
        }

        #region Public Methods

        /// <summary>
        /// Version stays unset when auto-update is off, when the file is missing, or when reading
        /// throws; in each of these cases the caller gets an Agent with no version.
        /// </summary>
        public Agent GetVersion()
        {
            var result = new Agent();
            if (DbProperty.AMAgent_AutoUpdate)
            {
                string contentRoot = _environment.ContentRootPath;
                string filePath;
                Func<string, string> readVersion;

                // On Windows we use installer (msi), on other platforms we use txt file
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    filePath = Path.Combine(contentRoot, "Installers", "MimerexAssetAgent.msi");
                    readVersion = ReadVersionFromMsi;
                }
                else
                {
                    filePath = Path.Combine(contentRoot, "Installers", "AgentVersion.txt");
                    readVersion = ReadVersionFromTxt;
                }

                try
                {
                    if (File.Exists(filePath))
                    {
                        // The timestamp is read outside the lock. Inside the lock it is compared
                        // with the cached one, so the file is parsed again only after it changes
                        // on disk.
                        var lastWriteTimeUtc = File.GetLastWriteTimeUtc(filePath);

                        using (VersionCacheLock.EnterScope()) {
                            // Example: cached at 10:00; if the file is replaced and now shows
                            // 10:05, the timestamps differ and the version is read again; if it
                            // still shows 10:00, the cached string is reused.
                            if (cachedVersion == null || cachedVersion.Value.fileDateTime != lastWriteTimeUtc)
                            {
                                cachedVersion = (lastWriteTimeUtc, readVersion(filePath));
                            }
                            // The version is read inside the lock, so a concurrent request cannot
                            // replace the cache between the check and the read.
                            result.Version = cachedVersion.Value.version;
                        }

                    }
                    else
                    {
                        using (VersionCacheLock.EnterScope()) {
                            // A missing file drops the cache, so a file restored later is read
                            // afresh even if it keeps its old timestamp.
                            cachedVersion = null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Nothing to do
                }
            }
            return result;
        }

        /// <summary>
        /// Opens the MSI database and reads ProductVersion from its Property table; the using
        /// releases the database handle when the method returns.
        /// </summary>
        private static string ReadVersionFromMsi(string installerPath) {
            using var db = new Database(installerPath);
            return (string)db.ExecuteScalar("SELECT `Value` FROM `Property` WHERE `Property` = 'ProductVersion'");
        }

        private static string ReadVersionFromTxt(string txtFilePath) {
            // Carriage returns and line feeds are removed anywhere in the text, not only at the
            // ends; for example "1.4.2\r\n" becomes "1.4.2".
            string version = File.ReadAllText(txtFilePath);
            // remove possible CR and LF characters (that could cause problem in JSON output)
            return version?.Replace("\r", "")?.Replace("\n", "")?.Trim();
        }

        /// <summary>
        /// Returns the Windows MSI as a base64 string in ContentBytes, or an empty AgentInstaller
        /// when the file is missing or reading fails. Unlike GetVersion, it does not depend on the
        /// auto-update setting or on the platform.
        /// </summary>
        public AgentInstaller GetInstaller()
        {
            var result = new AgentInstaller();
            string installerPath = Path.Combine(_environment.ContentRootPath, "Installers", "MimerexAssetAgent.msi");
            try
            {
                if (File.Exists(installerPath))
                {
                    var lastWriteTimeUtc = File.GetLastWriteTimeUtc(installerPath);

                    using (InstallerCacheLock.EnterScope())
                    {
                        if (cachedInstaller == null || cachedInstaller.Value.fileDateTime != lastWriteTimeUtc)
                        {
                            // The whole file is held in memory as base64, about four thirds of its
                            // size: a 3,000,000-byte installer becomes a 4,000,000-character
                            // string.
                            var bytes = File.ReadAllBytes(installerPath);
                            cachedInstaller = (lastWriteTimeUtc, Convert.ToBase64String(bytes));
                        }

                        result.ContentBytes = cachedInstaller.Value.content;
                    }
                }
                else
                {
                    // Clear cache if file not exists
                    using (InstallerCacheLock.EnterScope())
                    {
                        cachedInstaller = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Nothing to do
            }
            return result;
        }

        /// <summary>
        /// Authenticates the agent, resolves the computer, records the call, then returns the next
        /// pending scan. When no scan is pending, the result is an AgentNextScheduledScan with its
        /// properties left at their defaults.
        /// </summary>
        public async Task<AgentNextScheduledScan> GetNextScheduledScanAsync(AgentData agentData, CancellationToken cancellationToken)
        {
            try
            {
                if (!AuthCheck(agentData.AuthKey))
                {
                    throw new AgentAuthenticationException($"{nameof(GetNextScheduledScanAsync)} – Authentication failed: hostname: {agentData.Hostname}, Mimerex Agent device ID: {agentData.MimerexAgentDeviceId}.");
                }

                // CHECK COMPUTER + UPDATE LAST DATE
                int objectId = await _computerService.Find(agentData, cancellationToken);
                // Find returns an object id; any value below 1 means no computer matched the agent
                // data.
                if (objectId < 1)
                {
                    throw new AgentScanException(AgentScanException.Type.ComputerNotFound, $"Computer with the hostname {agentData.Hostname} and Mimerex Agent device ID {agentData.MimerexAgentDeviceId} not found.", nameof(GetNextScheduledScanAsync));
                }

                // The last-call record and the check-in property are both updated before the scan
                // lookup, so a poll counts as contact even when no scan is pending.
                await _agentRepository.UpdateLastCallAsync(objectId, cancellationToken);
                UpdateAgentLastCheckInProperty(objectId);

                // GET next scan
                AgentNextScheduledScan nextScheduledScan = new AgentNextScheduledScan();
                // The repository result is copied into a new object, so only these five fields
                // reach the agent.
                AgentNextScheduledScan agentScan = await _agentRepository.GetNextScheduledScanAsync(objectId, cancellationToken);
                if (agentScan != null)
                {
                    nextScheduledScan.ScanId = agentScan.ScanId;
                    nextScheduledScan.ScanType = agentScan.ScanType;
                    nextScheduledScan.SwFull = agentScan.SwFull;
                    nextScheduledScan.SwInclude = agentScan.SwInclude;
                    nextScheduledScan.SwExclude = agentScan.SwExclude;

                    // For HW scans we recalculate AgentScannerPropertyLockout value 
                    if (nextScheduledScan.ScanType == ScanType.Hw)
                    {
                        // Runs only for HW scans, and before the scan is returned to the agent.
                        AssetLib.RecalculateAgentScannerPropertyLockout(objectId);
                    }
                }
                return nextScheduledScan;
            }
            catch (Exception ex)
            {
                // Agent identity is attached to the exception's Data for the diagnostics log, and
                // the exception is then rethrown with throw, which keeps its stack trace. This
                // also covers the authentication and computer-not-found exceptions raised above.
                ex.Data["Hostname"] = agentData.Hostname;
                ex.Data["Domain"] = agentData.DnsDomain;
                ex.Data["AgentVersion"] = agentData.AgentVersion;
                ex.Data["MimerexAgentDeviceId"] = agentData.MimerexAgentDeviceId;
                ex.Data["BiosSerialNumber"] = agentData.BiosSerialNumber;
                // A null MAC list is logged as an empty string; otherwise the addresses are joined
                // with semicolons, so two addresses become "A;B".
                ex.Data["MacAddresses"] = agentData.MacAddresses != null ? string.Join(";", agentData.MacAddresses) : string.Empty;
                ex.Data["ChassisTypeId"] = agentData.ChassisTypeId;
                ex.Data["Model"] = agentData.Model;
                _tenantService.GetDiagnosticsLogger().Error(ex, $"{nameof(GetNextScheduledScanAsync)} – hostname: {agentData.Hostname}, Mimerex Agent device ID: {agentData.MimerexAgentDeviceId}.");
                throw;
            }
        }

        /// <summary>
        /// Stores the result content of a pending scan, in this order: auth key, scan id,
        /// pending-scan lookup, last-call update, content check, then storage. Exceptions raised
        /// before the storage step are not enriched or logged here.
        /// </summary>
        public async Task ProcessAgentScanAsync(AgentScan agentScan, CancellationToken cancellationToken)
        {
            if (!AuthCheck(agentScan.AuthKey))
            {
                throw new AgentAuthenticationException($"{nameof(ProcessAgentScanAsync)} – Authentication failed: hostname: {agentScan.Hostname}.");
            }

            // Ids below 1 are rejected before any database read.
            if (agentScan.ScanId < 1)
            {
                throw new AgentScanException(AgentScanException.Type.ScanIdNotFound, "Scan ID not found in the passed data.", nameof(ProcessAgentScanAsync));
            }

            // GET SCAN DATA
            tblDetect? scanData = await _agentRepository.GetScanDataByIdAsync(agentScan.ScanId, cancellationToken);
            // Null covers both an unknown id and a scan that is already completed.
            if (scanData == null)
            {
                throw new AgentScanException(AgentScanException.Type.NoPendingScan, $"Scan with ID {agentScan.ScanId} not found or is already completed.", nameof(ProcessAgentScanAsync));
            }

            // UPDATE LAST CALL FOR COMPUTER
            await _agentRepository.UpdateLastCallAsync(scanData.lintComputerNodeId, cancellationToken);
            // The computer comes from the scan record, not from the hostname the agent sent.
            UpdateAgentLastCheckInProperty(scanData.lintComputerNodeId);

            // CHECK CONTENT BYTES
            Stream stream;
            // Content must be present before storage is chosen; GetStream is called only when
            // ContentBytes is set.
            if (agentScan.ContentBytes != null)
            {
                stream = agentScan.GetStream();
            }
            else
            {
                throw new AgentScanException(AgentScanException.Type.EmptyContentBytes, "Content bytes in the scan data are missing.", nameof(ProcessAgentScanAsync));
            }

            // UPLOAD RESULTS DATA
            string connectionString = await GetAzureBlobConnectionStringAsync(cancellationToken);
            // A non-empty connection string selects blob storage; otherwise the scan is written to
            // the configured folder.
            if (!string.IsNullOrEmpty(connectionString))
            {
                try
                {
                    // PREPARE AZURE BLOB CONTAINER
                    string scanType = scanData.lintDetectKindId == 1 ? ScanType.Hw.ToString() : ScanType.Sw.ToString();
                    var container = await GetAzureBlobContainerAsync(cancellationToken);

                    // Kind id 1 maps to hw and any other id to sw; the type tag is the lowercase
                    // name, for example "hw". The status tag starts as uploading and is changed to
                    // uploaded after the upload.
                    var tags = new Dictionary<string, string>
                    {
                        { "hostname", agentScan.Hostname.SanitizeForBlobTag() },
                        { "type", scanType.ToLower() ?? "" },
                        { "status", "uploading" }
                    };
                    // The blob is named by the scan id, so a repeated upload for the same scan
                    // replaces the same blob.
                    var blobClient = container.GetBlockBlobClient(agentScan.ScanId.ToString());

                    // Null Conditions puts no precondition on the upload.
                    var blobOptions = new BlobUploadOptions()
                    {
                        Tags = tags,
                        Conditions = null
                    };
                    await blobClient.UploadAsync(stream, blobOptions, cancellationToken);

                    // After the upload the status tag is read back. Any value other than uploading
                    // throws an AgentScanException, which the catch below does not handle, so it
                    // reaches the caller. A missing status tag passes this check.
                    var blobTags = await blobClient.GetTagsAsync(conditions: null, cancellationToken);
                    if (blobTags != null && blobTags.Value.Tags.TryGetValue("status", out var blobStatus) && blobStatus != "uploading")
                    {
                        throw new AgentScanException(AgentScanException.Type.Unknown, "Blob doesn't have 'uploading' status.", nameof(ProcessAgentScanAsync));
                    }

                    // Tags are fetched again and only status is changed before the full set is
                    // written back, so the hostname and type tags are kept.
                    blobTags = await blobClient.GetTagsAsync(conditions: null, cancellationToken);
                    blobTags.Value.Tags["status"] = "uploaded";
                    await blobClient.SetTagsAsync(blobTags.Value.Tags, conditions: null, cancellationToken);

                    // The created date is recorded only after the blob is marked uploaded.
                    await _agentRepository.UpdateScanCreatedDateAsync(agentScan.ScanId, cancellationToken);

                    // LOG
                    var detection = _detectionRepository.GetDetectById(agentScan.ScanId);
                    // This path logs the detection read again by scan id, while the file path logs
                    // scanData.
                    DetectLog.Add(_detectionRepository, tString.Id.DetectionFinishedByAgent, detection, API.Common.Person.GetSystem().iPersonId);

                }
                catch (Azure.RequestFailedException azureEx)
                {
                    // BlobNotFound ends the call with no log and no error. Other Azure failures
                    // are logged with hostname and scan id and are not rethrown, so the agent call
                    // still completes.
                    if (azureEx.ErrorCode == "BlobNotFound")
                    {
                        // if blob not found, then agent scan is probably already completed, just return
                        return;
                    }

                    azureEx.Data["Hostname"] = agentScan.Hostname;
                    azureEx.Data["Scan ID"] = agentScan.ScanId;
                    _tenantService.GetDiagnosticsLogger().Error(azureEx, $"{nameof(ProcessAgentScanAsync)} – hostname: {agentScan.Hostname}.");
                }
            }
            else
            {
                // SAVE FILE
                string detectionScanLocation = await GetFinalScanLocationAsync(cancellationToken);
                // Example: scan id 42 is written as 42.scan in the resolved folder.
                string localFileName = Path.Combine(detectionScanLocation, $"{agentScan.ScanId}.scan");

                try
                {
                    // An existing file for the same scan id is removed before writing.
                    if (File.Exists(localFileName))
                    {
                        File.Delete(localFileName);
                    }

                    byte[] fileBytes = null;
                    if (stream != null)
                    {
                        // The stream is copied fully into memory before the file is written.
                        using (var memoryStream = new MemoryStream())
                        {
                            stream.CopyTo(memoryStream);
                            fileBytes = memoryStream.ToArray();
                        }
                    }
                    
                    if (fileBytes != null)
                    {
                        await File.WriteAllBytesAsync(localFileName, fileBytes, cancellationToken);
                    }
                    else
                    {
                        throw new AgentScanException(AgentScanException.Type.EmptyContentBytes, "File bytes in the scan data are missing.", nameof(ProcessAgentScanAsync));
                    }

                    // The created date is set only after the file is written.
                    await _agentRepository.UpdateScanCreatedDateAsync(agentScan.ScanId, cancellationToken);

                    // LOG
                    DetectLog.Add(_detectionRepository, tString.Id.DetectionFinishedByAgent, scanData, API.Common.Person.GetSystem().iPersonId);

                }
                catch (Exception ex)
                {
                    // Failures inside this block are logged and rethrown, including the
                    // missing-bytes case above. A missing folder setting is raised before the
                    // block, so it is not logged here.
                    ex.Data["Hostname"] = agentScan.Hostname;
                    ex.Data["Scan ID"] = agentScan.ScanId;
                    _tenantService.GetDiagnosticsLogger().Error(ex, $"{nameof(ProcessAgentScanAsync)} – hostname: {agentScan.Hostname}.");
                    throw;
                }
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Builds the client for the "detections" container, suffixed with the organization name
        /// under multitenancy (for example detections-tenant1). If the container does not exist, it
        /// is created with no public access.
        /// </summary>
        private async Task<BlobContainerClient> GetAzureBlobContainerAsync(CancellationToken cancellationToken)
        {
            var containerName = "detections";
            if (Multitenant.IsEnabled)
            {
                // Passes the current request's host value, or null when there is no HttpContext.
                containerName += $"-{Multitenant.GetCurrentOrganizationName(new HttpContextAccessor()?.HttpContext?.Request.Host.Value)}";
            }

            // The connection string is resolved again here, using the same
            // configuration-then-database order as the caller.
            string AzureBlobConnectionString = await GetAzureBlobConnectionStringAsync(cancellationToken);

            BlobServiceClient serviceClient;
            // A value that parses as an absolute URI is treated as the storage endpoint and
            // authenticated with DefaultAzureCredential, with interactive browser sign-in
            // excluded. Anything else is treated as a connection string.
            if (Uri.TryCreate(AzureBlobConnectionString, UriKind.Absolute, out Uri uri))
            {
                // Using Azure Identity 
                var credentialOptions = new DefaultAzureCredentialOptions { ExcludeInteractiveBrowserCredential = true };
                var credential = new DefaultAzureCredential(credentialOptions);
                serviceClient = new BlobServiceClient(uri, credential);  
            }
            else
            {
                // Using Azure Connection String
                serviceClient = new BlobServiceClient(AzureBlobConnectionString);
            }

            var blobContainerClient = serviceClient.GetBlobContainerClient(containerName);

            // When the container is missing, the client returned by the create call replaces the
            // one built above.
            if (!(await blobContainerClient.ExistsAsync(cancellationToken)))
            {
                blobContainerClient = await serviceClient.CreateBlobContainerAsync(containerName, PublicAccessType.None, cancellationToken: cancellationToken);
            }

            return blobContainerClient;
        }

        /// <summary>
        /// The configuration key takes precedence. A null, empty or whitespace value falls back to
        /// the repository; if that is also empty, ProcessAgentScanAsync uses the local folder.
        /// </summary>
        private async Task<string> GetAzureBlobConnectionStringAsync(CancellationToken cancellationToken)
        {
            string connectionString = _configuration[StorageConnectionConfigurationName];
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                connectionString = await _agentRepository.GetAzureBlobConnectionStringAsync(cancellationToken);
            }
            return connectionString;
        }

        /// <summary>
        /// When no code is configured, every call is accepted, even one with a null key. Otherwise
        /// the UTF-8 bytes are compared with FixedTimeEquals, whose run time does not depend on
        /// where the bytes first differ; keys of different lengths return false.
        /// </summary>
        private bool AuthCheck(string authKey)
        {
            string authCodeFromDB = DbProperty.AssetManagement_WebServiceAgentAuthCode;
            if (string.IsNullOrEmpty(authCodeFromDB))
            {
                return true;
            }

            // A null key is refused here because Encoding.GetBytes throws on null.
            if (authKey == null)
            {
                return false;
            }

            return CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(authCodeFromDB), Encoding.UTF8.GetBytes(authKey));
        }

        /// <summary>
        /// Resolves the folder in steps: read the setting, expand variables such as %ProgramData%,
        /// append a separator and the organization name under multitenancy, then make sure the
        /// folder exists.
        /// </summary>
        private async Task<string> GetFinalScanLocationAsync(CancellationToken cancellation)
        {
            var path = await _agentRepository.GetAutoLoadFolderAsync(cancellation);
            if (string.IsNullOrEmpty(path))
            {
                throw new AgentScanException(AgentScanException.Type.AutoLoadFolderSettingsNotFound, "Folder for scan is not set in the settings (Mimerex WebApp - Administration - Asset Management - Settings - Scan - Loading files).", nameof(GetFinalScanLocationAsync));
            }

            // expands environment variables in the path
            if (path.Contains('%'))
            {
                // Expansion runs only when the path contains a percent sign; variable names that
                // are not set stay as written.
                path = Environment.ExpandEnvironmentVariables(path);
            }

            // With multitenant, detections located in a subfolder based on current organization (e.g Program Data/MIMEREX/Detections/tenant1)
            if (Multitenant.IsEnabled)
            {
                path = $"{path}{Path.DirectorySeparatorChar}{Multitenant.GetCurrentOrganizationName(new HttpContextAccessor()?.HttpContext?.Request.Host.Value)}";
            }

            // creates folder if it does not exist
            if (!Directory.Exists(path))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(path);
            }

            return path;
        }

        /// <summary>
        /// Update the "Last check-in of PC with AA" property
        /// </summary>
        private void UpdateAgentLastCheckInProperty(int objectId)
        {
            // The repository returns the check-in time as a string, which is stored as the
            // AMAgentLastCheckIn property of the computer object.
            string lastCheckIn = _detectionRepository.CheckClassKindAndInsertAndGetDateTime(objectId);
            ObjectProperty.Update(objectId, KindCode.AMAgentLastCheckIn, lastCheckIn, true, false);
        }

        #endregion Private Methods
    }
}
