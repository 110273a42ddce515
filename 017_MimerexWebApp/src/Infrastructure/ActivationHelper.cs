/*
 * Reads the product activation key from the database and answers which licensed modules are
 * active. The key is loaded once and then served from a cache for up to an hour, and every Is…
 * property goes through that cached key. RefreshCachedKey drops the cache entry, so the next read
 * loads the key again. The file also exposes a few counts and a timestamp used alongside the key.
 */
using Mimerex.API.Common;
using Mimerex.API.Internal;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure.Data;

namespace Mimerex.WebApp.Infrastructure;

public static class ActivationHelper
{
    /// <summary>
    /// Cache entry name used by both Key and RefreshCachedKey; they must use the same value or the
    /// refresh would not affect reads.
    /// </summary>
    private const string KeyCacheId = "ActivationKey";

    /// <summary>
    /// Returns the cached key, calling LoadActivationKeyFromDb only when no entry exists or it is
    /// older than one hour, and passes the KeepFailures flag to the cache.
    /// </summary>
    public static Mimerex.ActivationKey.ActivationKey Key
    {
        get
        {
            return CacheUtil.GetOrCreateCachedItem(
                KeyCacheId,
                LoadActivationKeyFromDb,
                TimeSpan.FromHours(1),
                CacheUtil.SpecialCacheFlags.KeepFailures);
        }
    }
    /// <summary>
    /// Removes the cached key so the next Key access reloads it; call this after the stored key
    /// changes, otherwise reads can stay stale for up to an hour.
    /// </summary>
    public static void RefreshCachedKey()
    {
        CacheUtil.RemoveItem(KeyCacheId);
    }


    public static DateTime GetSdDbUserCountLastUpdate()
    {
        var lastUpdate = DbProperty.ServiceDesk_UserCount_LastUpdate;
        // DateTime.MinValue means the property was never written; in that case the current UTC
        // time converted to user-local time is returned instead.
        return lastUpdate == DateTime.MinValue ? DateTime.UtcNow.ToUserLocal() : lastUpdate.ToUserLocal();
    }

    public static int GetAmDbComputerCount()
    {
        return CheckSettings.GetComputersCount();
    }

    public static int GetAmDbOtherObjectCount()
    {
        return CheckSettings.GetOtherObjectsCount();
    }

    private static Mimerex.ActivationKey.ActivationKey LoadActivationKeyFromDb()
    {
        // The scope supplies the legacy connection and transaction the key loader needs, and it is
        // disposed once the key is returned.
        using (var sci = ConnectionScope.Get())
        {
            Mimerex.ActivationKey.ActivationKey key = new Mimerex.ActivationKey.ActivationKey();
            key.LoadKey(sci.LegacyConnection, sci.LegacyTransaction);
            return key;
        }
    }

    public static bool IsSdActivated
    {
        get
        {
            //SD base or Starter Kit
            var SdBase = Key.CheckModuleValidity(1443);
            var SdStarterKit = Key.CheckModuleValidity(428);
            // Either of the two module checks is enough. Both are evaluated, so each call reads
            // Key twice.
            return SdBase || SdStarterKit;
        }
    }

    //other products of AM: SW license, SAM Discovery, (CM), InventoryAudits, Autopilot
    public static bool IsAmActivated => Key.CheckModuleValidity(1253); //AGENT

    public static bool IsAttendanceActivated => Key.CheckModuleValidity(943); //WT

    public static bool IsElectronicHandoverFormsActivated => Key.CheckModuleValidity(2748); //MobileStorage

    public static bool IsEndpointConnectorsActivated => Key.CheckModuleValidity(2675); //ENDPOINTCONNECTORS

    public static bool IsSdFeedbackActivated => Key.CheckModuleValidity(2290); //FEEDBACK

    public static bool IsConfigurationManagementActivated => Key.CheckModuleValidity(1533); //CONFIGMNG

    public static bool IsSdCustomAppsActivated => Key.CheckModuleValidity(3860); // TMAPPS

    public static bool IsAmCustomAppsActivated => Key.CheckModuleValidity(3348); //AMAPPS

    public static bool IsSDAdvancedWorkflowActivated => Key.CheckModuleValidity(2890); //SD Custom WFWIZARD

    public static bool IsAIAgentActivated => Key.CheckModuleValidity(1971); //LLM

    public static bool IsInventoryAuditsActivated => Key.CheckModuleValidity(3105); //WIRELESSINV

    public static bool IsAMAutopilotActivated => Key.CheckModuleValidity(777); //OOBE

    public static bool IsTeamsAddinActivated => Key.CheckModuleValidity(3980); //TEAMSADDIN

    public static bool IsSDEnterpriseApiActivated => Key.CheckModuleValidity(3133); //WCFAPI

    public static bool IsStandardHWSWRequestFormActivated => Key.CheckModuleValidity(2670); // REQUEST_FORMS

    public static bool IsServiceDeskAIAssistantActivated => Key.CheckModuleValidity(1498); // LLM_SD_AGENT

    public static bool IsKnowledgeBaseAIAssistantActivated => Key.CheckModuleValidity(962); // LLM_KB_AGENT

    public static bool IsIntelligenceAIActivated => Key.CheckModuleValidity(696); // LLM_INTELLIGENCE

    public static bool IsAutomaticContentTranslationActivated => Key.CheckModuleValidity(2494); //TRANSLATE

    public static bool IsSoftwareAssetManagementActivated => Key.CheckModuleValidity(1522); //License management

    public static bool IsDiscoveryAgentActivated => Key.CheckModuleValidity(1698); //DISCOVERY_AGENT

    public static bool IsKnowledgeBaseSharepointConnectorActivated => Key.CheckModuleValidity(1239); //SHAREPOINT

    /// <summary>
    /// Needs AM plus at least one of Autopilot or endpoint connectors. For example, AM valid,
    /// Autopilot invalid and connectors valid gives true; if AM is invalid the result is false and
    /// the other two checks are skipped by &amp;&amp;.
    /// </summary>
    public static bool ObjectRulesModulesActivated => IsAmActivated && (IsAMAutopilotActivated || IsEndpointConnectorsActivated);
}
