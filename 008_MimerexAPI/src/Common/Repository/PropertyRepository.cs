/*
 * Exposes named settings stored in the tProperty table as typed wrapper objects, one per setting,
 * each built in the constructor with a stored property name, a default, and for cached ones a
 * cache lifetime in minutes. Reading a wrapper's Value queries tProperty and takes the column that
 * matches the wrapper's type. It falls back to the default when the row or column is missing or
 * the optional validator rejects the value; writing calls the spUpdateInsertProperty stored
 * procedure. CachedPropertyValue puts a process-wide cache keyed by property name in front of
 * those reads and refreshes its entry on its own writes, while PropertyValue queries each time.
 * Two untyped methods read and write any name directly, with no default, localization or cache,
 * and each database call opens a scope from the context and passes that scope's transaction.
 */
using Mimerex.Context.DB;
using Mimerex.API.Utils;
using System;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Service;
using Mimerex.API.Context;
using Dapper;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Common.Repository.Interfaces;

namespace Mimerex.API.Common.Repository
{
    /// <summary>
    /// Each public member wraps one row of tProperty, found by the dotted string given in the
    /// constructor and not by the member name. GetCustomPropertyValue and
    /// InsertOrUpdateCustomProperty reach any row by its raw name instead.
    /// </summary>
    internal class PropertyRepository : RepositoryBase, IPropertyRepository
    {
        #region Properties
        /// <summary>
        /// Setters are protected or absent on most members, but this only controls replacing the
        /// wrapper object. Writing the stored setting goes through Value, which is public on every
        /// wrapper.
        /// </summary>
        public IPropertyValue<bool> AnalysisEnabled { get; protected set; }
        /// <summary>
        /// Like the other bool members, this reads bPropertyValue. The wrapper chosen in the
        /// constructor decides whether reads are cached and what an absent row yields.
        /// </summary>
        public IPropertyValue<bool> AssetManagement_Agent_CreateNewComputers { get; protected set; }
        /// <summary>
        /// With a public setter, code holding the concrete class can swap the wrapper object. Doing
        /// so only changes which row and default this repository instance uses; it writes nothing
        /// to tProperty.
        /// </summary>
        public IPropertyValue<bool> AutoSubmittedEmails_Detect { get; set; }
        public IPropertyValue<bool> Create_Doc { get; protected set; }
        public IPropertyValue<bool> Documents_SaveToDb { get; protected set; }
        public IPropertyValue<bool> InsiderPreview { get; protected set; }
        public IPropertyValue<bool> LoginProtectionOff { get; protected set; }
        public IPropertyValue<bool> NonClasProdStateWarn { get; protected set; }
        public IPropertyValue<bool> PassRequestOnReceivedMail { get; protected set; }
        public IPropertyValue<bool> PasswordComplexity { get; protected set; } 
        public IPropertyValue<bool> RegisterCustomer { get; protected set; }
        /// <summary>
        /// A non-nullable DateTime cannot hold null, so an unset value reads as DateTime.MinValue,
        /// the default given in the constructor.
        /// </summary>
        public IPropertyValue<DateTime> RegisterCustomer_LastTime { get; protected set; }
        /// <summary>
        /// Nullable, so an absent row or a NULL dPropertyValue reads as null. It shares the
        /// dPropertyValue column with the non-nullable DateTime members.
        /// </summary>
        public IPropertyValue<DateTime?> RegisterCustomer_LastFailedAttempt { get; protected set; }
        public IPropertyValue<int> RegisterCustomer_RetryIntervalHours { get; protected set; }
        /// <summary>
        /// Nullable timestamp behind a 60-minute cache. A write through this wrapper updates the
        /// cache entry at once, so later reads in the same process see the new time.
        /// </summary>
        public IPropertyValue<DateTime?> LicenseChange_Sent { get; set; }
        public IPropertyValue<bool> ServiceDesk_ForwardMessagesToRequester { get; protected set; }
        public IPropertyValue<bool> ServiceDesk_MoveToService_RequireMandatoryFields { get; protected set; }        
        /// <summary>
        /// Uncached string wrapper, so each read of Value runs a query against tProperty.
        /// </summary>
        public IPropertyValue<string> WebApp_TicketsGrid_OptimizeSettings { get; protected set; }
        /// <summary>
        /// Uncached, so a flag set by one process is seen by another process on its next read.
        /// </summary>
        public IPropertyValue<bool> ServiceDesk_UserCount_ForceUpdate { get; protected set; }        
        public IPropertyValue<bool> Settings_Check_SendWarning { get; protected set; }       
        public IPropertyValue<bool> AM_ShowDomainInComputerName { get; protected set; } 
        public IPropertyValue<bool> Transfer_Generate_New_Doc { get; protected set; }       
        public IPropertyValue<bool> UseGetHostEntry { get; protected set; }        
        public IPropertyValue<bool> WaSessionBoundToIp { get; protected set; }        
        public IPropertyValue<bool> WebApp_ShowWarningForAdmins { get; protected set; }        
        public IPropertyValue<bool> SaaS_HideSettings { get; protected set; }        
        public IPropertyValue<bool> WebApp_Settings_InstallApplications_ShowAmAgentLink { get; set; }
        public IPropertyValue<bool> WebApp_TableItemsCount_Disable { get; protected set; }        
        public IPropertyValue<bool> WebApp_ShowUsersPresence { get; protected set; }        
        public IPropertyValue<bool> AM_Scim_ImportUsers { get; protected set; }
        public IPropertyValue<bool> WebApp_AllowThemeChange { get; protected set; }
        public IPropertyValue<bool> WebApp_KeepValuesOnSectionChange { get; protected set; }        

        public IPropertyValue<DateTime> LicenceExpirationLastSend { get; protected set; }
        public IPropertyValue<DateTime> ServiceDesk_UserCount_LastUpdate { get; protected set; }
        /// <summary>
        /// DateTime? and uncached, so it reads null until a row with a non-null dPropertyValue
        /// exists, and a write from any process is seen on the next read.
        /// </summary>
        public IPropertyValue<DateTime?> DbOptimization_LastRequestCreated { get; protected set; }
        public IPropertyValue<DateTime?> DbOptimization_LastRequestFinished { get; protected set; }
        /// <summary>
        /// Uncached, and it reads as the empty string when no row exists or its string column is
        /// NULL.
        /// </summary>
        public IPropertyValue<string> DbOptimization_LastErrorMessage { get; protected set; }
        public IPropertyValue<DateTime?> Scim_SecretTokenHash_LastGenerated { get; protected set; }
        // Integers
        public IPropertyValue<int> AMDefaultComputerClass { get; protected set; }
        /// <summary>
        /// Public setter, like several members below. Replacing the wrapper does not touch the
        /// stored setting.
        /// </summary>
        public IPropertyValue<int> AutoLogoutMinutes { get; set; }
        public IPropertyValue<int> TotalSizeLimitKb { get; set; }
        public IPropertyValue<int> MailSendIntervalSeconds { get; protected set; }        
        public IPropertyValue<int> PasswordHistoryCount { get; protected set; }        
        public IPropertyValue<int> PasswordMaximumAgeDays { get; protected set; }        
        public IPropertyValue<int> PasswordMinimumAgeDays { get; protected set; }        
        public IPropertyValue<int> PasswordMinimumLength { get; protected set; }               
        public IPropertyValue<int> ServiceDesk_DiaryArchiveMonths { get; set; }
        public IPropertyValue<int> ServiceDesk_RequestArchiveMonths { get; set; }
        public IPropertyValue<int> AssetManagement_DiaryArchiveMonths { get; set; }
        /// <summary>
        /// Typed string although it sits under the Integers heading, so it reads and writes
        /// sPropertyValue.
        /// </summary>
        public IPropertyValue<string> Freshservice_TicketUrl { get; set; }
        public IPropertyValue<string> Zendesk_TicketUrl { get; set; }
        public IPropertyValue<int> Freshservice_DataQueryId { get; set; }
        public IPropertyValue<int> Zendesk_DataQueryId { get; set; }
        public IPropertyValue<string>  AM_ObjectUrlDefinitions  { get; set; }
        public IPropertyValue<int> ServiceDesk_EventReadTimeDelaySeconds { get; protected set; }        
        public IPropertyValue<int> ServiceDesk_PeriodicActionIntervalMinutes { get; protected set; }        
        public IPropertyValue<int> ServiceDesk_SendSlaAlertIntervalMinutes { get; protected set; }        
        public IPropertyValue<int> ServiceDesk_SolverCount { get; protected set; }        
        public IPropertyValue<int> ServiceDesk_SubmissionMethod { get; protected set; }        
        public IPropertyValue<int> ServiceDesk_UserCount { get; protected set; }        
        /// <summary>
        /// Reads 0 when no document ID is stored, and a stored 0 looks the same to callers.
        /// </summary>
        public IPropertyValue<int> WebApp_HomePage_BackgroundImageDocumentId { get; protected set; }        
        public IPropertyValue<int> WebApp_CompanyLogo_BackgroundImageDocumentId { get; protected set; }
        public IPropertyValue<int> WebApp_DefaultThemeId { get; protected set; }        
        public IPropertyValue<int> Mimerex_DbMaintenance_TimeoutLimit { get; protected set; }
        public IPropertyValue<int> AM_BulkMoveNodesCnt { get; protected set; }
        // Strings
        public IPropertyValue<string> MimerexStandardSenderAddress { get; protected set; }        
        public IPropertyValue<string> AnalysisDatabase { get; protected set; }        
        public IPropertyValue<string> AnalysisServer { get; protected set; }        
        /// <summary>
        /// This is the only member typed as ICachedPropertyValue, so only here do callers get
        /// TryGetValue and TryGetValueOrDefault, which look at the cache without querying.
        /// </summary>
        public ICachedPropertyValue<string> ApplicationInsightsInstrumentationKey { get; protected set; }           
        public IPropertyValue<string> AssetManagement_WebServiceAgentAuthCode { get; protected set; }        
        public IPropertyValue<string> AssetManagement_PrintTemplateHtml { get; protected set; }
        public IPropertyValue<string> AssetManagement_TransferProtocol_PageSettings { get; set; }
        public IPropertyValue<string> Authentication_DefaultDomain { get; protected set; }        
        public IPropertyValue<string> Authentication_LdapServer { get; protected set; }        
        public IPropertyValue<string> AutoSubmittedEmails_Subjects { get; set; }        
        public IPropertyValue<string> AzureApplicationId { get; protected set; }        
        public IPropertyValue<string> CAPTCHAPrivateKey { get; set; }        
        public IPropertyValue<string> CAPTCHAPublicKey { get; set; }        
        public IPropertyValue<string> ContextHelpUrl { get; protected set; }        
        public IPropertyValue<string> DefaultTimeZone { get; protected set; }        
        /// <summary>
        /// Typed int despite the Strings heading. The constructor gives it a cached wrapper over
        /// iPropertyValue.
        /// </summary>
        public IPropertyValue<int> DefaultLanguageId { get; protected set; }        
        public IPropertyValue<bool> DisableWelcomePage { get; protected set; }        
        public IPropertyValue<string> Documents_Path { get; protected set; }                
        public IPropertyValue<string> GlobalAttachmentBlacklist { get; set; }        
        public IPropertyValue<string> GlobalAttachmentWhitelist { get; set; }        
        public IPropertyValue<string> HTMLHeader { get; protected set; }        
        public IPropertyValue<string> Inventory_SenderAddress { get; protected set; }        
        public IPropertyValue<string> MailerDaemons { get; set; }        
        public IPropertyValue<string> ServiceDesk_HtmlStyle { get; protected set; }        
        public IPropertyValue<string> AM_Query_PreferredProperties { get; set; }        
        public IPropertyValue<string> AM_MyDocumentsWorkflowText { get; protected set; }        
        public IPropertyValue<string> SlaAlert_FromEmail { get; protected set; }        
        public IPropertyValue<string> WebApp_GA_TrackingCode { get; protected set; }        
        public IPropertyValue<string> WebApp_GA_TrackingID { get; protected set; }        
        public IPropertyValue<string> WebApp_MainMenu_CustomHead { get; protected set; }        
        public IPropertyValue<string> WebApp_MainMenu_CustomTail { get; protected set; }                
        public IPropertyValue<string> WebApp_UserMenu_Custom { get; protected set; }        
        public IPropertyValue<string> WebAppUrl { get; protected set; }           
        /// <summary>
        /// Cached for only 5 minutes, so a hash written by another process replaces the old one
        /// here within five minutes.
        /// </summary>
        public IPropertyValue<string> Scim_SecretTokenHash { get; protected set; }
        public IPropertyValue<string> CustomAppsWebServiceUrl { get; protected set; }
        public IPropertyValue<int> CustomApps_LastUpdatedVersion { get; protected set; }
        public IPropertyValue<string> RestApiUrl { get; protected set; }
        public IPropertyValue<bool> OptimizeGrids { get; protected set; }
        public IPropertyValue<int> AllowRegistration { get; set; }
        public IPropertyValue<string> AddinWebUrl { get; set; }
        public IPropertyValue<string> TeamsAppId { get; set; }
        public IPropertyValue<int> ServiceDesk_Requests_AutoUpdateIntervalSeconds { get; set; }
        public IPropertyValue<string> TeamsAddinStoreUrl { get; set; }                        
        /// <summary>
        /// A getter-only auto-property like this one can be assigned only in the constructor, so
        /// its wrapper cannot be replaced later. The stored value can still change through Value.
        /// </summary>
        public IPropertyValue<string> SwLib_Url { get; }
        public IPropertyValue<bool> Db_Sample { get; }
        public IPropertyValue<string> SwLib_WebService_Url { get; }
        public IPropertyValue<DateTime> SwLib_Autosend_NextTime { get; }
        public IPropertyValue<string> SDAttendanceBreakReason { get; set; }
        public IPropertyValue<DateTime> EndpointsAutodiscovery_NextAttempt { get; set; }
        public IPropertyValue<string> EndpointsAutodiscovery_DnsName { get; set; }
        public IPropertyValue<int> MailSendMaxAttempts { get; set; }
        public IPropertyValue<int> MailSendRetryIntervalMinutes { get; set; }
        public IPropertyValue<string> ImportCSVColumnSeparator { get; }
        public IPropertyValue<bool> AzureComputerVision_Enabled { get; }
        public IPropertyValue<string> AzureComputerVision_EndpointUrl { get; }
        public IPropertyValue<string> AzureComputerVision_Key { get; }
        /// <summary>
        /// Nullable and cached, so a cached null means no row or a NULL column was found, and that
        /// null is kept until the entry expires.
        /// </summary>
        public IPropertyValue<DateTime?> OcrProcessingFromDate { get; }
        public IPropertyValue<bool> AzureOpenAI_Enabled { get; }
        public IPropertyValue<string> AzureOpenAI_Url { get; }
        public IPropertyValue<string> AzureOpenAI_Key { get; }
        public IPropertyValue<string> TelemetryUrl { get; set; }
        public IPropertyValue<bool> DisableTelemetry { get; }
        public IPropertyValue<bool> SharepointLinksEnabled { get; set; }
        public IPropertyValue<bool> Scim_UseOldGroupIdentifiers { get; set; }
        public IPropertyValue<bool> AzureImportProfilePhotos { get; set; }
        public IPropertyValue<bool> WebApp_MainMenuHide_KnowledgeBase { get; set; }
        public IPropertyValue<bool> WebApp_MainMenuHide_News { get; set; }
        public IPropertyValue<bool> WebApp_UserMenuHide_MyAsset { get; set; }
        public IPropertyValue<bool> WebApp_UserMenuHide_TeamManagement { get; set; }
        public IPropertyValue<bool> WebApp_UserMenuHide_Settings { get; set; }
        public IPropertyValue<int> Log_TenantDiagnosticsLog_RetentionDays { get; set; }
        public IPropertyValue<int> Log_TenantDiagnosticsLog_RetentionSizeMB { get; set; }
        public IPropertyValue<int> Log_TenantSecurityChangeLog_RetentionDays { get; set; }
        public IPropertyValue<int> Log_TenantSigninLog_RetentionDays { get; set; }
        public IPropertyValue<string> Vectors_General_AtHours { get; set; }
        public IPropertyValue<string> ServiceDeskAIAssistant_Settings { get; set; }
        public IPropertyValue<int> Vectors_General_MaxCountPerPeriod { get; set; }
        public IPropertyValue<int> ServiceDeskAIAssistant_CompareTicketCountInService { get; set; }
        public IPropertyValue<int> ServiceDeskAIAssistant_CompareTicketCountOutsideService { get; set; }
        /// <summary>
        /// One-minute cache, the shortest lifetime used in this class, so outside edits appear here
        /// within a minute.
        /// </summary>
        public IPropertyValue<string> AdditionalEditableProperties { get; protected set; }
        public IPropertyValue<int> StoreEveryNthRecord { get; set; }
        public IPropertyValue<string> ImportM365Licenses_AtHours { get; set; }
        public IPropertyValue<string> ImportM365Licenses_ProductsUrl { get; set; }
        public IPropertyValue<string> ImportM365Licenses_ClientId { get; set; }
        public IPropertyValue<string> ImportM365Licenses_ClientSecret { get; set; }
        public IPropertyValue<string> ImportM365Licenses_TenantId { get; set; }
        public IPropertyValue<int> GridFilterRecursionLimit { get; set; }
        public IPropertyValue<bool> AMAgent_AutoUpdate { get; set; }
        public IPropertyValue<string> DevOpsIntegrationToken0 { get; set; }
        public IPropertyValue<string> WebApp_AllowedCustomPageDomains { get; set; }
        public IPropertyValue<string> JiraIntegrationToken0 { get; set; }
        public IPropertyValue<bool> AutomaticContentTranslation_Enabled { get; set; }
        public IPropertyValue<string> AutomaticContentTranslation_Key { get; set; }
        public IPropertyValue<string> AutomaticContentTranslation_Location { get; set; }
        public IPropertyValue<int> AutomaticContentTranslation_MaxCharsPerDay { get; set; }
        public IPropertyValue<string> IntuneProvisioningScope { get; set; }
        public IPropertyValue<bool> Attachments_FilePicker_Enabled { get; set; }
        public IPropertyValue<bool> KnowledgeBase_Sharepoint_Enabled { get; set; }
        public IPropertyValue<string> KnowledgeBase_Sharepoint_Path { get; set; }
        public IPropertyValue<string> AM_NewImportedDeviceObjectType { get; set; }
        public IPropertyValue<string> DocumentIntelligence_Key { get; set; }
        public IPropertyValue<string> DocumentIntelligence_EndpointUrl { get; set; }
        public IPropertyValue<bool> DocumentIntelligence_Enabled { get; set; }
        public IPropertyValue<int> DocumentIntelligence_MaxQueriesPerDay { get; set; }
        public IPropertyValue<string> ConversationalLanguageUnderstanding_Key { get; }
        public IPropertyValue<string> ConversationalLanguageUnderstanding_EndpointUrl { get; }
        public IPropertyValue<bool> ConversationalLanguageUnderstanding_Enabled { get; }
        public IPropertyValue<int> ConversationalLanguageUnderstanding_MaxQueriesPerDay { get; }
        public IPropertyValue<int> AzureComputerVision_MaxQueriesPerDay { get; set; }
        public IPropertyValue<int> AzureOpenAI_MaxTokensPerDay { get; set; }
        public IPropertyValue<int> AzureOpenAI_Chat_MaxTokensPerDay { get; set; }
        public IPropertyValue<int> AzureOpenAI_Embeddings_MaxTokensPerDay { get; set; }
        public IPropertyValue<string> ConversationalLanguageUnderstanding_Statistics { get; set; }
        public IPropertyValue<string> PurchaseOrder_Currency_ExchangeRate_ApiKey { get; set; }
        public IPropertyValue<DateTime?> DbRepair_LastRequestCreated { get; protected set; }
        public IPropertyValue<DateTime?> DbRepair_LastRequestFinished { get; protected set; }
        public IPropertyValue<string> DbRepair_LastErrorMessage { get; protected set; }
        public IPropertyValue<string> JamfClientSecret { get; set; }
        public IPropertyValue<string> JamfClientId { get; set; }
        public IPropertyValue<string> JamfUrl { get; set; }
        public IPropertyValue<string> LansweeperUrl { get; set; }
        public IPropertyValue<string> LansweeperToken { get; set; }
        public IPropertyValue<string> CiscoMerakiToken { get; set; }
        public IPropertyValue<string> CiscoMerakiWebhookSharedSecret { get; set; }
        public IPropertyValue<string> ZabbixUrl { get; set; }
        public IPropertyValue<string> ZabbixToken { get; set; }
        public IPropertyValue<string> PRTGUrl { get; set; }
        public IPropertyValue<string> PRTGToken { get; set; }
        public IPropertyValue<string> PRTGSharedSecret { get; set; }
        public IPropertyValue<int> WebApp_Grid_Timeout { get; }
        public IPropertyValue<bool> WebApp_OnUserFirstLogin_RequireSetup { get; set; }
        public IPropertyValue<bool> Microsoft_ToDo_Enabled { get; set; }
        /// <summary>
        /// int? shares iPropertyValue with the int members. Setting it to null sends every value
        /// column as null, and a later read gives the null default.
        /// </summary>
        public IPropertyValue<int?> AzureComputerVision_FromDocumentId { get; set; }
        public IPropertyValue<string> VendorsDellWarrantyApiClientId { get; set; }
        public IPropertyValue<string> VendorsDellWarrantyApiClientSecret { get; set; }
        public IPropertyValue<string> KnowledgeBaseAIAssistant_NotificationSchedule { get; set; }
        public IPropertyValue<string> Microsoft_Clarity_ProjectId { get; set; }
        public IPropertyValue<bool> IntuneSoftware_EnableNonWindowsDevices { get; set; }
        public IPropertyValue<bool> IntuneSoftware_UseOnlyV1GraphApi { get; set; }
        public IPropertyValue<string> AutomaticReportSecurityIncidents_NUKIB_Email { get; set; }
        public IPropertyValue<string> AutomaticReportSecurityIncidents_NUKIB_EmailTemplate { get; set; }
        public IPropertyValue<int> Tickets_UnreadCount_MaxViews { get; protected set; }
        public IPropertyValue<int> Tickets_UnreadCount_Timeout { get; }
        public IPropertyValue<int> Tickets_UnreadCount_TotalTimeout { get; }
        public IPropertyValue<string> NewObject_Invoice_UseForObjectWithProperty { get; set; }
        public IPropertyValue<int> AM_SwScanEvaluatorThreadCount { get; set; }
        public IPropertyValue<DateTime> ObjectRules_LastSortTime { get; set; }
        public IPropertyValue<bool> InitialSetup_Show { get; set; }
        public IPropertyValue<string> InitialSetup_Status { get; set; }
        public IPropertyValue<bool> WebApp_TicketsGrid_Optimize { get; }
        public IPropertyValue<bool> WebApp_TicketsGrid_RightsTempTable { get; }
        public IPropertyValue<int> AM_AssetCheck_NotificationDelayMinutes { get; set; }
        public IPropertyValue<bool> AM_RiskManagement_Calculation_Enabled { get; set; }
        public IPropertyValue<string> Microsoft_GraphApi_Url { get; set; }
        public IPropertyValue<int> Microsoft_GraphApi_Port { get; set; }
        public IPropertyValue<bool> Mimerex_Internal { get; set; }
        public IPropertyValue<bool> Mimerex_RemoveExternalImages { get; set; }
        public IPropertyValue<bool> Assistant_AutomaticSearchResponse_Enabled { get; set; }
        public IPropertyValue<bool> SemanticSearch_Enabled { get; set; }
        public IPropertyValue<int> Vectors_Tickets_MaxCount { get; set; }
        public IPropertyValue<int> Vectors_Tickets_MaxMonths { get; set; }
        public IPropertyValue<bool> CustomApps_ProcessAllApplications { get; set; }
        public IPropertyValue<string> AutomaticMonitorCreation_SerialNumberDenylist { get; set; }
        public IPropertyValue<bool> Approval_CustomStep_Enabled { get; set; }
        public IPropertyValue<bool> Mentions_Disable { get; set; }
        public IPropertyValue<string> RestApi_CustomDocTitle { get; set; }
        public IPropertyValue<string> SplashtopToken { get; set; }
        public IPropertyValue<string> TeamViewerToken { get; set; }
        public IPropertyValue<DateTime?> Holidays_LastUpdate { get; set; }
        public IPropertyValue<bool> CustomerFeedback_Disable { get; set; }
        public IPropertyValue<bool> Software_Licenses_AnonymizeExternalObjectAssignments { get; set; }
        public IPropertyValue<string> AM_OrganizationalStructure_SourceFolderId { get; set; }
        public IPropertyValue<string> AM_OrganizationalStructure_Definition { get; set; }
        /// <summary>
        /// Getter-only like the other members declared with only get; it can be assigned only in
        /// the constructor.
        /// </summary>
        public IPropertyValue<bool> Grid_TotalRowCount_LoadAsync { get; }
        public IPropertyValue<bool> ShowCustomWorkflow { get; set; }
        #endregion

        /// <summary>
        /// Reads any property by its raw name, with no default, localization, validation or cache.
        /// The caller picks the column that matches the expected type.
        /// </summary>
        public CustomPropertyResult GetCustomPropertyValue(string propertyName)
        {
            // The scope lives until the method returns, so the query and its transaction stay
            // inside one scope.
            using var scope = dbContext.GetScope();
            // The constant 1 AS [Exists] marks any row that is found as existing. Without a
            // matching row, Dapper returns null, which is turned into Exists = false below.
            string sqlQuery = @"select TOP 1 sPropertyValue, bPropertyValue, iPropertyValue, dPropertyValue, 1 as [Exists] from tProperty where sProperty=@propertyName";

            // Matches the exact name only, so unlike PropertyValue.Value there is no fallback from
            // a localized name to the base name. Pass the full suffixed name, such as "Name.1033",
            // to read a localized row. Dapper fills the result by column name.
            var result = scope.Connection.QueryFirstOrDefault<CustomPropertyResult>(
                sqlQuery,
                new { propertyName },
                scope.Transaction
                );
            // A non-null result always has Exists set from the constant column, so callers can
            // test Exists alone.
            if(result != null)
            {
                return result;
            }
            else
            {
                // The other fields of this fallback object are left as CustomPropertyResult
                // initializes them, so callers must check Exists before reading any value column.
                return new CustomPropertyResult { Exists = false} ;
            }            
        }

        /// <summary>
        /// T must be exactly string, bool, int or DateTime. For any other T, including int? or
        /// DateTime?, every value column is passed as null. Cached entries for this name are not
        /// updated, so CachedPropertyValue readers keep their old value until the entry expires.
        /// </summary>
        public void InsertOrUpdateCustomProperty<T>(string propertyName, T value)
        {
            // Opens its own scope for the single stored-procedure call and disposes it on return.
            using var scope = dbContext.GetScope();

            // This uses the same stored procedure as the PropertyValue setter. The exact-type
            // tests mean InsertOrUpdateCustomProperty<int?>(name, 5) sends all four value columns
            // as null, whereas a PropertyValue<int?> set to 5 sends iPropertyValue = 5.
            scope.Connection.Execute(
                "spUpdateInsertProperty",
                new
                {
                    sProperty = propertyName,
                    sPropertyValue = typeof(T) == typeof(string) ? value as string : default,
                    bPropertyValue = typeof(T) == typeof(bool) ? value as bool? : default,
                    iPropertyValue = typeof(T) == typeof(int) ? value as int? : default,
                    dPropertyValue = typeof(T) == typeof(DateTime) ? value as DateTime? : default,
                },
                scope.Transaction,
                commandType: System.Data.CommandType.StoredProcedure);
        }

        /// <summary>
        /// The last argument of each CachedPropertyValue is the cache lifetime in minutes; for
        /// example, 1440 is one day and 5 makes a change visible within five minutes. Every
        /// PropertyValue reads the database on each access.
        /// </summary>
        public PropertyRepository(IDbContext dbContext, ICurrentPersonService currentPersonService, IExternalConfiguration externalConfiguration) : base(dbContext)
        {
            // Building the repository runs no query, because each wrapper constructor only stores
            // its arguments; tProperty is first read when a member's Value is used. The indexer
            // calls on externalConfiguration further down are the only calls made to another
            // service here.
            MimerexStandardSenderAddress = new CachedPropertyValue<string>(dbContext, "Mimerex.StandardSenderAddress", string.Empty, 30);
            // Returns 47 when no row exists or its iPropertyValue is NULL.
            AMDefaultComputerClass = new CachedPropertyValue<int>(dbContext, "AM.DefaultComputerClass", 47, 30);
            AnalysisDatabase = new CachedPropertyValue<string>(dbContext, "Analysis.Database", string.Empty, 30);
            AnalysisEnabled = new CachedPropertyValue<bool>(dbContext, "Analysis.Enabled", false, 30);
            AnalysisServer = new CachedPropertyValue<string>(dbContext, "Analysis.Server", string.Empty, 30);
            ApplicationInsightsInstrumentationKey = new CachedPropertyValue<string>(dbContext, "ApplicationInsights.InstrumentationKey", string.Empty, 30);
            AssetManagement_Agent_CreateNewComputers = new CachedPropertyValue<bool>(dbContext, "AssetManagement.Agent.CreateNewComputers", false, 30);
            // Reads 3 when unset. ServiceDesk_DiaryArchiveMonths uses the same default, and
            // ServiceDesk_RequestArchiveMonths uses 6.
            AssetManagement_DiaryArchiveMonths = new CachedPropertyValue<int>(dbContext, "AssetManagement.DiaryArchiveMonths", 3, 30);
            Freshservice_TicketUrl = new CachedPropertyValue<string>(dbContext, "Freshservice.TicketUrl", string.Empty, 30);
            Zendesk_TicketUrl = new CachedPropertyValue<string>(dbContext, "Zendesk.TicketUrl", string.Empty, 30);
            // 0 is returned for an unset ID, so a stored 0 and a missing row look the same to
            // callers. The same holds for Zendesk_DataQueryId.
            Freshservice_DataQueryId = new CachedPropertyValue<int>(dbContext, "Freshservice.DataQueryId", 0, 30);
            Zendesk_DataQueryId = new CachedPropertyValue<int>(dbContext, "Zendesk.DataQueryId", 0, 30);
            AM_ObjectUrlDefinitions = new CachedPropertyValue<string>(dbContext, "AM.ObjectUrlDefinitions", string.Empty, 30);
            AssetManagement_WebServiceAgentAuthCode = new CachedPropertyValue<string>(dbContext, "AssetManagement.WebServiceAgentAuthCode", string.Empty, 30);
            // The default is a fixed template returned unchanged. This class does not fill in its
            // bracketed placeholders.
            AssetManagement_PrintTemplateHtml = new CachedPropertyValue<string>(dbContext, "AssetManagement.PrintTemplateHtml", "<html><head><meta http-equiv='Content-Type' content='text/html; charset=utf-16'><title>[$PrintTemplateName$]</title><style>[$CSS$]</style></head><body><div name='header'><img src='[$logo.png$]'></div>[$XSL$]</body></html>", 30);
            // The default is one semicolon-delimited string that this class returns whole and does
            // not parse.
            AssetManagement_TransferProtocol_PageSettings = new CachedPropertyValue<string>(dbContext, "AssetManagement.TransferProtocol.PageSettings", "PageOrientation=Portrait;Margins=10,10,15,15;PageNumbering=0;", 30);
            Authentication_DefaultDomain = new CachedPropertyValue<string>(dbContext, "Authentication.DefaultDomain", string.Empty, 30);
            // The default is only the scheme prefix with no host, so callers get a usable server
            // address only once a row is stored.
            Authentication_LdapServer = new CachedPropertyValue<string>(dbContext, "Authentication.LdapServer", "LDAP://", 30);
            // Both this limit and TotalSizeLimitKb read 0 when no row exists.
            AutoLogoutMinutes = new CachedPropertyValue<int>(dbContext, "WebApp.AutoLogoutMinutes", 0, 30);
            TotalSizeLimitKb = new CachedPropertyValue<int>(dbContext, "Attachments.TotalSizeLimitKb", 0, 30);
            // Defaults to true, so detection stays on unless a row stores false.
            AutoSubmittedEmails_Detect = new CachedPropertyValue<bool>(dbContext, "AutoSubmittedEmails.Detect", true, 30);
            AutoSubmittedEmails_Subjects = new CachedPropertyValue<string>(dbContext, "AutoSubmittedEmails.Subjects", string.Empty, 30);
            AzureApplicationId = new CachedPropertyValue<string>(dbContext, "AzureApplicationId", string.Empty, 30);
            CAPTCHAPrivateKey = new CachedPropertyValue<string>(dbContext, "WebApp.CAPTCHAPrivateKey", string.Empty, 30);
            CAPTCHAPublicKey = new CachedPropertyValue<string>(dbContext, "WebApp.CAPTCHAPublicKey", string.Empty, 30);
            // The stored name has a suffix the member name lacks. Lookups match only the string
            // given here, so renaming the member does not move the row.
            ContextHelpUrl = new CachedPropertyValue<string>(dbContext, "ContextHelpUrl_7_0", "https://doc.mimerex.com", 30);
            Create_Doc = new CachedPropertyValue<bool>(dbContext, "Create.Doc", true, 30);
            // If a stored ID is not a time zone known to this system, reads fall back to "UTC"
            // instead of returning an ID that later lookups cannot resolve.
            DefaultTimeZone = new CachedPropertyValue<string>(dbContext, "DefaultTimeZone", "UTC", 30, valueValidator: (timezone) => TimeZoneInfo.TryFindSystemTimeZoneById(timezone, out _));
            // Read as an int from iPropertyValue. No validator is attached, so any stored integer
            // is returned as it is.
            DefaultLanguageId = new CachedPropertyValue<int>(dbContext, "DefaultLanguageId", 1033, 30);
            DisableWelcomePage = new CachedPropertyValue<bool>(dbContext, "WebApp.DisableWelcomePage", false, 30);
            Documents_Path = new CachedPropertyValue<string>(dbContext, "Documents.Path", string.Empty, 30);
            Documents_SaveToDb = new CachedPropertyValue<bool>(dbContext, "Documents.SaveToDb", true, 30);
            GlobalAttachmentBlacklist = new CachedPropertyValue<string>(dbContext, "WebApp.AttachmentBlacklist", string.Empty, 30);
            // The whitelist is cached for 120 minutes while the blacklist above uses 30. After an
            // outside edit, the whitelist can stay stale in this process up to four times as long.
            GlobalAttachmentWhitelist = new CachedPropertyValue<string>(dbContext, "WebApp.AttachmentWhitelist", string.Empty, 120);
            HTMLHeader = new CachedPropertyValue<string>(dbContext, "HTMLHeader", string.Empty, 30);
            InsiderPreview = new CachedPropertyValue<bool>(dbContext, "InsiderPreview", false, 30);
            Inventory_SenderAddress = new CachedPropertyValue<string>(dbContext, "Inventory.SenderAddress", string.Empty, 30);
            // DateTime.MinValue sorts before every other DateTime, so an unset value compares as
            // older than any stored time.
            LicenceExpirationLastSend = new CachedPropertyValue<DateTime>(dbContext, "LicenceExpirationLastSend", DateTime.MinValue, 30);
            LoginProtectionOff = new CachedPropertyValue<bool>(dbContext, "WebApp.LoginProtectionOff", false, 30);
            // The default is returned as one semicolon-separated string; this class does not split
            // it.
            MailerDaemons = new CachedPropertyValue<string>(dbContext, "MailerDaemons", "MAILER-DAEMON@MAILER-DAEMON;postmaster;MicrosoftExchange329e71ec88ae4615bbc36ab6ce41109e", 30);
            // Reads 10 when unset, with the value held in a 30-minute cache.
            MailSendIntervalSeconds = new CachedPropertyValue<int>(dbContext, "MailSendIntervalSeconds", 10, 30);
            NonClasProdStateWarn = new CachedPropertyValue<bool>(dbContext, "NonClasProdStateWarn", true, 30);
            PassRequestOnReceivedMail = new CachedPropertyValue<bool>(dbContext, "PassRequestOnReceivedMail", false, 30);
            // The password settings from here to PasswordMinimumLength use 30-minute caches. A
            // policy change made elsewhere can take up to 30 minutes to apply in this process.
            PasswordComplexity = new CachedPropertyValue<bool>(dbContext, "PasswordComplexity", false, 30);
            // 0 is the default for all four password counts below, so an unset policy reads as
            // zeros.
            PasswordHistoryCount = new CachedPropertyValue<int>(dbContext, "PasswordHistoryCount", 0, 30);
            PasswordMaximumAgeDays = new CachedPropertyValue<int>(dbContext, "PasswordMaximumAgeDays", 0, 30);
            PasswordMinimumAgeDays = new CachedPropertyValue<int>(dbContext, "PasswordMinimumAgeDays", 0, 30);
            PasswordMinimumLength = new CachedPropertyValue<int>(dbContext, "PasswordMinimumLength", 0, 30);
            // The RegisterCustomer flag and timestamps use uncached PropertyValue wrappers, so a
            // value written by one server is read back by another on its next access.
            RegisterCustomer = new PropertyValue<bool>(dbContext, "RegisterCustomer", false);
            RegisterCustomer_LastTime = new PropertyValue<DateTime>(dbContext, "RegisterCustomer.LastTime", DateTime.MinValue);
            RegisterCustomer_LastFailedAttempt = new PropertyValue<DateTime?>(dbContext, "RegisterCustomer.LastFailedAttemptTime", null);
            // Cached for 1440 minutes, so a change made elsewhere can take up to a day to be seen
            // by this process.
            RegisterCustomer_RetryIntervalHours = new CachedPropertyValue<int>(dbContext, "RegisterCustomer.RetryIntervalHours", 24, 1440);
            // A nullable timestamp cached for 60 minutes; when unset it reads as null.
            LicenseChange_Sent = new CachedPropertyValue<DateTime?>(dbContext, "LicenseChange.Sent", null, 60);
            
            ServiceDesk_DiaryArchiveMonths = new CachedPropertyValue<int>(dbContext, "ServiceDesk.DiaryArchiveMonths", 3, 30);
            // Six months when unset, twice the three-month default of the diary setting just
            // above.
            ServiceDesk_RequestArchiveMonths = new CachedPropertyValue<int>(dbContext, "ServiceDesk.RequestArchiveMonths", 6, 30);
            ServiceDesk_EventReadTimeDelaySeconds = new CachedPropertyValue<int>(dbContext, "ServiceDesk.EventReadTimeDelaySeconds", 5, 30);
            ServiceDesk_ForwardMessagesToRequester = new CachedPropertyValue<bool>(dbContext, "ServiceDesk.ForwardMessagesToRequester", false, 30);
            // The default is a CSS declaration string returned as it is; it is not parsed here.
            ServiceDesk_HtmlStyle = new CachedPropertyValue<string>(dbContext, "ServiceDesk.DefaultHtmlFontStyle", "font-size: 11pt; font-family: Aptos,Calibri,Tahoma,Verdana; color: #000000", 30);
            // The default is a comma-separated list of numbers returned as one string.
            AM_Query_PreferredProperties = new CachedPropertyValue<string>(dbContext, "AM.Query.PreferredProperties", "4,12,13,17,41,50,97,107,156", 30);
            // Reads 60 when unset. The wrapper's own cache lasts 30 minutes, so a changed interval
            // may take that long to be seen.
            ServiceDesk_PeriodicActionIntervalMinutes = new CachedPropertyValue<int>(dbContext, "ServiceDesk.PeriodicActionIntervalMinutes", 60, 30);
            AM_MyDocumentsWorkflowText = new CachedPropertyValue<string>(dbContext, "AM.MyDocumentsWorkflowText", string.Empty, 30);
            ServiceDesk_SendSlaAlertIntervalMinutes = new CachedPropertyValue<int>(dbContext, "ServiceDesk.SendSlaAlertIntervalMinutes", 15, 30);
            // Uncached count: every read is one query, so frequent readers pay a database round
            // trip each time.
            ServiceDesk_SolverCount = new PropertyValue<int>(dbContext, "ServiceDesk.SolverCount", 0);
            // Reads -1 when no row exists, which is distinct from 0 and from any positive stored
            // value.
            ServiceDesk_SubmissionMethod = new CachedPropertyValue<int>(dbContext, "ServiceDesk.SubmissionMethod", -1, 30);
            ServiceDesk_UserCount = new PropertyValue<int>(dbContext, "ServiceDesk.UserCount", 0);
            // The wrappers from here to ServiceDesk_UserCount_LastUpdate are uncached, so each
            // read reflects the table at that moment.
            ServiceDesk_MoveToService_RequireMandatoryFields = new PropertyValue<bool>(dbContext, "ServiceDesk.MoveToService.RequireMandatoryFields", false);
            WebApp_TicketsGrid_OptimizeSettings = new PropertyValue<string>(dbContext, "WebApp.TicketsGrid.OptimizeSettings", string.Empty);
            ServiceDesk_UserCount_ForceUpdate = new PropertyValue<bool>(dbContext, "ServiceDesk.UserCount.ForceUpdate", false);
            // DateTime.MinValue when unset, earlier than any stored update time.
            ServiceDesk_UserCount_LastUpdate = new PropertyValue<DateTime>(dbContext, "ServiceDesk.UserCount.LastUpdate", DateTime.MinValue);
            Settings_Check_SendWarning = new CachedPropertyValue<bool>(dbContext, "Settings.Check.SendWarning", true, 30);
            // The member name and the stored name differ. Reads and writes use
            // "AssetManagement.NewComputer.SiteNameWithDomain", so that string is what must match
            // the table.
            AM_ShowDomainInComputerName = new CachedPropertyValue<bool>(dbContext, "AssetManagement.NewComputer.SiteNameWithDomain", false, 30);
            SlaAlert_FromEmail = new CachedPropertyValue<string>(dbContext, "SlaAlert.FromEmail", string.Empty, 30);
            Transfer_Generate_New_Doc = new CachedPropertyValue<bool>(dbContext, "Transfer.Generate.New.Doc", true, 30);
            UseGetHostEntry = new CachedPropertyValue<bool>(dbContext, "WebApp.UseGetHostEntry", false, 30);
            // Cached for 480 minutes, eight hours, as are the two tracking members after it.
            WaSessionBoundToIp = new CachedPropertyValue<bool>(dbContext, "WA.SessionBoundToClientAddress", false, 480);
            WebApp_GA_TrackingCode = new CachedPropertyValue<string>(dbContext, "WebApp.GA.TrackingCode", string.Empty, 480);
            WebApp_GA_TrackingID = new CachedPropertyValue<string>(dbContext, "WebApp.GA.TrackingID", string.Empty, 480);
            WebApp_HomePage_BackgroundImageDocumentId = new CachedPropertyValue<int>(dbContext, "WebApp.HomePage.BackgroundImageDocumentId", 0, 30);
            WebApp_CompanyLogo_BackgroundImageDocumentId = new CachedPropertyValue<int>(dbContext, "WebApp.CompanyLogo.BackgroundImageDocumentId", 0, 30);
            // Reads theme 1 when no row exists.
            WebApp_DefaultThemeId = new CachedPropertyValue<int>(dbContext, "WebApp.DefaultThemeId", 1, 30); 
            
            // Localized: each language is stored under this name plus "." and the locale ID, and
            // falls back to the base row when no row exists for that language.
            WebApp_MainMenu_CustomHead = new CachedPropertyValue<string>(dbContext, "WebApp.MainMenu.CustomHead", string.Empty, 30, useLocalization: true, currentPersonService: currentPersonService);
            // Localized in the same way as the head text above, so each locale keeps its own row
            // and its own cache entry.
            WebApp_MainMenu_CustomTail = new CachedPropertyValue<string>(dbContext, "WebApp.MainMenu.CustomTail", string.Empty, 30, useLocalization: true, currentPersonService: currentPersonService);
            // Cached for 240 minutes, four hours.
            WebApp_ShowWarningForAdmins = new CachedPropertyValue<bool>(dbContext, "WebApp.ShowWarningForAdmins", false, 240);
            // A 5-minute cache, so toggling this elsewhere takes effect here within five minutes.
            SaaS_HideSettings = new CachedPropertyValue<bool>(dbContext, "SaaS.HideSettings", false, 5);
            // Localized, so writing it through this wrapper updates only the current caller's
            // locale row and leaves the base row unchanged.
            WebApp_UserMenu_Custom = new CachedPropertyValue<string>(dbContext, "WebApp.UserMenu.Custom", string.Empty, 30, useLocalization: true, currentPersonService: currentPersonService);
            WebAppUrl = new CachedPropertyValue<string>(dbContext, "WebAppURL", string.Empty, 30);
            DbOptimization_LastRequestCreated = new PropertyValue<DateTime?>(dbContext, "DbOptimization.LastRequestCreated", null);
            DbOptimization_LastRequestFinished = new PropertyValue<DateTime?>(dbContext, "DbOptimization.LastRequestFinished", null);
            DbOptimization_LastErrorMessage = new PropertyValue<string>(dbContext, "DbOptimization.LastErrorMessage", string.Empty);
            // Uncached, with 3600 returned when no row exists.
            Mimerex_DbMaintenance_TimeoutLimit = new PropertyValue<int>(dbContext, "Mimerex.DbMaintenance.TimeoutLimit", 3600);
            // Defaults to true, so the flag is on unless a row stores false.
            WebApp_Settings_InstallApplications_ShowAmAgentLink = new CachedPropertyValue<bool>(dbContext, "WebApp.Settings.InstallApplications.ShowAmAgentLink", true, 30);
            // This flag and the one after it use 5-minute caches.
            WebApp_TableItemsCount_Disable = new CachedPropertyValue<bool>(dbContext, "WebApp.TableItemsCount.Disable", false, 5);
            WebApp_ShowUsersPresence = new CachedPropertyValue<bool>(dbContext, "WebApp.ShowUsersPresence", false, 5);
            // Writing a new hash through this wrapper refreshes the cache entry at once. Another
            // process's cache keeps the old hash for up to 5 minutes.
            Scim_SecretTokenHash = new CachedPropertyValue<string>(dbContext, "Scim.SecretTokenHash", string.Empty, 5);
            AM_Scim_ImportUsers = new CachedPropertyValue<bool>(dbContext, "AM.Scim.ImportUsers", true, 30);
            CustomAppsWebServiceUrl = new CachedPropertyValue<string>(dbContext, "CustomAppsWebService.Url", string.Empty, 30);
            // A 50-minute cache, a lifetime no other member here uses.
            CustomApps_LastUpdatedVersion = new CachedPropertyValue<int>(dbContext, "CustomApps.LastUpdatedVersion", 0, 50);
            RestApiUrl = new CachedPropertyValue<string>(dbContext, "RestApi.Url", string.Empty, 30);
            // An uncached nullable timestamp, null until a generation time is stored.
            Scim_SecretTokenHash_LastGenerated = new PropertyValue<DateTime?>(dbContext, "Scim.SecretTokenHash.LastGenerated", null);
            // Reads 50 when unset, with a 5-minute cache.
            AM_BulkMoveNodesCnt = new CachedPropertyValue<int>(dbContext, "AM.BulkMoveNodesCnt", 50, 5);
            WebApp_AllowThemeChange = new CachedPropertyValue<bool>(dbContext, "WebApp.AllowThemeChange", true, 60);
            WebApp_KeepValuesOnSectionChange = new CachedPropertyValue<bool>(dbContext, "WebApp.KeepValuesOnSectionChange", false, 60);
            OptimizeGrids = new CachedPropertyValue<bool>(dbContext, "WebApp.OptimizeGrids", false, 30);
            // An uncached int that reads 0 when no row exists.
            AllowRegistration = new PropertyValue<int>(dbContext, "AllowRegistration", 0);

            // A fixed address serves as the default. A stored row replaces it, and this and the
            // next two members are cached for 60 minutes.
            AddinWebUrl = new CachedPropertyValue<string>(dbContext, "AddinWebUrl", "https://alvaowebaddins.azurewebsites.net/", 60);
            TeamsAppId = new CachedPropertyValue<string>(dbContext, "TeamsAppId", "00000000-0000-0000-0000-000000000000", 60);
            TeamsAddinStoreUrl = new CachedPropertyValue<string>(dbContext, "TeamsAddinStoreUrl", "https://appsource.microsoft.com/en-us/product/office/wa200002488", 60);

            SwLib_Url = new CachedPropertyValue<string>(dbContext, "SwLib.URL", "https://mimerex.com/downloads/swlib.bin", 60);
            // An uncached flag, false when no row exists.
            Db_Sample = new PropertyValue<bool>(dbContext, "Db.Sample", false);
            SwLib_WebService_Url = new PropertyValue<string>(dbContext, "SwLib.WebService.Url", "https://app.mimerex.com/SwLibWebService/SwLibWebService.asmx");
            // Cached DateTime. An unset value reads as DateTime.MinValue, which is earlier than
            // any real time.
            SwLib_Autosend_NextTime = new CachedPropertyValue<DateTime>(dbContext, "SwLib.Autosend.NextTime", DateTime.MinValue, 60);

            // A 5-minute cache, and the empty string when unset.
            SDAttendanceBreakReason = new CachedPropertyValue<string>(dbContext, "SD.Attendance.BreakReason", string.Empty, 5);

            // A 5-minute cache on a DateTime that defaults to MinValue. A time written by another
            // process is seen here within five minutes.
            EndpointsAutodiscovery_NextAttempt = new CachedPropertyValue<DateTime>(dbContext, "Mimerex.EndpointsAutodiscovery.NextAttempt", DateTime.MinValue, 5);
            EndpointsAutodiscovery_DnsName = new CachedPropertyValue<string>(dbContext, "Mimerex.EndpointsAutodiscovery.DnsName", "_EndpointsAutodiscovery.mimerex.com", 5);

            // The two defaults multiply to 432 × 10 = 4320 minutes, which is three days.
            MailSendMaxAttempts = new CachedPropertyValue<int>(dbContext, "MailSendMaxAttempts", 432, 60);
            MailSendRetryIntervalMinutes = new CachedPropertyValue<int>(dbContext, "MailSendRetryIntervalMinutes", 10, 60);
            // Defaults to a semicolon. The value is a string, so a stored separator may be longer
            // than one character.
            ImportCSVColumnSeparator = new CachedPropertyValue<string>(dbContext, "AM.ImportCSV.ColumnSeparator", ";", 30);

            // The enable flags for the external services are cached for 10 minutes here and for
            // AzureOpenAI_Enabled; the translation and document flags below use 30.
            AzureComputerVision_Enabled = new CachedPropertyValue<bool>(dbContext, "AzureComputerVision.Enabled", false, 10);
            // The external configuration is read once, here, and used as the default. A later
            // change to that configuration needs a new repository instance to take effect.
            AzureComputerVision_EndpointUrl = new CachedPropertyValue<string>(dbContext, "AzureComputerVision.EndpointUrl", externalConfiguration["AzureComputerVisionEndpointUrl"], 10);
            // Same construction-time default as the endpoint above; a stored row takes precedence
            // over it.
            AzureComputerVision_Key = new CachedPropertyValue<string>(dbContext, "AzureComputerVision.Key", externalConfiguration["AzureComputerVisionKey"], 10);

            AzureOpenAI_Enabled = new CachedPropertyValue<bool>(dbContext, "AzureOpenAI.Enabled", false, 10);
            // The default comes from the external configuration read at construction, as with the
            // key on the next line.
            AzureOpenAI_Url = new CachedPropertyValue<string>(dbContext, "AzureOpenAI.Url", externalConfiguration["AzureOpenAIUrl"], 10);
            AzureOpenAI_Key = new CachedPropertyValue<string>(dbContext, "AzureOpenAI.Key", externalConfiguration["AzureOpenAIKey"], 10);
            // Reads null when no date is stored.
            OcrProcessingFromDate = new CachedPropertyValue<DateTime?>(dbContext, "OcrProcessingFromDate", null, 30);
            // 300 seconds, five minutes, when unset.
            ServiceDesk_Requests_AutoUpdateIntervalSeconds = new CachedPropertyValue<int>(dbContext, "ServiceDesk.Requests.AutoUpdateIntervalSeconds", 300, 30);
            SharepointLinksEnabled = new CachedPropertyValue<bool>(dbContext, "WebApp.SharepointLinksEnabled", false, 60);
            TelemetryUrl = new CachedPropertyValue<string>(dbContext, "TelemetryUrl", string.Empty, 60);
            // Cached 30 minutes and false by default, so telemetry is not disabled unless a row
            // says so.
            DisableTelemetry = new CachedPropertyValue<bool>(dbContext, "Mimerex.DisableTelemetry", false, 30);
            Scim_UseOldGroupIdentifiers = new CachedPropertyValue<bool>(dbContext, "Scim.UseOldGroupIdentifiers", false, 30);
            AzureImportProfilePhotos = new CachedPropertyValue<bool>(dbContext, "AzureImportProfilePhotos", false, 30);
            // The five menu-hiding flags from here on default to false and use 30-minute caches.
            WebApp_MainMenuHide_KnowledgeBase = new CachedPropertyValue<bool>(dbContext, "WebApp.MainMenuHide.KnowledgeBase", false, 30);
            WebApp_MainMenuHide_News = new CachedPropertyValue<bool>(dbContext, "WebApp.MainMenuHide.News", false, 30);
            WebApp_UserMenuHide_MyAsset = new CachedPropertyValue<bool>(dbContext, "WebApp.UserMenuHide.MyAsset", false, 30);
            WebApp_UserMenuHide_TeamManagement = new CachedPropertyValue<bool>(dbContext, "WebApp.UserMenuHide.TeamManagement", false, 30);
            WebApp_UserMenuHide_Settings = new CachedPropertyValue<bool>(dbContext, "WebApp.UserMenuHide.Settings", false, 30);
            // 365 days when unset.
            Log_TenantDiagnosticsLog_RetentionDays = new CachedPropertyValue<int>(dbContext, "Log.TenantDiagnosticsLog.RetentionDays", 365, 30);
            // 500 MB when unset.
            Log_TenantDiagnosticsLog_RetentionSizeMB = new CachedPropertyValue<int>(dbContext, "Log.TenantDiagnosticsLog.RetentionSizeMB", 500, 30);
            // 1825 days, which is 5 × 365, when unset.
            Log_TenantSecurityChangeLog_RetentionDays = new CachedPropertyValue<int>(dbContext, "Log.TenantSecurityChangeLog.RetentionDays", 1825, 30);
            // 90 days when unset.
            Log_TenantSigninLog_RetentionDays = new CachedPropertyValue<int>(dbContext, "Log.TenantSigninLog.RetentionDays", 90, 30);
            // The default hour list is one comma-separated string, returned whole.
            Vectors_General_AtHours = new CachedPropertyValue<string>(dbContext, "Vectors.General.AtHours", "20, 21, 22, 23, 24, 0, 1, 2, 3, 4, 5, 6", 60);
            // The default is null, so callers must handle a null result when no row exists. With a
            // 1-minute cache, changes made elsewhere show up quickly.
            ServiceDeskAIAssistant_Settings = new CachedPropertyValue<string>(dbContext, "ServiceDeskAIAssistant.Settings", null, 1);
            // Reads 500 when unset, with a 60-minute cache.
            Vectors_General_MaxCountPerPeriod = new CachedPropertyValue<int>(dbContext, "Vectors.General.MaxCountPerPeriod", 500, 60);
            ServiceDeskAIAssistant_CompareTicketCountInService = new CachedPropertyValue<int>(dbContext, "ServiceDeskAIAssistant.CompareTicketCountInService", 500, 60);
            // Twice the in-service default on the line above: 1000 against 500.
            ServiceDeskAIAssistant_CompareTicketCountOutsideService = new CachedPropertyValue<int>(dbContext, "ServiceDeskAIAssistant.CompareTicketCountOutsideService", 1000, 60);
            // A one-minute cache, so edits made elsewhere show up here quickly.
            AdditionalEditableProperties = new CachedPropertyValue<string>(dbContext, "AdditionalEditableProperties", string.Empty, 1);
            // Reads 100 when unset.
            StoreEveryNthRecord = new CachedPropertyValue<int>(dbContext, "StoreEveryNthRecord", 100, 30);
            
            // The default is the string "2", not an int, so callers get text.
            ImportM365Licenses_AtHours = new CachedPropertyValue<string>(dbContext, "ImportM365Licenses.AtHours", "2", 60);
            ImportM365Licenses_ProductsUrl = new CachedPropertyValue<string>(dbContext, "ImportM365Licenses.ProductsUrl", "https://download.microsoft.com/download/e/3/e/e3e9faf2-f28b-490a-9ada-c6089a1fc5b0/Product%20names%20and%20service%20plan%20identifiers%20for%20licensing.csv", 60);
            // This and the next two credentials are cached for 10 minutes, with the empty string
            // as the default.
            ImportM365Licenses_ClientId = new CachedPropertyValue<string>(dbContext, "ImportM365Licenses.ClientId", string.Empty, 10);
            ImportM365Licenses_ClientSecret = new CachedPropertyValue<string>(dbContext, "ImportM365Licenses.ClientSecret", string.Empty, 10);
            ImportM365Licenses_TenantId = new CachedPropertyValue<string>(dbContext, "ImportM365Licenses.TenantId", string.Empty, 10);
            // Reads 500 when unset, with a 10-minute cache.
            GridFilterRecursionLimit = new CachedPropertyValue<int>(dbContext, "GridFilterRecursionLimit", 500, 10);
            // Defaults to true, so this stays on unless a row stores false.
            AMAgent_AutoUpdate = new CachedPropertyValue<bool>(dbContext, "AMAgent.AutoUpdate", true, 30);
            // Cached for 480 minutes, so a token changed elsewhere can take up to eight hours to
            // reach this process.
            DevOpsIntegrationToken0 = new CachedPropertyValue<string>(dbContext, "DevOpsIntegrationToken0", string.Empty, 480);
            // default(string) is null, so an unset value reads as null, not empty.
            WebApp_AllowedCustomPageDomains = new PropertyValue<string>(dbContext, "WebApp.AllowedCustomPageDomains", default(string));
            // Uncached, with a null default like the allowed-domains setting above.
            JiraIntegrationToken0 = new PropertyValue<string>(dbContext, "JiraIntegrationToken0", default(string));

            // The integration settings from here to PRTGSharedSecret are uncached and read as null
            // when unset, so each read queries tProperty and callers must handle null.
            JamfClientId = new PropertyValue<string>(dbContext, "Jamf.ClientId", default(string));
            JamfClientSecret = new PropertyValue<string>(dbContext, "Jamf.ClientSecret", default(string));
            JamfUrl = new PropertyValue<string>(dbContext, "Jamf.Url", default(string));
            LansweeperUrl = new PropertyValue<string>(dbContext, "Lansweeper.Url", default(string));
            LansweeperToken = new PropertyValue<string>(dbContext, "Lansweeper.Token", default(string));
            CiscoMerakiToken = new PropertyValue<string>(dbContext, "CiscoMeraki.Token", default(string));
            CiscoMerakiWebhookSharedSecret = new PropertyValue<string>(dbContext, "CiscoMeraki.WebhookSharedSecret", default(string));
            ZabbixUrl = new PropertyValue<string>(dbContext, "Zabbix.Url", default(string));
            ZabbixToken = new PropertyValue<string>(dbContext, "Zabbix.Token", default(string));
            PRTGUrl = new PropertyValue<string>(dbContext, "PRTG.Url", default(string));
            PRTGToken = new PropertyValue<string>(dbContext, "PRTG.Token", default(string));
            PRTGSharedSecret = new PropertyValue<string>(dbContext, "PRTG.SharedSecret", default(string));

            // Defaults to false, with a 30-minute cache.
            AutomaticContentTranslation_Enabled = new CachedPropertyValue<bool>(dbContext, "AutomaticContentTranslation.Enabled", false, 30);
            // The default comes from external configuration at construction, as with the location
            // on the next line.
            AutomaticContentTranslation_Key = new CachedPropertyValue<string>(dbContext, "AutomaticContentTranslation.Key", externalConfiguration["AutomaticContentTranslationKey"], 30);
            AutomaticContentTranslation_Location = new CachedPropertyValue<string>(dbContext, "AutomaticContentTranslation.Location", externalConfiguration["AutomaticContentTranslationLocation"], 30);
            // int.MaxValue as the default means no daily limit unless a value is stored. Callers
            // adding to this value should guard against overflow.
            AutomaticContentTranslation_MaxCharsPerDay = new PropertyValue<int>(dbContext, "AutomaticContentTranslation.MaxCharsPerDay", int.MaxValue);
            // The default is a JSON text returned as a string; this class does not parse or check
            // it.
            IntuneProvisioningScope = new CachedPropertyValue<string>(dbContext, "Intune.Provisioning.Scope", "[ {\"deviceType\": \"computer\", \"import\": true, \"deviceCategory\": [], \"ownership\": [\"unknown\", \"corporate\"] }, { \"deviceType\": \"mobile\", \"import\": true,  \"deviceCategory\": [],  \"ownership\": [\"unknown\", \"corporate\"] } ]", 60);

            Attachments_FilePicker_Enabled = new CachedPropertyValue<bool>(dbContext, "Attachments.FilePicker.Enabled", false, 30);
            // Defaults to false with a 30-minute cache, as does the file-picker flag above.
            KnowledgeBase_Sharepoint_Enabled = new CachedPropertyValue<bool>(dbContext, "KnowledgeBase.Sharepoint.Enabled", false, 30);
            // A null default in a cached wrapper. Setting null through this wrapper caches null,
            // because null triggers the DefaultValue branch in the setter and that default is
            // itself null.
            KnowledgeBase_Sharepoint_Path = new CachedPropertyValue<string>(dbContext, "KnowledgeBase.Sharepoint.Path", null, 30);

            // Uncached, and the empty string when unset.
            AM_NewImportedDeviceObjectType = new PropertyValue<string>(dbContext, "AM.NewImportedDeviceObjectType", string.Empty);
            // The defaults from external configuration are fixed at construction, as for the other
            // service keys.
            DocumentIntelligence_Key = new CachedPropertyValue<string>(dbContext, "DocumentIntelligence.Key", externalConfiguration["DocumentIntelligenceKey"], 30);
            DocumentIntelligence_EndpointUrl = new CachedPropertyValue<string>(dbContext, "DocumentIntelligence.EndpointUrl", externalConfiguration["DocumentIntelligenceEndpointUrl"], 30);
            DocumentIntelligence_Enabled = new CachedPropertyValue<bool>(dbContext, "DocumentIntelligence.Enabled", false, 30);
            // Reads 0 when unset, unlike AzureComputerVision_MaxQueriesPerDay below, which
            // defaults to int.MaxValue.
            DocumentIntelligence_MaxQueriesPerDay = new CachedPropertyValue<int>(dbContext, "DocumentIntelligence.MaxQueriesPerDay", 0, 30);
            ConversationalLanguageUnderstanding_Key = new CachedPropertyValue<string>(dbContext, "ConversationalLanguageUnderstanding.Key", externalConfiguration["ConversationalLanguageUnderstandingKey"], 30);
            ConversationalLanguageUnderstanding_EndpointUrl = new CachedPropertyValue<string>(dbContext, "ConversationalLanguageUnderstanding.EndpointUrl", externalConfiguration["ConversationalLanguageUnderstandingEndpointUrl"], 30);
            ConversationalLanguageUnderstanding_Enabled = new CachedPropertyValue<bool>(dbContext, "ConversationalLanguageUnderstanding.Enabled", false, 30);
            // Reads 0 when unset, matching the document limit above.
            ConversationalLanguageUnderstanding_MaxQueriesPerDay = new CachedPropertyValue<int>(dbContext, "ConversationalLanguageUnderstanding.MaxQueriesPerDay", 0, 30);
            // Cached, but with the same int.MaxValue default as the uncached translation limit.
            // The three token limits after it follow that pattern.
            AzureComputerVision_MaxQueriesPerDay = new CachedPropertyValue<int>(dbContext, "AzureComputerVision.MaxQueriesPerDay", int.MaxValue, 30);
            AzureOpenAI_MaxTokensPerDay = new CachedPropertyValue<int>(dbContext, "AzureOpenAI.MaxTokensPerDay", int.MaxValue, 30);
            AzureOpenAI_Chat_MaxTokensPerDay = new CachedPropertyValue<int>(dbContext, "AzureOpenAI.Chat.MaxTokensPerDay", int.MaxValue, 30);
            AzureOpenAI_Embeddings_MaxTokensPerDay = new CachedPropertyValue<int>(dbContext, "AzureOpenAI.Embeddings.MaxTokensPerDay", int.MaxValue, 30);
            // Uncached, so each read returns the string currently stored.
            ConversationalLanguageUnderstanding_Statistics = new PropertyValue<string>(dbContext, "ConversationalLanguageUnderstanding.Statistics", string.Empty);
            // Uncached, and null when no key is stored.
            PurchaseOrder_Currency_ExchangeRate_ApiKey = new PropertyValue<string>(dbContext, "PurchaseOrder.Currency.ExchangeRate.ApiKey", null);
            // The DbRepair timestamps and error message are uncached, so status written by another
            // process is seen on the next read.
            DbRepair_LastRequestCreated = new PropertyValue<DateTime?>(dbContext, "DbRepair.LastRequestCreated", null);
            DbRepair_LastRequestFinished = new PropertyValue<DateTime?>(dbContext, "DbRepair.LastRequestFinished", null);
            DbRepair_LastErrorMessage = new PropertyValue<string>(dbContext, "DbRepair.LastErrorMessage", string.Empty);
            // Cached for 1440 minutes, one day; it reads 30 when unset.
            WebApp_Grid_Timeout = new CachedPropertyValue<int>(dbContext, "WebApp.Grid.Timeout", 30, 1440);
            WebApp_OnUserFirstLogin_RequireSetup = new CachedPropertyValue<bool>(dbContext, "WebApp.OnUserFirstLogin.RequireSetup", false, 30);
            Microsoft_ToDo_Enabled = new CachedPropertyValue<bool>(dbContext, "Microsoft.ToDo.Enabled", false, 30);
            // Nullable int that reads null when no row exists, cached for 30 minutes.
            AzureComputerVision_FromDocumentId = new CachedPropertyValue<int?>(dbContext, "AzureComputerVision.FromDocumentId", null, 30);
            // This and the secret on the next line read null when unset.
            VendorsDellWarrantyApiClientId = new CachedPropertyValue<string>(dbContext, "Vendors.Dell.WarrantyApi.ClientId", default(string), 30);
            VendorsDellWarrantyApiClientSecret = new CachedPropertyValue<string>(dbContext, "Vendors.Dell.WarrantyApi.ClientSecret", default(string), 30);
            // The default is the one-character string "1", returned as text.
            KnowledgeBaseAIAssistant_NotificationSchedule = new CachedPropertyValue<string>(dbContext, "KnowledgeBaseAIAssistant.NotificationSchedule", "1", 60);
            Microsoft_Clarity_ProjectId = new CachedPropertyValue<string>(dbContext, "Microsoft.Clarity.ProjectId", default(string), 30);
            // Both Intune flags default to false with a 60-minute cache.
            IntuneSoftware_EnableNonWindowsDevices = new CachedPropertyValue<bool>(dbContext, "Intune.Software.EnableNonWindowsDevices", false, 60);
            IntuneSoftware_UseOnlyV1GraphApi = new CachedPropertyValue<bool>(dbContext, "Intune.Software.UseOnlyV1GraphApi", false, 60);
            // The address and template both read null when unset.
            AutomaticReportSecurityIncidents_NUKIB_Email = new CachedPropertyValue<string>(dbContext, "AutomaticReportSecurityIncidents.NUKIB.Email", default(string), 30);
            AutomaticReportSecurityIncidents_NUKIB_EmailTemplate = new CachedPropertyValue<string>(dbContext, "AutomaticReportSecurityIncidents.NUKIB.EmailTemplate", default(string), 30);
            // Reads 0 when unset; Tickets_UnreadCount_Timeout below reads 5 and the total timeout
            // reads 0.
            Tickets_UnreadCount_MaxViews = new CachedPropertyValue<int>(dbContext, "Tickets.UnreadCount.MaxViews", 0, 30);
            Tickets_UnreadCount_Timeout = new CachedPropertyValue<int>(dbContext, "Tickets.UnreadCount.Timeout", 5, 30);
            Tickets_UnreadCount_TotalTimeout = new CachedPropertyValue<int>(dbContext, "Tickets.UnreadCount.TotalTimeout", 0, 30);
            // Reads "SerialNumber" when no row exists.
            NewObject_Invoice_UseForObjectWithProperty = new CachedPropertyValue<string>(dbContext, "NewObject.Invoice.UseForObjectWithProperty", "SerialNumber", 30);
            // Reads 0 when unset, with a 5-minute cache.
            AM_SwScanEvaluatorThreadCount = new CachedPropertyValue<int>(dbContext, "AM.SwScanEvaluatorThreadCount", 0, 5);
            // Uncached DateTime that reads MinValue when unset, so the first comparison with a
            // real time always finds it older.
            ObjectRules_LastSortTime = new PropertyValue<DateTime>(dbContext, "ObjectRules.LastSortTime", DateTime.MinValue);
            InitialSetup_Show = new CachedPropertyValue<bool>(dbContext, "InitialSetup.Show", false, 60);
            // Reads null when no row exists, cached for 60 minutes.
            InitialSetup_Status = new CachedPropertyValue<string>(dbContext, "InitialSetup.Status", default(string), 60);
            // Defaults to true, with a 5-minute cache.
            WebApp_TicketsGrid_Optimize = new CachedPropertyValue<bool>(dbContext, "WebApp.TicketsGrid.Optimize", true, 5);
            // Defaults to false, with a 5-minute cache.
            WebApp_TicketsGrid_RightsTempTable = new CachedPropertyValue<bool>(dbContext, "WebApp.TicketsGrid.RightsTempTable", false, 5);
            AM_AssetCheck_NotificationDelayMinutes = new CachedPropertyValue<int>(dbContext, "AM.AssetCheck.NotificationDelayMinutes", 60, 30);
            AM_RiskManagement_Calculation_Enabled = new CachedPropertyValue<bool>(dbContext, "AM.RiskManagement.Calculation.Enabled", false, 60);
            // Cached for a day. The default is a bare host name, and the port is kept separate on
            // the next line.
            Microsoft_GraphApi_Url = new CachedPropertyValue<string>(dbContext, "Microsoft.GraphApi.Url", "graph.microsoft.com", 1440);
            // Port 443 when unset, cached for 1440 minutes.
            Microsoft_GraphApi_Port = new CachedPropertyValue<int>(dbContext, "Microsoft.GraphApi.Port", 443, 1440);
            Mimerex_Internal = new CachedPropertyValue<bool>(dbContext, "Mimerex.Internal", false, 60);
            Mimerex_RemoveExternalImages = new CachedPropertyValue<bool>(dbContext, "Mimerex.RemoveExternalImages", false, 60);
            // Defaults to true, so it stays on unless a row stores false.
            Assistant_AutomaticSearchResponse_Enabled = new CachedPropertyValue<bool>(dbContext, "Assistant.AutomaticSearchResponse.Enabled", true, 60);
            SemanticSearch_Enabled = new CachedPropertyValue<bool>(dbContext, "SemanticSearch.Enabled", false, 30);
            // Reads 10000 when unset; the month limit below reads 12.
            Vectors_Tickets_MaxCount = new CachedPropertyValue<int>(dbContext, "Vectors.Tickets.MaxCount", 10000, 60);
            Vectors_Tickets_MaxMonths = new CachedPropertyValue<int>(dbContext, "Vectors.Tickets.MaxMonths", 12, 60);
            CustomApps_ProcessAllApplications = new CachedPropertyValue<bool>(dbContext, "CustomApps.ProcessAllApplications", false, 30);
            // A 5-minute cache with a false default.
            Approval_CustomStep_Enabled = new CachedPropertyValue<bool>(dbContext, "Approval.CustomStep.Enabled", false, 5);
            AutomaticMonitorCreation_SerialNumberDenylist = new CachedPropertyValue<string>(dbContext, "AutomaticMonitorCreation.SerialNumberDenylist", default(string), 60);
            Mentions_Disable = new CachedPropertyValue<bool>(dbContext, "Mentions.Disable", false, 30);
            // The wrappers from here to AM_OrganizationalStructure_Definition are uncached.
            RestApi_CustomDocTitle = new PropertyValue<string>(dbContext, "RestApi.CustomDocTitle", null);
            SplashtopToken = new PropertyValue<string>(dbContext, "Splashtop.Token", default(string));
            TeamViewerToken = new PropertyValue<string>(dbContext, "TeamViewer.Token", default(string));
            // default(DateTime?) is null, so an unset value reads as null.
            Holidays_LastUpdate = new PropertyValue<DateTime?>(dbContext, "Holidays.LastUpdate", default(DateTime?));
            CustomerFeedback_Disable = new CachedPropertyValue<bool>(dbContext, "CustomerFeedback.Disable", false, 30);
            Software_Licenses_AnonymizeExternalObjectAssignments = new PropertyValue<bool>(dbContext, "Software.Licenses.AnonymizeExternalObjectAssignments", false);
            AM_OrganizationalStructure_SourceFolderId = new PropertyValue<string>(dbContext, "AM.OrganizationalStructure.SourceFolderId", default(string));
            AM_OrganizationalStructure_Definition = new PropertyValue<string>(dbContext, "AM.OrganizationalStructure.Definition", default(string));
            // Defaults to false, with a 5-minute cache.
            Grid_TotalRowCount_LoadAsync = new CachedPropertyValue<bool>(dbContext, "Grid.TotalRowCount.LoadAsync", false, 5);
            ShowCustomWorkflow = new CachedPropertyValue<bool>(dbContext, "ShowCustomWorkflow", false, 30);
        }

        /// <summary>
        /// Reads go to the database on every access, so a change made by another process or server
        /// is seen on the next read. The default is returned whenever there is no usable stored
        /// value.
        /// </summary>
        protected class PropertyValue<T> : IPropertyValue<T>
        {
            /// <summary>
            /// Base name as passed in, without a locale suffix. It is kept apart from PropertyName
            /// so the query can fall back to the non-localized row.
            /// </summary>
            private readonly string propertyName;

            /// <summary>
            /// The row key used for reads and writes, and the basis of the cache key in
            /// CachedPropertyValue.
            /// </summary>
            protected string PropertyName
            {
                get
                {
                    // The locale suffix is read on every access, not at construction, so one
                    // instance serves each caller in that caller's own language.
                    if (!UseLocalization)
                    {
                        return propertyName;
                    }

                    // For example, base name "WebApp.UserMenu.Custom" with locale 1033 becomes
                    // "WebApp.UserMenu.Custom.1033".
                    return propertyName + "." + CurrentPersonService.GetLocaleId();
                }
            }

            /// <summary>
            /// Returned on a missing row, a NULL column or a rejected value. It is readonly, so a
            /// wrapper's fallback cannot change after construction.
            /// </summary>
            protected readonly T DefaultValue;
            /// <summary>
            /// Each read or write opens its own scope on this context, so the wrapper holds no open
            /// connection between calls.
            /// </summary>
            protected readonly IDbContext dbContext;
            /// <summary>
            /// May be null when UseLocalization is false, because it is dereferenced only inside
            /// PropertyName's localized branch.
            /// </summary>
            protected readonly ICurrentPersonService CurrentPersonService;
            protected readonly bool UseLocalization;
            /// <summary>
            /// Optional; when null, any value read from the column is accepted.
            /// </summary>
            protected readonly Func<T, bool> ValueValidator;

            /// <summary>
            /// Only stores its arguments and runs no query, so creating many wrappers costs no
            /// database access.
            /// </summary>
            public PropertyValue(IDbContext dbContext, string propertyName, T defaultValue,
                bool useLocalization = false, ICurrentPersonService currentPersonService = null,
                Func<T, bool> valueValidator = null)
            {
                this.dbContext = dbContext;
                this.propertyName = propertyName;
                DefaultValue = defaultValue;
                UseLocalization = useLocalization;
                // Localized names need a locale source at read time, so a missing service fails at
                // construction instead of on the first access.
                if(UseLocalization && currentPersonService == null)
                {
                    throw new ArgumentNullException(nameof(currentPersonService));
                }

                this.CurrentPersonService = currentPersonService;
                ValueValidator = valueValidator;
            }

            /// <summary>
            /// Virtual so CachedPropertyValue can put a cache around this getter and extend the
            /// setter. The base getter stays the one place that turns a row into a T.
            /// </summary>
            public virtual T Value
            {
                get
                {
                    // The scope is disposed when the getter returns, so each read uses its own
                    // scope.
                    using var scope = dbContext.GetScope();
                    // Both the localized and the base row can match. The base name is a prefix of
                    // the localized name ("name" vs "name.1033"), so in descending order the
                    // localized row sorts first and wins; the base row is used only when no row
                    // exists for the current locale. Without UseLocalization both parameters are
                    // the same name and at most that one row is matched.
                    string sqlQuery = @"select * from tProperty where sProperty=@name or sProperty=@nonLocalizedName ORDER by sProperty DESC";

                    // select * lets Dapper fill every tProperty column by name. If no row matches,
                    // the result is null, which is handled next.
                    var tProperty = scope.Connection.QueryFirstOrDefault<tProperty>(
                        sqlQuery,
                        new { name = PropertyName, nonLocalizedName = propertyName },
                        scope.Transaction
                        );
                    if (tProperty == null)
                    {
                        return DefaultValue;
                    }

                    // The property name is used as the column accessor, so tProperty must expose a
                    // public property with exactly the name TypeToColumnName returns; otherwise
                    // GetProperty yields null and the read throws.
                    var tValue = tProperty.GetType().GetProperty(TypeToColumnName()).GetValue(tProperty, null);
                    // A row that exists but has NULL in this type's column reads as DefaultValue,
                    // the same as a missing row.
                    if (tValue == null)
                    {
                        // For example, a row for "X" with only sPropertyValue filled, read through
                        // a bool wrapper, finds bPropertyValue NULL and returns the bool default.
                        return DefaultValue;
                    }

                    // The column value is cast straight to T, so the column's CLR type has to
                    // match T or its underlying type; with a nullable T, a boxed non-null value
                    // unboxes into it.
                    var result = (T)tValue;
                    // A stored value that fails the validator is never returned; readers get
                    // DefaultValue instead, so one bad row cannot push an invalid value to
                    // callers.
                    if (ValueValidator != null && !ValueValidator(result))
                    {
                        return DefaultValue;
                    }

                    return result;
                }
                // The validator runs only on reads, so the setter sends a value the validator
                // would reject to the stored procedure unchanged.
                set
                {
                    // The column is looked up before the scope opens, so an unsupported T throws
                    // NotSupportedException without touching the database.
                    var columnName = TypeToColumnName();

                    // Like the getter, the write uses a scope that is disposed when the setter
                    // returns.
                    using var scope = dbContext.GetScope();

                    // Only the column that matches T gets the value; the other three are passed as
                    // null. The row is keyed by PropertyName, so with localization enabled the
                    // write goes to the current locale's row and leaves the base row untouched.
                    scope.Connection.Execute(
                        "spUpdateInsertProperty",
                        new
                        {
                            sProperty = PropertyName,
                            sPropertyValue = columnName == nameof(tProperty.sPropertyValue) ? value as string : default,
                            bPropertyValue = columnName == nameof(tProperty.bPropertyValue) ? value as bool? : default,
                            iPropertyValue = columnName == nameof(tProperty.iPropertyValue) ? value as int? : default,
                            dPropertyValue = columnName == nameof(tProperty.dPropertyValue) ? value as DateTime? : default,
                        },
                        scope.Transaction,
                        commandType: System.Data.CommandType.StoredProcedure);
                }
            }

            /// <summary>
            /// A nullable type and its non-nullable form share one column. Any other T throws
            /// NotSupportedException, but only on the first read or write, not when the instance is
            /// created.
            /// </summary>
            protected static string TypeToColumnName()
            {
                var type = typeof(T);
                // Exact type equality is used, so neither long nor short maps to the integer
                // column.
                if (type.Equals(typeof(int)) || type.Equals(typeof(int?)))
                {
                    return nameof(tProperty.iPropertyValue);
                }

                if (type.Equals(typeof(bool)) || type.Equals(typeof(bool?)))
                {
                    return nameof(tProperty.bPropertyValue);
                }

                // Only string itself is accepted for text; no other reference type reaches this
                // branch.
                if (type.Equals(typeof(string)))
                {
                    return nameof(tProperty.sPropertyValue);
                }

                // A double maps to nPropertyValue here, but the setter's parameter object has no
                // nPropertyValue member.
                if (type.Equals(typeof(double)) || type.Equals(typeof(double?)))
                {
                    return nameof(tProperty.nPropertyValue);
                }

                if (type.Equals(typeof(DateTime)) || type.Equals(typeof(DateTime?)))
                {
                    return nameof(tProperty.dPropertyValue);
                }

                // Reached for any T not listed above, such as long or Guid, and only when Value is
                // first read or set.
                throw new NotSupportedException("Type " + type.FullName + " not supported.");
            }
        }

        /// <summary>
        /// Reads are served from a process-wide cache for up to CacheTime minutes. A write through
        /// this instance refreshes that entry at once. Writes made elsewhere, including through an
        /// uncached PropertyValue with the same name, are only seen once the entry expires.
        /// </summary>
        protected class CachedPropertyValue<T> : PropertyValue<T>, ICachedPropertyValue<T>
        {
            /// <summary>
            /// The lifetime in minutes, passed to CacheUtil on every read and write.
            /// </summary>
            private readonly int CacheTime;
            /// <summary>
            /// Each entry from this class starts with this prefix, so the key for "WebAppURL" is
            /// "tProperty_WebAppURL".
            /// </summary>
            private const string CacheNamePrefix = @"tProperty_";

            /// <summary>
            /// minutesToCache defaults to 30 when left out. The other arguments go straight to the
            /// PropertyValue constructor.
            /// </summary>
            public CachedPropertyValue(IDbContext dbContext, string propertyName, T defaultValue,
                int minutesToCache = 30, bool useLocalization = false, ICurrentPersonService currentPersonService = null,
                Func<T, bool> valueValidator = null)
                : base(dbContext, propertyName, defaultValue, useLocalization: useLocalization, currentPersonService: currentPersonService,
                      valueValidator: valueValidator)
            {
                CacheTime = minutesToCache;
            }

            /// <summary>
            /// Recomputed on each access instead of stored, because for localized wrappers
            /// PropertyName depends on the current caller's locale.
            /// </summary>
            private string GetCacheId()
            {
                // The key is built from the localized name, so each locale gets its own cache
                // entry. The key is the same for every instance that uses this property name, so
                // those instances share one entry.
                return CacheNamePrefix + this.PropertyName;
            }

            public override T Value
            {
                get
                {
                    // Whatever base.Value returns is cached, including DefaultValue. A missing or
                    // invalid row is therefore not re-queried until the entry expires.
                    return CacheUtil.GetOrCreateCachedItem(GetCacheId(), () => base.Value, CacheTime);
                }
                set
                {
                    // The database is written first. If that call throws, the cache is not touched
                    // and keeps its old value.
                    base.Value = value;
                    // Holds the value to cache, which starts as the written value and may be
                    // replaced just below.
                    var newValue = value;
                    // The cache has to hold what a fresh read would return. A null or invalid
                    // value is stored in the database as given, but a read would yield
                    // DefaultValue, so DefaultValue is cached instead.
                    if (value == null || (ValueValidator != null && !ValueValidator(value))) 
                    {
                        newValue = DefaultValue;
                    }
                    // The entry gets a fresh CacheTime-minute lifetime from this write.
                    CacheUtil.UpdateOrCreateItem(GetCacheId(), newValue, CacheTime);
                }
            }

            /// <summary>
            /// This looks at the cache only and never queries the database. It returns false both
            /// when the entry was never loaded and when it has expired.
            /// </summary>
            public bool TryGetValue(out T value)
            {
                // Uses the same key as Value, so a localized wrapper checks only the current
                // caller's locale entry.
                return CacheUtil.TryGetFromCache(GetCacheId(), out value);
            }

            /// <summary>
            /// Returns DefaultValue when nothing is cached, even if the database holds a different
            /// value.
            /// </summary>
            public T TryGetValueOrDefault()
            {
                if (TryGetValue(out var value))
                {
                    return value;
                }

                // For example, ApplicationInsightsInstrumentationKey returns string.Empty here
                // until some read of its Value has loaded the entry.
                return DefaultValue;
            }
        }
    }
}
