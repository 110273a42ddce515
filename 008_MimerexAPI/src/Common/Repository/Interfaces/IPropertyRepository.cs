using Mimerex.API.Common.Model;
using System;

namespace Mimerex.API.Common.Repository.Interfaces
{
    /// <summary>
    /// Typed access to system settings, one member per named setting. Members with only a getter
    /// cannot be replaced through this interface, though the value itself may still be writable via
    /// IPropertyValue.
    /// </summary>
    public interface IPropertyRepository
    {
        IPropertyValue<bool> ServiceDesk_MoveToService_RequireMandatoryFields { get; }

        IPropertyValue<bool> WebApp_KeepValuesOnSectionChange { get; }

        IPropertyValue<string> WebApp_TicketsGrid_OptimizeSettings { get; }

        IPropertyValue<bool> AnalysisEnabled { get; }

        IPropertyValue<bool> AssetManagement_Agent_CreateNewComputers { get; }

        /// <summary>
        /// Has a setter, so callers may swap the whole property wrapper, not only its value.
        /// </summary>
        IPropertyValue<bool> AutoSubmittedEmails_Detect { get; set; }

        IPropertyValue<bool> Create_Doc { get; }

        IPropertyValue<bool> Documents_SaveToDb { get; }

        IPropertyValue<bool> InsiderPreview { get; }

        IPropertyValue<bool> LoginProtectionOff { get; }

        IPropertyValue<bool> NonClasProdStateWarn { get; }

        IPropertyValue<bool> PassRequestOnReceivedMail { get; }
        
        IPropertyValue<bool> PasswordComplexity { get; }

        IPropertyValue<bool> RegisterCustomer { get; }

        IPropertyValue<bool> ServiceDesk_ForwardMessagesToRequester { get; }

        IPropertyValue<bool> ServiceDesk_UserCount_ForceUpdate { get; }

        IPropertyValue<bool> Settings_Check_SendWarning { get; }

        IPropertyValue<bool> AM_ShowDomainInComputerName { get; }

        IPropertyValue<bool> Transfer_Generate_New_Doc { get; }

        IPropertyValue<bool> UseGetHostEntry { get; }

        IPropertyValue<bool> WaSessionBoundToIp { get; }

        IPropertyValue<bool> WebApp_ShowWarningForAdmins { get; }

        IPropertyValue<bool> SaaS_HideSettings { get; }

        IPropertyValue<bool> WebApp_Settings_InstallApplications_ShowAmAgentLink { get; set; }

        IPropertyValue<bool> WebApp_TableItemsCount_Disable { get; }

        IPropertyValue<bool> WebApp_ShowUsersPresence { get; }

        IPropertyValue<bool> AM_Scim_ImportUsers { get; }

        IPropertyValue<bool> WebApp_AllowThemeChange { get; }

        /// <summary>
        /// Non-nullable DateTime: an unset value cannot be told apart from default(DateTime), so
        /// callers compare against that.
        /// </summary>
        IPropertyValue<DateTime> LicenceExpirationLastSend { get; }

        IPropertyValue<DateTime> ServiceDesk_UserCount_LastUpdate { get; }

        /// <summary>
        /// Nullable pair: null means no optimization request has been created or finished yet.
        /// </summary>
        IPropertyValue<DateTime?> DbOptimization_LastRequestCreated { get; }

        IPropertyValue<DateTime?> DbOptimization_LastRequestFinished { get; }

        /// <summary>
        /// Holds the error text of the last optimization run.
        /// </summary>
        IPropertyValue<string> DbOptimization_LastErrorMessage { get; }

        IPropertyValue<int> AMDefaultComputerClass { get; }

        /// <summary>
        /// The Kb suffix marks the unit as kilobytes.
        /// </summary>
        IPropertyValue<int> TotalSizeLimitKb { get; set; }

        /// <summary>
        /// Value is in minutes.
        /// </summary>
        IPropertyValue<int> AutoLogoutMinutes { get; set; }

        /// <summary>
        /// Value is in seconds.
        /// </summary>
        IPropertyValue<int> MailSendIntervalSeconds { get; }

        IPropertyValue<int> PasswordHistoryCount { get; }

        /// <summary>
        /// Value is in days.
        /// </summary>
        IPropertyValue<int> PasswordMaximumAgeDays { get; }

        IPropertyValue<int> PasswordMinimumAgeDays { get; }

        IPropertyValue<int> PasswordMinimumLength { get; }

        /// <summary>
        /// Months kept before archiving; the unit is months, not days.
        /// </summary>
        IPropertyValue<int> ServiceDesk_RequestArchiveMonths { get; set; }

        IPropertyValue<int> ServiceDesk_DiaryArchiveMonths { get; set; }

        IPropertyValue<string> AM_ObjectUrlDefinitions { get; set; }

        IPropertyValue<int> AssetManagement_DiaryArchiveMonths { get; set; }

        IPropertyValue<string> Freshservice_TicketUrl { get; set; }

        IPropertyValue<string> Zendesk_TicketUrl { get; set; }

        IPropertyValue<int> Freshservice_DataQueryId { get; set; }

        IPropertyValue<int> Zendesk_DataQueryId { get; set; }
        
        /// <summary>
        /// Value is in seconds.
        /// </summary>
        IPropertyValue<int> ServiceDesk_EventReadTimeDelaySeconds { get; }

        /// <summary>
        /// Value is in minutes.
        /// </summary>
        IPropertyValue<int> ServiceDesk_PeriodicActionIntervalMinutes { get; }

        IPropertyValue<int> ServiceDesk_SendSlaAlertIntervalMinutes { get; }

        IPropertyValue<int> ServiceDesk_SolverCount { get; }

        IPropertyValue<int> ServiceDesk_SubmissionMethod { get; }

        IPropertyValue<int> ServiceDesk_UserCount { get; }

        /// <summary>
        /// Holds a document id, not the image itself.
        /// </summary>
        IPropertyValue<int> WebApp_HomePage_BackgroundImageDocumentId { get; }

        IPropertyValue<int> WebApp_CompanyLogo_BackgroundImageDocumentId { get; }

        IPropertyValue<int> WebApp_DefaultThemeId { get; }

        IPropertyValue<int> Mimerex_DbMaintenance_TimeoutLimit { get; }

        IPropertyValue<int> AM_BulkMoveNodesCnt { get; }

        IPropertyValue<string> MimerexStandardSenderAddress { get; }

        IPropertyValue<string> AnalysisDatabase { get; }

        IPropertyValue<string> AnalysisServer { get; }

        IPropertyValue<string> AssetManagement_WebServiceAgentAuthCode { get; }

        IPropertyValue<string> AssetManagement_PrintTemplateHtml { get; }

        IPropertyValue<string> AssetManagement_TransferProtocol_PageSettings { get; set; }

        IPropertyValue<string> Authentication_DefaultDomain { get; }

        IPropertyValue<string> Authentication_LdapServer { get; }

        IPropertyValue<string> AutoSubmittedEmails_Subjects { get; set; }

        IPropertyValue<string> AzureApplicationId { get; }

        /// <summary>
        /// The private and public CAPTCHA keys are stored side by side and are read and written
        /// separately.
        /// </summary>
        IPropertyValue<string> CAPTCHAPrivateKey { get; set; }

        IPropertyValue<string> CAPTCHAPublicKey { get; set; }

        IPropertyValue<string> ContextHelpUrl { get; }

        IPropertyValue<string> DefaultTimeZone { get; }

        IPropertyValue<int> DefaultLanguageId { get; }

        IPropertyValue<string> Documents_Path { get; }

        IPropertyValue<string> GlobalAttachmentBlacklist { get; set; }

        IPropertyValue<string> HTMLHeader { get; }

        IPropertyValue<string> Inventory_SenderAddress { get; }

        IPropertyValue<string> MailerDaemons { get; set; }

        IPropertyValue<string> ServiceDesk_HtmlStyle { get; }

        IPropertyValue<string> AM_Query_PreferredProperties { get; set; }
        
        IPropertyValue<string> AM_MyDocumentsWorkflowText { get; }

        IPropertyValue<string> SlaAlert_FromEmail { get; }

        IPropertyValue<string> WebApp_GA_TrackingCode { get; }

        IPropertyValue<string> WebApp_GA_TrackingID { get; }

        IPropertyValue<string> WebApp_MainMenu_CustomHead { get; }

        IPropertyValue<string> WebApp_MainMenu_CustomTail { get; }

        IPropertyValue<string> WebApp_UserMenu_Custom { get; }

        IPropertyValue<string> WebAppUrl { get; }

        /// <summary>
        /// Stores a hash of the token rather than the token itself.
        /// </summary>
        IPropertyValue<string> Scim_SecretTokenHash { get; }

        IPropertyValue<string> CustomAppsWebServiceUrl { get; }

        IPropertyValue<int> CustomApps_LastUpdatedVersion { get; }

        IPropertyValue<bool> OptimizeGrids { get; }

        IPropertyValue<int> AllowRegistration { get; set; }

        IPropertyValue<string> GlobalAttachmentWhitelist { get; set; }

        IPropertyValue<string> AddinWebUrl { get; set; }

        IPropertyValue<string> TeamsAppId { get; set; }

        IPropertyValue<string> TeamsAddinStoreUrl { get; set; }

        IPropertyValue<string> SwLib_Url { get; }

        IPropertyValue<bool> Db_Sample { get; }

        IPropertyValue<string> SwLib_WebService_Url { get; }

        IPropertyValue<DateTime> SwLib_Autosend_NextTime { get; }

        IPropertyValue<DateTime> RegisterCustomer_LastTime { get; }

        /// <summary>
        /// Nullable: null means no failed attempt is recorded.
        /// </summary>
        IPropertyValue<DateTime?> RegisterCustomer_LastFailedAttempt { get; }

        /// <summary>
        /// Value is in hours.
        /// </summary>
        IPropertyValue<int> RegisterCustomer_RetryIntervalHours { get; }

        /// <summary>
        /// Nullable: null means no license change has been sent.
        /// </summary>
        IPropertyValue<DateTime?> LicenseChange_Sent { get; set; }

        IPropertyValue<string> SDAttendanceBreakReason { get; set; }

        IPropertyValue<DateTime> EndpointsAutodiscovery_NextAttempt { get; set; }

        IPropertyValue<string> EndpointsAutodiscovery_DnsName { get; set; }

        IPropertyValue<string> RestApiUrl { get; }

        /// <summary>
        /// Uses the cached wrapper type, unlike the other settings.
        /// </summary>
        ICachedPropertyValue<string> ApplicationInsightsInstrumentationKey { get; }

        /// <summary>
        /// Nullable: null means the hash has never been generated.
        /// </summary>
        IPropertyValue<DateTime?> Scim_SecretTokenHash_LastGenerated { get; }

        IPropertyValue<bool> AzureOpenAI_Enabled { get; }

        IPropertyValue<string> AzureOpenAI_Url { get; }

        IPropertyValue<string> AzureOpenAI_Key { get; }

        /// <summary>
        /// Daily token caps; value is a count of tokens per day.
        /// </summary>
        IPropertyValue<int> AzureOpenAI_Chat_MaxTokensPerDay { get; }

        IPropertyValue<int> AzureOpenAI_Embeddings_MaxTokensPerDay { get; }

        IPropertyValue<int> MailSendMaxAttempts { get; }

        /// <summary>
        /// Value is in minutes, used together with MailSendMaxAttempts.
        /// </summary>
        IPropertyValue<int> MailSendRetryIntervalMinutes { get; }

        IPropertyValue<string> ImportCSVColumnSeparator { get; }

        IPropertyValue<int> ServiceDesk_Requests_AutoUpdateIntervalSeconds { get; set; }
        
        IPropertyValue<string> TelemetryUrl { get; set; }

        IPropertyValue<bool> DisableTelemetry { get; }

        IPropertyValue<bool> Scim_UseOldGroupIdentifiers { get; set; }

        IPropertyValue<bool> AzureImportProfilePhotos { get; set; }

        IPropertyValue<bool> WebApp_MainMenuHide_KnowledgeBase { get; set; }

        IPropertyValue<bool> WebApp_MainMenuHide_News { get; set; }

        IPropertyValue<bool> WebApp_UserMenuHide_MyAsset { get; set; }

        IPropertyValue<bool> WebApp_UserMenuHide_TeamManagement { get; set; }

        IPropertyValue<bool> WebApp_UserMenuHide_Settings { get; set; }

        IPropertyValue<bool> SharepointLinksEnabled { get; set; }

        /// <summary>
        /// Retention limits apply per log: days for each, plus megabytes for the diagnostics log.
        /// </summary>
        IPropertyValue<int> Log_TenantDiagnosticsLog_RetentionDays { get; set; }

        IPropertyValue<int> Log_TenantDiagnosticsLog_RetentionSizeMB { get; set; }

        IPropertyValue<int> Log_TenantSecurityChangeLog_RetentionDays { get; set; }

        IPropertyValue<int> Log_TenantSigninLog_RetentionDays { get; set; }

        IPropertyValue<string> Vectors_General_AtHours { get; set; }

        IPropertyValue<string> ServiceDeskAIAssistant_Settings { get; set; }

        IPropertyValue<int> Vectors_General_MaxCountPerPeriod { get; set; }

        IPropertyValue<int> ServiceDeskAIAssistant_CompareTicketCountInService { get; set; }

        IPropertyValue<int> ServiceDeskAIAssistant_CompareTicketCountOutsideService { get; set; }

        IPropertyValue<string> AdditionalEditableProperties { get; }

        IPropertyValue<int> StoreEveryNthRecord { get; set; }

        IPropertyValue<string> ImportM365Licenses_AtHours { get; set; }

        IPropertyValue<string> ImportM365Licenses_ProductsUrl { get; set; }

        IPropertyValue<string> ImportM365Licenses_ClientId { get; set; }

        /// <summary>
        /// Client secret for the license import, stored with its client and tenant ids.
        /// </summary>
        IPropertyValue<string> ImportM365Licenses_ClientSecret { get; set; }

        IPropertyValue<string> ImportM365Licenses_TenantId { get; set; }

        IPropertyValue<int> GridFilterRecursionLimit { get; set; }

        IPropertyValue<bool> AMAgent_AutoUpdate { get; }

        /// <summary>
        /// The trailing 0 is part of the setting name.
        /// </summary>
        IPropertyValue<string> DevOpsIntegrationToken0 { get; set; }

        IPropertyValue<string> WebApp_AllowedCustomPageDomains { get; set; }

        IPropertyValue<string> JiraIntegrationToken0 { get; set; }

        IPropertyValue<bool> AutomaticContentTranslation_Enabled { get; set; }

        IPropertyValue<string> AutomaticContentTranslation_Key { get; set; }

        IPropertyValue<string> AutomaticContentTranslation_Location { get; set; }

        /// <summary>
        /// Cap on characters per day.
        /// </summary>
        IPropertyValue<int> AutomaticContentTranslation_MaxCharsPerDay { get; set; }

        IPropertyValue<string> IntuneProvisioningScope { get; set; }

        IPropertyValue<bool> Attachments_FilePicker_Enabled { get; set; }

        IPropertyValue<string> KnowledgeBase_Sharepoint_Path { get; set; }

        IPropertyValue<string> AM_NewImportedDeviceObjectType { get; set; }

        IPropertyValue<string> PurchaseOrder_Currency_ExchangeRate_ApiKey { get; set; }

        IPropertyValue<DateTime?> DbRepair_LastRequestCreated { get; }

        IPropertyValue<DateTime?> DbRepair_LastRequestFinished { get; }

        IPropertyValue<string> DbRepair_LastErrorMessage { get; }

        IPropertyValue<string> JamfClientId { get; set; }

        IPropertyValue<string> JamfClientSecret { get; set; }

        IPropertyValue<string> JamfUrl { get; set; }

        IPropertyValue<string> LansweeperUrl { get; set; }

        IPropertyValue<string> LansweeperToken { get; set; }

        IPropertyValue<string> CiscoMerakiToken { get; set; }

        IPropertyValue<string> CiscoMerakiWebhookSharedSecret { get; set; }

        IPropertyValue<string> ZabbixUrl { get; set; }

        IPropertyValue<string> ZabbixToken { get; set; }

        IPropertyValue<string> PRTGUrl { get; set; }

        IPropertyValue<string> PRTGToken { get; set; }

        IPropertyValue<string> PRTGSharedSecret { get; set; }

        IPropertyValue<int> WebApp_Grid_Timeout { get; }

        IPropertyValue<bool> WebApp_OnUserFirstLogin_RequireSetup { get; set; }

        IPropertyValue<bool> Microsoft_ToDo_Enabled { get; set; }

        /// <summary>
        /// Nullable int: null means no starting document is set.
        /// </summary>
        IPropertyValue<int?> AzureComputerVision_FromDocumentId { get; set; }

        IPropertyValue<string> VendorsDellWarrantyApiClientId { get; set; }

        IPropertyValue<string> VendorsDellWarrantyApiClientSecret { get; set; }

        IPropertyValue<string> KnowledgeBaseAIAssistant_NotificationSchedule { get; set; }

        IPropertyValue<string> Microsoft_Clarity_ProjectId { get; set; }

        IPropertyValue<bool> IntuneSoftware_EnableNonWindowsDevices { get; set; }

        IPropertyValue<bool> IntuneSoftware_UseOnlyV1GraphApi { get; set; }

        IPropertyValue<string> AutomaticReportSecurityIncidents_NUKIB_Email { get; set; }

        IPropertyValue<string> AutomaticReportSecurityIncidents_NUKIB_EmailTemplate { get; set; }

        IPropertyValue<int> Tickets_UnreadCount_MaxViews { get; }

        /// <summary>
        /// Timeout and TotalTimeout are separate limits for the unread count.
        /// </summary>
        IPropertyValue<int> Tickets_UnreadCount_Timeout { get; }

        IPropertyValue<int> Tickets_UnreadCount_TotalTimeout { get; }
        
        IPropertyValue<string> DocumentIntelligence_Key { get; set; }

        IPropertyValue<string> DocumentIntelligence_EndpointUrl { get; set; }

        IPropertyValue<bool> DocumentIntelligence_Enabled { get; set; }

        IPropertyValue<int> DocumentIntelligence_MaxQueriesPerDay { get; set; }

        IPropertyValue<string> ConversationalLanguageUnderstanding_Key { get; }
        IPropertyValue<string> ConversationalLanguageUnderstanding_EndpointUrl { get; }
        IPropertyValue<bool> ConversationalLanguageUnderstanding_Enabled { get; }
        /// <summary>0 sets no daily limit.</summary>
        IPropertyValue<int> ConversationalLanguageUnderstanding_MaxQueriesPerDay { get; }

        IPropertyValue<string> NewObject_Invoice_UseForObjectWithProperty { get; set; }

        IPropertyValue<int> AM_SwScanEvaluatorThreadCount { get; set; }

        IPropertyValue<bool> InitialSetup_Show { get; set; }

        IPropertyValue<string> InitialSetup_Status { get; set; }

        IPropertyValue<int> AM_AssetCheck_NotificationDelayMinutes { get; set; }

        IPropertyValue<bool> AM_RiskManagement_Calculation_Enabled { get; set; }
        
        IPropertyValue<string> Microsoft_GraphApi_Url { get; set; }
        
        IPropertyValue<int> Microsoft_GraphApi_Port { get; set; }
        IPropertyValue<string> AutomaticMonitorCreation_SerialNumberDenylist { get; set; }

        /// <summary>
        /// Writes a setting by name, creating it if missing. Use it for names without a typed
        /// member here.
        /// </summary>
        void InsertOrUpdateCustomProperty<T>(string propertyName, T value);

        /// <summary>
        /// Reads a setting by name; the result type carries the value.
        /// </summary>
        CustomPropertyResult GetCustomPropertyValue(string propertyName);

        IPropertyValue<DateTime> ObjectRules_LastSortTime { get; set; }

        IPropertyValue<bool> WebApp_TicketsGrid_Optimize { get; }

        IPropertyValue<bool> WebApp_TicketsGrid_RightsTempTable { get; }

        IPropertyValue<bool> KnowledgeBase_Sharepoint_Enabled { get; set; }

        IPropertyValue<bool> Mimerex_Internal { get; set; }

        IPropertyValue<bool> Mimerex_RemoveExternalImages { get; set; }

        IPropertyValue<bool> AzureComputerVision_Enabled { get; }

        IPropertyValue<string> AzureComputerVision_EndpointUrl { get; }

        IPropertyValue<string> AzureComputerVision_Key { get; }

        IPropertyValue<int> AzureComputerVision_MaxQueriesPerDay { get; }

        /// <summary>
        /// Nullable: null means no start date is set.
        /// </summary>
        IPropertyValue<DateTime?> OcrProcessingFromDate { get; }

        IPropertyValue<bool> Assistant_AutomaticSearchResponse_Enabled { get; set; }

        IPropertyValue<bool> SemanticSearch_Enabled { get; set; }

        IPropertyValue<int> Vectors_Tickets_MaxCount { get; set; }

        IPropertyValue<int> Vectors_Tickets_MaxMonths { get; set; }

        IPropertyValue<bool> CustomApps_ProcessAllApplications { get; set; }

        IPropertyValue<bool> Approval_CustomStep_Enabled { get; }

        IPropertyValue<bool> Mentions_Disable { get; set; }

        IPropertyValue<string> RestApi_CustomDocTitle { get; set; }

        IPropertyValue<string> SplashtopToken { get; set; }

        IPropertyValue<string> TeamViewerToken { get; set; }

        IPropertyValue<DateTime?> Holidays_LastUpdate { get; set; }

        IPropertyValue<bool> CustomerFeedback_Disable { get; set; }

        IPropertyValue<string> AM_OrganizationalStructure_SourceFolderId { get; set; }

        IPropertyValue<string> AM_OrganizationalStructure_Definition { get; set; }

        IPropertyValue<bool> Software_Licenses_AnonymizeExternalObjectAssignments { get; set; }

        IPropertyValue<bool> Grid_TotalRowCount_LoadAsync { get; }

        IPropertyValue<bool> ShowCustomWorkflow { get; set; }
    }
}
