/*
 * Serves the calls the asset agent makes: it reports the current agent version and the installer
 * content, returns the next pending scan for an authenticated computer, and stores uploaded scan
 * results. Version and installer reads come from files under the content root's Installers folder.
 * They are cached in static fields shared by all instances, each guarded by its own lock and
 * refreshed only when the file's last-write time changes. Scan calls first pass AuthCheck and
 * record an agent check-in. Uploads then go to an Azure append blob when a storage connection
 * string is found, or to a .scan file in the configured auto-load folder otherwise.
 */
using Mimerex.API.AM;
using Mimerex.API.AM.Model.Detection;
using Mimerex.API.AM.Repository;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Internal;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Repositories.AM;
using Mimerex.RestApi.Services.Common;
using Mimerex.RestApi.Services.Common.Implementation;
using Azure.Identity;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using WixToolset.Dtf.WindowsInstaller;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using System.Runtime;
using Mimerex.Global.Connection;
using Microsoft.AspNetCore.Http;
using Mimerex.API.Utils;

namespace Mimerex.RestApi.Services.AM.Implementation
{
    public class AgentService : BaseService, IAgentService
    {
        private IWebHostEnvironment environment;
        private IAgentRepository agentRepository;
        private IComputerService computerService;
        private IConfiguration configuration;
        private ITenantService tenantService;
        private IDetectionRepository detectionRepository;

        /// <summary>
        /// Two separate locks let a version lookup and an installer load run at the same time
        /// without waiting on each other.
        /// </summary>
        private static readonly object InstallerCacheLock = new object();
        private static readonly object VersionCacheLock = new object();
        /// <summary>
        /// Configuration key read first by GetAzureBlobConnectionStringAsync, before falling back
        /// to the repository.
        /// </summary>
        private const string StorageConnectionConfigurationName = "StorageConnectionString";

        // Cached results keyed by file's last-write time so we re-read only when the file actually changed.
        private static (DateTime LastWriteUtc, string Value)? cachedInstaller;
        /// <summary>
        /// Null means the file was never read or was missing on the last call; the cached Value can
        /// itself be null if the reader returned null.
        /// </summary>
        private static (DateTime LastWriteUtc, string Value)? cachedVersion;

        public AgentService(IWebHostEnvironment environment, IAgentRepository agentRepository, IComputerService computerService, IConfiguration configuration, ITenantService tenantService, IDetectionRepository detectionRepository)
        {
            this.environment = environment;
            this.agentRepository = agentRepository;
            this.computerService = computerService;
            this.configuration = configuration;
            this.tenantService = tenantService;
            this.detectionRepository = detectionRepository;
        }

        /// <summary>
        /// Returns an Agent whose Version is left unset when the AutoUpdate property is off, the
        /// version file is missing, or reading it throws.
        /// </summary>
        public Mimerex.RestApi.Models.AM.Agent GetVersion()
        {
            Mimerex.RestApi.Models.AM.Agent agent = new Mimerex.RestApi.Models.AM.Agent();
            if (Mimerex.API.Common.DbProperty.AMAgent_AutoUpdate)
            {
                var contentRoot = environment.ContentRootPath;

                // On non-Windows hosts the MSI cannot be read, so the version is read from a txt file instead.
                Func<string, string> versionReader;
                string versionPath;
                if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    versionPath = Path.Combine(contentRoot, "Installers", "AgentVersion.txt");
                    versionReader = ReadVersionFromTxt;
                }
                else
                {
                    versionPath = Path.Combine(contentRoot, "Installers", "MimerexAssetAgent.msi");
                    versionReader = ReadVersionFromMsi;
                }

                // Any exception from the timestamp or reader call is caught and discarded by the
                // empty catch below, so the caller still gets the agent with Version unset.
                try
                {
                    if (File.Exists(versionPath))
                    {
                        // The timestamp is taken outside the lock; only the compare-and-reload
                        // step is serialised.
                        DateTime versionLastWriteUtc = File.GetLastWriteTimeUtc(versionPath);
                        lock (VersionCacheLock)
                        {
                            // Example: if the MSI is replaced, its last-write time differs from
                            // the cached one, so the reader runs again; an unchanged time reuses
                            // the cached string.
                            if (cachedVersion == null || cachedVersion.Value.LastWriteUtc != versionLastWriteUtc)
                            {
                                cachedVersion = (versionLastWriteUtc, versionReader(versionPath));
                            }
                            agent.Version = cachedVersion.Value.Value;
                        }
                    }
                    else
                    {
                        // Clearing on a missing file means a file that later reappears is always
                        // re-read, even if its timestamp matches the old one.
                        lock (VersionCacheLock) { cachedVersion = null; }
                    }
                }
                catch (Exception) { }
            }

            return agent;
        }

        /// <summary>
        /// Opens the MSI database read-only and takes the ProductVersion row from its Property
        /// table; the using block closes the database handle.
        /// </summary>
        private static string ReadVersionFromMsi(string installerPath)
        {
            using (WixToolset.Dtf.WindowsInstaller.Database db = new WixToolset.Dtf.WindowsInstaller.Database(installerPath, DatabaseOpenMode.ReadOnly))
            {
                return (string)db.ExecuteScalar("SELECT `Value` FROM `Property` WHERE `Property` = 'ProductVersion'");
            }
        }

        private static string ReadVersionFromTxt(string txtFilePath)
        {
            // Removes CR and LF anywhere in the text and then trims, so "1.2.3\r\n" becomes
            // "1.2.3".
            return File.ReadAllText(txtFilePath)?.Replace("\r", "").Replace("\n", "").Trim();
        }

        /// <summary>
        /// Always reads the MSI regardless of platform and returns it Base64-encoded in
        /// ContentBytes. If the file is missing or any step throws, ContentBytes stays unset.
        /// </summary>
        public AgentInstaller GetInstaller()
        {
            AgentInstaller installer = new AgentInstaller();
            var installerPath = Path.Combine(environment.ContentRootPath, "Installers", "MimerexAssetAgent.msi");
            try
            {
                if (File.Exists(installerPath))
                {
                    DateTime installerLastWriteUtc = File.GetLastWriteTimeUtc(installerPath);
                    lock (InstallerCacheLock)
                    {
                        if (cachedInstaller == null || cachedInstaller.Value.LastWriteUtc != installerLastWriteUtc)
                        {
                            // The whole installer is loaded into memory and kept as a Base64
                            // string in the static cache. That string is about four thirds of the
                            // file size and stays in memory until the file changes or disappears.
                            byte[] installerBytes = File.ReadAllBytes(installerPath);
                            cachedInstaller = (installerLastWriteUtc, Convert.ToBase64String(installerBytes));
                        }
                        installer.ContentBytes = cachedInstaller.Value.Value;
                    }
                }
                else
                {
                    lock (InstallerCacheLock)
                    {
                        cachedInstaller = null;
                    }
                }
            }
            catch (Exception) { }
            return installer;
        }

        /// <summary>
        /// Authenticates, resolves the computer, records the check-in, then returns the pending
        /// scan. If nothing is pending, the result is an empty AgentNextScheduledScan with default
        /// fields.
        /// </summary>
        public async Task<AgentNextScheduledScan> GetNextScheduledScanAsync(AgentData agentData, CancellationToken cancellationToken)
        {
            try
            {
                if (!AuthCheck(agentData.AuthKey))
                    throw new AgentAuthenticationException($"{nameof(this.GetNextScheduledScanAsync)} – Authentication failed: hostname: {agentData.Hostname}, Mimerex Agent device ID: {agentData.MimerexAgentDeviceId}.");

                // Find yields the computer's object ID; any value below 1 is treated as not found.
                int objectId = await computerService.Find(agentData, cancellationToken);

                if (objectId < 1)
                    throw new AgentScanException(AgentScanException.Type.ComputerNotFound, $"Computer with the hostname {agentData.Hostname} and Mimerex Agent device ID {agentData.MimerexAgentDeviceId} not found.", nameof(this.GetNextScheduledScanAsync));

                // Set last call of API
                await agentRepository.UpdateLastCallAsync(objectId, cancellationToken);
                // The check-in is recorded twice: once as the repository's last-call time and once
                // as the AgentLastCheckInDt object property.
                UpdateAgentLastCheckInProperty(objectId);

                var nextScheduledScan = new AgentNextScheduledScan();

                // Return next scheduled scan
                var nextScheduledScan2 = await agentRepository.GetNextScheduledScanAsync(objectId, cancellationToken);
                if (nextScheduledScan2 != null)
                {
                    nextScheduledScan.ScanId = nextScheduledScan2.ScanId;
                    nextScheduledScan.ScanType = nextScheduledScan2.ScanType;
                    nextScheduledScan.SwFull = nextScheduledScan2.SwFull;
                    nextScheduledScan.SwInclude = nextScheduledScan2.SwInclude;
                    nextScheduledScan.SwExclude = nextScheduledScan2.SwExclude;

                    // The lockout recalculation is triggered only for hardware scans; software
                    // scans skip it.
                    if (nextScheduledScan.ScanType == ScanType.Hw) 
                    {
                        AssetLib.RecalculateAgentScannerPropertyLockout(objectId);  // Zpracovat IS, ale neni potreba cekat na JOB, protoze toho lze dosahnout jen u https GetNextScheduledScan, ktery neobsahuje dalsi kritickou praci.
                    }                    
                }

                return nextScheduledScan;
            }
            catch (Exception e)
            {
                // The authentication and not-found exceptions thrown above also land here. Each
                // exception gets the agent's identifying data attached before being logged, with
                // MAC addresses joined by ";" or empty when null.
                e.Data["Hostname"] = agentData.Hostname;
                e.Data["Domain"] = agentData.Domain;
                e.Data[nameof(agentData.AgentVersion)] = agentData.AgentVersion;
                e.Data[nameof(agentData.MimerexAgentDeviceId)] = agentData.MimerexAgentDeviceId;
                e.Data[nameof(agentData.BiosSerialNumber)] = agentData.BiosSerialNumber;
                e.Data[nameof(agentData.MacAddresses)] = agentData.MacAddresses != null ? string.Join(";", agentData.MacAddresses) : string.Empty;
                e.Data[nameof(agentData.ChassisTypeId)] = agentData.ChassisTypeId;
                e.Data[nameof(agentData.Model)] = agentData.Model;

                tenantService.GetDiagnosticsLogger().Error(e, $"{nameof(this.GetNextScheduledScanAsync)} – hostname: {agentData.Hostname}, Mimerex Agent device ID: {agentData.MimerexAgentDeviceId}.");

                // A bare rethrow keeps the original stack trace after logging.
                throw;
            }
        }

        /// <summary>
        /// Checks run in a fixed order: authentication, scan ID present, pending scan found, then
        /// the check-in is recorded, and only then is content required. So a call without content
        /// still updates the check-in before failing.
        /// </summary>
        public async Task ProcessAgentScanAsync(AgentScan agentScan, CancellationToken cancellationToken)
        {
            if (!AuthCheck(agentScan.AuthKey))
                throw new AgentAuthenticationException($"{nameof(this.ProcessAgentScanAsync)} – Authentication failed: hostname: {agentScan.Hostname}.");

            if (agentScan.ScanId < 1)
                throw new AgentScanException(AgentScanException.Type.ScanIdNotFound, $"Scan ID not found in the passed data.", nameof(this.ProcessAgentScanAsync));

            var scanData = await agentRepository.GetScanDataByIdAsync(agentScan.ScanId, cancellationToken);

            if (scanData == null)
                throw new AgentScanException(AgentScanException.Type.NoPendingScan, $"Scan with ID {agentScan.ScanId} not found or is already completed.", nameof(this.ProcessAgentScanAsync));

            // Set last call of API
            await agentRepository.UpdateLastCallAsync(scanData.lintComputerNodeId, cancellationToken);
            UpdateAgentLastCheckInProperty(scanData.lintComputerNodeId);

            Stream stream;
            if (agentScan.ContentBytes != null) 
            {
                stream = agentScan.GetStream();
            } else 
            {
                throw new AgentScanException(AgentScanException.Type.EmptyContentBytes, $"Content bytes in the scan data are missing.", nameof(this.ProcessAgentScanAsync));
            };

            // A non-empty value from configuration or the repository selects blob storage;
            // otherwise the scan is written to the auto-load folder.
            string connectionString = await this.GetAzureBlobConnectionStringAsync(cancellationToken);

            if (!string.IsNullOrEmpty(connectionString))
            {
                try
                {
                    // A detect-kind ID of 1 maps to Hw and any other value to Sw; the lowercased
                    // name becomes the blob's "type" tag.
                    var scanType = scanData.lintDetectKindId == 1 ? ScanType.Hw.ToString() : ScanType.Sw.ToString();
                    var containerClient = await this.GetAzureBlobContainerAsync(cancellationToken);
                    var options = new AppendBlobCreateOptions
                    {
                        Tags = new Dictionary<string, string> { { "hostname", agentScan.Hostname.SanitizeForBlobTag() }, { "type", scanType.ToLower() ?? "" }, { "status", "uploading" } }
                    };

                    // The blob is named after the scan ID. An existing blob with that name is
                    // deleted first, so a repeated upload of the same scan replaces the earlier
                    // one.
                    var appendBlobClient = containerClient.GetAppendBlobClient(agentScan.ScanId.ToString());

                    if (appendBlobClient.Exists(cancellationToken))
                    {
                        appendBlobClient.Delete(cancellationToken: cancellationToken);
                    }

                    // The blob is created with status "uploading". The tag check below aborts with
                    // an AgentScanException if that status has been changed. That exception is not
                    // a RequestFailedException, so it leaves the method unlogged by this catch.
                    appendBlobClient.Create(options, cancellationToken);

                    // Append block
                    var blobProperties = appendBlobClient.GetTags(cancellationToken: cancellationToken);
                    if (blobProperties != null && blobProperties.Value.Tags.TryGetValue("status", out var status) && status != "uploading")
                    {
                        throw new AgentScanException(AgentScanException.Type.Unknown, "Blob doesn't have 'uploading' status.", nameof(this.ProcessAgentScanAsync));
                    }

                    // The whole stream is written as a single append block.
                    appendBlobClient.AppendBlock(stream, cancellationToken: cancellationToken);

                    // Tags are re-read after the append and only the status is switched to
                    // "uploaded", so the hostname and type tags are written back unchanged.
                    blobProperties = appendBlobClient.GetTags(cancellationToken: cancellationToken);
                    blobProperties.Value.Tags["status"] = "uploaded";
                    appendBlobClient.SetTags(blobProperties.Value.Tags, cancellationToken: cancellationToken);

                    // The created date and the "new scan received" detection log entry are written
                    // only after the blob is fully uploaded and tagged.
                    await agentRepository.UpdateScanCreatedDateAsync(agentScan.ScanId, cancellationToken);
                    tblDetect dtct = detectionRepository.GetDetectById(agentScan.ScanId);
                    DetectLog.Add(detectionRepository, tString.Id.DT_NEW_SCAN_RECEIVED, dtct, Person.GetSystem().iPersonId);
                }
                catch (Azure.RequestFailedException ex)
                {
                    // A BlobNotFound error ends the call quietly. Other storage errors are logged
                    // with hostname and scan ID but not rethrown, so in both cases the caller sees
                    // the call complete.
                    if (ex.ErrorCode == "BlobNotFound")
                        return;

                    ex.Data["Hostname"] = agentScan.Hostname;
                    ex.Data["Scan ID"] = agentScan.ScanId;

                    tenantService.GetDiagnosticsLogger().Error(ex, $"{nameof(this.ProcessAgentScanAsync)} – hostname: {agentScan.Hostname}.");
                }
            }
            else
            {
                // Throws AgentScanException when no auto-load folder is configured; the file is
                // named "{ScanId}.scan".
                var finalScanLocation = await this.GetFinalScanLocationAsync(cancellationToken);
                var filePath = Path.Combine(finalScanLocation, $"{agentScan.ScanId}.scan");
                try
                {
                    // Deleting an existing file makes a re-sent scan overwrite the earlier one.
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }

                    byte[] bytes = null;
                    if (stream != null)
                    {
                        // The stream is buffered fully into memory before being written with
                        // WriteAllBytesAsync.
                        using var memoryStream = new MemoryStream();
                        stream.CopyTo(memoryStream);
                        bytes = memoryStream.ToArray();
                    }

                    if (bytes != null)
                    {
                        await File.WriteAllBytesAsync(filePath, bytes, cancellationToken);
                    }
                    else
                    {
                        throw new AgentScanException(AgentScanException.Type.EmptyContentBytes, "File bytes in the scan data are missing.", nameof(this.ProcessAgentScanAsync));
                    }

                    // Unlike the blob branch, the detection log here uses the scan record already
                    // loaded rather than fetching the detection by ID.
                    await agentRepository.UpdateScanCreatedDateAsync(agentScan.ScanId, cancellationToken);
                    DetectLog.Add(detectionRepository, tString.Id.DT_NEW_SCAN_RECEIVED, scanData, Person.GetSystem().iPersonId);
                }
                catch (Exception ex)
                {
                    // Every failure in the file branch is logged with hostname and scan ID and
                    // then rethrown.
                    ex.Data["Hostname"] = agentScan.Hostname;
                    ex.Data["Scan ID"] = agentScan.ScanId;

                    tenantService.GetDiagnosticsLogger().Error(ex, $"{nameof(this.ProcessAgentScanAsync)} – hostname: {agentScan.Hostname}.");

                    throw;
                }
            }
        }

        /// <summary>
        /// Builds a service client from the stored setting and returns the container for the
        /// current organisation, creating the container if it does not exist yet.
        /// </summary>
        private async Task<BlobContainerClient> GetAzureBlobContainerAsync(CancellationToken cancellationToken)
        {
            // The container is "detections" in single-tenant mode, or "detections-" plus the
            // organisation name resolved from the current request's host.
            var containerName = !Multitenant.IsEnabled
                ? "detections"
                : "detections-" + Multitenant.GetCurrentOrganizationName(new HttpContextAccessor()?.HttpContext?.Request.Host.Value);

            // The setting is looked up again here, independently of the lookup done by the caller.
            var urlOrConnection = await this.GetAzureBlobConnectionStringAsync(cancellationToken);

            BlobServiceClient blobServiceClient;
            // A value that parses as an absolute URI is treated as the account endpoint and
            // authenticated with DefaultAzureCredential, with the interactive browser option
            // excluded. Anything else is passed to the client as a connection string.
            if (Uri.TryCreate(urlOrConnection, UriKind.Absolute, out var endpointUri))
            {
                var credential = new DefaultAzureCredential(new DefaultAzureCredentialOptions
                {
                    ExcludeInteractiveBrowserCredential = true
                });
                blobServiceClient = new BlobServiceClient(endpointUri, credential);
            }
            else
            {
                blobServiceClient = new BlobServiceClient(urlOrConnection);
            }

            var containerClient = blobServiceClient.GetBlobContainerClient(containerName);

            if (!containerClient.Exists(cancellationToken))
            {
                containerClient = blobServiceClient.CreateBlobContainer(containerName, cancellationToken: cancellationToken);
            }

            return containerClient;
        }

        /// <summary>
        /// Configuration wins when it holds a non-blank value; otherwise the repository value is
        /// returned, which may be null or empty and then selects the file branch.
        /// </summary>
        private async Task<string> GetAzureBlobConnectionStringAsync(CancellationToken cancellationToken)
        {
            string connectionString = this.configuration[StorageConnectionConfigurationName];

            if (string.IsNullOrWhiteSpace(connectionString))
            {
                connectionString = await agentRepository.GetAzureBlobConnectionStringAsync(cancellationToken);    // Možné null, pokud pokud je očekáváno použití managed identity v configu
            }

            return connectionString;
        }

        /// <summary>
        /// When no web-service auth code is set, every key passes, including a null key. Otherwise
        /// a null key fails and any other key must match the code exactly.
        /// </summary>
        private bool AuthCheck(string authKey)
        {
            var agentWebServiceAuthCode = Mimerex.API.Common.DbProperty.AssetManagement_WebServiceAgentAuthCode;

            // If auth code is empty or equals to given auth key, it's OK, otherwise the check fails
            if (string.IsNullOrEmpty(agentWebServiceAuthCode))
                return true;

            if (authKey == null)
                return false;

            // Both strings are compared as their UTF-16 bytes with a fixed-time comparison.
            // Strings of different length return false, and "abc" against "abc" returns true.
            return CryptographicOperations.FixedTimeEquals(
                MemoryMarshal.AsBytes(agentWebServiceAuthCode.AsSpan()),
                MemoryMarshal.AsBytes(authKey.AsSpan()));
        }

        /// <summary>
        /// Resolves the folder for scan files and creates it when missing, so the caller can write
        /// into it directly.
        /// </summary>
        private async Task<string> GetFinalScanLocationAsync(CancellationToken cancellation)
        {
            var scanFolder = await this.agentRepository.GetAutoLoadFolderAsync(cancellation);
            if (string.IsNullOrEmpty(scanFolder))
            {
                throw new AgentScanException(AgentScanException.Type.AutoLoadFolderSettingsNotFound, "Folder for scan is not set in the settings (Mimerex WebApp - Administration - Asset Management - Settings - Scan - Loading files).", nameof(this.GetFinalScanLocationAsync));
            }

            // Environment variables in %NAME% form are expanded, so a value like
            // "%ProgramData%\Scans" becomes a concrete path.
            if (scanFolder.Contains('%'))
            {
                scanFolder = Environment.ExpandEnvironmentVariables(scanFolder);
            }

            if (Multitenant.IsEnabled)
            {
                // In multitenant mode the organisation name is appended with a backslash
                // separator, giving each tenant its own subfolder.
                scanFolder += "\\" + Multitenant.GetCurrentOrganizationName(new HttpContextAccessor()?.HttpContext?.Request.Host.Value);
            }

            if (!Directory.Exists(scanFolder))
            {
                Directory.CreateDirectory(scanFolder);
            }

            return scanFolder;
        }

        /// <summary>
        /// Gets the check-in time as a string from the detection repository and stores it as the
        /// computer's AgentLastCheckInDt property.
        /// </summary>
        private void UpdateAgentLastCheckInProperty(int objectId)
        {
            string dateTimeValue = detectionRepository.CheckClassKindAndInsertAndGetDateTime(objectId);
            ObjectProperty.Update(objectId, tblKind.KindCode.AgentLastCheckInDt, dateTimeValue, true, false);
        }
    }
}
