/*
 * Exposes stored application settings as typed properties, each reading the Value of a matching
 * member on the injected property repository and, where a setter exists, writing it there too. The
 * class keeps no copy of any value and does no checking of its own, so every access goes to the
 * repository member. Range handling is left to consumers, as with the log retention values that
 * the retention service clamps. Get/set properties cover values this service records, such as
 * last-run, next-run and failed-attempt times, while read-only ones cover settings it only
 * consumes.
 */
using Mimerex.API.Common.Repository;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Services.Implementation
{
 public class PropertyService : ServiceBase, IPropertyService
 {
     /// <summary>
     /// The only state in the class; every property below reads through it, and the setters write
     /// back through it.
     /// </summary>
     private readonly IPropertyRepository propertyRepository;

     public PropertyService(ILogger<PropertyService> logger, IPropertyRepository propertyRepository) : base(logger)
     {
         this.propertyRepository = propertyRepository;
     }

     /// <summary>
     /// Nullable, so the setter can store null and readers must handle a missing time.
     /// </summary>
     public DateTime? DbOptimization_LastRequestCreated { get => propertyRepository.DbOptimization_LastRequestCreated.Value; set => propertyRepository.DbOptimization_LastRequestCreated.Value = value; }
     public DateTime? DbOptimization_LastRequestFinished { get => propertyRepository.DbOptimization_LastRequestFinished.Value; set => propertyRepository.DbOptimization_LastRequestFinished.Value = value; }
     public string DbOptimization_LastErrorMessage { get => propertyRepository.DbOptimization_LastErrorMessage.Value; set => propertyRepository.DbOptimization_LastErrorMessage.Value = value; }
     /// <summary>
     /// Non-nullable DateTime, unlike the pair above, so this value is read as a DateTime with no
     /// null case to handle.
     /// </summary>
     public DateTime ServiceDesk_UserCount_LastUpdate { get => propertyRepository.ServiceDesk_UserCount_LastUpdate.Value; set => propertyRepository.ServiceDesk_UserCount_LastUpdate.Value = value; }
     public bool ServiceDesk_UserCount_ForceUpdate { get => propertyRepository.ServiceDesk_UserCount_ForceUpdate.Value; set => propertyRepository.ServiceDesk_UserCount_ForceUpdate.Value = value; }
     /// <summary>
     /// Read-only here: without a setter, this service has no way to change the stored value.
     /// </summary>
     public string DefaultTimeZone => propertyRepository.DefaultTimeZone.Value;
     public int ServiceDesk_PeriodicActionIntervalMinutes => propertyRepository.ServiceDesk_PeriodicActionIntervalMinutes.Value;
     public string AzureApplicationId => propertyRepository.AzureApplicationId.Value;
     /// <summary>
     /// The get/set properties from here on assign straight to the repository member's Value, with
     /// no checking of the new value in this class.
     /// </summary>
     public string SwLib_Url { get => propertyRepository.SwLib_Url.Value; set => propertyRepository.SwLib_Url.Value = value; }
     public bool Db_Sample => propertyRepository.Db_Sample.Value;
     public string SwLib_WebService_Url { get => propertyRepository.SwLib_WebService_Url.Value; set => propertyRepository.SwLib_WebService_Url.Value = value; }
     public DateTime SwLib_Autosend_NextTime { get => propertyRepository.SwLib_Autosend_NextTime.Value; set => propertyRepository.SwLib_Autosend_NextTime.Value = value; }
     public bool AutoSubmittedEmails_Detect { get => propertyRepository.AutoSubmittedEmails_Detect.Value; set => propertyRepository.AutoSubmittedEmails_Detect.Value = value; }
     public bool PassRequestOnReceivedMail { get => propertyRepository.PassRequestOnReceivedMail.Value; set => propertyRepository.PassRequestOnReceivedMail.Value = value; }
     public string MailerDaemons { get => propertyRepository.MailerDaemons.Value; set => propertyRepository.MailerDaemons.Value = value; }
     public bool Settings_Check_SendWarning => propertyRepository.Settings_Check_SendWarning.Value;
     public bool WebApp_ShowWarningForAdmins { get => propertyRepository.WebApp_ShowWarningForAdmins.Value; set => propertyRepository.WebApp_ShowWarningForAdmins.Value = value; }
     public int ServiceDesk_UserCount => propertyRepository.ServiceDesk_UserCount.Value;
     public int ServiceDesk_SolverCount => propertyRepository.ServiceDesk_SolverCount.Value;
     public DateTime LicenceExpirationLastSend { get => propertyRepository.LicenceExpirationLastSend.Value; set => propertyRepository.LicenceExpirationLastSend.Value = value; }
     public int ServiceDesk_SendSlaAlertIntervalMinutes => propertyRepository.ServiceDesk_SendSlaAlertIntervalMinutes.Value;
     public int MailSendIntervalSeconds => propertyRepository.MailSendIntervalSeconds.Value;
     /// <summary>
     /// The public name differs from the backing repository member, AMDefaultComputerClass. The
     /// same mismatch applies to the AzureComputerVision Enabled, EndpointUrl and Key properties
     /// and to AutomaticContentTranslationMaxCharsPerDay, so renaming either side needs care.
     /// </summary>
     public int AM_DefaultComputerClass => propertyRepository.AMDefaultComputerClass.Value;
     public bool RegisterCustomer { get => propertyRepository.RegisterCustomer.Value; set => propertyRepository.RegisterCustomer.Value = value; }
     public DateTime RegisterCustomer_LastTime { get => propertyRepository.RegisterCustomer_LastTime.Value; set => propertyRepository.RegisterCustomer_LastTime.Value = value; }
     /// <summary>
     /// Nullable, so the setter accepts null to clear the last failed attempt.
     /// </summary>
     public DateTime? RegisterCustomer_LastFailedAttempt { get => propertyRepository.RegisterCustomer_LastFailedAttempt.Value; set => propertyRepository.RegisterCustomer_LastFailedAttempt.Value = value; }
     public int RegisterCustomer_RetryIntervalHours => propertyRepository.RegisterCustomer_RetryIntervalHours.Value;
     public DateTime EndpointsAutodiscovery_NextAttempt { get => propertyRepository.EndpointsAutodiscovery_NextAttempt.Value; set => propertyRepository.EndpointsAutodiscovery_NextAttempt.Value = value; }
     public string EndpointsAutodiscovery_DnsName { get => propertyRepository.EndpointsAutodiscovery_DnsName.Value; set => propertyRepository.EndpointsAutodiscovery_DnsName.Value = value; }
     public string ContextHelpUrl { get => propertyRepository.ContextHelpUrl.Value; set => propertyRepository.ContextHelpUrl.Value = value; }
     public string AddinWebUrl { get => propertyRepository.AddinWebUrl.Value; set => propertyRepository.AddinWebUrl.Value = value; }
     public string TeamsAddinStoreUrl { get => propertyRepository.TeamsAddinStoreUrl.Value; set => propertyRepository.TeamsAddinStoreUrl.Value = value; }
     public int MailSendMaxAttempts => propertyRepository.MailSendMaxAttempts.Value;
     public int MailSendRetryIntervalMinutes => propertyRepository.MailSendRetryIntervalMinutes.Value;
     /// <summary>
     /// Backed by AzureComputerVision_Enabled; the public name drops the underscore.
     /// </summary>
     public bool AzureComputerVisionEnabled => propertyRepository.AzureComputerVision_Enabled.Value;
     public string AzureComputerVisionEndpointUrl => propertyRepository.AzureComputerVision_EndpointUrl.Value;
     public string AzureComputerVisionKey => propertyRepository.AzureComputerVision_Key.Value;
     public int AzureComputerVision_MaxQueriesPerDay => propertyRepository.AzureComputerVision_MaxQueriesPerDay.Value;
     public DateTime? OcrProcessingFromDate => propertyRepository.OcrProcessingFromDate.Value;
     /// <summary>
     /// An empty or null value makes the telemetry service skip sending. A non-empty value is
     /// passed to new Uri there, so it has to be an absolute URI or that call throws.
     /// </summary>
     public string TelemetryUrl { get => propertyRepository.TelemetryUrl.Value; set => propertyRepository.TelemetryUrl.Value = value; }
     public bool DisableTelemetry => propertyRepository.DisableTelemetry.Value;
     public bool InsiderPreview => propertyRepository.InsiderPreview.Value;
     /// <summary>
     /// The retention service replaces negative values, or values above 720, with 720.
     /// </summary>
     public int Log_TenantDiagnosticsLog_RetentionDays => propertyRepository.Log_TenantDiagnosticsLog_RetentionDays.Value;
     /// <summary>
     /// Megabyte limit for the diagnostics log. Zero or negative disables the size trim in the
     /// retention service; larger values are compared with the table's reported MB size.
     /// </summary>
     public int Log_TenantDiagnosticsLog_RetentionSizeMB => propertyRepository.Log_TenantDiagnosticsLog_RetentionSizeMB.Value;
     /// <summary>
     /// The retention service replaces negative values, or values above 3650, with 3650.
     /// </summary>
     public int Log_TenantSecurityChangeLog_RetentionDays => propertyRepository.Log_TenantSecurityChangeLog_RetentionDays.Value;
     /// <summary>
     /// The retention service replaces negative values, or values above 180, with 180.
     /// </summary>
     public int Log_TenantSigninLog_RetentionDays => propertyRepository.Log_TenantSigninLog_RetentionDays.Value;
     public string WebAppUrl => propertyRepository.WebAppUrl.Value;
     public string IntuneProvisioningScope { get => propertyRepository.IntuneProvisioningScope.Value; set => propertyRepository.IntuneProvisioningScope.Value = value; }
     /// <summary>
     /// Backed by AutomaticContentTranslation_MaxCharsPerDay and writable, unlike the read-only
     /// Enabled switch that sits further down.
     /// </summary>
     public int AutomaticContentTranslationMaxCharsPerDay { get => propertyRepository.AutomaticContentTranslation_MaxCharsPerDay.Value; set => propertyRepository.AutomaticContentTranslation_MaxCharsPerDay.Value = value; }
     public bool KnowledgeBase_Sharepoint_Enabled => propertyRepository.KnowledgeBase_Sharepoint_Enabled.Value;
     public string KnowledgeBase_Sharepoint_Path => propertyRepository.KnowledgeBase_Sharepoint_Path.Value;
     /// <summary>
     /// Nullable int, so the setter can store null as well as a document id.
     /// </summary>
     public int? AzureComputerVision_FromDocumentId { get => propertyRepository.AzureComputerVision_FromDocumentId.Value; set => propertyRepository.AzureComputerVision_FromDocumentId.Value = value; }
     public int CustomApps_LastUpdatedVersion { get => propertyRepository.CustomApps_LastUpdatedVersion.Value; set => propertyRepository.CustomApps_LastUpdatedVersion.Value = value; }
     public string Vectors_General_AtHours => propertyRepository.Vectors_General_AtHours.Value;
     public int Vectors_General_MaxCountPerPeriod => propertyRepository.Vectors_General_MaxCountPerPeriod.Value;
     public bool IntuneSoftware_EnableNonWindowsDevices => propertyRepository.IntuneSoftware_EnableNonWindowsDevices.Value;
     public bool IntuneSoftware_UseOnlyV1GraphApi => propertyRepository.IntuneSoftware_UseOnlyV1GraphApi.Value;
     public bool AzureOpenAI_Enabled => propertyRepository.AzureOpenAI_Enabled.Value;
     public string MimerexStandardSenderAddress => propertyRepository.MimerexStandardSenderAddress.Value;
     public int AM_AssetCheck_NotificationDelayMinutes => propertyRepository.AM_AssetCheck_NotificationDelayMinutes.Value;
     public string Microsoft_GraphApi_Url => propertyRepository.Microsoft_GraphApi_Url.Value;
     public int Microsoft_GraphApi_Port => propertyRepository.Microsoft_GraphApi_Port.Value;
     public int Vectors_Tickets_MaxCount => propertyRepository.Vectors_Tickets_MaxCount.Value;
     public int Vectors_Tickets_MaxMonths => propertyRepository.Vectors_Tickets_MaxMonths.Value;
     /// <summary>
     /// Writable, so the stored sort time can be updated through this service.
     /// </summary>
     public DateTime ObjectRules_LastSortTime { get => propertyRepository.ObjectRules_LastSortTime.Value; set => propertyRepository.ObjectRules_LastSortTime.Value = value; }
     public bool AutomaticContentTranslation_Enabled => propertyRepository.AutomaticContentTranslation_Enabled.Value;
     public string RestApiUrl => propertyRepository.RestApiUrl.Value;
     /// <summary>
     /// Nullable, so readers must allow for a missing last update.
     /// </summary>
     public DateTime? Holidays_LastUpdate { get => propertyRepository.Holidays_LastUpdate.Value; set => propertyRepository.Holidays_LastUpdate.Value = value; }
    public string ImportM365Licenses_AtHours => propertyRepository.ImportM365Licenses_AtHours.Value;
    /// <summary>
    /// Read-only flag passed straight through, like the other read-only properties.
    /// </summary>
    public bool CustomerFeedback_Disable => propertyRepository.CustomerFeedback_Disable.Value;
}

}
