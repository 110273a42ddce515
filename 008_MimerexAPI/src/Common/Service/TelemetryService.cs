/*
 * Gathers a usage snapshot of one installation as a flat list of TelemetryData entries, each with
 * a descriptive Name and one value. GetTelemetryDataAsync awaits each query in turn, so the
 * entries always come out in the same order. It adds a fixed set of general metrics first, then
 * blocks that appear only when the activation service reports the matching modules. It ends by
 * attaching any stored feedback responses as JSON and then deleting them, so each call consumes
 * the responses it reports.
 */
namespace Mimerex.API.Common.Service;

using Mimerex.API.AM.Model.Detection;
using Mimerex.API.AM.Model.Detection.Sccm;
using static Mimerex.API.AM.Model.Kind;
using Mimerex.API.AM.Model.Print;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model.ExternalServices;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using System.Text.Json;

/// <summary>
/// Telemetry collector behind ITelemetryService, built on ServiceBase. Being internal, it is
/// reachable from outside its assembly only through that interface. It holds no mutable state of
/// its own: every field is an injected dependency set once in the constructor. Each call to
/// GetTelemetryDataAsync builds a fresh list, so calls do not share results.
/// </summary>
internal class TelemetryService : ServiceBase, ITelemetryService
{
    /// <summary>
    /// Consulted before each module-gated block. The SD and AM flags are read from it once per
    /// call, but the other module checks ask it again at the point where their block starts.
    /// </summary>
    private readonly IActivationKeyService _activationService;
    private readonly IPersonService _personService;
    private readonly IUserCounterRepository _userCounterRepository;
    private readonly IPersonRepository _personRepository;
    private readonly IAppsRepository _appsRepository;
    private readonly IMSEntraTenantService _msEntraTenantService;
    private readonly IExternalServiceRepository _externalServiceRepository;
    private readonly ICustomFieldRepository _customFieldRepository;
    private readonly IDetectionRepository _detectionRepository;
    private readonly IObjectRightService _objectRightService;
    private readonly IObjectRepository _objectRepository;
    private readonly IAMDocumentRepository _amDocumentRepository;
    private readonly ISectionRepository _sectionRepository;
    private readonly IKnowledgeBaseRepository _knowledgeBaseRepository;
    private readonly ITicketRepository _ticketRepository;
    private readonly ISectionService _sectionService;
    private readonly ITicketTemplateRepository _ticketTemplateRepository;
    private readonly ISettingsAmService _settingsAmService;
    private readonly IProductRepository _productRepository;
    private readonly IIntuneSoftwareService _intuneSoftwareService;
    private readonly IIntuneRepository _intuneRepository;
    private readonly ISccmRepository _sccmRepository;
    private readonly ICustomColumnsService _customColumnsService;
    private readonly ISamAlertsService _samAlertsService;
    private readonly IAssetAssignmentRepository _assetAssignmentRepository;
    private readonly IAssetAssignmentService _assetAssignmentService;
    private readonly IObjectRuleRepository _objectRuleRepository;
    private readonly IObjectRelationRepository _objectRelationRepository;
    private readonly IPropertyRepository _propertyRepository;
    private readonly ITicketService _ticketService;
    private readonly ITicketTaskService _ticketTaskService;
    private readonly ISmtpService _smtpService;
    private readonly IEmailSubscriptionsService _emailSubscriptionsService;
    private readonly IAutomaticMonitorCreationService _automaticMonitorCreationService;
    private readonly IObjectClassRepository _objectClassRepository;
    private readonly ILicenseRepository _licenseRepository;
    private readonly IConnectorRepository _connectorRepository;
    private readonly ITicketStatesRepository _ticketStatesRepository;
    private readonly IFeedbackRepository _feedbackRepository;
    private readonly IObjectPrintRepository _objectPrintRepository;
    private readonly IOpeningHoursRepository _openingHoursRepository;
    private readonly ISolversAvailabilityRepository _solversAvailabilityRepository;
    /// <summary>
    /// Supplies the SQL Server description that is serialized into one of the always-present JSON
    /// entries.
    /// </summary>
    private readonly IDatabaseService _databaseService;

    /// <summary>
    /// Stores every dependency as given, without null checks. A null dependency therefore fails
    /// only when the first metric that uses it is reached, with a NullReferenceException raised
    /// part way through the run.
    /// </summary>
    public TelemetryService(
        IActivationKeyService activationService,
        IPersonService personService,
        IUserCounterRepository userCounterRepository,
        IPersonRepository personRepository,
        IAppsRepository appsRepository,
        IMSEntraTenantService msEntraTenantService,
        IExternalServiceRepository externalServiceRepository,
        ICustomFieldRepository customFieldRepository,
        IDetectionRepository detectionRepository,
        IObjectRightService objectRightService,
        IObjectRepository objectRepository,
        IAMDocumentRepository amDocumentRepository,
        ISectionRepository sectionRepository,
        IKnowledgeBaseRepository knowledgeBaseRepository,
        ITicketRepository ticketRepository,
        ISectionService sectionService,
        ITicketTemplateRepository ticketTemplateRepository,
        ISettingsAmService settingsAmService,
        IProductRepository productRepository,
        IIntuneSoftwareService intuneSoftwareService,
        IIntuneRepository intuneRepository,
        ISccmRepository sccmRepository,
        ICustomColumnsService customColumnsService,
        ISamAlertsService samAlertsService,
        IAssetAssignmentRepository assetAssignmentRepository,
        IAssetAssignmentService assetAssignmentService,
        IObjectRuleRepository objectRuleRepository,
        IObjectRelationRepository objectRelationRepository,
        IPropertyRepository propertyRepository,
        ITicketService ticketService,
        ITicketTaskService ticketTaskService,
        ISmtpService smtpService,
        IEmailSubscriptionsService emailSubscriptionsService,
        IAutomaticMonitorCreationService automaticMonitorCreationService,
        IObjectClassRepository objectClassRepository,
        ILicenseRepository licenseRepository,
        IConnectorRepository connectorRepository,
        ITicketStatesRepository ticketStatesRepository,
        IFeedbackRepository feedbackRepository,
        IObjectPrintRepository objectPrintRepository,
        IOpeningHoursRepository openingHoursRepository,
        ISolversAvailabilityRepository solversAvailabilityRepository,
        IDatabaseService databaseService)
    {
        _activationService = activationService;
        _personService = personService;
        _userCounterRepository = userCounterRepository;
        _personRepository = personRepository;
        _appsRepository = appsRepository;
        _msEntraTenantService = msEntraTenantService;
        _externalServiceRepository = externalServiceRepository;
        _customFieldRepository = customFieldRepository;
        _detectionRepository = detectionRepository;
        _objectRightService = objectRightService;
        _objectRepository = objectRepository;
        _amDocumentRepository = amDocumentRepository;
        _sectionRepository = sectionRepository;
        _knowledgeBaseRepository = knowledgeBaseRepository;
        _ticketRepository = ticketRepository;
        _sectionService = sectionService;
        _ticketTemplateRepository = ticketTemplateRepository;
        _settingsAmService = settingsAmService;
        _productRepository = productRepository;
        _intuneSoftwareService = intuneSoftwareService;
        _intuneRepository = intuneRepository;
        _sccmRepository = sccmRepository;
        _customColumnsService = customColumnsService;
        _samAlertsService = samAlertsService;
        _assetAssignmentRepository = assetAssignmentRepository;
        _assetAssignmentService = assetAssignmentService;
        _objectRuleRepository = objectRuleRepository;
        _objectRelationRepository = objectRelationRepository;
        _propertyRepository = propertyRepository;
        _ticketService = ticketService;
        _ticketTaskService = ticketTaskService;
        _smtpService = smtpService;
        _emailSubscriptionsService = emailSubscriptionsService;
        _automaticMonitorCreationService = automaticMonitorCreationService;
        _objectClassRepository = objectClassRepository;
        _licenseRepository = licenseRepository;
        _connectorRepository = connectorRepository;
        _ticketStatesRepository = ticketStatesRepository;
        _feedbackRepository = feedbackRepository;
        _objectPrintRepository = objectPrintRepository;
        _openingHoursRepository = openingHoursRepository;
        _solversAvailabilityRepository = solversAvailabilityRepository;
        _databaseService = databaseService;
    }

    /// <summary>
    /// Builds the metric list in a fixed order: general metrics, then the AM, SD and combined
    /// blocks, then single-module blocks, then feedback. The cancellation token is forwarded to
    /// every awaited repository call. The synchronous calls do not take it, so cancellation is
    /// noticed only at the next awaited call. Any exception from a dependency ends the whole run,
    /// and the entries gathered so far are not returned.
    /// </summary>
    public async Task<IEnumerable<TelemetryData>> GetTelemetryDataAsync(CancellationToken cancellationToken)
    {
        // Shared by every JsonValue serialization in this method. WhenWritingNull drops
        // null-valued properties from the written JSON instead of writing "x": null. No naming
        // policy is set, so property names keep the case they have in code. This is why the
        // anonymous objects below use lower-case names such as subscriptions and formGuid.
        JsonSerializerOptions serializerOptions = new() { DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull };

        // The only collection the method fills. It is returned as IEnumerable, and the caller
        // receives it in the exact order of the Add calls below.
        List<TelemetryData> telemetryData = new List<TelemetryData>();
        // SD metrics count as active when either the Sd or the Sph module is licensed. The result
        // is kept in a local so that the SD block and the combined AM-and-SD block use the same
        // answer.
        var isSdModuleActivated = _activationService.IsModuleActivated(Global.ModuleInfo.ModuleId.Sd)
            || _activationService.IsModuleActivated(Global.ModuleInfo.ModuleId.Sph);
        // Computed once and reused by the AM block and by the combined block that needs both AM
        // and SD.
        var isAmModuleActivated = _activationService.IsModuleActivated(Global.ModuleInfo.ModuleId.Am);
        // includeRemoved: false leaves removed persons out of the total.
        var persons = _personService.GetAll(includeRemoved: false);
        // Count() enumerates whatever GetAll returns, so the whole non-removed person set is
        // materialized just to get its size.
        telemetryData.Add(new TelemetryData
        {
            Name = "Users - Total number of users in DB",
            IntValue = persons.Count()
        });
        
        // The repository result is serialized as it comes back, so the JSON shape follows that
        // result type. Null members are dropped because of serializerOptions.
        telemetryData.Add(new TelemetryData
        {
            Name = "Users - number of locales per users",
            JsonValue = JsonSerializer.Serialize(await _userCounterRepository.GetActiveUserLocalesCountAsync(cancellationToken), serializerOptions)
        });
        
        telemetryData.Add(new TelemetryData
        {
            Name = "Users - Number of users in system groups",
            JsonValue = JsonSerializer.Serialize(await _userCounterRepository.GetMembersInSystemRolesAsync(cancellationToken), serializerOptions),
        });
        
        // Only whether at least one active user came from the directory import matters. The user
        // records themselves are not sent; Any() stops after the first element.
        telemetryData.Add(new TelemetryData
        {
            Name = "Users - The customer imports users and groups from AAD",
            BoolValue = (await _personRepository.GetActiveMsEntraUsersAsync(cancellationToken)).Any()
        });
        
        // The parentheses around the await make the awaited count itself the value, not a task.
        telemetryData.Add(new TelemetryData
        {
            Name = "Apps - The number of enabled apps",
            IntValue = (await _appsRepository.GetEnabledCountAsync(cancellationToken))
        });

        // Tenants are counted in memory after GetAll, not with a count query.
        telemetryData.Add(new TelemetryData
        {
            Name = "Microsoft Multidomain Authentication - Number of tenants",
            IntValue = _msEntraTenantService.GetAll().Count()
        });
        
        // The property is read through .Value at call time, so the entry reflects the stored
        // setting at the moment telemetry runs.
        telemetryData.Add(new TelemetryData
        {
            Name = "Settings - Enable Insider preview",
            BoolValue = _propertyRepository.InsiderPreview.Value,
        });

        // The outbound mail type is reported as the string the SMTP service returns, with no
        // mapping done here.
        telemetryData.Add(new TelemetryData
        {
            Name = "Settings - Outbound emails type",
            StringValue = _smtpService.GetSendingMessageType()
        });
        
        // The string argument names which usage measure is read for the service type. The same
        // type and measure pairs are reused in the 30-day entries below, so each lifetime total
        // has a matching recent figure.
        telemetryData.Add(new TelemetryData
        {
            Name = "External service - Total tokens spent - Azure Open AI",
            IntValue = _externalServiceRepository.GetTotalUsage(ExternalServiceType.AzureOpenAI, "TotalTokens")
        });

        telemetryData.Add(new TelemetryData
        {
            Name = "External service - Total text length translated - Azure AI Translator",
            IntValue = _externalServiceRepository.GetTotalUsage(ExternalServiceType.AutomaticContentTranslation, "TextLength")
        });

        telemetryData.Add(new TelemetryData
        {
            Name = "External service - Total queries - Azure AI Vission",
            IntValue = _externalServiceRepository.GetTotalUsage(ExternalServiceType.AzureComputerVision, "Queries")
        });
        
        telemetryData.Add(new TelemetryData
        {
            Name = "External service - Total queries - Conversational Language Understanding",
            IntValue = _externalServiceRepository.GetTotalUsage(ExternalServiceType.ConversationalLanguageUnderstanding, "Queries")
        });
        
        // The third argument is null here. The Chatbot entry below passes a feature name in that
        // position instead, and that argument is the only difference between the two Azure OpenAI
        // 30-day figures.
        telemetryData.Add(new TelemetryData
        {
            Name = "External service - Total tokens spent for last 30 days - Azure Open AI",
            IntValue = _externalServiceRepository.GetLastMonthUsage(ExternalServiceType.AzureOpenAI, "TotalTokens", null)
        });
        
        telemetryData.Add(new TelemetryData
        {
            Name = "External service - Total text length translated for last 30 days - Azure AI Translator",
            IntValue = _externalServiceRepository.GetLastMonthUsage(ExternalServiceType.AutomaticContentTranslation, "TextLength", null)
        });

        telemetryData.Add(new TelemetryData
        {
            Name = "External service - Total queries for last 30 days - Azure AI Vission",
            IntValue = _externalServiceRepository.GetLastMonthUsage(ExternalServiceType.AzureComputerVision, "Queries", null)
        });

        telemetryData.Add(new TelemetryData
        {
            Name = "External service - Total queries for last 30 days - Conversational Language Understanding",
            IntValue = _externalServiceRepository.GetLastMonthUsage(ExternalServiceType.ConversationalLanguageUnderstanding, "Queries", null)
        });
        
        // feature is passed by name, so this reads token usage for the Chatbot feature alone. The
        // other arguments are the same as in the general Azure OpenAI 30-day entry.
        telemetryData.Add(new TelemetryData
        {
            Name = "External service - Total tokens spent for last 30 days - Chatbot",
            IntValue = _externalServiceRepository.GetLastMonthUsage(ExternalServiceType.AzureOpenAI, "TotalTokens", feature: "Chatbot")
        });

        // Uses the same call and arguments as the earlier vision-queries total, reported under
        // this separate name.
        telemetryData.Add(new TelemetryData
        {
            Name = "External service - Images processed by OCR",
            IntValue = _externalServiceRepository.GetTotalUsage(ExternalServiceType.AzureComputerVision, "Queries"),
        });

        // Counts only custom fields the repository marks as included in integrations and reports,
        // not every defined custom field.
        telemetryData.Add(new TelemetryData
        {
            Name = "Number of custom fields included in integrations and reports",
            IntValue = await _customFieldRepository.GetIncludedCustomFieldCountAsync(cancellationToken)
        });

        // ToLookup groups addresses by subscription Id, so several addresses can share an Id.
        // Indexing a lookup with a key it lacks returns an empty sequence rather than throwing.
        // Because of that, a subscription kind with no addresses still produces an empty list
        // below.
        var emails = (await _emailSubscriptionsService.GetEmailsAsync(cancellationToken)).ToLookup(x => x.Id,  x => x.EmailAddress);

        // Maps lookup key 1 to serviceNotifications and key 2 to productUpdates; addresses under
        // any other Id are not sent. Example: the rows (1, a), (1, b) and (2, c) become
        // {"subscriptions":{"serviceNotifications":["a","b"],"productUpdates":["c"]}}. The lists
        // are always present, even when empty.
        telemetryData.Add(new TelemetryData
        {
            Name = $"Subscriptions emails",
            JsonValue = JsonSerializer.Serialize(new
            {
                subscriptions = new Dictionary<string, List<string>>
                {
                    ["serviceNotifications"] = emails[1].ToList(),
                    ["productUpdates"] = emails[2].ToList()
                }
            }, serializerOptions)
        });

        // The database server description is serialized as one JSON object. Its members are
        // whatever GetSqlServerInfoAsync returns, minus any null ones.
        telemetryData.Add(new TelemetryData
        {
            Name = $"SQL Server info",
            JsonValue = JsonSerializer.Serialize(await _databaseService.GetSqlServerInfoAsync(cancellationToken), serializerOptions)
        });

        // Asset metrics are collected only when the Am module is licensed. The SAM license counts
        // nested inside also need the Sam module.
        if (isAmModuleActivated)
        {            
            // When no default software scan method is stored, the entry carries an empty string
            // rather than null, so StringValue is always set for the two default-method entries.
            telemetryData.Add(new TelemetryData
            {
                Name = "AM – Scan profiles - Default SW scan method",
                StringValue = await _detectionRepository.GetDefaultDetectionMethodNameAsync(AM.Model.Detection.Detection.Kind.Software, cancellationToken) ?? string.Empty
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "AM – Scan profiles - Default HW scan method",
                StringValue = await _detectionRepository.GetDefaultDetectionMethodNameAsync(AM.Model.Detection.Detection.Kind.Hardware, cancellationToken) ?? string.Empty
            });
        
            // Reports whether the hardware detection method is enabled. This is separate from
            // which method is the default, which the entries above report.
            telemetryData.Add(new TelemetryData
            {
                Name = "AM – Scan profiles - HW scan enabled",
                BoolValue = await _detectionRepository.IsDetectionMethodEnabledAsync(AM.Model.Detection.Detection.Kind.Hardware, cancellationToken)
            });
            
            telemetryData.Add(new TelemetryData
            {
                Name = "AM – Scan profiles - SW scan enabled",
                BoolValue = await _detectionRepository.IsDetectionMethodEnabledAsync(AM.Model.Detection.Detection.Kind.Software, cancellationToken)
            });
                        
            // A synchronous check of whether object-tree permissions are in use. It does not take
            // the cancellation token.
            telemetryData.Add(new TelemetryData
            {
                Name = "AM – Use permissions in the object tree",
                BoolValue = _objectRightService.UsingNodeRights()
            });
            
            // The next five entries are counts from the object repository, each a separate awaited
            // query, so every count is taken at a slightly different moment.
            telemetryData.Add(new TelemetryData
            {
                Name = "Objects – number of objects",
                IntValue = await _objectRepository.GetCountAsync(cancellationToken)
            });
            
            telemetryData.Add(new TelemetryData
            {
                Name = "Objects – number of computers",
                IntValue = await _objectRepository.GetComputerCountAsync(cancellationToken)
            });
            
            telemetryData.Add(new TelemetryData
            {
                Name = "Objects – the number of objects in warehouse",
                IntValue = await _objectRepository.GetCountInWarehouseAsync(cancellationToken)
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "Users – Number of users with entrusted assets",
                IntValue = await _objectRepository.GetUserCountWithEntrustedAssetAsync(cancellationToken)
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "Objects – Number of warehouse objects",
                IntValue = await _objectRepository.GetObjectsCountTypeWarehouseAsync(cancellationToken)
            });
            
            // Document counts per type are sent as serialized JSON; the grouping keys come from
            // the repository result.
            telemetryData.Add(new TelemetryData
            {
                Name = "AM - Number of documents by type",
                JsonValue = JsonSerializer.Serialize(await _amDocumentRepository.GetDocumentsByTypeAsync(cancellationToken), serializerOptions)
            });
            
            telemetryData.Add(new TelemetryData
            {
                Name = "Objects - Number of objects linked to documents per document type",
                JsonValue = JsonSerializer.Serialize(await _objectRepository.GetObjectsCountLinkedToDocumentsByTypeAsync(cancellationToken), serializerOptions)
            });
            
            // Counts paper-signed documents with the shared SignedDocumentsLastYearAsync method.
            // The Web and ElectronicPen confirm types are counted further down under their own
            // module gates, so each type appears only when its gate is met.
            telemetryData.Add(new TelemetryData
            {
                Name = "AM - Print – Count of signed documents on paper in the last year",
                IntValue = await _amDocumentRepository.SignedDocumentsLastYearAsync(ObjectsPrintModel.TransferConfirmType.Paper, cancellationToken)
            });

            // True when a custom asset label exists; the label itself is not sent.
            telemetryData.Add(new TelemetryData
            {
                Name = "AM - Print – Is the customer using custom asset label",
                BoolValue = await _objectPrintRepository.CustomAssetLabelExists(cancellationToken)
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "AM - Print – Number of objects with asset label generated",
                IntValue = await _objectPrintRepository.GetNumberOfObjectsWithAssetLabelGenerated(cancellationToken)
            });
            
            // Object types with a responsible person are serialized as JSON, so the result may
            // list several types in one entry.
            telemetryData.Add(new TelemetryData
            {
                Name = "AM - Types of objects with Person responsible for asset",
                JsonValue = JsonSerializer.Serialize(await _objectRepository.GetObjectTypesWithPersonResponsibleForAsset(cancellationToken), serializerOptions)
            });
            
            // Counts objects that received relations by copying, as reported by the relation
            // repository.
            telemetryData.Add(new TelemetryData
            {
                Name = "AM - Copy relations - number of objects with copied relations",
                IntValue = await _objectRelationRepository.GetObjectsWithCopiedRelationsCountAsync(cancellationToken)
            });
            
            telemetryData.Add(new TelemetryData
            {
                Name = "AM - Replace - number of replaced objects",
                IntValue = await _objectRepository.GetReplacedObjectsNumberAsync(cancellationToken)
            });

            // This check runs only inside the AM block, so these license counts need both Am and
            // Sam to be licensed.
            if (_activationService.IsModuleActivated(Global.ModuleInfo.ModuleId.Sam))
            {
                // The first two SAM entries read different license counts for the same license
                // family from the license repository.
                telemetryData.Add(new TelemetryData
                {
                    Name = "AM - SAM - M365 license count",
                    IntValue = await _licenseRepository.GetM365LicensesCountAsync(cancellationToken)
                });

                telemetryData.Add(new TelemetryData
                {
                    Name = "AM - SAM - Number of exceeded licenses",
                    IntValue = await _licenseRepository.GetM365ExceededLicensesCountAsync(cancellationToken)
                });

                // Counts licenses assigned to disabled accounts, with the same license repository
                // used by the two entries above.
                telemetryData.Add(new TelemetryData
                {
                    Name = "AM - SAM - Number of exceeded licenses",
                    IntValue = await _licenseRepository.GetM365LicensesAssignedToDisabledAccountsCountAsync(cancellationToken)
                });
            }
        }
        
        // Service desk metrics, gated by the combined Sd/Sph flag computed at the top of the
        // method.
        if (isSdModuleActivated)
        {
            // The next six entries are role-based user counts from the user counter repository.
            // Each is a separate query, so a user can appear in more than one of them.
            telemetryData.Add(new TelemetryData
            {
                Name = "Users - Number of requesters",
                IntValue = await _userCounterRepository.GetRequestersCountAsync(cancellationToken)
            });
            
            telemetryData.Add(new TelemetryData
            {
                Name = "Users - Number of main solvers",
                IntValue = await _userCounterRepository.GetMainSolversCountAsync(cancellationToken)
            });
            
            telemetryData.Add(new TelemetryData
            {
                Name = "Users - Number of solvers",
                IntValue = await _userCounterRepository.GetSolversCountAsync(cancellationToken)
            });
            
            telemetryData.Add(new TelemetryData
            {
                Name = "Users - Number of exceptional solvers",
                IntValue = await _userCounterRepository.GetExceptionalSolversCountAsync(cancellationToken)
            });
            
            telemetryData.Add(new TelemetryData
            {
                Name = "Users - Number of managers",
                IntValue = await _userCounterRepository.GetManagersCountAsync(cancellationToken)
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "Users - Number of ticket writers",
                IntValue = await _userCounterRepository.GetRequestReportersCountAsync(cancellationToken)
            });

            // The empty condition is the unfiltered baseline. The filtered counts that follow, and
            // the satisfaction-survey count further down, pass a fragment that starts with "and"
            // to the same method.
            telemetryData.Add(new TelemetryData
            {
                Name = "SD – Services - Number of services in the tree",
                IntValue = await _sectionRepository.GetCountAsync(customCondition: "", cancellationToken)
            });

            // nameof ties the column name to the tHdSection property. If the property is renamed,
            // the SQL fragment changes with it and does not go stale. The value 1 matches a bit
            // column that is set.
            telemetryData.Add(new TelemetryData
            {
                Name = "SD – Services - Number of services displayed in the service catalog",
                IntValue = await _sectionRepository.GetCountAsync(customCondition: $"and {nameof(tHdSection.ShowInServiceCatalog)} = 1", cancellationToken)
            });

            // Same pattern as the catalog count: it counts services whose guest-access bit column
            // is set.
            telemetryData.Add(new TelemetryData
            {
                Name = "SD - Services - Number of services with enabled Enable guest access to ticket detail",
                IntValue = await _sectionRepository.GetCountAsync(customCondition: $"and {nameof(tHdSection.GuestCanSeeTickets)} = 1", cancellationToken)
            });

            // The four knowledge base entries are separate aggregate queries covering articles,
            // positive ratings, negative ratings and views.
            telemetryData.Add(new TelemetryData
            {
                Name = "Knowledge Base – Total number of articles",
                IntValue = await _knowledgeBaseRepository.GetArticlesCountAsync(cancellationToken)
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "Knowledge Base – Total number of positive ratings",
                IntValue = await _knowledgeBaseRepository.GetArticlesPositiveRatingCountAsync(cancellationToken)
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "Knowledge Base – Total number of negative ratings",
                IntValue = await _knowledgeBaseRepository.GetArticlesNegativeRatingCountAsync(cancellationToken)
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "Knowledge Base – Total number of views",
                IntValue = await _knowledgeBaseRepository.GetArticlesViewsCountAsync(cancellationToken)
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "Tickets - The total number of tickets",
                IntValue = await _ticketRepository.GetCountAsync(cancellationToken)
            });

            // Counts users whose ticket list is set to table display, read from the user counter
            // repository.
            telemetryData.Add(new TelemetryData
            {
                Name = "Views – Tickets - Number of users using the \"Table\" mode",
                IntValue = await _userCounterRepository.GetUserCountWithRequestsDisplayedInTableAsync(cancellationToken)
            });

            // Counts services that have a solver team assigned.
            telemetryData.Add(new TelemetryData
            {
                Name = "SD – Services - Number of services with set up solver teams",
                IntValue = await _sectionRepository.GetCountWithSolverGroupAsync(cancellationToken)
            });
            
            // Each assistant feature is picked by a string literal. The compiler does not check
            // these strings, so each must match the stored feature name exactly to be counted.
            // These calls are synchronous.
            telemetryData.Add(new TelemetryData
            {
                Name = "SD - Services - Number of services with enabled Detect major incident",
                IntValue = _externalServiceRepository.ServicesWithEnabledFeature("AssistantDetectMajorIncident")
            });
            
            telemetryData.Add(new TelemetryData
            {
                Name = "SD - Services - Number of services with enabled Find similar tickets",
                IntValue = _externalServiceRepository.ServicesWithEnabledFeature("AssistantFindSimilarTickets")
            });
            
            telemetryData.Add(new TelemetryData
            {
                Name = "SD - Services - Number of services with enabled Find tickets solution",
                IntValue = _externalServiceRepository.ServicesWithEnabledFeature("AssistantFindTicketsSolution")
            });
            
            telemetryData.Add(new TelemetryData
            {
                Name = "SD - Services - Number of services with enabled Recommend services for tickets",
                IntValue = _externalServiceRepository.ServicesWithEnabledFeature("AssistantRecommendServicesForTickets")
            });
            
            telemetryData.Add(new TelemetryData
            {
                Name = "SD - Services - Number of services with enabled - Show Summary",
                IntValue = _externalServiceRepository.ServicesWithEnabledFeature("AssistantShowSummary")
            });
            
            telemetryData.Add(new TelemetryData
            {
                Name = "SD - Services - Number of services with enabled - Show Solution proposal",
                IntValue = _externalServiceRepository.ServicesWithEnabledFeature("AssistantShowSolutionProposal")
            });
            
            // Reads the custom-workflow flag through .Value at call time, the same way as the
            // insider-preview setting.
            telemetryData.Add(new TelemetryData
            {
                Name = "SD - Service - Custom workflow enabled",
                BoolValue = _propertyRepository.ShowCustomWorkflow.Value,
            });

            // Counts SLAs in use on services, as opposed to all configured SLAs.
            telemetryData.Add(new TelemetryData
            {
                Name = "SD – SLA - Total number of SLAs used on services",
                IntValue = await _sectionRepository.GetCountOfUsedSlasAsync(cancellationToken)
            });

            // Counts configured operating-hour definitions; the holiday regions they use are
            // reported separately below.
            telemetryData.Add(new TelemetryData
            {
                Name = "SD – SLA - Number of configured operating hours",
                IntValue = await _openingHoursRepository.GetConfiguredOpeningHoursCountAsync(cancellationToken)
            });
            
            // Joins the returned country codes with a comma and a space. For example, the codes XX
            // and YY give "XX, YY". An empty result gives an empty string, not null.
            telemetryData.Add(new TelemetryData
            {
                Name = "SD – SLA – Operating hours – Used holiday regions",
                StringValue = string.Join(", ", await _openingHoursRepository.GetUsedHolidayRegionCountryCodesAsync(cancellationToken))
            });

            // Counts processes used on services; the next entry narrows this to processes that
            // have approval.
            telemetryData.Add(new TelemetryData
            {
                Name = "SD – Processes – The total number of processes used on the services",
                IntValue = await _sectionRepository.GetCountOfUsedProcessesAsync(cancellationToken)
            });
            
            telemetryData.Add(new TelemetryData
            {
                Name = "SD - Processes - Number of processes with approval",
                IntValue = await _sectionRepository.GetCountOfUsedProcessesWithApprovalAsync(cancellationToken)
            });

            // The e-mail and Teams notification counts are separate queries, so a user who
            // receives both is counted in each.
            telemetryData.Add(new TelemetryData
            {
                Name = "User - Settings - Number of users who recieve notifications by e-mail",
                IntValue = await _userCounterRepository.GetCountWithEmailNotificationsAsync(cancellationToken),
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "User - Settings - Number of users who recieve notifications by Teams",
                IntValue = await _userCounterRepository.GetCountWithTeamsNotificationsAsync(cancellationToken),
            });
            
            // Counts only articles published to requesters, a subset of the total article count
            // above.
            telemetryData.Add(new TelemetryData
            {
                Name = "Knowledge Base - Number of articles published to requesters",
                IntValue = await _knowledgeBaseRepository.GetArticlesForRequestersCountAsync(cancellationToken)
            });

            // cancellationToken is passed by name, so any optional parameters between the kind and
            // the token keep their defaults. The Form and Email entries differ only in the ticket
            // kind they pass.
            telemetryData.Add(new TelemetryData
            {
                Name = "Tickets – the number of tickets created via the form in the last 30 days",
                IntValue = await _ticketRepository.GetCountCreatedThroughAsync(tActKind.ActKind.Form, cancellationToken: cancellationToken)
            });
            
            telemetryData.Add(new TelemetryData
            {
                Name = "Tickets – number of tickets created by loading message in the last 30 days",
                IntValue = await _ticketRepository.GetCountCreatedThroughAsync(tActKind.ActKind.Email, cancellationToken: cancellationToken)
            });
            
            // The average is reported as IntValue, so any fraction is handled inside the
            // repository before it reaches here.
            telemetryData.Add(new TelemetryData
            {
                Name = "Tickets – average number of tickets created in 1 month",
                IntValue = await _ticketRepository.GetAverageCountCreatedInMonthAsync(cancellationToken: cancellationToken)
            });
            
            // A synchronous call on the external service repository. Like the assistant feature
            // counts, it does not observe the cancellation token.
            telemetryData.Add(new TelemetryData
            {
                Name = "Tickets – Number of tickets with calculated similarity vector",
                IntValue = _externalServiceRepository.TicketsWithCalculatedSimilarityVector()
            });

            // Goes through the ticket service rather than a repository. The 12-month window is
            // part of the service method.
            telemetryData.Add(new TelemetryData
            {
                Name = "Tickets – Number of tickets for which an internal target has been set within the last 12 months",
                IntValue = await _ticketService.GetTicketCountWithInternalTargetWithinLast12MonthsAsync(cancellationToken)
            });
            
            // The total template count and the scheduled template count come from two separate
            // queries on the same repository.
            telemetryData.Add(new TelemetryData
            {
                Name = "Ticket templates - Total number of templates",
                IntValue = await _ticketTemplateRepository.GetCountAsync(cancellationToken)
            });
            
            telemetryData.Add(new TelemetryData
            {
                Name = "Ticket templates – Number of scheduled templates",
                IntValue = await _ticketTemplateRepository.GetPlannedCountAsync(cancellationToken)
            });
            
            // Total services with message loading enabled. The four entries that follow split this
            // by mail connection type, passing one MailServerConnectionTypeId each.
            telemetryData.Add(new TelemetryData
            {
                Name = "SD - Services - Number of services with enabled loading messages",
                IntValue = await _sectionRepository.GetCountOfServicesWithLoadingMessagesEnabled(cancellationToken)
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "SD - Services - Number of services with loading messages by Exchange Online - Graph API",
                IntValue = await _sectionRepository.GetCountOfServicesWithLoadingMessagesEnabledWithType(MailServerConnectionType.MailServerConnectionTypeId.MicrosoftGraphApi, cancellationToken)
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "SD - Services - Number of services with loading messages by Exchange Online - EWS",
                IntValue = await _sectionRepository.GetCountOfServicesWithLoadingMessagesEnabledWithType(MailServerConnectionType.MailServerConnectionTypeId.ExchangeOnlineOauth, cancellationToken)
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "SD - Services - Number of services with loading messages by Exchange server - Basic authentication",
                IntValue = await _sectionRepository.GetCountOfServicesWithLoadingMessagesEnabledWithType(MailServerConnectionType.MailServerConnectionTypeId.ExchangeServerBasic, cancellationToken)
            });
            
            telemetryData.Add(new TelemetryData
            {
                Name = "SD - Services - Number of services with loading messages by IMAP server",
                IntValue = await _sectionRepository.GetCountOfServicesWithLoadingMessagesEnabledWithType(MailServerConnectionType.MailServerConnectionTypeId.Imap, cancellationToken)
            });

            // Counts mentions from the user counter repository.
            telemetryData.Add(new TelemetryData
            {
                Name = "SD - Mentions - Total number of mentions used",
                IntValue = await _userCounterRepository.GetMentionsUsedCountAsync(cancellationToken)
            });

            // Reads the custom approval step flag through .Value at call time.
            telemetryData.Add(new TelemetryData
            {
                Name = "SD - Approval schemes - Custom approval step enabled",
                BoolValue = _propertyRepository.Approval_CustomStep_Enabled.Value
            });

            // The six status entries each count ticket states with one attribute. The two
            // non-mandatory entries divide states by whether they are resolved states.
            telemetryData.Add(new TelemetryData
            {
                Name = "SD - Status - Number of statuses with mandatory fields",
                IntValue = await _ticketStatesRepository.GetStatesCountWithMandatoryFieldsAsync(cancellationToken)
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "SD - Status - Number of statuses with non-mandatory fields (no resolved states)",
                IntValue = await _ticketStatesRepository.GetStatesCountWithNonMandatoryFieldsExcludingResolvedAsync(cancellationToken)
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "SD - Status - Number of statuses with non-mandatory fields (resolve states only)",
                IntValue = await _ticketStatesRepository.GetStatesCountWithNonMandatoryFieldsResolvedOnlyAsync(cancellationToken)
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "SD - Status - Number of statuses with notification for requesters",
                IntValue = await _ticketStatesRepository.GetStatesCountWithNotificationForRequestersAsync(cancellationToken)
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "SD - Status - Number of statuses with comment for requester",
                IntValue = await _ticketStatesRepository.GetStatesCountWithCommentForRequesterAsync(cancellationToken)
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "SD - Status - Number of statuses with custom javascript",
                IntValue = await _ticketStatesRepository.GetStatesCountWithCustomJavascriptAsync(cancellationToken)
            });

            // The six availability entries pair a tenant-level enabled count with a user-level
            // usage count for auto replies, calendar events and shift import.
            telemetryData.Add(new TelemetryData
            {
                Name = "SD – Number of tenants with automatic replies in MS Outlook enabled",
                IntValue = await _solversAvailabilityRepository.GetNumberOfAutoRepliesTenantsEnabledAsync(cancellationToken)
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "SD – Number of users synchronizing automatic replies from MS Outlook to Out of Office schedule",
                IntValue = await _solversAvailabilityRepository.GetNumberOfAutoRepliesUsersEnabledAsync(cancellationToken)
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "SD – Number of tenants with Calendar events import enabled",
                IntValue = await _solversAvailabilityRepository.GetNumberOfCalendarEventsTenantsEnabledAsync(cancellationToken)
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "SD – Number of users importing calendar events",
                IntValue = await _solversAvailabilityRepository.GetNumberOfCalendarEventsImportedUsersAsync(cancellationToken)
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "SD – Number of tenants with Teams Shifts import enabled",
                IntValue = await _solversAvailabilityRepository.GetNumberOfTeamsShiftsTenantsEnabledAsync(cancellationToken)
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "SD – Number of users importing Teams Shifts",
                IntValue = await _solversAvailabilityRepository.GetNumberOfTeamsShiftsImportedUsersAsync(cancellationToken)
            });
        }

        // These metrics link service desk data to asset objects, so they appear only when both the
        // AM flag and the SD flag are true.
        if (isAmModuleActivated && isSdModuleActivated)
        {
            telemetryData.Add(new TelemetryData
            {
                Name = "SD – Services - Number of services with Display on objects of the following type",
                IntValue = await _sectionRepository.GetCountConnectedToAssetAsync(cancellationToken)
            });

            // Counts tickets linked to an asset node.
            telemetryData.Add(new TelemetryData
            {
                Name = "Tickets – number of tickets linked to the object in AM",
                IntValue = await _ticketRepository.GetCountLinkedToNodeAsync(cancellationToken)
            });
            
            telemetryData.Add(new TelemetryData
            {
                Name = "SD – Services - Number of services with New object command promotion enabled",
                IntValue = await _sectionRepository.GetCountNewObjectCommandPromotionAsync(cancellationToken)
            });
        }

        // Gated only on the Workflow module, not on the SD flag, even though the counts concern
        // services and tickets.
        if (_activationService.IsModuleActivated(Global.ModuleInfo.ModuleId.Workflow))
        {
            telemetryData.Add(new TelemetryData
            {
                Name = "SD – Processes – Number of processes with automatic ticket creation",
                IntValue = await _sectionRepository.GetCountOfUsedProcessesWithAutomaticTicketCreationAsync(cancellationToken)
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "SD – Processes – Number of processes with automatic assign to the solver group",
                IntValue = await _sectionRepository.GetCountOfUsedProcessesWithAutomaticAssignToSolverGroupAsync(cancellationToken)
            });

            // The two task entries go through the ticket task service, and the 12-month window
            // sits inside each service method.
            telemetryData.Add(new TelemetryData
            {
                Name = "SD – Ticket tasks – Number of tickets with at least one task created in the last 12 months",
                IntValue = await _ticketTaskService.GetTicketCountWithTasksInLast12MonthsAsync(cancellationToken)
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "SD – Ticket tasks – Number of tickets for which at least one task has a due date set within the last 12 months",
                IntValue = await _ticketTaskService.GetTicketCountWithTaskDueDateWithinLast12MonthsAsync(cancellationToken)
            });
        }

        // The alert rules are fetched once and read by the four alert entries. The alert config is
        // fetched separately, inside the password entry.
        if (_activationService.IsModuleActivated(Global.ModuleInfo.ModuleId.Ehf))
        {
            var alertRules = _settingsAmService.GetTransferConfirmAlertRules();

            // Always true, because this entry is added only inside the Ehf gate; without the
            // module the entry is absent rather than false.
            telemetryData.Add(new TelemetryData
            {
                Name = "EHF – Module activated",
                BoolValue = true
            });

            // Web-signed documents, counted with the same repository method as the paper count in
            // the AM block but with the Web confirm type.
            telemetryData.Add(new TelemetryData
            {
                Name = "EHF - Print – Count of signed documents via web in the last year",
                IntValue = await _amDocumentRepository.SignedDocumentsLastYearAsync(ObjectsPrintModel.TransferConfirmType.Web, cancellationToken)
            });

            // The config is fetched directly at this point and only RequireUserAuthentication is
            // read from it.
            telemetryData.Add(new TelemetryData
            {
                Name = "EHF – Print – Required password when signing documents",
                BoolValue = _settingsAmService.GetTransferConfirmAlertConfig().RequireUserAuthentication
            });

            // Each alert entry looks up one rule by a fixed Id. If no rule has that Id,
            // FirstOrDefault returns null and ?. passes null on, so the entry carries a null
            // BoolValue rather than false.
            telemetryData.Add(new TelemetryData
            {
                Name = "EHF – Print – Alert recipient",
                BoolValue = alertRules.FirstOrDefault(rule => rule.Id == 2)?.Active
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "EHF – Print – Alert technician handing over",
                BoolValue = alertRules.FirstOrDefault(rule => rule.Id == 3)?.Active
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "EHF – Print – Alert recipient’s direct manager",
                BoolValue = alertRules.FirstOrDefault(rule => rule.Id == 5)?.Active
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "EHF – Print – Alert team",
                BoolValue = alertRules.FirstOrDefault(rule => rule.Id == 4)?.Active
            });

            // Whether web signing is in use at all, read from the document repository rather than
            // from the alert settings.
            telemetryData.Add(new TelemetryData
            {
                Name = "AM - Print – Sign documents over the web",
                BoolValue = await _amDocumentRepository.IsSigningOverWebUsedAsync(cancellationToken)
            });
        }

        // Electronic-pen signatures are counted when any of the three modules is licensed, so Ehf
        // alone is enough to include this entry.
        if (_activationService.IsModuleActivated(Global.ModuleInfo.ModuleId.Pk) ||
            _activationService.IsModuleActivated(Global.ModuleInfo.ModuleId.AssetAssignment) ||
            _activationService.IsModuleActivated(Global.ModuleInfo.ModuleId.Ehf))
        {
            telemetryData.Add(new TelemetryData
            {
                Name = "AM - Print – Count of signed documents by electronic pen in the last year",
                IntValue = await _amDocumentRepository.SignedDocumentsLastYearAsync(ObjectsPrintModel.TransferConfirmType.ElectronicPen, cancellationToken)
            });
        }

        // Needs either Pk or AssetAssignment. Ehf alone does not include this entry, unlike the
        // electronic-pen count above.
        if (_activationService.IsModuleActivated(Global.ModuleInfo.ModuleId.Pk) ||
            _activationService.IsModuleActivated(Global.ModuleInfo.ModuleId.AssetAssignment))
        {
            telemetryData.Add(new TelemetryData
            {
                Name = "Asset check - Number of found objects in the last year",
                IntValue = await _objectRepository.GetAuditedCountAsync(cancellationToken)
            });
        }
        
        // Both settings objects are fetched once up front and read by several entries below. The
        // notification check and the rule counts are separate awaited calls.
        if (_activationService.IsModuleActivated(Global.ModuleInfo.ModuleId.Pk))
        {
            var assetAssignmentSettings = await _assetAssignmentRepository.GetSettingsAsync(cancellationToken);
            var assetCheckSettings = await _assetAssignmentRepository.GetAssetCheckSettingsAsync(cancellationToken);

            // The first three entries copy flags straight from the asset assignment settings
            // object. Asset check confirmation comes from the separate check-settings object.
            telemetryData.Add(new TelemetryData
            {
                Name = "Asset assignment – Require user confirmation when asset responsibility changes",
                BoolValue = assetAssignmentSettings.RequireReceptionConfirmation
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "Asset assignment – Generate PDF document when user confirms asset assignment",
                BoolValue = assetAssignmentSettings.GeneratePdfByConfirmation
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "Asset assignment – Automatically send confirmation of returned asset",
                BoolValue = assetAssignmentSettings.SendNotificationOfReturnedAsset
            });

            // Computed by the asset assignment service rather than read from settings. It returns
            // true only if that service finds every default notification in use.
            telemetryData.Add(new TelemetryData
            {
                Name = "Asset assignment – Uses all default notifications",
                BoolValue = await _assetAssignmentService.AllDefaultNotificationsUsedAsync(cancellationToken)
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "Asset check – Automatic confirmation",
                BoolValue = assetCheckSettings.SendNotificationForConfirmation
            });

            // The first two object-rule entries count defined rules and total objects the rules
            // have moved.
            telemetryData.Add(new TelemetryData
            {
                Name = "AM - Object rules - Count of rules",
                IntValue = await _objectRuleRepository.GetRulesCountAsync(cancellationToken)
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "AM - Object rules - Number of objects moved by rules (total)",
                IntValue = await _objectRuleRepository.GetTotalMovedObjects(cancellationToken)
            });

            // DateTime.Now supplies the server's local current month and year, which are passed as
            // the two period arguments.
            telemetryData.Add(new TelemetryData
            {
                Name = "AM - Object rules - Number of objects moved by rules (last month)",
                IntValue = await _objectRuleRepository.GetMovedObjectInMonth(DateTime.Now.Month, DateTime.Now.Year, cancellationToken)
            });

            // Counts relation types used by risk management to determine properties.
            telemetryData.Add(new TelemetryData
            {
                Name = "Risk management – Number of used relations that determines properties",
                IntValue = await _objectRelationRepository.GetRiskManagementRelationTypesCountAsync(cancellationToken)
            });
        }
        
        // The only AI-gated metric is the count of knowledge base articles generated
        // automatically.
        if (_activationService.IsModuleActivated(Global.ModuleInfo.ModuleId.Ai))
        {
            telemetryData.Add(new TelemetryData
            {
                Name = "Knowledge Base AI Assistant - Number of generated articles",
                IntValue = await _knowledgeBaseRepository.GetAutoGeneratedCountAsync(cancellationToken)
            });
        }
        
        // The module gate and _samAlertsService.IsActivated are separate checks. The entry reports
        // the service's own flag, so it can be false even though the module is licensed.
        if (_activationService.IsModuleActivated(Global.ModuleInfo.ModuleId.SamAlerts))
        {
            telemetryData.Add(new TelemetryData
            {
                Name = $"AM – SAM alerts",
                BoolValue = _samAlertsService.IsActivated()
            });
            // Counts software products with e-mail notification, from the product repository.
            telemetryData.Add(new TelemetryData
            {
                Name = "AM – SAM alerts – Count of software notified by e-mail",
                IntValue = await _productRepository.GetSoftwareEmailNotifiedCountAsync(cancellationToken)
            });
            // Counts computers with an assigned software profile, read from the object repository.
            telemetryData.Add(new TelemetryData
            {
                Name = "AM - Number of computers with software profile",
                IntValue = await _objectRepository.GetAssignedSwProfileCountAsync(cancellationToken)
            });
        }

        // Reuses the filtered section count from the SD block with the UseFeedback column. It is
        // gated only on ServiceSatisfaction, not on the SD flag.
        if (_activationService.IsModuleActivated(Global.ModuleInfo.ModuleId.ServiceSatisfaction))
        {
            telemetryData.Add(new TelemetryData
            {
                Name = "SD – Services - Number of services with Use satisfaction survey",
                IntValue = await _sectionRepository.GetCountAsync(customCondition: $"and {nameof(tHdSection.UseFeedback)} = 1", cancellationToken)
            });
        }

        // Reports the connector's enabled flag and the number of services linked to it. Both are
        // gated on the KbSharepoint module.
        if (_activationService.IsModuleActivated(Global.ModuleInfo.ModuleId.KbSharepoint))
        {
            telemetryData.Add(new TelemetryData
            {
                Name = "Knowledge Base SharePoint Connector - Enabled",
                BoolValue = _propertyRepository.KnowledgeBase_Sharepoint_Enabled.Value
            });
            
            telemetryData.Add(new TelemetryData
            {
                Name = "Knowledge Base SharePoint Connector - Number of services",
                IntValue = await _sectionRepository.GetCountConnectedToSharepointAsync(cancellationToken)
            });
        }

        if (_activationService.IsModuleActivated(Global.ModuleInfo.ModuleId.Intune))
        {
            // True only when software detection is enabled and a scan ran within the last 90 days.
            // && short-circuits, so the repository scan check is skipped when detection is off.
            telemetryData.Add(new TelemetryData
            {
                Name = "MS Intune Connector - using SW discovery",
                BoolValue = _intuneSoftwareService.IsSoftwareDetectionEnabled() && _intuneRepository.HasIntuneSwScanInLast90Days()
            });
            // The two configuration-manager connection counts are also inside this gate. They
            // differ only in the SccmConnectionKind passed.
            telemetryData.Add(new TelemetryData
            {
                Name = "MS SCCM - Number of Administration Service connections",
                IntValue = await _sccmRepository.GetSccmConnectionCountAsync(SccmConnectionKind.AdministrationService, cancellationToken)
            });
            telemetryData.Add(new TelemetryData
            {
                Name = "MS SCCM - Number of DB connections",
                IntValue = await _sccmRepository.GetSccmConnectionCountAsync(SccmConnectionKind.Database, cancellationToken)
            });
        }

        if (_activationService.IsModuleActivated(Global.ModuleInfo.ModuleId.Intune) ||
            _activationService.IsModuleActivated(Global.ModuleInfo.ModuleId.AmsService))
        {
            // The monitor-creation settings are loaded once and read by the entries below.
            var automaticMonitorCreationModel = await _automaticMonitorCreationService.GetSettingsAsync(cancellationToken);

            telemetryData.Add(new TelemetryData
            {
                Name = "AM - Automatic monitor creation - Enabled",
                BoolValue = automaticMonitorCreationModel.IsEnabled
            });

            // PlaceAlongside true gives "Alongside a computer" and false gives "Under a computer";
            // no other value is possible.
            telemetryData.Add(new TelemetryData
            {
                Name = "AM - Automatic monitor creation - Default monitor placement",
                StringValue = automaticMonitorCreationModel.PlaceAlongside ? 
                    "Alongside a computer" : 
                    "Under a computer"
            });

            // Resolves the exception class ids to class records and joins their txtClass values
            // with a comma and a space. For example, two classes named A and B give "A, B". No
            // matching classes give an empty string.
            var monitorNamesCsv = string.Join(", ", _objectClassRepository
                .GetByIds(automaticMonitorCreationModel.ExceptionClassIds)
                .Select(c => c.txtClass));

            // An empty joined string is turned into null, so no exceptions is reported as a null
            // StringValue rather than "".
            telemetryData.Add(new TelemetryData
            {
                Name = "AM - Automatic monitor creation - Placement exception class IDs",
                StringValue = string.IsNullOrEmpty(monitorNamesCsv) ? null : monitorNamesCsv
            });

            // The denylist property is read as stored. It is sent below as it is, without parsing
            // or splitting.
            var serialNumberDenylist = _propertyRepository.AutomaticMonitorCreation_SerialNumberDenylist.Value;

            // The same empty-to-null rule as the exception classes: an empty or missing denylist
            // gives a null StringValue.
            telemetryData.Add(new TelemetryData
            {
                Name = "AM - Automatic monitor creation - Custom serial number exceptions",
                StringValue = string.IsNullOrEmpty(serialNumberDenylist) ? null : serialNumberDenylist
            });
        
            // ToDictionary throws if two ownership rows share a Name, and that would fail the
            // whole telemetry run. The names become the JSON property names.
            telemetryData.Add(new TelemetryData
            {
                Name = "AM - Automatic monitor creation - Number of monitors by ownership type",
                JsonValue = JsonSerializer.Serialize(
                    (await _automaticMonitorCreationService.GetOwnershipCountOnActiveMonitorsByTypeAsync(cancellationToken))
                        .ToDictionary(x => x.Name, x => x.MonitorCount),
                    serializerOptions)
            });
        }

        // Counts the columns the custom columns service returns for the NodeRelationCust table
        // name.
        if (_activationService.IsModuleActivated(Global.ModuleInfo.ModuleId.CustomFields))
        {
            telemetryData.Add(new TelemetryData
            {
                Name = "Custom fields – Number of NodeRelationCust fields",
                IntValue = _customColumnsService.GetAllColumns("NodeRelationCust").Count()
            });
        }

        // Both external-application connectors are reported under this one module gate. Each
        // connector's service ids are fetched once and used for both its service count and its
        // ticket count.
        if (_activationService.IsModuleActivated(Global.ModuleInfo.ModuleId.Jira))
        {
            // The string picks the external application. The returned service ids are passed on
            // below, so the ticket count covers only tickets in those services.
            var sectionIdsWithJiraIntegration = await _sectionService.GetServicesConnectedToExternalApplicationAsync("Jira", cancellationToken);
            
            telemetryData.Add(new TelemetryData
            {
                Name = "Jira Connector - Number of services",
                IntValue = sectionIdsWithJiraIntegration.Count()
            });
            
            telemetryData.Add(new TelemetryData
            {
                Name = "Jira Connector - Number of tickets",
                IntValue = await _ticketRepository.GetCountConnectedToExternalApplicationAsync(sectionIdsWithJiraIntegration, cancellationToken)
            });

            // Same pattern for the second external application: its service ids feed both the
            // service count and its ticket query.
            var sectionIdsWithAzureDevopsIntegration = await _sectionService.GetServicesConnectedToExternalApplicationAsync("AzureDevOps", cancellationToken);
            
            telemetryData.Add(new TelemetryData
            {
                Name = "Azure DevOps Connector - Number of services",
                IntValue = sectionIdsWithAzureDevopsIntegration.Count()
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "Azure DevOps Connector - Number of tickets",
                IntValue = await _ticketRepository.GetCountConnectedToExternalApplicationAsync(sectionIdsWithAzureDevopsIntegration, cancellationToken)
            });
        }

        // The two remote-access tools each report whether a token is stored, plus session and
        // request counts. Only the fact that a token is present is sent, never the token.
        if (_activationService.IsModuleActivated(Global.ModuleInfo.ModuleId.RemoteAccessTools))
        {
            telemetryData.Add(new TelemetryData
            {
                Name = "Splashtop Connector - Splashtop token set",
                BoolValue = !string.IsNullOrEmpty(_propertyRepository.SplashtopToken.Value),
            });

            // The first tool's two counts both come from the object repository.
            telemetryData.Add(new TelemetryData
            {
                Name = "Splashtop Connector - Number of initiated unattended sessions",
                IntValue = await _objectRepository.GetSplashtopUnattendedConnectionCountAsync(cancellationToken)
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "Splashtop Connector - Number of attended connection requests",
                IntValue = await _objectRepository.GetSplashtopAttendedConnectionRequestCountAsync(cancellationToken)
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "TeamViewer Connector - TeamViewer token set",
                BoolValue = !string.IsNullOrEmpty(_propertyRepository.TeamViewerToken.Value),
            });

            telemetryData.Add(new TelemetryData
            {
                Name = "TeamViewer Connector - Number of initiated unattended sessions",
                IntValue = await _objectRepository.GetTeamViewerUnattendedConnectionCountAsync(cancellationToken)
            });

            // The second tool's attended-request count is read from the ticket repository, while
            // its unattended-session count comes from the object repository.
            telemetryData.Add(new TelemetryData
            {
                Name = "TeamViewer Connector - Number of attended connection requests",
                IntValue = await _ticketRepository.GetTeamViewerAttendedConnectionRequestCountAsync(cancellationToken)
            });
        }

        // Imported devices are counted by the KindCode brought in through the static using of
        // Kind.
        if (_activationService.IsModuleActivated(Global.ModuleInfo.ModuleId.CiscoMeraki))
        {
            telemetryData.Add(new TelemetryData
            {
                Name = "Cisco Meraki Connector - Number of imported devices",
                IntValue = await _connectorRepository.GetNumberOfImportedDevicesAsync(KindCode.CiscoMerakiDeviceId, cancellationToken)
            });
        }

        // ToList materializes the responses once, so the same set feeds both the serialized entry
        // and the ids passed to the delete below.
        var responses = (await _feedbackRepository.GetAllResponsesAsync(cancellationToken)).ToList();

        // With no responses, neither the entry nor the delete call happens, so a run without
        // feedback adds nothing here.
        if (responses.Count > 0)
        {
            // Each response is reduced to its form guid, submitted date and stored answers, using
            // lower-case property names. The response Id is not included in the JSON and is used
            // only for the delete.
            telemetryData.Add(new TelemetryData
            {
                Name = $"Feedback - responses",
                JsonValue = JsonSerializer.Serialize(responses.Select(r => new
                {
                    formGuid = r.FormGuid,
                    submittedDate = r.SubmittedDate,
                    answers = r.AnswersJson
                }), serializerOptions)
            });

            // Deletes exactly the responses just serialized, by Id. From this point the returned
            // list is the only place these responses remain, and later calls will not report them
            // again.
            await _feedbackRepository.DeleteResponsesAsync(responses.Select(r => r.Id), cancellationToken);
        }

        // The list is returned as built, in the order entries were added.
        return telemetryData;
    }
}
