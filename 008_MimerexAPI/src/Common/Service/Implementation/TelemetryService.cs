/*
 * Builds a flat list of named usage metrics for one installation by querying the user, asset,
 * ticket, service, knowledge base and settings repositories and services injected into it. Each
 * entry carries a name and one value, held in IntValue, BoolValue, StringValue or JsonValue;
 * structured results are turned into JSON with options that drop null properties. A fixed set of
 * general metrics is always collected, and each further group is added only when the activation
 * service reports its module as active, so the list's length and contents depend on the license.
 * The calls run one after another in a fixed order, so the entries appear in that order. The final
 * step reads the stored feedback responses, adds them as one entry and then deletes exactly those
 * responses, so each call changes stored data as well as reading it.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Model.Detection;
using Mimerex.API.AM.Model.Detection.Sccm;
using Mimerex.API.AM.Model.Kind;
using Mimerex.API.AM.Model.Print;
using Mimerex.API.AM.Service;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model.ExternalServices;
using Mimerex.API.Common.Model.Feedback;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Repository;
using Mimerex.API.SD.Service;
using static Mimerex.Global.ModuleInfo;

namespace Mimerex.API.Common.Service.Implementation;

/// <summary>
/// Holds only readonly dependencies assigned in the constructor and no per-call state, so every
/// call to GetTelemetryDataAsync starts from an empty list and repeated calls do not build on each
/// other.
/// </summary>
internal class TelemetryService : ServiceBase, ITelemetryService
{
   /// <summary>
   /// Every field below is assigned only by the constructor and afterwards only read; each one
   /// backs one or more telemetry entries, and the feedback repository also removes data.
   /// </summary>
   private readonly IActivationKeyService _activationService;
   private readonly IPersonService _personService;
   private readonly IUserCounterRepository _userCounterRepository;
   private readonly IPersonRepository _personRepository;
   private readonly IAppsRepository _appsRepository;
   private readonly IMSEntraTenantService _msEntraTenantService;
   private readonly IExternalServiceRepository _externalServiceRepository;
   private readonly ICustomFieldRepository _customFieldRepository;
   private readonly AM.Repository.IDetectionRepository _detectionRepository;
   private readonly AM.Service.IObjectRightService _objectRightService;
   private readonly AM.Repository.IObjectRepository _objectRepository;
   private readonly AM.Repository.IAMDocumentRepository _amDocumentRepository;
   private readonly SD.Repository.ISectionRepository _sectionRepository;
   private readonly SD.Repository.IKnowledgeBaseRepository _knowledgeBaseRepository;
   private readonly SD.Repository.ITicketRepository _ticketRepository;
   private readonly SD.Service.ISectionService _sectionService;
   private readonly SD.Repository.ITicketTemplateRepository _ticketTemplateRepository;
   private readonly AM.Service.ISettingsAmService _settingsAmService;
   private readonly AM.Repository.IProductRepository _productRepository;
   private readonly AM.Service.IIntuneSoftwareService _intuneSoftwareService;
   private readonly AM.Repository.IIntuneRepository _intuneRepository;
   private readonly AM.Repository.ISccmRepository _sccmRepository;
   private readonly ICustomColumnsService _customColumnsService;
   private readonly AM.Service.ISamAlertsService _samAlertsService;
   private readonly AM.Repository.IAssetAssignmentRepository _assetAssignmentRepository;
   private readonly AM.Service.IAssetAssignmentService _assetAssignmentService;
   private readonly AM.Repository.IObjectRuleRepository _objectRuleRepository;
   private readonly AM.Repository.IObjectRelationRepository _objectRelationRepository;
   private readonly IPropertyRepository _propertyRepository;
   private readonly SD.Service.ITicketService _ticketService;
   private readonly SD.Service.ITicketTaskService _ticketTaskService;
   private readonly ISmtpService _smtpService;
   private readonly IEmailSubscriptionsService _emailSubscriptionsService;
   private readonly AM.Service.IAutomaticMonitorCreationService _automaticMonitorCreationService;
   private readonly AM.Repository.IObjectClassRepository _objectClassRepository;
   private readonly AM.Repository.ILicenseRepository _licenseRepository;
   private readonly AM.Repository.IConnectorRepository _connectorRepository;
   private readonly SD.Repository.ITicketStatesRepository _ticketStatesRepository;
   /// <summary>
   /// Used twice per run: first to read every stored feedback response, then to delete the same
   /// responses once they have been packed into the result.
   /// </summary>
   private readonly IFeedbackRepository _feedbackRepository;
   /// <summary>
   /// Serves the two asset-label entries in the AM group.
   /// </summary>
   private readonly AM.Repository.IObjectPrintRepository _objectPrintRepository;

   /// <summary>
   /// Receives every dependency by injection and stores it in the field of the same name; nothing
   /// is queried here, so creating the service touches no repository.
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
      AM.Repository.IDetectionRepository detectionRepository,
      AM.Service.IObjectRightService objectRightService,
      AM.Repository.IObjectRepository objectRepository,
      AM.Repository.IAMDocumentRepository amDocumentRepository,
      SD.Repository.ISectionRepository sectionRepository,
      SD.Repository.IKnowledgeBaseRepository knowledgeBaseRepository,
      SD.Repository.ITicketRepository ticketRepository,
      SD.Service.ISectionService sectionService,
      SD.Repository.ITicketTemplateRepository ticketTemplateRepository,
      AM.Service.ISettingsAmService settingsAmService,
      AM.Repository.IProductRepository productRepository,
      AM.Service.IIntuneSoftwareService intuneSoftwareService,
      AM.Repository.IIntuneRepository intuneRepository,
      AM.Repository.ISccmRepository sccmRepository,
      ICustomColumnsService customColumnsService,
      AM.Service.ISamAlertsService samAlertsService,
      AM.Repository.IAssetAssignmentRepository assetAssignmentRepository,
      AM.Service.IAssetAssignmentService assetAssignmentService,
      AM.Repository.IObjectRuleRepository objectRuleRepository,
      AM.Repository.IObjectRelationRepository objectRelationRepository,
      IPropertyRepository propertyRepository,
      SD.Service.ITicketService ticketService,
      SD.Service.ITicketTaskService ticketTaskService,
      ISmtpService smtpService,
      IEmailSubscriptionsService emailSubscriptionsService,
      AM.Service.IAutomaticMonitorCreationService automaticMonitorCreationService,
      AM.Repository.IObjectClassRepository objectClassRepository,
      AM.Repository.ILicenseRepository licenseRepository,
      AM.Repository.IConnectorRepository connectorRepository,
      SD.Repository.ITicketStatesRepository ticketStatesRepository,
      IFeedbackRepository feedbackRepository,
      AM.Repository.IObjectPrintRepository objectPrintRepository)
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
   }

   /// <summary>
   /// Collects every applicable metric in sequence, awaiting each asynchronous query before
   /// starting the next, so total time is the sum of all queries. The token is passed only to the
   /// asynchronous calls; the synchronous ones (GetAll, GetTotalUsage, ServicesWithEnabledFeature
   /// and the property reads) do not receive it.
   /// </summary>
   public async Task<IEnumerable<TelemetryData>> GetTelemetryDataAsync(CancellationToken cancellationToken)
   {
      // WhenWritingNull affects only the JsonValue payloads serialized in this method: null
      // properties inside those objects are left out of the JSON text rather than written as null.
      JsonSerializerOptions serializerOptions = new()
      {
         DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
      };

      // Entries are appended in the order of the code below, so the returned sequence keeps this
      // order, gated groups included.
      List<TelemetryData> telemetryData = new();
      // The service-desk group counts as active when either of the two listed modules is active;
      // the flag is computed once and reused by the SD block and the combined AM and SD block.
      bool isSdModuleActivated = _activationService.IsModuleActivated(ModuleId.ServiceDesk_Multiuser_SD_Core) || _activationService.IsModuleActivated(ModuleId.ServiceDesk_SdPortal_Core);
      // Computed once here; the AM block and the combined AM and SD block both read this flag.
      bool isAmModuleActivated = _activationService.IsModuleActivated(ModuleId.Mimerex_AM_Core);

      // Count() runs over the full sequence returned by GetAll(false), so this number is however
      // many items that call returns, not a database count query.
      telemetryData.Add(new()
      {
         Name = "Users - Total number of users in DB",
         IntValue = _personService.GetAll(false).Count(),
      });

      // The repository result goes into JsonValue as it is, so the JSON shape of this entry is
      // that of the returned type, minus any null properties.
      telemetryData.Add(new()
      {
         Name = "Users - number of locales per users",
         JsonValue = JsonSerializer.Serialize(await _userCounterRepository.GetActiveUserLocalesCountAsync(cancellationToken), serializerOptions)
      });

      telemetryData.Add(new()
      {
         Name = "Users - Number of users in system groups",
         JsonValue = JsonSerializer.Serialize(await _userCounterRepository.GetMembersInSystemRolesAsync(cancellationToken), serializerOptions)
      });

      // Only existence is reported: Any() gives true when the call returns at least one user and
      // false for an empty result, and no count is kept.
      telemetryData.Add(new()
      {
         Name = "Users - The customer imports users and groups from AAD",
         BoolValue = (await _personRepository.GetActiveMsEntraUsersAsync(cancellationToken)).Any()
      });

      telemetryData.Add(new()
      {
         Name = "Apps - The number of enabled apps",
         IntValue = await _appsRepository.GetEnabledCountAsync(cancellationToken)
      });

      // Synchronous call; the tenant count is the number of items GetAll yields.
      telemetryData.Add(new()
      {
         Name = "Microsoft Multidomain Authentication - Number of tenants",
         IntValue = _msEntraTenantService.GetAll().Count()
      });

      // Value is read at the moment this entry is built, so the entry reflects the setting as it
      // stands during this call.
      telemetryData.Add(new()
      {
         Name = "Settings - Enable Insider preview",
         BoolValue = _propertyRepository.InsiderPreview.Value,
      });

      telemetryData.Add(new()
      {
         Name = "Settings - Outbound emails type",
         StringValue = _smtpService.GetSendingMessageType()
      });

      // All-time usage comes from GetTotalUsage, keyed by the external service type and the name
      // of the recorded metric; each of the four calls pairs a type with the metric that type
      // records (TotalTokens, TextLength or Queries).
      telemetryData.Add(new()
      {
         Name = "External service - Total tokens spent - Azure Open AI",
         IntValue = _externalServiceRepository.GetTotalUsage(ExternalServiceType.AzureOpenAI, "TotalTokens")
      });

      telemetryData.Add(new()
      {
         Name = "External service - Total text length translated - Azure AI Translator",
         IntValue = _externalServiceRepository.GetTotalUsage(ExternalServiceType.AutomaticContentTranslation, "TextLength")
      });

      telemetryData.Add(new()
      {
         Name = "External service - Total queries - Azure AI Vission",
         IntValue = _externalServiceRepository.GetTotalUsage(ExternalServiceType.AzureComputerVision, "Queries")
      });

      telemetryData.Add(new()
      {
         Name = "External service - Total queries - Conversational Language Understanding",
         IntValue = _externalServiceRepository.GetTotalUsage(ExternalServiceType.ConversationalLanguageUnderstanding, "Queries")
      });

      // GetLastMonthUsage takes the same type and metric pairs as the all-time totals above, so
      // each service gets a recent figure next to its overall one.
      telemetryData.Add(new()
      {
         Name = "External service - Total tokens spent for last 30 days - Azure Open AI",
         IntValue = _externalServiceRepository.GetLastMonthUsage(ExternalServiceType.AzureOpenAI, "TotalTokens")
      });

      telemetryData.Add(new()
      {
         Name = "External service - Total text length translated for last 30 days - Azure AI Translator",
         IntValue = _externalServiceRepository.GetLastMonthUsage(ExternalServiceType.AutomaticContentTranslation, "TextLength")
      });

      telemetryData.Add(new()
      {
         Name = "External service - Total queries for last 30 days - Azure AI Vission",
         IntValue = _externalServiceRepository.GetLastMonthUsage(ExternalServiceType.AzureComputerVision, "Queries")
      });

      telemetryData.Add(new()
      {
         Name = "External service - Total queries for last 30 days - Conversational Language Understanding",
         IntValue = _externalServiceRepository.GetLastMonthUsage(ExternalServiceType.ConversationalLanguageUnderstanding, "Queries")
      });

      // Same call as the 30-day AzureOpenAI token entry with a third argument, "Chatbot", added to
      // narrow the usage that is summed.
      telemetryData.Add(new()
      {
         Name = "External service - Total tokens spent for last 30 days - Chatbot",
         IntValue = _externalServiceRepository.GetLastMonthUsage(ExternalServiceType.AzureOpenAI, "TotalTokens", "Chatbot")
      });

      // Called with the same type and metric as the all-time AzureComputerVision entry, so both
      // entries carry the number returned for that pair.
      telemetryData.Add(new()
      {
         Name = "External service - Images processed by OCR",
         IntValue = _externalServiceRepository.GetTotalUsage(ExternalServiceType.AzureComputerVision, "Queries")
      });

      telemetryData.Add(new()
      {
         Name = "Number of custom fields included in integrations and reports",
         IntValue = await _customFieldRepository.GetIncludedCustomFieldCountAsync(cancellationToken)
      });

      // The subscription service returns pairs of a category number and an address; ToLookup
      // groups the addresses by that number, and a lookup returns an empty group for a missing
      // key, so the indexing below cannot fail.
      ILookup<int, string> emailSubscriptions = (await _emailSubscriptionsService.GetEmailsAsync(cancellationToken)).ToLookup(x => x.Item1, x => x.Item2);

      // Only categories 1 and 2 are read, and anything under other keys is not reported. Example:
      // pairs (1, a), (2, b), (1, c) give
      // {"emails":{"serviceNotifications":[a,c],"productUpdates":[b]}}; with no subscriptions both
      // lists serialize as [].
      telemetryData.Add(new()
      {
         Name = "Subscriptions emails",
         JsonValue = JsonSerializer.Serialize(new
         {
            emails = new Dictionary<string, List<string>>
            {
               ["serviceNotifications"] = emailSubscriptions[1].ToList(),
               ["productUpdates"] = emailSubscriptions[2].ToList()
            }
         }, serializerOptions)
      });


      // Everything up to the end of this block, including the nested SAM group, is collected only
      // when the AM core module is active.
      if (isAmModuleActivated)
      {
         // A null method name is replaced with an empty string, so StringValue is never null for
         // the two default-method entries.
         telemetryData.Add(new()
         {
            Name = "AM – Scan profiles - Default SW scan method",
            StringValue = await _detectionRepository.GetDefaultDetectionMethodNameAsync(Detection.Kind.Software, cancellationToken) ?? string.Empty
         });

         telemetryData.Add(new()
         {
            Name = "AM – Scan profiles - Default HW scan method",
            StringValue = await _detectionRepository.GetDefaultDetectionMethodNameAsync(Detection.Kind.Hardware, cancellationToken) ?? string.Empty
         });

         // These two flags come from IsDetectionMethodEnabledAsync and are separate from the
         // default-method names above.
         telemetryData.Add(new()
         {
            Name = "AM – Scan profiles - HW scan enabled",
            BoolValue = await _detectionRepository.IsDetectionMethodEnabledAsync(Detection.Kind.Hardware, cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "AM – Scan profiles - SW scan enabled",
            BoolValue = await _detectionRepository.IsDetectionMethodEnabledAsync(Detection.Kind.Software, cancellationToken)
         });

         // Synchronous check on the right service; the entry is true when UsingNodeRights reports
         // node-level rights in use.
         telemetryData.Add(new()
         {
            Name = "AM – Use permissions in the object tree",
            BoolValue = _objectRightService.UsingNodeRights()
         });

         // The object counts that follow each come from their own repository method, so they are
         // separate queries, not parts of a single total.
         telemetryData.Add(new()
         {
            Name = "Objects – number of objects",
            IntValue = await _objectRepository.GetCountAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "Objects – number of computers",
            IntValue = await _objectRepository.GetComputerCountAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "Objects – the number of objects in warehouse",
            IntValue = await _objectRepository.GetCountInWarehouseAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "Users – Number of users with entrusted assets",
            IntValue = await _objectRepository.GetUserCountWithEntrustedAssetAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "Objects – Number of warehouse objects",
            IntValue = await _objectRepository.GetObjectsCountTypeWarehouseAsync(cancellationToken)
         });

         // Per-type results are serialized whole into JsonValue, and the next entry does the same
         // for objects linked to documents by type.
         telemetryData.Add(new()
         {
            Name = "AM - Number of documents by type",
            JsonValue = JsonSerializer.Serialize(await _amDocumentRepository.GetDocumentsByTypeAsync(cancellationToken), serializerOptions)
         });

         telemetryData.Add(new()
         {
            Name = "Objects - Number of objects linked to documents per document type",
            JsonValue = JsonSerializer.Serialize(await _objectRepository.GetObjectsCountLinkedToDocumentsByTypeAsync(cancellationToken), serializerOptions)
         });

         // Paper is one of three TransferConfirmType values counted with the same repository
         // method; Web is counted in the EHF block and ElectronicPen in the block gated on three
         // modules.
         telemetryData.Add(new()
         {
            Name = "AM - Print – Count of signed documents on paper in the last year",
            IntValue = await _amDocumentRepository.SignedDocumentsLastYearAsync(ObjectsPrintModel.TransferConfirmType.Paper, cancellationToken),
         });

         // True when the print repository reports that a custom asset label exists.
         telemetryData.Add(new()
         {
            Name = "AM - Print – Is the customer using custom asset label",
            BoolValue = await _objectPrintRepository.CustomAssetLabelExists(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "AM - Print – Number of objects with asset label generated",
            IntValue = await _objectPrintRepository.GetNumberOfObjectsWithAssetLabelGenerated(cancellationToken)
         });

         // The result type is serialized as returned, so this entry is JSON, not a count.
         telemetryData.Add(new()
         {
            Name = "AM - Types of objects with Person responsible for asset",
            JsonValue = JsonSerializer.Serialize(await _objectRepository.GetObjectTypesWithPersonResponsibleForAsset(cancellationToken), serializerOptions)
         });

         telemetryData.Add(new()
         {
            Name = "AM - Copy relations - number of objects with copied relations",
            IntValue = await _objectRelationRepository.GetObjectsWithCopiedRelationsCountAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "AM - Replace - number of replaced objects",
            IntValue = await _objectRepository.GetReplacedObjectsNumberAsync(cancellationToken)
         });


         // Nested inside the AM block, so the SAM license figures need both the AM core module and
         // this module to be active.
         if (_activationService.IsModuleActivated(ModuleId.ALVAOAM_AM_1522_SAM))
         {
            telemetryData.Add(new()
            {
               Name = "AM - SAM - M365 license count",
               IntValue = await _licenseRepository.GetM365LicensesCountAsync(cancellationToken)
            });

            telemetryData.Add(new()
            {
               Name = "AM - SAM - Number of exceeded licenses",
               IntValue = await _licenseRepository.GetM365ExceededLicensesCountAsync(cancellationToken)
            });

            // Its value is the count of M365 licenses assigned to disabled accounts, taken from
            // its own repository method.
            telemetryData.Add(new()
            {
               Name = "AM - SAM - Number of exceeded licenses",
               IntValue = await _licenseRepository.GetM365LicensesAssignedToDisabledAccountsCountAsync(cancellationToken)
            });
         }
      }

      // Requester, solver, manager and writer counts each come from a separate user counter query,
      // so one person may be counted in more than one of them.
      if (isSdModuleActivated)
      {
         telemetryData.Add(new()
         {
            Name = "Users - Number of requesters",
            IntValue = await _userCounterRepository.GetRequestersCountAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "Users - Number of main solvers",
            IntValue = await _userCounterRepository.GetMainSolversCountAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "Users - Number of solvers",
            IntValue = await _userCounterRepository.GetSolversCountAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "Users - Number of exceptional solvers",
            IntValue = await _userCounterRepository.GetExceptionalSolversCountAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "Users - Number of managers",
            IntValue = await _userCounterRepository.GetManagersCountAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "Users - Number of ticket writers",
            IntValue = await _userCounterRepository.GetRequestReportersCountAsync(cancellationToken)
         });

         // The first argument is a condition text passed to the same count method; here it is
         // empty, while the service catalog entry and the survey entry pass "and …" fragments to
         // narrow the same count.
         telemetryData.Add(new()
         {
            Name = "SD – Services - Number of services in the tree",
            IntValue = await _sectionRepository.GetCountAsync("", cancellationToken)
         });

         // Same method as the total above with an extra condition, so this figure is taken from
         // the same count and narrowed by ShowInServiceCatalog.
         telemetryData.Add(new()
         {
            Name = "SD – Services - Number of services displayed in the service catalog",
            IntValue = await _sectionRepository.GetCountAsync("and ShowInServiceCatalog = 1", cancellationToken)
         });

         // The four knowledge base figures (articles, positive ratings, negative ratings, views)
         // each come from their own query.
         telemetryData.Add(new()
         {
            Name = "Knowledge Base – Total number of articles",
            IntValue = await _knowledgeBaseRepository.GetArticlesCountAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "Knowledge Base – Total number of positive ratings",
            IntValue = await _knowledgeBaseRepository.GetArticlesPositiveRatingCountAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "Knowledge Base – Total number of negative ratings",
            IntValue = await _knowledgeBaseRepository.GetArticlesNegativeRatingCountAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "Knowledge Base – Total number of views",
            IntValue = await _knowledgeBaseRepository.GetArticlesViewsCountAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "Tickets - The total number of tickets",
            IntValue = await _ticketRepository.GetCountAsync(cancellationToken)
         });

         // Counts users whose ticket view is set to table mode, taken from the user counter
         // repository and not from the ticket data.
         telemetryData.Add(new()
         {
            Name = "Views – Tickets - Number of users using the \"Table\" mode",
            IntValue = await _userCounterRepository.GetUserCountWithRequestsDisplayedInTableAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "SD – Services - Number of services with set up solver teams",
            IntValue = await _sectionRepository.GetCountWithSolverGroupAsync(cancellationToken)
         });

         // Synchronous; each of the six assistant entries passes a different feature key string to
         // the same method and reports how many services have that feature enabled.
         telemetryData.Add(new()
         {
            Name = "SD - Services - Number of services with enabled Detect major incident",
            IntValue = _externalServiceRepository.ServicesWithEnabledFeature("AssistantDetectMajorIncident")
         });

         telemetryData.Add(new()
         {
            Name = "SD - Services - Number of services with enabled Find similar tickets",
            IntValue = _externalServiceRepository.ServicesWithEnabledFeature("AssistantFindSimilarTickets")
         });
         telemetryData.Add(new()
         {
            Name = "SD - Services - Number of services with enabled Find tickets solution",
            IntValue = _externalServiceRepository.ServicesWithEnabledFeature("AssistantFindTicketsSolution")
         });
         telemetryData.Add(new()
         {
            Name = "SD - Services - Number of services with enabled Recommend services for tickets",
            IntValue = _externalServiceRepository.ServicesWithEnabledFeature("AssistantRecommendServicesForTickets")
         });
         telemetryData.Add(new()
         {
            Name = "SD - Services - Number of services with enabled - Show Summary",
            IntValue = _externalServiceRepository.ServicesWithEnabledFeature("AssistantShowSummary")
         });
         telemetryData.Add(new()
         {
            Name = "SD - Services - Number of services with enabled - Show Solution proposal",
            IntValue = _externalServiceRepository.ServicesWithEnabledFeature("AssistantShowSolutionProposal")
         });

         // The SLA and process figures come from the section repository and count only items used
         // on services, as the method names state.
         telemetryData.Add(new()
         {
            Name = "SD – SLA - Total number of SLAs used on services",
            IntValue = await _sectionRepository.GetCountOfUsedSlasAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "SD – Processes – The total number of processes used on the services",
            IntValue = await _sectionRepository.GetCountOfUsedProcessesAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "SD - Processes - Number of processes with approval",
            IntValue = await _sectionRepository.GetCountOfUsedProcessesWithApprovalAsync(cancellationToken)
         });

         // E-mail and Teams notification users are counted by two separate queries, so a user with
         // both settings appears in both figures.
         telemetryData.Add(new()
         {
            Name = "User - Settings - Number of users who recieve notifications by e-mail",
            IntValue = await _userCounterRepository.GetCountWithEmailNotificationsAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "User - Settings - Number of users who recieve notifications by Teams",
            IntValue = await _userCounterRepository.GetCountWithTeamsNotificationsAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "Knowledge Base - Number of articles published to requesters",
            IntValue = await _knowledgeBaseRepository.GetArticlesForRequestersCountAsync(cancellationToken)
         });

         // The same method is called with two ActKind values, Form and Email, giving one count per
         // creation channel.
         telemetryData.Add(new()
         {
            Name = "Tickets – the number of tickets created via the form in the last 30 days",
            IntValue = await _ticketRepository.GetCountCreatedThroughAsync(tActKind.ActKind.Form, cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "Tickets – number of tickets created by loading message in the last 30 days",
            IntValue = await _ticketRepository.GetCountCreatedThroughAsync(tActKind.ActKind.Email, cancellationToken)
         });

         // Stored in IntValue, so the average is whatever integer the repository returns.
         telemetryData.Add(new()
         {
            Name = "Tickets – average number of tickets created in 1 month",
            IntValue = await _ticketRepository.GetAverageCountCreatedInMonthAsync(cancellationToken)
         });

         // Synchronous call on the external service repository, not on the ticket repository.
         telemetryData.Add(new()
         {
            Name = "Tickets – Number of tickets with calculated similarity vector",
            IntValue = _externalServiceRepository.TicketsWithCalculatedSimilarityVector()
         });

         telemetryData.Add(new()
         {
            Name = "Tickets – Number of tickets for which an internal target has been set within the last 12 months",
            IntValue = await _ticketService.GetTicketCountWithInternalTargetWithinLast12MonthsAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "Ticket templates - Total number of templates",
            IntValue = await _ticketTemplateRepository.GetCountAsync(cancellationToken)
         });

         // Scheduled templates come from GetPlannedCountAsync and are counted separately from the
         // total above.
         telemetryData.Add(new()
         {
            Name = "Ticket templates – Number of scheduled templates",
            IntValue = await _ticketTemplateRepository.GetPlannedCountAsync(cancellationToken)
         });

         // The first entry counts all services with loading messages enabled; the four after it
         // call one method with a different MailServerConnectionTypeId each to split that count by
         // connection type.
         telemetryData.Add(new()
         {
            Name = "SD - Services - Number of services with enabled loading messages",
            IntValue = await _sectionRepository.GetCountOfServicesWithLoadingMessagesEnabled(cancellationToken)
         });
         telemetryData.Add(new()
         {
            Name = "SD - Services - Number of services with loading messages by Exchange Online - Graph API",
            IntValue = await _sectionRepository.GetCountOfServicesWithLoadingMessagesEnabledWithType(MailServerConnectionType.MailServerConnectionTypeId.MicrosoftGraphApi, cancellationToken)
         });
         telemetryData.Add(new()
         {
            Name = "SD - Services - Number of services with loading messages by Exchange Online - EWS",
            IntValue = await _sectionRepository.GetCountOfServicesWithLoadingMessagesEnabledWithType(MailServerConnectionType.MailServerConnectionTypeId.ExchangeOnlineOauth, cancellationToken)
         });
         telemetryData.Add(new()
         {
            Name = "SD - Services - Number of services with loading messages by Exchange server - Basic authentication",
            IntValue = await _sectionRepository.GetCountOfServicesWithLoadingMessagesEnabledWithType(MailServerConnectionType.MailServerConnectionTypeId.ExchangeServerBasic, cancellationToken)
         });
         telemetryData.Add(new()
         {
            Name = "SD - Services - Number of services with loading messages by IMAP server",
            IntValue = await _sectionRepository.GetCountOfServicesWithLoadingMessagesEnabledWithType(MailServerConnectionType.MailServerConnectionTypeId.Imap, cancellationToken)
         });

         // Counts uses of mentions across the system, taken from the user counter repository.
         telemetryData.Add(new()
         {
            Name = "SD - Mentions - Total number of mentions used",
            IntValue = await _userCounterRepository.GetMentionsUsedCountAsync(cancellationToken)
         });

         // Read from the property's Value when this entry is built, like the other settings flags.
         telemetryData.Add(new()
         {
            Name = "SD - Approval schemes - Custom approval step enabled",
            BoolValue = _propertyRepository.Approval_CustomStep_Enabled.Value
         });

         // The six status entries each come from their own ticket states query; the two
         // non-mandatory entries split resolved and non-resolved states between them.
         telemetryData.Add(new()
         {
            Name = "SD - Status - Number of statuses with mandatory fields",
            IntValue = await _ticketStatesRepository.GetStatesCountWithMandatoryFieldsAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "SD - Status - Number of statuses with non-mandatory fields (no resolved states)",
            IntValue = await _ticketStatesRepository.GetStatesCountWithNonMandatoryFieldsExcludingResolvedAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "SD - Status - Number of statuses with non-mandatory fields (resolve states only)",
            IntValue = await _ticketStatesRepository.GetStatesCountWithNonMandatoryFieldsResolvedOnlyAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "SD - Status - Number of statuses with notification for requesters",
            IntValue = await _ticketStatesRepository.GetStatesCountWithNotificationForRequestersAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "SD - Status - Number of statuses with comment for requester",
            IntValue = await _ticketStatesRepository.GetStatesCountWithCommentForRequesterAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "SD - Status - Number of statuses with custom javascript",
            IntValue = await _ticketStatesRepository.GetStatesCountWithCustomJavascriptAsync(cancellationToken)
         });
      }

      // Both operands are plain locals computed above, so this block runs only when the AM and SD
      // flags are both true; these metrics link services or tickets to asset objects.
      if (isAmModuleActivated & isSdModuleActivated)
      {
         telemetryData.Add(new()
         {
            Name = "SD – Services - Number of services with Display on objects of the following type",
            IntValue = await _sectionRepository.GetCountConnectedToAssetAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "Tickets – number of tickets linked to the object in AM",
            IntValue = await _ticketRepository.GetCountLinkedToNodeAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "SD – Services - Number of services with New object command promotion enabled",
            IntValue = await _sectionRepository.GetCountNewObjectCommandPromotionAsync(cancellationToken)
         });
      }

      // Process automation and ticket task figures are added only with the advanced workflows
      // module, separate from the SD flag above.
      if (_activationService.IsModuleActivated(ModuleId.ServiceDesk_AdvancedWorkflows))
      {
         telemetryData.Add(new()
         {
            Name = "SD – Processes – Number of processes with automatic ticket creation",
            IntValue = await _sectionRepository.GetCountOfUsedProcessesWithAutomaticTicketCreationAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "SD – Processes – Number of processes with automatic assign to the solver group",
            IntValue = await _sectionRepository.GetCountOfUsedProcessesWithAutomaticAssignToSolverGroupAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "SD – Ticket tasks – Number of tickets with at least one task created in the last 12 months",
            IntValue = await _ticketTaskService.GetTicketCountWithTasksInLast12MonthsAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "SD – Ticket tasks – Number of tickets for which at least one task has a due date set within the last 12 months",
            IntValue = await _ticketTaskService.GetTicketCountWithTaskDueDateWithinLast12MonthsAsync(cancellationToken)
         });
      }

      // The EHF module adds signing and alert settings; its presence also adds the electronic pen
      // count in the next block.
      if (_activationService.IsModuleActivated(ModuleId.ALVAOAM_AM_2748_EHF))
      {
         // The alert rules are read once here and reused by the four rule lookups below rather
         // than fetched per entry.
         IEnumerable<TransferConfirmAlertRule> alertRules = _settingsAmService.GetTransferConfirmAlertRules();

         // Always true, since this entry is only added inside the block that has just confirmed
         // the module is active.
         telemetryData.Add(new()
         {
            Name = "EHF – Module activated",
            BoolValue = true
         });

         // Same method as the paper count in the AM block, with TransferConfirmType.Web.
         telemetryData.Add(new()
         {
            Name = "EHF - Print – Count of signed documents via web in the last year",
            IntValue = await _amDocumentRepository.SignedDocumentsLastYearAsync(ObjectsPrintModel.TransferConfirmType.Web, cancellationToken)
         });

         // The flag is read from the transfer confirmation alert config, which is separate from
         // the alert rule list.
         telemetryData.Add(new()
         {
            Name = "EHF – Print – Required password when signing documents",
            BoolValue = _settingsAmService.GetTransferConfirmAlertConfig().RequireUserAuthentication
         });

         // BoolValue is nullable here: FirstOrDefault yields null when no rule has the id, and
         // ?.Active then gives null instead of throwing. The four lookups use ids 2, 3, 5 and 4,
         // in that order.
         telemetryData.Add(new()
         {
            Name = "EHF – Print – Alert recipient",
            BoolValue = alertRules.FirstOrDefault(rule => rule.id == 2)?.Active
         });

         telemetryData.Add(new()
         {
            Name = "EHF – Print – Alert technician handing over",
            BoolValue = alertRules.FirstOrDefault(rule => rule.id == 3)?.Active
         });

         telemetryData.Add(new()
         {
            Name = "EHF – Print – Alert recipient’s direct manager",
            BoolValue = alertRules.FirstOrDefault(rule => rule.id == 5)?.Active
         });

         telemetryData.Add(new()
         {
            Name = "EHF – Print – Alert team",
            BoolValue = alertRules.FirstOrDefault(rule => rule.id == 4)?.Active
         });

         // Taken from the document repository, so it is separate from the web signing count above.
         telemetryData.Add(new()
         {
            Name = "AM - Print – Sign documents over the web",
            BoolValue = await _amDocumentRepository.IsSigningOverWebUsedAsync(cancellationToken)
         });
      }

      // Added when any of the three modules is active; with EHF active this runs along with the
      // EHF block, but each entry is added only once.
      if (_activationService.IsModuleActivated(ModuleId.ALVAOAM_AM_777_AiD) || _activationService.IsModuleActivated(ModuleId.MIMEREXAitPortal_Core) || _activationService.IsModuleActivated(ModuleId.ALVAOAM_AM_2748_EHF))
      {
         telemetryData.Add(new()
         {
            Name = "AM - Print – Count of signed documents by electronic pen in the last year",
            IntValue = await _amDocumentRepository.SignedDocumentsLastYearAsync(ObjectsPrintModel.TransferConfirmType.ElectronicPen, cancellationToken)
         });
      }

      // Shares two of the three modules of the block above but not EHF, so EHF alone does not
      // produce this entry.
      if (_activationService.IsModuleActivated(ModuleId.ALVAOAM_AM_777_AiD) || _activationService.IsModuleActivated(ModuleId.MIMEREXAitPortal_Core))
      {
         telemetryData.Add(new()
         {
            Name = "Asset check - Number of found objects in the last year",
            IntValue = await _objectRepository.GetAuditedCountAsync(cancellationToken)
         });
      }

      // Asset assignment, asset check, object rule and risk relation figures need this module.
      if (_activationService.IsModuleActivated(ModuleId.ALVAOAM_AM_777_AiD))
      {
         // Both settings objects are loaded once before the entries that read several of their
         // flags.
         AssetAssignmentSettings assetAssignmentSettings = await _assetAssignmentRepository.GetSettingsAsync(cancellationToken);
         AssetCheckSettings assetCheckSettings = await _assetAssignmentRepository.GetAssetCheckSettingsAsync(cancellationToken);
         telemetryData.Add(new()
         {
            Name = "Asset assignment – Require user confirmation when asset responsibility changes",
            BoolValue = assetAssignmentSettings.RequireReceptionConfirmation
         });

         telemetryData.Add(new()
         {
            Name = "Asset assignment – Generate PDF document when user confirms asset assignment",
            BoolValue = assetAssignmentSettings.GeneratePdfByConfirmation
         });

         telemetryData.Add(new()
         {
            Name = "Asset assignment – Automatically send confirmation of returned asset",
            BoolValue = assetAssignmentSettings.SendNotificationOfReturnedAsset
         });

         // The only assignment entry not read from the loaded settings; the assignment service
         // works it out.
         telemetryData.Add(new()
         {
            Name = "Asset assignment – Uses all default notifications",
            BoolValue = await _assetAssignmentService.AllDefaultNotificationsUsedAsync(cancellationToken)
         });

         // Read from the asset check settings, not from the assignment settings.
         telemetryData.Add(new()
         {
            Name = "Asset check – Automatic confirmation",
            BoolValue = assetCheckSettings.SendNotificationForConfirmation
         });

         telemetryData.Add(new()
         {
            Name = "AM - Object rules - Count of rules",
            IntValue = await _objectRuleRepository.GetRulesCountAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "AM - Object rules - Number of objects moved by rules (total)",
            IntValue = await _objectRuleRepository.GetTotalMovedObjects(cancellationToken)
         });

         // Passes the current local month and year from DateTime.Now; during month 3 the call
         // receives 3 and the current year, so the figure covers the month the job runs in.
         telemetryData.Add(new()
         {
            Name = "AM - Object rules - Number of objects moved by rules (last month)",
            IntValue = await _objectRuleRepository.GetMovedObjectInMonth(DateTime.Now.Month, DateTime.Now.Year, cancellationToken)
         });

         // Counts the relation types used for risk management, not the individual relations.
         telemetryData.Add(new()
         {
            Name = "Risk management – Number of used relations that determines properties",
            IntValue = await _objectRelationRepository.GetRiskManagementRelationTypesCountAsync(cancellationToken)
         });
      }

      if (_activationService.IsModuleActivated(ModuleId.MIMEREXAitPortal_AIKnowledgeBase))
      {
         telemetryData.Add(new()
         {
            Name = "Knowledge Base AI Assistant - Number of generated articles",
            IntValue = await _knowledgeBaseRepository.GetAutoGeneratedCountAsync(cancellationToken)
         });
      }

      // The first entry is the SAM alert service's own IsActivated result, which can be false even
      // though the module gating this block is active.
      if (_activationService.IsModuleActivated(ModuleId.ALVAOAM_AM_2862_SAM_Alerts))
      {
         telemetryData.Add(new()
         {
            Name = "AM – SAM alerts",
            BoolValue = _samAlertsService.IsActivated()
         });

         telemetryData.Add(new()
         {
            Name = "AM – SAM alerts – Count of software notified by e-mail",
            IntValue = await _productRepository.GetSoftwareEmailNotifiedCountAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "AM - Number of computers with software profile",
            IntValue = await _objectRepository.GetAssignedSwProfileCountAsync(cancellationToken)
         });
      }

      // Uses the same section count as the SD block with the UseFeedback condition fragment.
      if (_activationService.IsModuleActivated(ModuleId.ServiceDesk_AdvancedFeedback))
      {
         telemetryData.Add(new()
         {
            Name = "SD – Services - Number of services with Use satisfaction survey",
            IntValue = await _sectionRepository.GetCountAsync("and UseFeedback = 1", cancellationToken)
         });
      }


      // The enabled flag comes from a property and the service count from the section repository,
      // so the module can be active with the connector disabled.
      if (_activationService.IsModuleActivated(ModuleId.ALVAOAM_KnowledgeBaseSharepointConnector))
      {
         telemetryData.Add(new()
         {
            Name = "Knowledge Base SharePoint Connector - Enabled",
            BoolValue = _propertyRepository.KnowledgeBase_Sharepoint_Enabled.Value
         });

         telemetryData.Add(new()
         {
            Name = "Knowledge Base SharePoint Connector - Number of services",
            IntValue = await _sectionRepository.GetCountConnectedToSharepointAsync(cancellationToken)
         });
      }

      // Besides the software discovery flag, this block also reports SccmConnectionKind connection
      // counts, so those counts depend on this module being active.
      if (_activationService.IsModuleActivated(ModuleId.ALVAOAM_IntuneConnector))
      {
         // True only when software detection is enabled and a scan happened in the last 90 days;
         // with &&, the repository check is skipped when detection is off.
         telemetryData.Add(new()
         {
            Name = "MS Intune Connector - using SW discovery",
            BoolValue = _intuneSoftwareService.IsSoftwareDetectionEnabled() && _intuneRepository.HasIntuneSwScanInLast90Days()
         });

         // One method is called with each SccmConnectionKind value, giving one count per
         // connection kind.
         telemetryData.Add(new()
         {
            Name = "MS SCCM - Number of Administration Service connections",
            IntValue = await _sccmRepository.GetSccmConnectionCountAsync(SccmConnectionKind.AdministrationService, cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "MS SCCM - Number of DB connections",
            IntValue = await _sccmRepository.GetSccmConnectionCountAsync(SccmConnectionKind.Database, cancellationToken)
         });
      }

      // Added when either connector module is active; the settings are fetched once and read by
      // several entries below.
      if (_activationService.IsModuleActivated(ModuleId.ALVAOAM_IntuneConnector) || _activationService.IsModuleActivated(ModuleId.ALVAOAM_SccmConnector))
      {
         AutomaticMonitorCreationModel automaticMonitorCreationSettings = await _automaticMonitorCreationService.GetSettingsAsync(cancellationToken);

         telemetryData.Add(new()
         {
            Name = "AM - Automatic monitor creation - Enabled",
            BoolValue = automaticMonitorCreationSettings.IsEnabled
         });

         // Turns the PlaceAlongside flag into one of two fixed texts, so this entry never carries
         // the raw boolean.
         telemetryData.Add(new()
         {
            Name = "AM - Automatic monitor creation - Default monitor placement",
            StringValue = automaticMonitorCreationSettings.PlaceAlongside ? "Alongside a computer" : "Under a computer"
         });

         // Joins the names of the excepted classes with ", "; two classes named A and B give "A,
         // B", and an empty id list gives an empty string.
         string classNames = string.Join(", ", _objectClassRepository.GetByIds(automaticMonitorCreationSettings.ExceptionClassIds).Select(c => c.txtClass));

         // An empty join is stored as null rather than as an empty string, so "no exceptions"
         // shows up as a missing value.
         telemetryData.Add(new()
         {
            Name = "AM - Automatic monitor creation - Placement exception class IDs",
            StringValue = string.IsNullOrEmpty(classNames) ? null : classNames
         });

         // Read into a local so the same value is checked for emptiness and then stored.
         string serialNumberDenylist = _propertyRepository.AutomaticMonitorCreation_SerialNumberDenylist.Value;

         // Same rule as the class names above: an empty or null denylist becomes null in
         // StringValue.
         telemetryData.Add(new()
         {
            Name = "AM - Automatic monitor creation - Custom serial number exceptions",
            StringValue = string.IsNullOrEmpty(serialNumberDenylist) ? null : serialNumberDenylist,
         });

         // The service returns pairs that ToDictionary turns into a JSON object keyed by ownership
         // type; ToDictionary requires distinct Item1 values, and a repeated type would throw
         // ArgumentException.
         telemetryData.Add(new()
         {
            Name = "AM - Automatic monitor creation - Number of monitors by ownership type",
            JsonValue = JsonSerializer.Serialize((await _automaticMonitorCreationService.GetOwnershipCountOnActiveMonitorsByTypeAsync(cancellationToken)).ToDictionary(x => x.Item1, x => x.Item2), serializerOptions)
         });
      }

      // Counts the columns GetAllColumns returns for the "NodeRelationCust" key; this call is
      // synchronous.
      if (_activationService.IsModuleActivated(ModuleId.ALVAOAM_WIA_1533_CustomColumns))
      {
         telemetryData.Add(new()
         {
            Name = "Custom fields – Number of NodeRelationCust fields",
            IntValue = _customColumnsService.GetAllColumns("NodeRelationCust").Count()
         });
      }


      // Both connector pairs below are gated on this one module; each pair first finds the
      // services tied to one external application and then counts those services' tickets.
      if (_activationService.IsModuleActivated(ModuleId.ALVAOAM_JiraConnector))
      {
         // The same id list feeds both the service count and the ticket count, so the two Jira
         // figures describe the same set of services.
         IEnumerable<int> nodeIds = await _sectionService.GetServicesConnectedToExternalApplicationAsync("Jira", cancellationToken);

         telemetryData.Add(new()
         {
            Name = "Jira Connector - Number of services",
            IntValue = nodeIds.Count()
         });

         // Must run before nodeIds is reassigned below; moving it later would count tickets of the
         // other application's services.
         telemetryData.Add(new()
         {
            Name = "Jira Connector - Number of tickets",
            IntValue = await _ticketRepository.GetCountConnectedToExternalApplicationAsync(nodeIds, cancellationToken)
         });

         // Reuses the variable for the second external application; from here on nodeIds holds
         // only the "AzureDevOps" services.
         nodeIds = await _sectionService.GetServicesConnectedToExternalApplicationAsync("AzureDevOps", cancellationToken);

         telemetryData.Add(new()
         {
            Name = "Azure DevOps Connector - Number of services",
            IntValue = nodeIds.Count()
         });

         telemetryData.Add(new()
         {
            Name = "Azure DevOps Connector - Number of tickets",
            IntValue = await _ticketRepository.GetCountConnectedToExternalApplicationAsync(nodeIds, cancellationToken)
         });
      }

      if (_activationService.IsModuleActivated(ModuleId.ALVAOAM_SplashtopConnector))
      {
         // Reports only whether a token is stored: true when the value is neither null nor empty.
         // The token itself is not added to the output.
         telemetryData.Add(new()
         {
            Name = "Splashtop Connector - Splashtop token set",
            BoolValue = !string.IsNullOrEmpty(_propertyRepository.SplashtopToken.Value)
         });

         // The unattended session count and the attended request count each come from their own
         // object repository query.
         telemetryData.Add(new()
         {
            Name = "Splashtop Connector - Number of initiated unattended sessions",
            IntValue = await _objectRepository.GetSplashtopUnattendedConnectionCountAsync(cancellationToken)
         });

         telemetryData.Add(new()
         {
            Name = "Splashtop Connector - Number of attended connection requests",
            IntValue = await _objectRepository.GetSplashtopAttendedConnectionRequestCountAsync(cancellationToken)
         });
      }

      if (_activationService.IsModuleActivated(ModuleId.ALVAOAM_MerakiConnector))
      {
         // The kind code tells the connector repository which imported devices to count.
         telemetryData.Add(new()
         {
            Name = "Cisco Meraki Connector - Number of imported devices",
            IntValue = await _connectorRepository.GetNumberOfImportedDevicesAsync(KindCode.CiscoMerakiDeviceId,cancellationToken)
         });
      }

      // Materialized once so that the count check, the serialized entry and the delete all use the
      // same set of responses, and no response added in between is deleted without being reported.
      List<FeedbackResponseModel> feedbackResponses = (await _feedbackRepository.GetAllResponsesAsync(cancellationToken)).ToList();

      // With no stored responses, neither the entry nor the delete call happens, so the output has
      // no feedback entry at all.
      if (feedbackResponses.Count > 0)
      {
         // Each response is reduced to its form id, submission date and the answers JSON text, so
         // its Id is used only for the delete below and is not serialized.
         telemetryData.Add(new()
         {
            Name = "Feedback - responses",
            JsonValue = JsonSerializer.Serialize(feedbackResponses.Select(r => new
            {
               FormGuid = r.FormGuid,
               SubmittedDate = r.SubmittedDate,
               Answers = r.AnswersJson
            }), serializerOptions)
         });

         // Runs after serialization has copied the responses into the entry and before the list is
         // returned, so the stored responses are gone whatever the caller then does with the
         // result; a later call reports only newer ones.
         await _feedbackRepository.DeleteResponsesAsync(feedbackResponses.Select(r => r.Id), cancellationToken);
      }

      // The list is returned as it stands, in insertion order, with one entry per metric added
      // above.
      return telemetryData;
   }
}
