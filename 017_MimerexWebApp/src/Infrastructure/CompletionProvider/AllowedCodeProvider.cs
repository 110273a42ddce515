/*
 * Decides whether a piece of text, such as the hover text built in HoverInformationProvider, may
 * be shown in code completion. IsAllowed first looks for a typed settings access of the form
 * "<word> DbProperty.<Member>". When it finds one, the answer depends only on whether that member
 * is on the blocked member list. Otherwise the text is rejected if any blocked namespace appears
 * in it as a substring. Both lists and the regex are static and read-only, so the class keeps no
 * state between calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mimerex.WebApp.Infrastructure.CompletionProvider
{
    public partial class AllowedCodeProvider
    {
        /// <summary>
        /// Built once for the type from the source-generated DbPropertyMemberRegex method and
        /// reused by every IsAllowed call.
        /// </summary>
        private static readonly Regex DbPropertyRegex = DbPropertyMemberRegex();

        /// <summary>
        /// Each entry is matched as a plain substring anywhere in the text. It therefore also
        /// blocks any namespace or type whose full name starts with it, such as
        /// "Mimerex.API.Utils.X", including inside a generic argument like
        /// "List&lt;Mimerex.API.Utils.X&gt;". Matching is ordinal and case-sensitive.
        /// </summary>
        private static readonly string[] ExcludedNamespaces = new[]
        {
            "Mimerex.API.AM.Repository",
            "Mimerex.API.AM.Service",
            "Mimerex.API.Common.Repository",
            "Mimerex.API.Common.Service",
            "Mimerex.API.Common.Service.Implementation",
            "Mimerex.API.Context",
            "Mimerex.API.ExternService.WebService.Model",
            "Mimerex.API.Internal",
            "Mimerex.API.SD.Model.XmlExport",
            "Mimerex.API.SD.Model.XmlExport.Localizations",
            "Mimerex.API.SD.Repository",
            "Mimerex.API.SD.Service",
            "Mimerex.API.Setting",
            "Mimerex.API.Utils",
            "Mimerex.Context.Configuration",
            "Mimerex.Context.Provider",
        };

        /// <summary>
        /// Each entry is compared against the whole captured member name with the default string
        /// comparer, so lookup is exact and case-sensitive: "PasswordMinimumLength" is blocked, but
        /// "passwordMinimumLength" and "PasswordMinimumLength2" are not. This set is only consulted
        /// when the DbProperty pattern matches; a bare member name elsewhere in the text is not
        /// looked up here.
        /// </summary>
        private static readonly HashSet<string> ExcludedDbPropertyMembers = new()
        {
            "AutoSubmittedEmails_Detect",
            "LoginProtectionOff",
            "PassRequestOnReceivedMail",
            "PasswordComplexity",
            "RegisterCustomer",
            "RegisterCustomer_LastTime",
            "RegisterCustomer_LastFailedAttempt",
            "RegisterCustomer_RetryIntervalHours",
            "ServiceDesk_ForwardMessagesToRequester",
            "ServiceDesk_MoveToService_RequireMandatoryFields",
            "ServiceDesk_UserCount_ForceUpdate",
            "Settings_Check_SendWarning",
            "UseGetHostEntry",
            "WaSessionBoundToIp",

            "SaaS_HideSettings",
            "WebApp_TableItemsCount_Disable",
            "WebApp_AllowThemeChange",
            "WebApp_KeepValuesOnSectionChange",
            "ServiceDesk_UserCount_LastUpdate",
            "PasswordHistoryCount",
            "PasswordMaximumAgeDays",
            "PasswordMinimumAgeDays",
            "PasswordMinimumLength",

            "ServiceDesk_RequestArchiveMonths",
            "ServiceDesk_DiaryArchiveMonths",
            "AssetManagement_DiaryArchiveMonths",
            "Freshservice_TicketUrl",
            "Zendesk_TicketUrl",
            "Freshservice_DataQueryId",
            "Zendesk_DataQueryId",
            "ServiceDesk_EventReadTimeDelaySeconds",
            "ServiceDesk_PeriodicActionIntervalMinutes",
            "ServiceDesk_SendSlaAlertIntervalMinutes",
            "ServiceDesk_SolverCount",
            "ServiceDesk_UserCount",
            "WebApp_DefaultThemeId",
            "Mimerex_DbMaintenance_TimeoutLimit",
            "AM_BulkMoveNodesCnt",
            "AutoSubmittedEmails_Subjects",
            "AzureApplicationId",
            "CAPTCHAPrivateKey",
            "CAPTCHAPublicKey",
            "DisableWelcomePage",
            "WebApp_GA_TrackingCode",
            "WebApp_GA_TrackingID",
            "WebApp_UserMenu_Custom",
            "ServiceDesk_Requests_AutoUpdateIntervalSeconds",
            "ApplicationInsightsInstrumentationKey",
            "OptimizeGrids",
            "AllowRegistration",
            "TeamsAppId",
            "TeamsAddinStoreUrl",
            "SwLib_Url",
            "Db_Sample",
            "SwLib_WebService_Url",
            "SwLib_Autosend_NextTime",
            "SDAttendanceBreakReason",
            "EndpointsAutodiscovery_NextAttempt",
            "EndpointsAutodiscovery_DnsName",
            "AzureComputerVision_Enabled",
            "AzureComputerVision_EndpointUrl",
            "AzureComputerVision_Key",
            "OcrProcessingFromDate",
            "AzureOpenAI_Enabled",
            "AzureOpenAI_Key",
            "AzureOpenAI_Url",
            "TelemetryUrl",
            "DisableTelemetry",
            "Scim_UseOldGroupIdentifiers",
            "Log_TenantDiagnosticsLog_RetentionDays",
            "Log_TenantDiagnosticsLog_RetentionSizeMB",
            "Log_TenantSecurityChangeLog_RetentionDays",
            "Log_TenantSigninLog_RetentionDays",
            "ServiceDeskAIAssistant_CalculateVectorsHours",
            "ServiceDeskAIAssistant_Settings",
            "ServiceDeskAIAssistant_CalculateVectorsMaxCount",
            "ServiceDeskAIAssistant_CompareTicketCountInService",
            "ServiceDeskAIAssistant_CompareTicketCountOutsideService",
            "AdditionalEditableProperties",
            "StoreEveryNthRecord",
            "GridFilterRecursionLimit",
            "AMAgent_AutoUpdate",
            "DevOpsIntegrationToken0",
            "WebApp_AllowedCustomPageDomains",
            "JiraIntegrationToken0",
            "AutomaticContentTranslation_Enabled",
            "AutomaticContentTranslation_Key",
            "AutomaticContentTranslation_Location",
            "AutomaticContentTranslation_MaxCharsPerDay",
            "IntuneProvisioningScope",
            "Attachments_FilePicker_Enabled",
            "KnowledgeBase_Sharepoint_Enabled",
            "KnowledgeBase_Sharepoint_Path",
            "ConversationalLanguageUnderstanding_Key",
            "ConversationalLanguageUnderstanding_EndpointUrl",
            "ConversationalLanguageUnderstanding_Enabled",
            "ConversationalLanguageUnderstanding_MaxQueriesPerDay",
            "DocumentIntelligence_Key",
            "DocumentIntelligence_EndpointUrl",
            "DocumentIntelligence_Enabled",
            "DocumentIntelligence_MaxQueriesPerDay",
            "AzureComputerVision_MaxQueriesPerDay",
            "AzureOpenAI_Chat_MaxTokensPerDay",
            "AzureOpenAI_Embeddings_MaxTokensPerDay",
            "PurchaseOrder_Currency_ExchangeRate_ApiKey",
            "DbRepair_LastRequestCreated",
            "DbRepair_LastRequestFinished",
            "DbRepair_LastErrorMessage",
            "JamfClientId",
            "JamfClientSecret",
            "JamfUrl",
            "LansweeperUrl",
            "LansweeperToken",
            "ZabbixUrl",
            "ZabbixToken",
            "WebApp_Grid_Timeout",
            "WebApp_OnUserFirstLogin_RequireSetup",
            "Microsoft_ToDo_Enabled",
            "AzureComputerVision_FromDocumentId",
            "VendorsDellWarrantyApiClientId",
            "VendorsDellWarrantyApiClientSecret",
            "AM_ObjectUrlDefinitions",
            "Microsoft_Clarity_ProjectId",
            "IntuneSoftware_EnableNonWindowsDevices",
            "IntuneSoftware_UseOnlyV1GraphApi",
            "Tickets_UnreadCount_MaxViews",
            "Tickets_UnreadCount_Timeout",
            "Tickets_UnreadCount_TotalTimeout",
            "WebApp_TicketsGrid_OptimizeSettings",
            "WebApp_Grid_LoadRowCountAsync",
            "TryGetValueOrDefault",
        };

        /// <summary>
        /// Validates whether the provided text is allowed to be shown in CodeCompletion.
        /// </summary>
        /// <param name="text">Text to evaluate.</param>
        /// <returns>True if the text is allowed; false otherwise.</returns>
        public static bool IsAllowed(string text)
        {
            // Null or empty text has nothing to block, so it is allowed.
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }

            // Match returns the first occurrence only, and the pattern needs a word and one space
            // before "DbProperty.". So "int DbProperty.PasswordMinimumLength" matches, while
            // "(DbProperty.PasswordMinimumLength" does not and falls through to the namespace
            // check.
            Match dbPropertyCheck = DbPropertyRegex.Match(text);
            if (dbPropertyCheck.Success)
            {
                // Group 1 is the member name after the dot, ending at the first non-word
                // character: for "int DbProperty.PasswordMinimumLength { get; }" it is
                // "PasswordMinimumLength".
                string memberName = dbPropertyCheck.Groups[1].Value;
                // Once the pattern has matched, the result depends on the member set alone and the
                // namespace list below is not checked for this text; for example, "string
                // DbProperty.SomeOther" returns true.
                return !ExcludedDbPropertyMembers.Contains(memberName);
            }

            // Any stops at the first entry found, and string.Contains(string) compares ordinally.
            // Example: "Mimerex.API.Setting.Foo Bar" contains "Mimerex.API.Setting" and yields
            // false, while "System.String" contains no entry and yields true.
            return !ExcludedNamespaces.Any(excludedNamespace => text.Contains(excludedNamespace));
        }

        /// <summary>
        /// The pattern is one or more word characters, exactly one space, the literal "DbProperty."
        /// with the dot escaped, then the captured member name, as in "bool
        /// DbProperty.UseGetHostEntry". The source generator supplies the body of the partial
        /// method at build time.
        /// </summary>
        [GeneratedRegex(@"\w+ DbProperty\.(\w+)", RegexOptions.Compiled)]
        private static partial Regex DbPropertyMemberRegex();
    }

}
