/*
 * Exports chosen services and their subtrees into one configuration model and serializes it as
 * XML, and imports such a model under a parent service. On export, the walk shares a single model,
 * so each ticket type and each form column is collected once, and links between services are
 * stored by name. On import, the same walk runs in two modes. Validation only adds report items to
 * an ImportViewModel. Import, inside one transaction, creates each service and the rows that
 * depend on it. Checks of model version, language, parent and rights come before any database
 * work, and per-call dictionaries map ticket type and column ids from the file to this database's
 * ids.
 */
using System.Xml.Serialization;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Resources;
using Mimerex.API.SD.Mappers;
using Mimerex.API.SD.Model.XmlExport;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.Context.DB;

namespace Mimerex.API.SD.Service
{
    using TicketState = Mimerex.API.Common.Model.Database.TicketState;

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
        private readonly ITicketStatesRepository ticketStatesRepository;
        private readonly ITicketStateRepository ticketStateRepository;
        private readonly IPersonRightsRepository personRightsRepository;
        private readonly IDbRepository dbRepository;
        private readonly ILocalizationRepository localizationRepository;
        private readonly IColumnRepository columnRepository;

        public XmlExportImportService(
            IDbContext dbContext,
            ISectionRepository sectionRepository,
            ISectionService sectionService,
            ITicketTypeRepository ticketTypeRepository,
            ITicketStatesRepository ticketStatesRepository,
            ITicketStateRepository ticketStateRepository,
            IPersonRightsRepository personRightsRepository,
            IDbRepository dbRepository,
            ILocalizationRepository localizationRepository,
            IColumnRepository columnRepository)
        {
            this.dbContext = dbContext;
            this.sectionRepository = sectionRepository;
            this.sectionService = sectionService;
            this.ticketTypeRepository = ticketTypeRepository;
            this.ticketStatesRepository = ticketStatesRepository;
            this.ticketStateRepository = ticketStateRepository;
            this.personRightsRepository = personRightsRepository;
            this.dbRepository = dbRepository;
            this.localizationRepository = localizationRepository;
            this.columnRepository = columnRepository;
        }

        /// <summary>
        /// With a sectionId, that one service is the only root; without one, every top-level
        /// service is a root. An id that matches no service throws ArgumentException. The returned
        /// stream is positioned at its start, and the caller reads and disposes it.
        /// </summary>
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
                // Passing null asks for the services that have no parent, i.e. the top of the
                // tree.
                roots = sectionRepository.GetDirectChildSections(null);
            }

            // The database culture's LCID is written into the file so the import can refuse a file
            // from another language. The lists start empty because ExportSection appends to them
            // as it walks.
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
                // The same config goes to every root, so a ticket type or column used under
                // several roots still appears only once in the file.
                config.HdSections.Add(ExportSection(root, includeSubtree, config));
            }

            XmlSerializer serializer = new(typeof(MimerexConfigurationXmlModel));
            MemoryStream stream = new();

            serializer.Serialize(stream, config);
            // Without rewinding, a caller reading from the current position would get nothing,
            // since serialization leaves the position at the end.
            stream.Seek(0, SeekOrigin.Begin);

            return stream;
        }

        /// <summary>
        /// Runs exactly the same checks and walk as ImportSections, but nothing is written or
        /// committed, so the report shows what an import would do.
        /// </summary>
        public ImportViewModel ValidateSectionsBeforeImport(int? sectionId, MimerexConfigurationXmlModel sections, int personId)
        {
            Log.Trace("{SectionId} {PersonId}", sectionId, personId);
            return PerformImport(sectionId, sections, personId, false);
        }

        /// <summary>
        /// The import writes and commits, and fills NewSectionId on each imported service of the
        /// passed model.
        /// </summary>
        public ImportViewModel ImportSections(int? sectionId, MimerexConfigurationXmlModel sections, int personId)
        {
            Log.Trace("{SectionId} {PersonId}", sectionId, personId);
            return PerformImport(sectionId, sections, personId, true);
        }

        /// <summary>
        /// Recursive. It returns the model of one service and, as a side effect, adds that
        /// service's ticket type and form columns to the shared lists in config.
        /// </summary>
        private HdSectionXmlModel ExportSection(tHdSection section, bool includeSubtree, MimerexConfigurationXmlModel config)
        {
            HdSectionXmlModel model = section.ToHdSectionXmlModel();
            // Services are named, not numbered, in the file: ids differ between databases.
            model.CreateNewFollowingRequestToSection = GetSectionName(section.CreateNewFollowingRequestToSection);
            // Null both when the service has no target and when the stored id matches no service.
            model.TargetHdSection = GetSectionName(section.TargetHdSectionId);

            // Each ticket type goes into the file once, however many services use it.
            if (section.TicketTypeId != 0 && !config.TicketTypes.Any(t => t.id == section.TicketTypeId))
            {
                // If the type is not found, nothing is added but the service keeps its
                // TicketTypeId, so the import later reports that id as an invalid ticket type.
                var ticketType = ticketTypeRepository.GetById(section.TicketTypeId);
                if (ticketType != null)
                {
                    var ticketTypeModel = ticketType.ToTicketTypeXmlModel();
                    ticketTypeModel.TicketStates = ticketStatesRepository.GetByTicketTypeId(ticketType.id).Select(state =>
                    {
                        var stateModel = state.ToTicketStateXmlModel();
                        // Transitions keep the source database's state ids; ImportTicketStates
                        // later maps them to the ids of the newly created states.
                        stateModel.AllowedTransitions = ticketStateRepository.GetAllowedTransitions(state.id).Select(t => t.id).ToArray();
                        return stateModel;
                    }).ToArray();
                    config.TicketTypes.Add(ticketTypeModel);
                }
            }

            // Null when the service has no notification settings or script; the import then
            // creates none.
            model.NotificationSettings = sectionRepository.GetNotificationsSettings(section.iHdSectionId)?.ToNotificationSettingsXmlModel();
            model.FormScriptExtension = sectionRepository.GetScriptExtension(section.iHdSectionId)?.ToFormScriptExtensionXmlModel();
            model.NewTicketFormSections = sectionRepository.GetNewTicketFormSections(section.iHdSectionId).ToNewTicketFormSectionXmlModels().ToArray();
            model.NewTicketFormColumns = sectionRepository.GetNewTicketFormColumns(section.iHdSectionId).ToNewTicketFormColumnXmlModels().ToArray();
            model.NewTicketFormTextBlocks = sectionRepository.GetNewTicketFormTextBlocks(section.iHdSectionId).ToNewTicketFormTextBlockXmlModels().ToArray();

            // The form names its columns by id; the file also carries each column once, so the
            // import can find it by table and name.
            foreach (var formColumn in model.NewTicketFormColumns)
            {
                // If the column cannot be found for export, the file lacks it, and the import
                // reports an invalid custom column and drops that form column.
                if (!config.Columns.Any(c => c.iColumnId == formColumn.ColumnId))
                {
                    var column = columnRepository.GetExportModelById(formColumn.ColumnId);
                    if (column != null)
                    {
                        config.Columns.Add(column.ToColumnXmlModel());
                    }
                }
            }
            model.EmailTemplates = sectionRepository.GetEmailTemplates(section.iHdSectionId).Select(t => t.ToEmailTemplateXmlModel()).ToArray();
            model.HdSectionLocalizations = localizationRepository.GetBySection(section.iHdSectionId).ToHdSectionLocalizationXmlModels().ToArray();

            if (includeSubtree)
            {
                // Children are always exported with their whole subtree, whatever the caller asked
                // for the root.
                model.ChildHdSections = sectionRepository.GetDirectChildSections(section.iHdSectionId)
                    .Select(child => ExportSection(child, true, config))
                    .ToArray();
            }

            return model;
        }

        private string GetSectionName(int? sectionId)
        {
            // Returns null when the id is null or matches no service, so a dangling reference is
            // exported as no reference.
            return sectionId.HasValue ? sectionRepository.GetById(sectionId.Value)?.sHdSection : null;
        }

        /// <summary>
        /// Validation and import take the same path; only the import writes and commits. The
        /// model may be cached between the two calls, so nothing is written into it here except
        /// NewSectionId during the import.
        /// </summary>
        private ImportViewModel PerformImport(int? sectionId, MimerexConfigurationXmlModel sections, int personId, bool import)
        {
            // The parent id is recorded before any check, so even an early failure reports which
            // parent was asked for.
            ImportViewModel viewModel = new() { ParentSectionId = sectionId };

            // A file of another model version is reported with no error text, which the view
            // model shows as an invalid version.
            if (sections == null || sections.ModelVersion != MimerexConfigurationXmlModel.ActualModelVersion)
            {
                viewModel.Valid = false;
                return viewModel;
            }

            var culture = dbRepository.GetCultureInfo();
            // For example, a file exported with LCID 1033 into a database whose culture is 1029
            // fails here, and both numbers go into the message.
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
                // A service marked as removed counts as missing, so nothing can be imported under
                // it.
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
                // With no sectionId (import at the top level), only administrators pass;
                // parentName is then null in the message.
                viewModel.Valid = false;
                viewModel.ErrorMessage = string.Format(Localization.AccessDeniedTextExtended, parentName);
                return viewModel;
            }

            // A failure rolls the whole import back (the scope ends uncommitted) and is reported
            // through the model, which shows it as an import exception.
            try
            {
                // Validation opens the scope and transaction too but never commits.
                using (IConnectionScope scope = dbContext.GetScope())
                {
                    scope.BeginTransaction();

                    // A service whose name is already taken among the parent's children is not
                    // imported, and neither is its subtree.
                    var existingNames = new HashSet<string>(sectionRepository.GetDirectChildSections(sectionId).Select(s => s.sHdSection));
                    // Holds the top-level file services accepted so far; name lookups for targets
                    // and follow-up services search it before the database.
                    var imported = new List<HdSectionXmlModel>();
                    // Both maps live for the whole import, so a ticket type used by several
                    // services is created once and a column is looked up once.
                    var ticketTypeIds = new Dictionary<int, int>();
                    var columnIds = new Dictionary<int, int>();

                    // A file without services imports nothing and leaves the view model as
                    // initialized.
                    foreach (var section in sections.HdSections ?? new())
                    {
                        // HashSet.Add returns false for a name that exists under the parent or was
                        // already accepted from the file. For example, two file roots named alike:
                        // the second is reported invalid and skipped with its subtree.
                        if (!existingNames.Add(section.sHdSection))
                        {
                            viewModel.AddItem(section.sHdSection, PrintType.InvalidSection, import);
                            continue;
                        }

                        imported.Add(section);
                        ImportOrValidateSection(section, sectionId, sections, imported, ticketTypeIds, columnIds, viewModel, import);
                    }

                    if (import)
                    {
                        // Without this commit, disposing the scope discards everything the import
                        // wrote.
                        scope.CommitTransaction();
                    }
                }
            }
            catch (Exception e)
            {
                // The error is logged with its exception, and only the message text reaches the
                // caller.
                Log.Error(e, "Service import failed.");
                viewModel.Valid = false;
                viewModel.ErrorMessage = e.Message;
            }

            return viewModel;
        }

        /// <summary>
        /// Recursive over the file tree. On import, the service is created first, so its new id
        /// exists for the dependent rows and for its children as their parent. In validation,
        /// children receive a null parent.
        /// </summary>
        private void ImportOrValidateSection(HdSectionXmlModel section, int? parentId, MimerexConfigurationXmlModel config,
            List<HdSectionXmlModel> imported, Dictionary<int, int> ticketTypeIds, Dictionary<int, int> columnIds, ImportViewModel viewModel, bool import)
        {
            // Copied into locals, so invalid tags are dropped for this import without changing the
            // model, which may be reused.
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

            // Resolved before the service is created, because the new service row needs the ticket
            // type id of this database.
            int ticketTypeId = ImportOrValidateTicketType(section.TicketTypeId, config, ticketTypeIds, viewModel, import);

            // Form columns whose column is not in this database are left out of the form.
            var formColumns = section.NewTicketFormColumns
                .Select(formColumn => (FormColumn: formColumn, ColumnId: GetColumnId(formColumn.ColumnId, config, columnIds, viewModel, import)))
                .Where(c => c.ColumnId != 0)
                .ToList();

            // A target named in the file is looked up first among the services imported so far,
            // then among the existing ones; before the import, any service of the file counts.
            int? targetId = GetSectionIdByName(section.TargetHdSection, imported);
            if (!string.IsNullOrEmpty(section.TargetHdSection) && targetId == null
                && (import || !ContainsSection(config.HdSections, section.TargetHdSection)))
            {
                // Only a report item. The service is still imported, with a null target.
                viewModel.AddItem(section.sHdSection, PrintType.InvalidTargetSection, import);
            }

            // Added even after an invalid tag or target item, because the service itself is still
            // imported.
            viewModel.AddItem(section.sHdSection, PrintType.ValidSection, import);

            if (import)
            {
                // The mapper copies the file values; the lines below then replace every id that
                // referred to the other database.
                tHdSection model = section.ToTHdSection();
                model.liHdSectionParentHdSectionId = parentId;
                model.sHdSectionMessageTagPrefix = prefix;
                model.sHdSectionMessageTagSuffix = suffix;
                model.TicketTypeId = ticketTypeId;
                model.TargetHdSectionId = targetId;
                // The follow-up service is resolved like the target, but an unresolved name is not
                // reported and simply becomes null.
                model.CreateNewFollowingRequestToSection = GetSectionIdByName(section.CreateNewFollowingRequestToSection, imported);
                // Icons and ticket templates are not imported, so their ids from the other
                // database are not kept.
                model.LibraryIconId = 0;
                model.DefaultTicketTemplateId = null;

                // Stored on the file model, so children and later name lookups through the
                // imported list can use the new id.
                section.NewSectionId = sectionService.Create(model);

                // Each localized text is one tLocalization row of the service; the stored names
                // are recomputed from them afterwards.
                localizationRepository.InsertList(section.HdSectionLocalizations.SelectMany(l => new[]
                    {
                        (Attribute: nameof(tHdSection.sHdSectionShort), Text: l.HdSectionShort),
                        (Attribute: nameof(tHdSection.Keywords), Text: l.HdSectionKeywords),
                        (Attribute: nameof(tHdSection.mHdSectionDesc), Text: l.HdSectionDesc),
                        (Attribute: nameof(tHdSection.DescriptionHtml), Text: l.DescriptionHtml),
                        (Attribute: nameof(tHdSection.ObjectsFieldName), Text: l.ObjectsFieldName),
                        (Attribute: nameof(tHdSection.DescriptionFieldName), Text: l.DescriptionFieldName)
                    }
                    .Where(a => a.Text != null)
                    .Select(a => new tLocalization
                    {
                        iLocaleId = l.LocaleId,
                        iRecordId = section.NewSectionId,
                        sTable = nameof(tHdSection),
                        sAttribute = a.Attribute,
                        mLocalization = a.Text
                    })).ToList());
                // Called after the localizations are inserted, since the stored names are derived
                // from them.
                sectionRepository.UpdateName(section.NewSectionId);

                // A tag pair is registered only when both parts are non-blank; with only one part,
                // the service keeps it but no pair is added.
                if (!string.IsNullOrWhiteSpace(prefix) && !string.IsNullOrWhiteSpace(suffix))
                {
                    sectionService.AddMessageTags(prefix, suffix);
                }

                if (section.NotificationSettings != null)
                {
                    // The settings row is tied to the new service id instead of the source id
                    // carried in the file.
                    var notifications = section.NotificationSettings.ToTHdSectionPerson();
                    notifications.liHdSectionPersonHdSectionId = section.NewSectionId;
                    sectionRepository.AddNotificationSettings(notifications);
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
                    // Each form section, text block and template below is re-parented to the new
                    // service in the same way.
                    var newFormSection = formSection.ToNewTicketFormSection();
                    newFormSection.SectionId = section.NewSectionId;
                    sectionRepository.AddNewTicketFormSection(newFormSection);
                }

                // Only form columns whose column was found in this database remain, each with the
                // local column id put in place of the file's.
                foreach (var formColumn in formColumns)
                {
                    var newFormColumn = formColumn.FormColumn.ToNewTicketFormColumn();
                    newFormColumn.ColumnId = formColumn.ColumnId;
                    newFormColumn.SectionId = section.NewSectionId;
                    sectionRepository.AddNewTicketFormColumn(newFormColumn);
                }

                foreach (var textBlock in section.NewTicketFormTextBlocks)
                {
                    var newTextBlock = textBlock.ToNewTicketFormTextBlock();
                    newTextBlock.SectionId = section.NewSectionId;
                    sectionRepository.AddNewTicketFormTextBlock(newTextBlock);
                }

                // Only active templates are exported, so each one comes in active.
                foreach (var emailTemplate in section.EmailTemplates)
                {
                    var newEmailTemplate = emailTemplate.ToTEmailTemplate();
                    newEmailTemplate.liHdSectionId = section.NewSectionId;
                    // Set explicitly, whatever the mapper produced.
                    newEmailTemplate.bActive = true;
                    sectionRepository.AddEmailTemplate(newEmailTemplate);
                }
            }

            // Runs in both modes, so validation also reports on the whole subtree. A service
            // skipped for its name never reaches here, so its subtree is skipped too.
            foreach (var child in section.ChildHdSections)
            {
                // During validation there is no new id, so children get a null parent; nothing is
                // written in that mode.
                ImportOrValidateSection(child, import ? section.NewSectionId : null, config, imported, ticketTypeIds, columnIds, viewModel, import);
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
            // 0 means the service has no ticket type, so nothing is reported.
            if (ticketTypeId == 0)
                return 0;

            // Misses are cached as 0 as well, so a missing type is reported once, however many
            // services use it.
            if (ticketTypeIds.TryGetValue(ticketTypeId, out int newId))
                return newId;

            var ticketType = config.TicketTypes?.FirstOrDefault(t => t.id == ticketTypeId);
            if (ticketType == null)
            {
                // The file has no entry for the type, so only its id can be shown.
                viewModel.AddItem(ticketTypeId.ToString(), PrintType.InvalidTicketType, import);
                ticketTypeIds[ticketTypeId] = 0;
                return 0;
            }

            // A name already present reuses the existing type as it stands, and its states are not
            // touched. During validation a new type stays 0, and that 0 is cached.
            newId = ticketTypeRepository.GetByName(ticketType.TicketType);
            if (newId == 0)
            {
                viewModel.AddItem(ticketType.TicketType, PrintType.ValidTicketType, import);
                if (import)
                {
                    // The type row is inserted first, because its states need the new type id.
                    newId = ticketTypeRepository.Insert(ticketType.ToTicketType());
                    ImportTicketStates(ticketType, newId);
                }
            }

            ticketTypeIds[ticketTypeId] = newId;
            return newId;
        }

        /// <summary>
        /// The id in this database of a column the file names by id: the column of the same table
        /// and name. 0 when the file does not carry the column or this database has no such column.
        /// </summary>
        private int GetColumnId(int fileColumnId, MimerexConfigurationXmlModel config, Dictionary<int, int> columnIds,
            ImportViewModel viewModel, bool import)
        {
            // Cached results include 0, so a missing column is reported only once.
            if (columnIds.TryGetValue(fileColumnId, out int columnId))
                return columnId;

            var column = config.Columns?.FirstOrDefault(c => c.iColumnId == fileColumnId);
            // The column is matched by its table and name, since its numeric id differs between
            // databases.
            columnId = column == null ? 0 : columnRepository.GetId(column.sTable, column.sColumn);
            if (columnId == 0)
            {
                // Shows the column name when the file carries the column and the id when it does
                // not; the kind of error depends on the column's table.
                viewModel.AddItem(column?.sColumn ?? fileColumnId.ToString(),
                    column == null ? PrintType.InvalidCustomColumn : PrintTypeHelper.GetPrintErrorColumns(column.sTable), import);
            }

            columnIds[fileColumnId] = columnId;
            return columnId;
        }

        /// <summary>
        /// The states of a newly created ticket type, then the links between them (approval
        /// outcomes, allowed transitions) moved onto the new state ids. Approval schemes are not
        /// imported, so a state keeps none.
        /// </summary>
        private void ImportTicketStates(TicketTypeXmlModel ticketType, int ticketTypeId)
        {
            // Two passes are needed because links may point to states later in the list, so every
            // new id must exist before any link is written.
            foreach (var state in ticketType.TicketStates)
            {
                var newState = state.ToTicketState();
                newState.TicketTypeId = ticketTypeId;
                newState.ApprovalSchemaId = null;
                // The new id is kept on the file model so the second pass can map old state ids to
                // new ones.
                state.NewTicketStateId = ticketStateRepository.Insert(newState);
            }

            foreach (var state in ticketType.TicketStates)
            {
                // Rewrites the approval outcome links of the new state, each old id mapped to the
                // new state with that old id.
                ticketStateRepository.UpdateAllowedTransition(new TicketState
                {
                    id = state.NewTicketStateId,
                    OnRejectedStateId = TicketStateXmlModel.GetNewStateIdOrDefault(ticketType.TicketStates, state.OnRejectedStateId),
                    OnApprovalStateId = TicketStateXmlModel.GetNewStateIdOrDefault(ticketType.TicketStates, state.OnApprovalStateId),
                    OnCanceledStateId = TicketStateXmlModel.GetNewStateIdOrDefault(ticketType.TicketStates, state.OnCanceledStateId),
                    OnExpiredStateId = TicketStateXmlModel.GetNewStateIdOrDefault(ticketType.TicketStates, state.OnExpiredStateId)
                });

                // Each allowed transition in the file becomes one relation between the
                // corresponding new states.
                foreach (var endStateId in state.AllowedTransitions)
                {
                    ticketStateRepository.AddRelation(new TicketStateRelation
                    {
                        BeginTicketStateId = state.NewTicketStateId,
                        EndTicketStateId = TicketStateXmlModel.GetNewStateIdOrDefault(ticketType.TicketStates, endStateId).Value
                    });
                }
            }
        }

        private static bool ContainsSection(IEnumerable<HdSectionXmlModel> sections, string name)
        {
            // Depth first through the whole file tree. A null list, including a service without
            // children, counts as not found.
            return sections != null && sections.Any(s => s.sHdSection == name || ContainsSection(s.ChildHdSections, name));
        }

        private int? GetSectionIdByName(string name, List<HdSectionXmlModel> imported)
        {
            // An empty or null name means no reference, so neither the file nor the database is
            // searched.
            if (string.IsNullOrEmpty(name))
                return null;

            int id = HdSectionXmlModel.GetIdInImport(name, imported);
            if (id == 0)
                id = sectionRepository.GetIdByName(name);

            // A lookup that finds nothing returns 0, which turns into null here.
            return id == 0 ? null : id;
        }
    }
}
