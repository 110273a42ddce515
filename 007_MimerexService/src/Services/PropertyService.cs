using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.Logging;
using System;

namespace Mimerex.Service.Services;

public class PropertyService : ServiceBase, IPropertyService
{
    /// <summary>
    /// This is the only state the service holds, and every property below goes through it, so what
    /// is stored and when it is saved is up to the repository.
    /// </summary>
    private readonly IPropertyRepository propertyRepository;

    /// <summary>
    /// The logger goes to ServiceBase and the repository is stored as given, with no null check, so
    /// a missing repository only shows up on the first property access.
    /// </summary>
    public PropertyService(ILogger<PropertyService> logger,
        IPropertyRepository propertyRepository) : base(logger)
    {
        this.propertyRepository = propertyRepository;
    }

    /// <summary>
    /// This is a writable timestamp paired with DbOptimization_LastRequestFinished, and the service
    /// enforces no order between the two, so callers set each one themselves.
    /// </summary>
    public DateTime? DbOptimization_LastRequestCreated
    {
#pragma warning disable CS8629 // Nullable value type may be null.
        get => propertyRepository.DbOptimization_LastRequestCreated.Value;
#pragma warning restore CS8629 // Nullable value type may be null.
        // A null assignment is passed through unchanged, like any other value.
        set => propertyRepository.DbOptimization_LastRequestCreated.Value = value;
    }

    /// <summary>
    /// This uses the same pass-through and warning suppression as the creation timestamp above and
    /// is read and written independently of it.
    /// </summary>
    public DateTime? DbOptimization_LastRequestFinished
    {
#pragma warning disable CS8629 // Nullable value type may be null.
        get => propertyRepository.DbOptimization_LastRequestFinished.Value;
#pragma warning restore CS8629 // Nullable value type may be null.
        set => propertyRepository.DbOptimization_LastRequestFinished.Value = value;
    }

    /// <summary>
    /// It is declared as a non-nullable string, but its getter suppresses the possible-null-return
    /// warning, so the type alone does not promise callers a non-null value.
    /// </summary>
    public string DbOptimization_LastErrorMessage
    {
#pragma warning disable CS8603 // Possible null reference return.
        get => propertyRepository.DbOptimization_LastErrorMessage.Value;
#pragma warning restore CS8603 // Possible null reference return.
        set => propertyRepository.DbOptimization_LastErrorMessage.Value = value;
    }

    /// <summary>
    /// This property and ServiceDesk_UserCount_ForceUpdate are writable state, while the count
    /// itself, ServiceDesk_UserCount, is read-only through this class.
    /// </summary>
    public DateTime ServiceDesk_UserCount_LastUpdate
    {
        get => propertyRepository.ServiceDesk_UserCount_LastUpdate.Value;
        set => propertyRepository.ServiceDesk_UserCount_LastUpdate.Value = value;
    }

    public bool ServiceDesk_UserCount_ForceUpdate
    {
        get => propertyRepository.ServiceDesk_UserCount_ForceUpdate.Value;
        set => propertyRepository.ServiceDesk_UserCount_ForceUpdate.Value = value;
    }

    /// <summary>
    /// It has no setter, so the default time zone cannot be changed through this service.
    /// </summary>
    public string DefaultTimeZone
    {
#pragma warning disable CS8603 // Possible null reference return.
        // This has the same null-return suppression as the error message above, so null can come
        // back without a compiler warning.
        get => propertyRepository.DefaultTimeZone.Value;
#pragma warning restore CS8603 // Possible null reference return.
    }

    /// <summary>
    /// The interval is in minutes and has no range or sign check, so zero or negative values reach
    /// the caller as stored.
    /// </summary>
    public int ServiceDesk_PeriodicActionIntervalMinutes
    {
        get => propertyRepository.ServiceDesk_PeriodicActionIntervalMinutes.Value;
    }

    /// <summary>
    /// It is read-only and has the same null-return suppression, so an empty or null value is
    /// passed on unchanged.
    /// </summary>
    public string AzureApplicationId
    {
#pragma warning disable CS8603 // Possible null reference return.
        get => propertyRepository.AzureApplicationId.Value;
#pragma warning restore CS8603 // Possible null reference return.
    }

    public string? SwLib_Url
    {
        get => propertyRepository.SwLib_Url.Value;
        set => propertyRepository.SwLib_Url.Value = value;
    }

    /// <summary>
    /// This is a read-only flag that nothing in this class sets.
    /// </summary>
    public bool Db_Sample
    {
        get => propertyRepository.Db_Sample.Value;
    }

    /// <summary>
    /// It is nullable and writable like SwLib_Url, but the two URLs are separate repository members
    /// and are not kept in step.
    /// </summary>
    public string? SwLib_WebService_Url
    {
        get => propertyRepository.SwLib_WebService_Url.Value;
        set => propertyRepository.SwLib_WebService_Url.Value = value;
    }

    /// <summary>
    /// This is a writable next-run time, and it is never compared with the current time here, so
    /// that check is left to callers.
    /// </summary>
    public DateTime SwLib_Autosend_NextTime
    {
        get => propertyRepository.SwLib_Autosend_NextTime.Value;
        set => propertyRepository.SwLib_Autosend_NextTime.Value = value;
    }

    public bool AutoSubmittedEmails_Detect
    {
        get => propertyRepository.AutoSubmittedEmails_Detect.Value;
        set => propertyRepository.AutoSubmittedEmails_Detect.Value = value;
    }

    public bool PassRequestOnReceivedMail
    {
        get => propertyRepository.PassRequestOnReceivedMail.Value;
        set => propertyRepository.PassRequestOnReceivedMail.Value = value;
    }

    public string MailerDaemons
    {
        get => propertyRepository.MailerDaemons.Value;
        set => propertyRepository.MailerDaemons.Value = value;
    }

    /// <summary>
    /// This is read-only, while WebApp_ShowWarningForAdmins below can also be written.
    /// </summary>
    public bool Settings_Check_SendWarning
    {
        get => propertyRepository.Settings_Check_SendWarning.Value;
    }

    public bool WebApp_ShowWarningForAdmins
    {
        get => propertyRepository.WebApp_ShowWarningForAdmins.Value;
        set => propertyRepository.WebApp_ShowWarningForAdmins.Value = value;
    }

    /// <inheritdoc/>
    public int ServiceDesk_UserCount
    {
        // The count is read-only here, separate from its writable last-update timestamp and
        // force-update flag.
        get => propertyRepository.ServiceDesk_UserCount.Value;
    }

    /// <inheritdoc/>
    public int ServiceDesk_SolverCount
    {
        get => propertyRepository.ServiceDesk_SolverCount.Value;
    }

    /// <inheritdoc/>
    public DateTime LicenceExpirationLastSend
    {
        get => propertyRepository.LicenceExpirationLastSend.Value;
        set => propertyRepository.LicenceExpirationLastSend.Value = value;
    }

    /// <inheritdoc/>
    public int ServiceDesk_SendSlaAlertIntervalMinutes
    {
        // The interval is in minutes and has no range check, so zero or negative values are
        // returned as stored.
        get => propertyRepository.ServiceDesk_SendSlaAlertIntervalMinutes.Value;
    }

    /// <inheritdoc/>
    public int MailSendIntervalSeconds
    {
        // The unit is seconds, unlike the minute-based intervals around it, and the value is
        // returned without conversion.
        get => propertyRepository.MailSendIntervalSeconds.Value;
    }

    /// <inheritdoc/>
    public int AM_DefaultComputerClass
    {
        // This reads the repository member AMDefaultComputerClass, whose name lacks the underscore
        // this property has.
        get => propertyRepository.AMDefaultComputerClass.Value;
    }

    /// <inheritdoc/>
    public bool RegisterCustomer
    {
        // This flag goes with RegisterCustomer_LastTime and RegisterCustomer_LastFailedAttempt,
        // but the service does not keep them consistent, so callers update each one.
        get => propertyRepository.RegisterCustomer.Value;
        set => propertyRepository.RegisterCustomer.Value = value;
    }

    /// <inheritdoc/>
    public DateTime RegisterCustomer_LastTime
    {
        get => propertyRepository.RegisterCustomer_LastTime.Value;
        set => propertyRepository.RegisterCustomer_LastTime.Value = value;
    }

    /// <inheritdoc/>
    public DateTime? RegisterCustomer_LastFailedAttempt
    {
        // It is nullable, so null can be read and written as a state distinct from any date.
        get => propertyRepository.RegisterCustomer_LastFailedAttempt.Value;
        set => propertyRepository.RegisterCustomer_LastFailedAttempt.Value = value;
    }

    /// <inheritdoc/>
    public int RegisterCustomer_RetryIntervalHours
    {
        // This is a read-only retry interval in hours, and any comparison with
        // RegisterCustomer_LastFailedAttempt is left to callers.
        get => propertyRepository.RegisterCustomer_RetryIntervalHours.Value;
    }

    /// <inheritdoc/>
    public DateTime EndpointsAutodiscovery_NextAttempt 
    { 
        // This is a non-nullable, writable next-attempt time, paired with
        // EndpointsAutodiscovery_DnsName, which is nullable.
        get => propertyRepository.EndpointsAutodiscovery_NextAttempt.Value;
        set => propertyRepository.EndpointsAutodiscovery_NextAttempt.Value = value;
    }

    /// <inheritdoc/>
    public string? EndpointsAutodiscovery_DnsName
    {
        get => propertyRepository.EndpointsAutodiscovery_DnsName.Value;
        set => propertyRepository.EndpointsAutodiscovery_DnsName.Value = value;
    }
    
    /// <inheritdoc/>
    public string? ContextHelpUrl
    {
        get => propertyRepository.ContextHelpUrl.Value;
        set => propertyRepository.ContextHelpUrl.Value = value;
    }

    /// <inheritdoc/>
    public string? AddinWebUrl
    {
        get => propertyRepository.AddinWebUrl.Value;
        set => propertyRepository.AddinWebUrl.Value = value;
    }

    /// <inheritdoc/>
    public string? TeamsAddinStoreUrl
    {
        get => propertyRepository.TeamsAddinStoreUrl.Value;
        set => propertyRepository.TeamsAddinStoreUrl.Value = value;
    }

    /// <inheritdoc/>
    public int MailSendMaxAttempts =>
        propertyRepository.MailSendMaxAttempts.Value;

    /// <inheritdoc/>
    public int MailSendRetryIntervalMinutes =>
        propertyRepository.MailSendRetryIntervalMinutes.Value;

    /// <inheritdoc/>
    public bool AzureComputerVisionEnabled =>
        propertyRepository.AzureComputerVision_Enabled.Value;

    /// <inheritdoc/>
    public string AzureComputerVisionEndpointUrl =>
        propertyRepository.AzureComputerVision_EndpointUrl.Value;

    /// <inheritdoc/>
    public string AzureComputerVisionKey =>
        propertyRepository.AzureComputerVision_Key.Value;

    /// <inheritdoc/>
    public int AzureComputerVision_MaxQueriesPerDay =>
        propertyRepository.AzureComputerVision_MaxQueriesPerDay.Value;

    /// <inheritdoc/>
    public DateTime? OcrProcessingFromDate => 
        propertyRepository.OcrProcessingFromDate.Value;

    /// <inheritdoc/>
    public string TelemetryUrl
    {
        get => propertyRepository.TelemetryUrl.Value;
        set => propertyRepository.TelemetryUrl.Value = value;
    }

    /// <inheritdoc/>
    public bool DisableTelemetry => 
        propertyRepository.DisableTelemetry.Value;

    /// <inheritdoc/>
    public bool InsiderPreview => 
        propertyRepository.InsiderPreview.Value;

    /// <inheritdoc/>
    public int Log_TenantDiagnosticsLog_RetentionDays => 
        propertyRepository.Log_TenantDiagnosticsLog_RetentionDays.Value;

    /// <inheritdoc/>
    public int Log_TenantDiagnosticsLog_RetentionSizeMB => 
        propertyRepository.Log_TenantDiagnosticsLog_RetentionSizeMB.Value;

    /// <inheritdoc/>
    public int Log_TenantSecurityChangeLog_RetentionDays => 
        propertyRepository.Log_TenantSecurityChangeLog_RetentionDays.Value;

    /// <inheritdoc/>
    public int Log_TenantSigninLog_RetentionDays => 
        propertyRepository.Log_TenantSigninLog_RetentionDays.Value;

    /// <inheritdoc/>
    public string WebAppUrl => 
        propertyRepository.WebAppUrl.Value;

    /// <inheritdoc/>
    public string? IntuneProvisioningScope
    {
        // This is a nullable, writable scope string forwarded unchanged in both directions.
        get => propertyRepository.IntuneProvisioningScope.Value;
        set => propertyRepository.IntuneProvisioningScope.Value = value;
    }

    /// <inheritdoc/>
    public int AutomaticContentTranslationMaxCharsPerDay
    {
        // It maps to the repository member AutomaticContentTranslation_MaxCharsPerDay, which has
        // an underscore this property lacks, and it is writable with no range check.
        get => propertyRepository.AutomaticContentTranslation_MaxCharsPerDay.Value;
        set => propertyRepository.AutomaticContentTranslation_MaxCharsPerDay.Value = value;
    }

    /// <inheritdoc/>
    public bool KnowledgeBase_Sharepoint_Enabled => 
        propertyRepository.KnowledgeBase_Sharepoint_Enabled.Value;

    /// <inheritdoc/>
    public string KnowledgeBase_Sharepoint_Path => 
        propertyRepository.KnowledgeBase_Sharepoint_Path.Value;

    /// <inheritdoc/>
    public int? AzureComputerVision_FromDocumentId
    {
        // This is a nullable document id, and null passes through unchanged on both get and set.
        get => propertyRepository.AzureComputerVision_FromDocumentId.Value;
        set => propertyRepository.AzureComputerVision_FromDocumentId.Value = value;
    }

    /// <inheritdoc/>
    public int CustomApps_LastUpdatedVersion
    {
        // It is writable and not compared with the previous value, so it can be set lower as well
        // as higher.
        get => propertyRepository.CustomApps_LastUpdatedVersion.Value;
        set => propertyRepository.CustomApps_LastUpdatedVersion.Value = value;
    }

    /// <inheritdoc/>
    public string Vectors_General_AtHours => 
        propertyRepository.Vectors_General_AtHours.Value;

    /// <inheritdoc/>
    public int Vectors_General_MaxCountPerPeriod => 
        propertyRepository.Vectors_General_MaxCountPerPeriod.Value;

    /// <inheritdoc/>
    public bool IntuneSoftware_EnableNonWindowsDevices => 
        propertyRepository.IntuneSoftware_EnableNonWindowsDevices.Value;
    
    /// <inheritdoc/>
    public bool IntuneSoftware_UseOnlyV1GraphApi => 
        propertyRepository.IntuneSoftware_UseOnlyV1GraphApi.Value;

    /// <inheritdoc/>
    public bool AzureOpenAI_Enabled => 
        propertyRepository.AzureOpenAI_Enabled.Value;

    /// <inheritdoc/>
    public string MimerexStandardSenderAddress => 
        propertyRepository.MimerexStandardSenderAddress.Value;

    /// <inheritdoc/>
    public int AM_AssetCheck_NotificationDelayMinutes => 
        propertyRepository.AM_AssetCheck_NotificationDelayMinutes.Value;

    /// <inheritdoc/>
    public string Microsoft_GraphApi_Url => 
        propertyRepository.Microsoft_GraphApi_Url.Value;

    /// <inheritdoc/>
    public int Microsoft_GraphApi_Port => 
        propertyRepository.Microsoft_GraphApi_Port.Value;

    /// <inheritdoc/>
    public int Vectors_Tickets_MaxCount => 
        propertyRepository.Vectors_Tickets_MaxCount.Value;

    /// <inheritdoc/>
    public int Vectors_Tickets_MaxMonths => 
        propertyRepository.Vectors_Tickets_MaxMonths.Value;
    
    /// <inheritdoc/>
    public DateTime ObjectRules_LastSortTime
    {
        // Nothing here reads the clock, so callers supply the time that is stored.
        get => propertyRepository.ObjectRules_LastSortTime.Value;
        set => propertyRepository.ObjectRules_LastSortTime.Value = value;
    } 

    /// <inheritdoc/>
    public bool AutomaticContentTranslation_Enabled => 
        propertyRepository.AutomaticContentTranslation_Enabled.Value;

    /// <inheritdoc/>
    public string RestApiUrl => 
        propertyRepository.RestApiUrl.Value;

    /// <inheritdoc/>
    public DateTime? Holidays_LastUpdate 
    {
        // It is nullable and writable, and null passes through in both directions.
        get => propertyRepository.Holidays_LastUpdate.Value;
        set => propertyRepository.Holidays_LastUpdate.Value = value;
    }

    /// <inheritdoc/>
    public string ImportM365Licenses_AtHours => 
        propertyRepository.ImportM365Licenses_AtHours.Value;
    
    /// <inheritdoc/>
    public bool CustomerFeedback_Disable => 
        propertyRepository.CustomerFeedback_Disable.Value;
}
