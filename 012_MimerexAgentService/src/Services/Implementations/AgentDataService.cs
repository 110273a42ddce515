/*
 * Keeps the agent state in a JSON file at AgentStateUtils.FilePath, with the authentication code
 * and proxy password encrypted by Windows DPAPI in machine scope and stored as Base64. The public
 * methods take the lock from AgentDataSyncService and then call the private GetActualData and
 * SaveActualState, which expect that lock to be held. Reading creates the file from an initial
 * state when it is missing, empty or unreadable; otherwise it purges leftover registry data,
 * decrypts, corrects invalid fields (writing the correction back) and can lay appsettings
 * overrides on top. Saving creates the data folder on first use, encrypts the secret fields and
 * overwrites the file.
 */
using Mimerex.AgentService.Models;
using Mimerex.AgentService.Models.Options;
using Mimerex.AgentService.Utils;
using Microsoft.Extensions.Options;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Mimerex.AgentService.Services.Implementations
{
    public class AgentDataService : ServiceBase, IAgentDataService
    {
        private readonly IAgentDataRegistryService agentDataRegistryService;
        /// <summary>
        /// Supplies the lock object; locking only serializes callers that share the same
        /// AgentDataSyncService instance.
        /// </summary>
        private readonly AgentDataSyncService agentDataSyncService;
        private readonly RestApiOptions restApiOptions;
        private readonly ProxySettings proxyOptions;

        public AgentDataService(ILogger<AgentDataService> logger, IOptions<RestApiOptions> restApiOptions, IOptions<ProxySettings> proxyOptions, IAgentDataRegistryService agentDataRegistryService, AgentDataSyncService agentDataSyncService) : base(logger)
        {
            this.restApiOptions = restApiOptions.Value;
            this.proxyOptions = proxyOptions.Value;
            this.agentDataRegistryService = agentDataRegistryService;
            this.agentDataSyncService = agentDataSyncService;
        }

        public AgentStateModel GetState()
        {
            // C# lock is re-entrant on the same thread, so the nested GetActualData and
            // SaveActualState calls made while it is held do not deadlock.
            lock (agentDataSyncService.AgentDataLock)
            {
                return GetActualData();
            }
        }

        /// <summary>
        /// Method will return the actual data from the state file or create a new file with the default state if it doesn't exist.
        /// Method should be called only from the public methods which are synchronized.
        /// </summary>
        private AgentStateModel GetActualData(bool overloadSettings = true)
        {
            // The registry is read only when the file is missing, because the purge below runs
            // only once the file exists.
            if (!File.Exists(AgentStateUtils.FilePath))
            {
                logger.LogWarning("{GetActualState} - AgentData.json file not found. Creating new file.", nameof(GetState));
                return CreateNewAgentDataFile();
            }

            //For first time run after update we can't (shouldn't) pull any data from the registry, because we will face error during registry cleanup
            agentDataRegistryService.PurgeStaleRegistryDataIfPresent();

            try
            {
                // A file containing the JSON literal null yields null here; malformed JSON throws
                // and is handled by the catch below.
                var state = JsonSerializer.Deserialize<AgentStateModel>(File.ReadAllText(AgentStateUtils.FilePath));
                if (state == null)
                {
                    logger.LogWarning("{GetActualState} - AgentData.json file is empty or corrupted. Creating new file.", nameof(GetState));
                    return CreateNewAgentDataFile();
                }

                var unprotectedState = UnprotectAgentData(state);
                // Only a bad device ID or interval makes isValid false; a null authentication code
                // is replaced in the returned model but does not by itself trigger a rewrite.
                var (isValid, referenceState) = CorrectAgentDataIntegrity(unprotectedState);
                if (!isValid)
                {
                    logger.LogWarning("{GetActualState} - Correcting data integrity in AgentData.json.", nameof(GetState));
                    // Writes the corrected values back so later reads do not repeat the
                    // correction.
                    SaveActualState(referenceState);
                    unprotectedState = referenceState;
                }

                // Callers that build a state to save pass false, so they work on the file's own
                // values rather than on the appsettings overrides.
                return overloadSettings ? OverloadSettings(unprotectedState) : unprotectedState;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "{GetActualState} - Error reading AgentData.json file. Creating new file.", nameof(GetState));
                return CreateNewAgentDataFile();
            }
        }

        private AgentStateModel CreateNewAgentDataFile()
        {
            var initialAgentState = GetInitialState();

            SaveActualState(initialAgentState);
            return initialAgentState;
        }

        private AgentStateModel GetInitialState()
        {
            // Try to get initial data from the registry if some values are present
            if (RegistryUtils.AreSomeValuesInRegistry())
            {
                return agentDataRegistryService.GetStateFromRegistry();
            }

            return new AgentStateModel(
                AgentDataInitialStateUtils.MimerexAgentDeviceId,
                AgentDataInitialStateUtils.AuthenticationCode,
                AgentDataInitialStateUtils.LastAutoUpdateDate,
                AgentDataInitialStateUtils.RestApiContactIntervalMinutes,
                new ProxySettings()
            );
        }

        public void SaveState(AgentStateModel state)
        {
            lock (agentDataSyncService.AgentDataLock)
            {
                SaveActualState(state, compareWithDataFromDisk: true);
            }
        }

        public void UpdateDataFromCmdLineParameters(CmdLine cmd)
        {
            lock (agentDataSyncService.AgentDataLock)
            {
                // A null result from PrepareAgentStateModel means the command line asked for no
                // change, and nothing is written.
                var stateToSave = CmdUpdate.PrepareAgentStateModel(cmd, GetActualData(overloadSettings: false));
                if (stateToSave != null)
                {
                    SaveActualState(stateToSave, compareWithDataFromDisk: true);
                    LogHelper.WriteGreenLine("Configuration data updated.");
                }
                else
                {
                    Console.WriteLine("No configuration data to update.");
                }
            }
        }

        /// <summary>
        /// Method should be called only from the public methods which are synchronized.
        /// </summary>
        private void SaveActualState(AgentStateModel state, bool compareWithDataFromDisk = false)
        {
            // Permissions are set only when the folder is created; an existing folder keeps
            // whatever access rules it already has.
            if (!Directory.Exists(AgentStateUtils.AppFolder))
            {
                var directoryInfo = Directory.CreateDirectory(AgentStateUtils.AppFolder);
                var directorySecurity = directoryInfo.GetAccessControl();
                // Grants the local Users group read-and-execute access, inherited by subfolders
                // and files in the folder.
                var accessRule = new System.Security.AccessControl.FileSystemAccessRule("Users",
                    System.Security.AccessControl.FileSystemRights.ReadAndExecute, 
                    System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit, 
                    System.Security.AccessControl.PropagationFlags.None,
                    System.Security.AccessControl.AccessControlType.Allow);

                directorySecurity.AddAccessRule(accessRule);
                directoryInfo.SetAccessControl(directorySecurity);
            }

            var json = JsonSerializer.Serialize(ProtectAgentData(state), new JsonSerializerOptions { WriteIndented = true });

            if (compareWithDataFromDisk)
            {
                // Re-reads the file under the same lock; this call may itself create or correct
                // the file before the new state is written.
                var dataFromDisk = GetActualData(overloadSettings: false);
                if (dataFromDisk == null)
                {
                    logger.LogError("{SaveState} - Current agent state is null. Cannot save state.", nameof(SaveActualState));
                    return;
                }

                var replacedDataFromDisk = new AgentStateModel(state);

                if (dataFromDisk.MimerexAgentDeviceId != state.MimerexAgentDeviceId)
                {
                    replacedDataFromDisk.MimerexAgentDeviceId = state.MimerexAgentDeviceId;
                }
                if (dataFromDisk.AuthenticationCode != state.AuthenticationCode)
                {
                    replacedDataFromDisk.AuthenticationCode = state.AuthenticationCode;
                }
                if (dataFromDisk.RestApiContactIntervalMinutes != state.RestApiContactIntervalMinutes)
                {
                    replacedDataFromDisk.RestApiContactIntervalMinutes = state.RestApiContactIntervalMinutes;
                }
                if (dataFromDisk.LastAutoUpdateDate != state.LastAutoUpdateDate)
                {
                    replacedDataFromDisk.LastAutoUpdateDate = state.LastAutoUpdateDate;
                }
                // The proxy settings are always taken from the state being saved.
                replacedDataFromDisk.ProxySettings = state.ProxySettings;

                json = JsonSerializer.Serialize(ProtectAgentData(replacedDataFromDisk), new JsonSerializerOptions { WriteIndented = true });
            }

            // Overwrites the entire file with the serialized state.
            File.WriteAllText(AgentStateUtils.FilePath, json);
        }

        private AgentStateModel ProtectAgentData(AgentStateModel model)
        {
            var protectedData = new AgentStateModel(model);

            // Empty values are left as they are, and UnprotectAgentData skips them in the same
            // way, so an empty code round-trips unchanged.
            if (!string.IsNullOrEmpty(model.AuthenticationCode))
            {
                protectedData.AuthenticationCode = ProtectData(model.AuthenticationCode);
            }

            if (!string.IsNullOrEmpty(model.ProxySettings?.Password))
            {
                protectedData.ProxySettings!.Password = ProtectData(model.ProxySettings.Password);
            }

            return protectedData;
        }

        private AgentStateModel UnprotectAgentData(AgentStateModel model)
        {
            var unprotectedData = new AgentStateModel(model);

            if (!string.IsNullOrEmpty(model.AuthenticationCode))
            {
                try
                {
                    unprotectedData.AuthenticationCode = UnprotectData(model.AuthenticationCode);
                }
                catch (Exception ex)
                {
                    // A value that is not valid Base64, or that DPAPI cannot decrypt (for example
                    // a file copied from another machine), is cleared instead of failing the whole
                    // read.
                    logger.LogError(ex, "{UnprotectAgentData} - Error unprotecting AuthenticationCode. It may be corrupted.", nameof(UnprotectAgentData));
                    unprotectedData.AuthenticationCode = string.Empty;
                }
            }

            if (!string.IsNullOrEmpty(model.ProxySettings!.Password))
            {
                try
                {
                    unprotectedData.ProxySettings!.Password = UnprotectData(model.ProxySettings.Password);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "{UnprotectAgentData} - Error unprotecting ProxySettings.Password. It may be corrupted.", nameof(UnprotectAgentData));
                    unprotectedData.ProxySettings!.Password = string.Empty;
                }
            }

            return unprotectedData;
        }

        private string ProtectData(string value)
        {
            // LocalMachine scope lets any account on this machine decrypt the value, but not a
            // different machine; no extra entropy is used.
            byte[] encryptedBytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.LocalMachine);
            return Convert.ToBase64String(encryptedBytes);
        }

        private string UnprotectData(string protectedValue)
        {
            byte[] encryptedBytes = Convert.FromBase64String(protectedValue);
            byte[] decryptedBytes = ProtectedData.Unprotect(encryptedBytes, null, DataProtectionScope.LocalMachine);
            return Encoding.UTF8.GetString(decryptedBytes);
        }

        /// <summary>
        /// Returns whether the model needed a correction that must be saved, together with a copy
        /// that has defaults filled in for the bad fields.
        /// </summary>
        private (bool, AgentStateModel) CorrectAgentDataIntegrity(AgentStateModel model)
        {
            var isValid = true;

            var referenceModel = new AgentStateModel(model);

            if (string.IsNullOrEmpty(model.MimerexAgentDeviceId) || !Guid.TryParse(model.MimerexAgentDeviceId, out _))
            {
                logger.LogWarning("{CheckAgentDataIntegrity} - MimerexAgentDeviceId is not set or invalid in AgentData.json.", nameof(CorrectAgentDataIntegrity));
                isValid = false;
                referenceModel.MimerexAgentDeviceId = AgentDataInitialStateUtils.MimerexAgentDeviceId;
            }
            if (model.AuthenticationCode == null)
            {
                referenceModel.AuthenticationCode = AgentDataInitialStateUtils.AuthenticationCode;
            }
            // A value of 0 or -5 is replaced by the default interval.
            if (model.RestApiContactIntervalMinutes <= 0)
            {
                logger.LogWarning("{CheckAgentDataIntegrity} - ScheduleUpdateIntervalMinutes is not set or invalid in AgentData.json.", nameof(CorrectAgentDataIntegrity));
                isValid = false;
                referenceModel.RestApiContactIntervalMinutes = AgentDataInitialStateUtils.RestApiContactIntervalMinutes;
            }

            return (isValid, referenceModel);
        }

        /// <summary>
        /// Returns the original model when no override applies, otherwise a copy with the overrides
        /// applied.
        /// </summary>
        private AgentStateModel OverloadSettings(AgentStateModel model)
        {
            var modelWithLoadedSettings = new AgentStateModel(model);
            var anySettingOverloaded = false;

            // Any non-null code from the settings replaces the stored one, an empty string
            // included.
            if (restApiOptions.AuthenticationCode != null)
            {
                modelWithLoadedSettings.AuthenticationCode = restApiOptions.AuthenticationCode;
                anySettingOverloaded = true;
            }
            if (proxyOptions.Enabled)
            {
                // When the proxy options are enabled, the whole ProxySettings object from
                // configuration replaces the stored one, password included.
                modelWithLoadedSettings.ProxySettings = proxyOptions;
                anySettingOverloaded = true;
            }

            return anySettingOverloaded ? modelWithLoadedSettings : model;
        }
    }

    /// <summary>
    /// Holds the single lock object that the AgentDataService methods use to serialize access to
    /// the state file.
    /// </summary>
    public class AgentDataSyncService() 
    {
        public object AgentDataLock { get; } = new object();
    }
}
