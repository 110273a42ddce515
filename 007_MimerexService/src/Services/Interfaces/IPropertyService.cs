/*
 * Flat set of configuration properties: getter-only members are read-only here, members with
 * setters also write values back, and DbOptimization_LastErrorMessage can only be written.
 */
using System;

namespace Mimerex.Service.Services.Interfaces
{
    /// <summary>
    /// Interface defining properties for accessing Mimerex configuration settings across all resource providers.
    /// </summary>
    /// <remarks>
    /// This interface consolidates properties from Mimerex.MimerexTenant, Mimerex.MimerexApi, and Mimerex.MimerexRestApi
    /// into a single interface. Some properties implement the setter, use them with caution.
    /// </remarks>
    public interface IPropertyService
    {
        /// <summary>
        /// Both optimization timestamps are nullable, so either may be unset.
        /// </summary>
        DateTime? DbOptimization_LastRequestCreated { get; set; }
        DateTime? DbOptimization_LastRequestFinished { get; set; }
        /// <summary>
        /// Write-only: this interface offers no way to read the message back.
        /// </summary>
        string? DbOptimization_LastErrorMessage { set; }
        DateTime ServiceDesk_UserCount_LastUpdate { get; set; }
        bool ServiceDesk_UserCount_ForceUpdate { get; set; }
        string DefaultTimeZone { get; }
        int ServiceDesk_PeriodicActionIntervalMinutes { get; }
        string? AzureApplicationId { get; }
        /// <summary>
        /// SwLib_Url is nullable but SwLib_WebService_Url is not, and both are settable.
        /// </summary>
        string? SwLib_Url { get; set; }
        bool Db_Sample { get; }
        string SwLib_WebService_Url { get; set; }
        bool AutoSubmittedEmails_Detect { get; set; }
        bool PassRequestOnReceivedMail { get; set; }
        string MailerDaemons { get; set; }
        bool Settings_Check_SendWarning { get; }
        bool WebApp_ShowWarningForAdmins { get; set; }
        int ServiceDesk_UserCount { get; }
        int ServiceDesk_SolverCount { get; }
        DateTime LicenceExpirationLastSend { get; set; }
        int ServiceDesk_SendSlaAlertIntervalMinutes { get; }
        /// <summary>
        /// The send interval is in seconds, while MailSendRetryIntervalMinutes below is in minutes.
        /// </summary>
        int MailSendIntervalSeconds { get; }
        DateTime SwLib_Autosend_NextTime { get; set; }
        int AM_DefaultComputerClass { get; }
        bool RegisterCustomer { get; set; }
        DateTime RegisterCustomer_LastTime { get; set; }
        /// <summary>
        /// This nullable failure time pairs with RegisterCustomer_LastTime and a retry interval in
        /// hours.
        /// </summary>
        DateTime? RegisterCustomer_LastFailedAttempt { get; set; }
        int RegisterCustomer_RetryIntervalHours { get; }
        DateTime EndpointsAutodiscovery_NextAttempt { get; set; }
        string EndpointsAutodiscovery_DnsName { get; set; }
        string? ContextHelpUrl { get; set; }
        string AddinWebUrl { get; set; }
        string? TeamsAddinStoreUrl { get; set; }
        /// <summary>
        /// These match the mailSendMaxAttempts and mailSendRetryIntervalMinutes parameters of
        /// IMailSenderRepository's queue queries.
        /// </summary>
        int MailSendMaxAttempts { get; }
        int MailSendRetryIntervalMinutes { get; }
        /// <summary>
        /// The Computer Vision endpoint, key and enabled flag are read-only, and
        /// OcrProcessingFromDate is nullable.
        /// </summary>
        string AzureComputerVisionEndpointUrl { get; }
        string AzureComputerVisionKey { get; }
        bool AzureComputerVisionEnabled { get; }
        DateTime? OcrProcessingFromDate { get; }
        string TelemetryUrl { get; set; }
        bool DisableTelemetry { get; }
        bool InsiderPreview { get; }
        /// <summary>
        /// Retention limits are ints: days for each log, plus a size cap in megabytes for the
        /// diagnostics log.
        /// </summary>
        int Log_TenantDiagnosticsLog_RetentionDays { get; }
        int Log_TenantDiagnosticsLog_RetentionSizeMB { get; }
        int Log_TenantSecurityChangeLog_RetentionDays { get; }
        int Log_TenantSigninLog_RetentionDays { get; }
        string WebAppUrl { get; }

        string? IntuneProvisioningScope { get; set; }
        int AutomaticContentTranslationMaxCharsPerDay { get; set; }
        bool KnowledgeBase_Sharepoint_Enabled { get; }
        string? KnowledgeBase_Sharepoint_Path { get; }
        /// <summary>
        /// Nullable and settable, unlike the read-only daily query limit below it.
        /// </summary>
        int? AzureComputerVision_FromDocumentId { get; set; }
        int AzureComputerVision_MaxQueriesPerDay { get; }
        int CustomApps_LastUpdatedVersion { get; set; }
        /// <summary>
        /// The AtHours value is a plain string whose format this interface does not define.
        /// </summary>
        string Vectors_General_AtHours { get; }
        int Vectors_General_MaxCountPerPeriod { get; }
        bool IntuneSoftware_EnableNonWindowsDevices { get; }
        bool IntuneSoftware_UseOnlyV1GraphApi { get; }
        bool AzureOpenAI_Enabled { get; }
        string MimerexStandardSenderAddress { get; }
        int AM_AssetCheck_NotificationDelayMinutes { get; }
        string Microsoft_GraphApi_Url { get; }
        int Microsoft_GraphApi_Port { get; }
        /// <summary>
        /// Ticket vector limits: a maximum count and a maximum age in months.
        /// </summary>
        int Vectors_Tickets_MaxCount { get; }
        int Vectors_Tickets_MaxMonths { get; }
        DateTime ObjectRules_LastSortTime { get; set; }
        bool AutomaticContentTranslation_Enabled { get; }
        string RestApiUrl { get; }
        string ImportM365Licenses_AtHours { get; }

        /// <summary>
        /// Nullable and settable, so a missing last update can be represented.
        /// </summary>
        DateTime? Holidays_LastUpdate { get; set; }
        bool CustomerFeedback_Disable { get; }
    }
}
