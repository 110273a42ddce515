/*
 * Reads agent settings from the Windows registry into an AgentStateModel and then removes the
 * registry key, so those values are taken over once. GetStateFromRegistry first copies the
 * registry API URL into appsettings.json, then reads each value through RegistryUtils, falling
 * back to AgentDataInitialStateUtils defaults when a value is missing or fails to parse, and
 * deletes the key only after every read is done. PurgeStaleRegistryDataIfPresent skips the reading
 * and only deletes the key, when RegistryUtils reports any values there.
 */
#pragma warning disable CA1416 // Validate platform compatibility
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Mimerex.AgentService.Models;
using Mimerex.AgentService.Models.Options;
using Mimerex.AgentService.Utils;

namespace Mimerex.AgentService.Services.Implementations
{
    public class AgentDataRegistryService : ServiceBase, IAgentDataRegistryService
    {
        /// <summary>
        /// Used only as a label in log messages; the registry value actually read is "APIUrl" and
        /// the JSON property written is RestApi.RestApiUrl.
        /// </summary>
        private readonly string RegRestApiUrlName = "RestAPIUrl";

        public AgentDataRegistryService(ILogger<AgentDataRegistryService> logger) : base(logger)
        {
        }

        public AgentStateModel GetStateFromRegistry()
        {
            // Must run before DeleteRegData below, because the URL is read from the same key that
            // gets removed.
            CopyValuesIntoAppsettings();

            // The registry supplies no proxy values, so the state always starts with a default
            // ProxySettings.
            var state = new AgentStateModel(
                GetMimerexAgentDeviceId(),
                GetAuthenticationCode(),
                GetAutoUpdateLastScanDate(),
                GetScheduleUpdateInterval(),
                new ProxySettings()
            );

            // Deletion comes after all getters have run; moved earlier, each getter would find
            // nothing and return its default.
            DeleteRegData();

            return state;
        }

        public void PurgeStaleRegistryDataIfPresent()
        {
            if (RegistryUtils.AreSomeValuesInRegistry())
            {
                logger.LogWarning("{PurgeStaleRegistryDataIfPresent} - Legacy registry data detected (e.g. leftover from a previous failed cleanup). Removing it.", nameof(PurgeStaleRegistryDataIfPresent));
                DeleteRegData();
            }
        }


        private string GetMimerexAgentDeviceId()
        {
            var mimerexAgentDeviceId = RegistryUtils.GetAgentRegistryValue("MimerexAgentDeviceId");
            // A value that is present but not a GUID, such as "abc", is treated the same as a
            // missing one and replaced by the default.
            if (string.IsNullOrEmpty(mimerexAgentDeviceId) || !Guid.TryParse(mimerexAgentDeviceId, out _))
            {
                logger.LogWarning("{GetMimerexAgentDeviceId} - MimerexAgentDeviceId is not set or is invalid in the registry. Generating a new one.", nameof(GetMimerexAgentDeviceId));
                return AgentDataInitialStateUtils.MimerexAgentDeviceId;
            }
            return mimerexAgentDeviceId;
        }

        private string GetAuthenticationCode()
        {
            // Returned as read, with no check or fallback, unlike the other values.
            var authenticationCode = RegistryUtils.GetAgentRegistryValue("AuthenticationCode");
            return authenticationCode;
        }

        private DateTime GetAutoUpdateLastScanDate()
        {
            var lastScanDate = RegistryUtils.GetAgentRegistryValue("AutoUpdateLastDetectionDate");
            // Parsing uses the invariant culture, so the stored text is read the same way
            // regardless of the machine's regional settings.
            if (string.IsNullOrEmpty(lastScanDate) || !DateTime.TryParse(lastScanDate, CultureInfo.InvariantCulture, out var result))
            {
                logger.LogWarning("{GetAutoUpdateLastScanDate} - AutoUpdateLastScanDate is not set or is invalid in the registry. Using default value.", nameof(GetAutoUpdateLastScanDate));
                return AgentDataInitialStateUtils.LastAutoUpdateDate;
            }
            return result;
        }

        private int GetScheduleUpdateInterval()
        {
            var updateInterval = RegistryUtils.GetAgentRegistryValue("ScheduleUpdateIntervalMinutes");
            // Zero and negative numbers are rejected too: "15" gives 15, while "0" or "-5" give
            // the default interval.
            if (string.IsNullOrEmpty(updateInterval) || !int.TryParse(updateInterval, out var result) || result <= 0)
            {
                logger.LogWarning("{GetScheduleUpdateInterval} - ScheduleUpdateIntervalMinutes is not set or is invalid in the registry. Using default value.", nameof(GetScheduleUpdateInterval));
                return AgentDataInitialStateUtils.RestApiContactIntervalMinutes;
            }
            return result;
        }

        /// <summary>
        /// Does nothing unless the registry holds a non-empty APIUrl; the whole appsettings.json is
        /// parsed, one property is set, and the file is rewritten in indented form.
        /// </summary>
        private void CopyValuesIntoAppsettings()
        {
            var restApiUrl = RegistryUtils.GetAgentRegistryValue("APIUrl");
            if (!string.IsNullOrEmpty(restApiUrl))
            {
                var appsettingsPath = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
                if (File.Exists(appsettingsPath))
                {
                    var appsettingsContent = File.ReadAllText(appsettingsPath);
                    if (string.IsNullOrEmpty(appsettingsContent))
                    {
                        return; // File is empty, nothing to copy
                    }
                    // Deserializing to object and using it as dynamic lets the RestApi.RestApiUrl
                    // property be set by name without a typed model of the settings file.
                    dynamic? appsettingsData = JsonConvert.DeserializeObject<object>(appsettingsContent);
                    if (appsettingsData == null)
                    {
                        logger.LogWarning("{CopyValuesIntoAppsettings} - Failed to deserialize appsettings.json. Cannot update {RestAPIUrl}.", nameof(CopyValuesIntoAppsettings), RegRestApiUrlName);
                        return; // Unable to deserialize appsettings.json, nothing to update
                    }
                    // Update the RestAPIUrl value
                    appsettingsData.RestApi.RestApiUrl = restApiUrl;

                    // Write the updated content back to appsettings.json
                    appsettingsContent = JsonConvert.SerializeObject(appsettingsData, Formatting.Indented);
                    // Overwrites the whole file with the re-serialized content.
                    File.WriteAllText(appsettingsPath, appsettingsContent);

                    logger.LogInformation("{CopyValuesIntoAppsettings} - {RestAPIUrl} copied to appsettings.json.", nameof(CopyValuesIntoAppsettings), RegRestApiUrlName);
                }
                else
                {
                    logger.LogWarning("{CopyValuesIntoAppsettings} - appsettings.json not found. Cannot copy {RestAPIUrl}.", nameof(CopyValuesIntoAppsettings), RegRestApiUrlName);
                }
            }
        }

        private void DeleteRegData()
        {
            try
            {
                // Removes the entire Agent key in one call; a false result is only logged, and
                // exceptions are caught so callers go on with the state they already have.
                bool dataDeleted = RegistryUtils.RemoveRegistryKey(@"SOFTWARE\ALC\MIMEREX Asset Management\Agent");
                if (dataDeleted)
                {
                    logger.LogInformation("{DeleteData} - Registry data deleted successfully.", nameof(DeleteRegData));
                }
                else
                {
                    logger.LogWarning("{DeleteData} - Registry data was not deteled succesfully.", nameof(DeleteRegData));
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "{DeleteData} - Error while deleting registry data.", nameof(DeleteRegData));
            }
        }
    }
}
