using System.Xml.Serialization;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Resources;
using Mimerex.API.SD.Model.XmlExport;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.Context.DB;

namespace Mimerex.API.SD.Service
{
    /// <summary>
    /// Exports services (sections) with their subtree, ticket types, notification settings, form
    /// sections and form script into MimerexConfigurationXmlModel, and imports such a file under a
    /// parent service.
    /// </summary>
    internal class XmlExportImportService : ServiceBase, IXmlExportImportService
    {
        private readonly IDbContext dbContext;
        private readonly ISectionRepository sectionRepository;
        private readonly ISectionService sectionService;
        private readonly ITicketTypeRepository ticketTypeRepository;
        private readonly IPersonRightsRepository personRightsRepository;
        private readonly IDbRepository dbRepository;

        public XmlExportImportService(
            IDbContext dbContext,
            ISectionRepository sectionRepository,
            ISectionService sectionService,
            ITicketTypeRepository ticketTypeRepository,
            IPersonRightsRepository personRightsRepository,
            IDbRepository dbRepository)
        {
            this.dbContext = dbContext;
            this.sectionRepository = sectionRepository;
            this.sectionService = sectionService;
            this.ticketTypeRepository = ticketTypeRepository;
            this.personRightsRepository = personRightsRepository;
            this.dbRepository = dbRepository;
        }

        public MemoryStream ExportSections(int? sectionId, bool includeSubtree)
        {
            Log.Trace("{SectionId} {IncludeSubtree}", sectionId, includeSubtree);

            IEnumerable<tHdSection> roots;
            if (sectionId.HasValue)
            {
                var section = sectionRepository.GetById(sectionId.Value);
                if (section == null)
                {
                    throw new ArgumentException("Service does not exist.", "sectionId");
                }
                roots = new[] { section };
            }
            else
            {
                roots = sectionRepository.GetDirectChildSections(null);
            }

            MimerexConfigurationXmlModel config = new()
            {
                LCID = dbRepository.GetCultureInfo().LCID,
                HdSections = new(),
                TicketTypes = new(),
                LibraryIcons = new(),
                Columns = new(),
                TicketTemplates = new()
            };

            foreach (var root in roots)
            {
                config.HdSections.Add(ExportSection(root, includeSubtree, config));
            }

            XmlSerializer serializer = new(typeof(MimerexConfigurationXmlModel));
            MemoryStream stream = new();

            serializer.Serialize(stream, config);
            stream.Seek(0, SeekOrigin.Begin);

            return stream;
        }

        public ImportViewModel ValidateSectionsBeforeImport(int? sectionId, MimerexConfigurationXmlModel sections, int personId)
        {
            Log.Trace("{SectionId} {PersonId}", sectionId, personId);
            return PerformImport(sectionId, sections, personId, false);
        }

        public ImportViewModel ImportSections(int? sectionId, MimerexConfigurationXmlModel sections, int personId)
        {
            Log.Trace("{SectionId} {PersonId}", sectionId, personId);
            return PerformImport(sectionId, sections, personId, true);
        }

        private HdSectionXmlModel ExportSection(tHdSection section, bool includeSubtree, MimerexConfigurationXmlModel config)
        {
            HdSectionXmlModel model = new()
            {
                iHdSectionId = section.iHdSectionId,
                sHdSection = section.sHdSection,
                sHdSectionShort = section.sHdSectionShort,
                mHdSectionDesc = section.mHdSectionDesc,
                DescriptionHtml = section.DescriptionHtml,
                ObjectsFieldName = section.ObjectsFieldName,
                DescriptionFieldName = section.DescriptionFieldName,
                nHdSectionOrder = section.nHdSectionOrder,
                sHdSectionEmail = section.sHdSectionEmail,
                sHdSectionMessageTagPrefix = section.sHdSectionMessageTagPrefix,
                sHdSectionMessageTagSuffix = section.sHdSectionMessageTagSuffix,
                sHdSectionPhone = section.sHdSectionPhone,
                sHdSectionUserShowFields = section.sHdSectionUserShowFields,
                nHdSectionUserReopenDays = section.nHdSectionUserReopenDays,
                bHdSectionHdTicketUserRead = section.bHdSectionHdTicketUserRead,
                GuestCanSeeTickets = section.GuestCanSeeTickets,
                bHdSectionFolder = section.bHdSectionFolder,
                UserManagerCanReadTickets = section.UserManagerCanReadTickets,
                sHdSectionNewHdTicketUrl = section.sHdSectionNewHdTicketUrl,
                sHdSectionHdTicketCustomWorkflowUrl = section.sHdSectionHdTicketCustomWorkflowUrl,
                TicketTypeId = section.TicketTypeId,
                UseFeedback = section.UseFeedback,
                CustomFeedbackUrl = section.CustomFeedbackUrl,
                TileColor = section.TileColor,
                TileType = section.TileType,
                DefaultLanguageId = section.DefaultLanguageId,
                DefaultTimeZone = section.DefaultTimeZone,
                CreateNewFollowingRequest = section.CreateNewFollowingRequest,
                CreateNewFollowingRequestToSection = GetSectionName(section.CreateNewFollowingRequestToSection),
                ShowInServiceCatalog = section.ShowInServiceCatalog,
                ForceUseSolverLicense = section.ForceUseSolverLicense,
                Keywords = section.Keywords,
                TargetHdSection = GetSectionName(section.TargetHdSectionId),
                SlaRightsSectionId = section.SlaRightsSectionId,
                LibraryIconId = section.LibraryIconId,
                TicketNameTemplate = section.TicketNameTemplate,
                DefaultTicketTemplateId = section.DefaultTicketTemplateId
            };

            // Each ticket type goes into the file once, however many services use it.
            if (section.TicketTypeId != 0 && !config.TicketTypes.Any(t => t.id == section.TicketTypeId))
            {
                var ticketType = ticketTypeRepository.GetById(section.TicketTypeId);
                if (ticketType != null)
                {
                    config.TicketTypes.Add(new TicketTypeXmlModel
                    {
                        id = ticketType.id,
                        TicketType = ticketType._TicketType,
                        Description = ticketType.Description,
                        TicketTypeBehaviorId = ticketType.TicketTypeBehaviorId,
                        BackResolveDeadlineHours = ticketType.BackResolveDeadlineHours,
                        TicketTypeNodeHealthImpactId = ticketType.TicketTypeNodeHealthImpactId
                    });
                }
            }

            var notifications = sectionRepository.GetNotificationsSettings(section.iHdSectionId);
            if (notifications != null)
            {
                model.NotificationSettings = new NotificationSettingsXmlModel
                {
                    NotifySolverOnHdTicketPassed = notifications.bHdSectionPersonNotifySolverOnHdTicketPassed,
                    NotifySolverOnHdTicketCreated = notifications.bHdSectionPersonNotifySolverOnHdTicketCreated,
                    NotifySolverOnHdTicketHdSectionChanged = notifications.bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged,
                    NotifySolverOnHdTicketOpen = notifications.bHdSectionPersonNotifySolverOnHdTicketOpen,
                    NotifySolverOnNewMessageReceived = notifications.bHdSectionPersonNotifySolverOnNewMessageReceived,
                    NotifyUserOnHdTicketCreated = notifications.bHdSectionPersonNotifyUserOnHdTicketCreated,
                    NotifyUserOnHdTicketDeadlineChanged = notifications.bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged,
                    NotifyUserOnHdTicketResolved = notifications.bHdSectionPersonNotifyUserOnHdTicketResolved,
                    NotifyUserOnHdTicketSolverOpen = notifications.bHdSectionPersonNotifyUserOnHdTicketSolverOpen,
                    NotifySolverOnHdTicketReturnedToOperators = notifications.bNotifySolverOnHdTicketReturnedToOperators
                };
            }

            var scriptExtension = sectionRepository.GetScriptExtension(section.iHdSectionId);
            if (scriptExtension != null)
            {
                model.FormScriptExtension = new FormScriptExtensionXmlModel { Javascript = scriptExtension.Javascript };
            }

            model.NewTicketFormSections = sectionRepository.GetNewTicketFormSections(section.iHdSectionId)
                .Select(s => new NewTicketFormSectionXmlModel { id = s.id, Name = s.Name, Expand = s.Expand, Order = s.Order })
                .ToArray();

            if (includeSubtree)
            {
                model.ChildHdSections = sectionRepository.GetDirectChildSections(section.iHdSectionId)
                    .Select(child => ExportSection(child, true, config))
                    .ToArray();
            }

            return model;
        }

        private string GetSectionName(int? sectionId)
        {
            return sectionId.HasValue ? sectionRepository.GetById(sectionId.Value)?.sHdSection : null;
        }

        /// <summary>
        /// Validation and import take the same path; only the import writes and commits. The
        /// model may be cached between the two calls, so nothing is written into it here except
        /// NewSectionId during the import.
        /// </summary>
        private ImportViewModel PerformImport(int? sectionId, MimerexConfigurationXmlModel sections, int personId, bool import)
        {
            ImportViewModel viewModel = new() { ParentSectionId = sectionId };

            // A file of another model version is reported with no error text, which the view
            // model shows as an invalid version.
            if (sections == null || sections.ModelVersion != MimerexConfigurationXmlModel.ActualModelVersion)
            {
                viewModel.Valid = false;
                return viewModel;
            }

            var culture = dbRepository.GetCultureInfo();
            if (sections.LCID != culture.LCID)
            {
                viewModel.Valid = false;
                viewModel.ErrorMessage = string.Format(Localization.ImportCannotBeDoneIncompatibleLanguageVersion, sections.LCID, culture.LCID);
                viewModel.AddItem(viewModel.ErrorMessage, PrintType.IncompatibleLanguage, import);
                return viewModel;
            }

            string parentName = null;
            if (sectionId.HasValue)
            {
                var parent = sectionRepository.GetById(sectionId.Value);
                if (parent == null || parent.dHdSectionRemoved != null)
                {
                    viewModel.Valid = false;
                    viewModel.ErrorMessage = Localization.SectionDoesNotExist;
                    return viewModel;
                }
                parentName = parent.sHdSection;
            }

            // An administrator may import anywhere; a service manager only under a service they
            // manage.
            if (!personRightsRepository.IsAdmin(personId)
                && !(sectionId.HasValue && personRightsRepository.HaveSpecificSectionRoleDBFetch(personId, sectionId.Value, PersonRights.SectionRoles.Manager)))
            {
                viewModel.Valid = false;
                viewModel.ErrorMessage = string.Format(Localization.AccessDeniedTextExtended, parentName);
                return viewModel;
            }

            using (IConnectionScope scope = dbContext.GetScope())
            {
                scope.BeginTransaction();

                // A service whose name is already taken among the parent's children is not
                // imported, and neither is its subtree.
                var existingNames = new HashSet<string>(sectionRepository.GetDirectChildSections(sectionId).Select(s => s.sHdSection));
                var imported = new List<HdSectionXmlModel>();
                var ticketTypeIds = new Dictionary<int, int>();

                foreach (var section in sections.HdSections ?? new())
                {
                    if (!existingNames.Add(section.sHdSection))
                    {
                        viewModel.AddItem(section.sHdSection, PrintType.InvalidSection, import);
                        continue;
                    }

                    imported.Add(section);
                    ImportOrValidateSection(section, sectionId, sections, imported, ticketTypeIds, viewModel, import);
                }

                if (import)
                {
                    scope.CommitTransaction();
                }
            }

            return viewModel;
        }

        private void ImportOrValidateSection(HdSectionXmlModel section, int? parentId, MimerexConfigurationXmlModel config,
            List<HdSectionXmlModel> imported, Dictionary<int, int> ticketTypeIds, ImportViewModel viewModel, bool import)
        {
            string prefix = section.sHdSectionMessageTagPrefix;
            string suffix = section.sHdSectionMessageTagSuffix;
            // Tags with characters the mail reader does not accept are left out of the import.
            if ((!string.IsNullOrEmpty(prefix) && !sectionService.ValidatePrefixSuffix(prefix))
                || (!string.IsNullOrEmpty(suffix) && !sectionService.ValidatePrefixSuffix(suffix)))
            {
                viewModel.AddItem(section.sHdSection, PrintType.InvalidSectionPrefixOrSuffix, import);
                prefix = null;
                suffix = null;
            }

            int ticketTypeId = ImportOrValidateTicketType(section.TicketTypeId, config, ticketTypeIds, viewModel, import);

            viewModel.AddItem(section.sHdSection, PrintType.ValidSection, import);

            if (import)
            {
                // A target named in the file is looked up first among the services imported so
                // far, then among the existing ones.
                int? targetId = GetSectionIdByName(section.TargetHdSection, imported);
                if (!string.IsNullOrEmpty(section.TargetHdSection) && targetId == null)
                {
                    viewModel.AddItem(section.sHdSection, PrintType.InvalidTargetSection, import);
                }

                tHdSection model = new()
                {
                    liHdSectionParentHdSectionId = parentId,
                    sHdSection = section.sHdSection,
                    sHdSectionShort = section.sHdSectionShort,
                    mHdSectionDesc = section.mHdSectionDesc,
                    DescriptionHtml = section.DescriptionHtml,
                    ObjectsFieldName = section.ObjectsFieldName,
                    DescriptionFieldName = section.DescriptionFieldName,
                    nHdSectionOrder = section.nHdSectionOrder,
                    sHdSectionEmail = section.sHdSectionEmail,
                    sHdSectionMessageTagPrefix = prefix,
                    sHdSectionMessageTagSuffix = suffix,
                    sHdSectionPhone = section.sHdSectionPhone,
                    sHdSectionUserShowFields = section.sHdSectionUserShowFields,
                    nHdSectionUserReopenDays = section.nHdSectionUserReopenDays,
                    bHdSectionHdTicketUserRead = section.bHdSectionHdTicketUserRead,
                    GuestCanSeeTickets = section.GuestCanSeeTickets,
                    bHdSectionFolder = section.bHdSectionFolder,
                    UserManagerCanReadTickets = section.UserManagerCanReadTickets,
                    sHdSectionNewHdTicketUrl = section.sHdSectionNewHdTicketUrl,
                    sHdSectionHdTicketCustomWorkflowUrl = section.sHdSectionHdTicketCustomWorkflowUrl,
                    TicketTypeId = ticketTypeId,
                    UseFeedback = section.UseFeedback,
                    CustomFeedbackUrl = section.CustomFeedbackUrl,
                    TileColor = section.TileColor,
                    TileType = section.TileType,
                    DefaultLanguageId = section.DefaultLanguageId,
                    DefaultTimeZone = section.DefaultTimeZone,
                    CreateNewFollowingRequest = section.CreateNewFollowingRequest,
                    CreateNewFollowingRequestToSection = GetSectionIdByName(section.CreateNewFollowingRequestToSection, imported),
                    ShowInServiceCatalog = section.ShowInServiceCatalog,
                    ForceUseSolverLicense = section.ForceUseSolverLicense,
                    Keywords = section.Keywords,
                    TargetHdSectionId = targetId,
                    TicketNameTemplate = section.TicketNameTemplate
                };

                section.NewSectionId = sectionService.Create(model);
                sectionRepository.UpdateName(section.NewSectionId);

                if (!string.IsNullOrWhiteSpace(prefix) && !string.IsNullOrWhiteSpace(suffix))
                {
                    sectionService.AddMessageTags(prefix, suffix);
                }

                if (section.NotificationSettings != null)
                {
                    var notifications = section.NotificationSettings;
                    sectionRepository.AddNotificationSettings(new tHdSectionPerson
                    {
                        liHdSectionPersonHdSectionId = section.NewSectionId,
                        bHdSectionPersonNotifySolverOnHdTicketPassed = notifications.NotifySolverOnHdTicketPassed,
                        bHdSectionPersonNotifySolverOnHdTicketCreated = notifications.NotifySolverOnHdTicketCreated,
                        bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged = notifications.NotifySolverOnHdTicketHdSectionChanged,
                        bHdSectionPersonNotifySolverOnHdTicketOpen = notifications.NotifySolverOnHdTicketOpen,
                        bHdSectionPersonNotifySolverOnNewMessageReceived = notifications.NotifySolverOnNewMessageReceived,
                        bHdSectionPersonNotifyUserOnHdTicketCreated = notifications.NotifyUserOnHdTicketCreated,
                        bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged = notifications.NotifyUserOnHdTicketDeadlineChanged,
                        bHdSectionPersonNotifyUserOnHdTicketResolved = notifications.NotifyUserOnHdTicketResolved ?? false,
                        bHdSectionPersonNotifyUserOnHdTicketSolverOpen = notifications.NotifyUserOnHdTicketSolverOpen,
                        bNotifySolverOnHdTicketReturnedToOperators = notifications.NotifySolverOnHdTicketReturnedToOperators
                    });
                }

                if (section.FormScriptExtension != null)
                {
                    sectionRepository.AddFormScriptExtension(new FormScriptExtension
                    {
                        SectionId = section.NewSectionId,
                        Javascript = section.FormScriptExtension.Javascript
                    });
                }

                foreach (var formSection in section.NewTicketFormSections)
                {
                    sectionRepository.AddNewTicketFormSection(new NewTicketFormSection
                    {
                        SectionId = section.NewSectionId,
                        Name = formSection.Name,
                        Expand = formSection.Expand,
                        Order = formSection.Order
                    });
                }
            }

            foreach (var child in section.ChildHdSections)
            {
                ImportOrValidateSection(child, import ? section.NewSectionId : null, config, imported, ticketTypeIds, viewModel, import);
            }
        }

        /// <summary>
        /// A ticket type of the file is matched by name to an existing one; one with a new name is
        /// created. Returns the type id the service gets in this database (0 when the file does
        /// not carry the type).
        /// </summary>
        private int ImportOrValidateTicketType(int ticketTypeId, MimerexConfigurationXmlModel config, Dictionary<int, int> ticketTypeIds,
            ImportViewModel viewModel, bool import)
        {
            if (ticketTypeId == 0)
                return 0;

            if (ticketTypeIds.TryGetValue(ticketTypeId, out int newId))
                return newId;

            var ticketType = config.TicketTypes?.FirstOrDefault(t => t.id == ticketTypeId);
            if (ticketType == null)
            {
                viewModel.AddItem(ticketTypeId.ToString(), PrintType.InvalidTicketType, import);
                ticketTypeIds[ticketTypeId] = 0;
                return 0;
            }

            newId = ticketTypeRepository.GetByName(ticketType.TicketType);
            if (newId == 0)
            {
                viewModel.AddItem(ticketType.TicketType, PrintType.ValidTicketType, import);
                if (import)
                {
                    newId = ticketTypeRepository.Insert(new TicketType
                    {
                        _TicketType = ticketType.TicketType,
                        Description = ticketType.Description,
                        TicketTypeBehaviorId = ticketType.TicketTypeBehaviorId,
                        BackResolveDeadlineHours = ticketType.BackResolveDeadlineHours
                    });
                }
            }

            ticketTypeIds[ticketTypeId] = newId;
            return newId;
        }

        private int? GetSectionIdByName(string name, List<HdSectionXmlModel> imported)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            int id = HdSectionXmlModel.GetIdInImport(name, imported);
            if (id == 0)
                id = sectionRepository.GetIdByName(name);

            return id == 0 ? null : id;
        }
    }
}
