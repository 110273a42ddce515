/*
 * Creates a linked follow-up ticket from a parent ticket when a related-ticket rule fires, and
 * lists the rules attached to a ticket state. CreateTicket first runs the rule's SQL condition
 * against the parent through a generated query, and returns without creating anything when no data
 * comes back. It then fills a new ticket in a fixed order: section, requester, title, SLA, simple
 * and custom columns, description with attachments, and linked objects. Each value is copied from
 * the parent or taken from template defaults. The ticket goes to the create-ticket service, a
 * relation joins it to the parent, and any solver is applied last through the change-solver
 * service.
 */
using Mimerex.API.Common.Exceptions;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Context;
using Mimerex.Global;
using HtmlAgilityPack;
using System.Text;

namespace Mimerex.API.SD.Service
{
    /// <summary>
    /// Keeps no per-call state: every field is an injected collaborator, so each CreateTicket call
    /// depends only on its arguments and what the repositories return.
    /// </summary>
    internal class RelatedTicketRuleService : ServiceBase, IRelatedTicketRuleService
    {
        private readonly IPersonRepository personRepository;
        private readonly ITicketTemplateRepository ticketTemplateRepository;
        private readonly IRelatedTicketRuleRepository relatedTicketRuleRepository;
        private readonly ICustomItemRepository customItemRepository;
        private readonly IActRepository actRepository;
        private readonly IDocumentRepository documentRepository;
        private readonly ITicketNodeRepository ticketNodeRepository;
        private readonly ICreateTicketService createTicketService;
        private readonly IChangeSolverService changeSolverService;
        private readonly ITicketRelationService ticketRelationService;
        private readonly IColumnRepository columnRepository;
        private readonly IMessageTemplateService messageTemplateService;
        private readonly IPersonRightsService personRightsService;
        private readonly IPropertyRepository propertyRepository;

        public RelatedTicketRuleService(IPersonRepository personRepository,
            ITicketTemplateRepository ticketTemplateRepository,
            IRelatedTicketRuleRepository relatedTicketRuleRepository,
            ICustomItemRepository customItemRepository,
            IActRepository actRepository,
            IDocumentRepository documentRepository,
            ITicketNodeRepository ticketNodeRepository,
            ICreateTicketService createTicketService,
            IChangeSolverService changeSolverService,
            ITicketRelationService ticketRelationService,
            IColumnRepository columnRepository,
            IMessageTemplateService messageTemplateService,
            IPersonRightsService personRightsService,
            IPropertyRepository propertyRepository)
        {
            this.personRepository = personRepository;
            this.ticketTemplateRepository = ticketTemplateRepository;
            this.relatedTicketRuleRepository = relatedTicketRuleRepository;
            this.customItemRepository = customItemRepository;
            this.actRepository = actRepository;
            this.documentRepository = documentRepository;
            this.ticketNodeRepository = ticketNodeRepository;
            this.createTicketService = createTicketService;
            this.changeSolverService = changeSolverService;
            this.ticketRelationService = ticketRelationService;
            this.columnRepository = columnRepository;
            this.messageTemplateService = messageTemplateService;
            this.personRightsService = personRightsService;
            this.propertyRepository = propertyRepository;
        }

        static readonly string[] ParentFormColumns = ["liHdTicketSolverPersonId", "SolverGroupRoleId", "sHdTicket", "@Description", "@Attachments"];

        /// <summary>
        /// Dereferences model.RelatedTicketRule, model.TicketTemplate and mainTicket without
        /// checks, so all three must be non-null. Exceptions from the helpers, such as a non-user
        /// requester column, propagate before anything is created. A MissingPermissionException
        /// from the final solver change is the only one swallowed.
        /// </summary>
        public void CreateTicket(RelatedTicketRuleModel model, tHdTicket mainTicket)
        {
            Log.Trace();

            // A null result is treated as the rule's condition not matching the parent, so the
            // method returns and nothing is created.
            var messageData = GetSubjectDataModel(model.RelatedTicketRule.SqlCondition, mainTicket.iHdTicketId);
            if (messageData == null)
                return;

            // The section comes from the template and must be set first, because SetSla and the
            // process-column lookup below both read it from the new ticket.
            var ticket = new tHdTicket
            {
                liHdTicketHdSectionId = model.TicketTemplate.HdSectionId
            };

            // Must run before SetSla, which checks the SLA against the requester chosen here.
            SetRequester(model, mainTicket, ticket);

            // Evaluated before SetColumns, which skips sHdTicket when a title is already set, so a
            // templated name overrides both the copied and the template title.
            if (!string.IsNullOrEmpty(model.RelatedTicketRule.TicketNameTemplate))
            {
                ticket.sHdTicket = messageTemplateService.EvaluateForRelatedTicketRule(model.RelatedTicketRule.TicketNameTemplate, mainTicket.iHdTicketId, messageData);
            }

            var ruleCopyColumns = relatedTicketRuleRepository.GetCopyColumns(model.RelatedTicketRule.id);

            // Any returns false for an empty list, so a rule with no copy columns also falls into
            // the branch that adds process columns.
            bool copyOtherColumns = ruleCopyColumns.Any(c => !ParentFormColumns.Contains(c.sColumn));
            if (!copyOtherColumns)
            {
                // The set of ids already copied keeps the added columns free of duplicates, and
                // only columns in the target section's process are added.
                var existingColumnIds = new HashSet<int>(ruleCopyColumns.Select(c => c.iColumnId));
                var targetSectionProcessColumnIds = new HashSet<int>(
                    columnRepository.GetAllForSectionType(ticket.liHdTicketHdSectionId).Select(c => c.iColumnId));

                // The two GetAll calls run here, but the Where filter is lazy and re-runs on each
                // of the later enumerations in SetSla, SetColumns, GetDescription and
                // GetLinkedObjects.
                ruleCopyColumns = ruleCopyColumns.Concat(
                    columnRepository.GetAll("tHdTicket")
                        .Concat(columnRepository.GetAll("tHdTicketCust"))
                        .Where(c => !existingColumnIds.Contains(c.iColumnId)
                            && targetSectionProcessColumnIds.Contains(c.iColumnId)));
            }

            // Template defaults fill every column the parent leaves empty or the rule does not
            // copy.
            var templateColumnValues = ticketTemplateRepository.GetColumnValues(model.TicketTemplate.id);

            SetSla(ticket, mainTicket.liHdTicketSlaId, ruleCopyColumns, templateColumnValues);

            // SetColumns fills ColumnValues for the custom table. The model is then passed to
            // creation as-is.
            var ticketCustModel = new CustomColumnsModel
            {
                CustomTableName = "tHdTicketCust"
            };

            // Fills tHdTicket properties by reflection and the custom model's values. SLA,
            // description, attachments and objects are left to their own helpers.
            SetColumns(ticket, mainTicket, ticketCustModel, ruleCopyColumns, templateColumnValues);

            // A solver copied from the parent wins over the template solver. The field is then
            // cleared so creation does not set it directly, and it is applied after the relation
            // exists.
            var solverPersonId = ticket.liHdTicketSolverPersonId ?? model.TicketTemplate.SolverId;
            ticket.liHdTicketSolverPersonId = default;

            // Handled like the solver person. A group with no person still leaves AssignSolver
            // true below, and the group is applied later through Change.
            var solverGroupRoleId = ticket.SolverGroupRoleId ?? model.TicketTemplate.SolverGroupId;
            ticket.SolverGroupRoleId = default;

            // AssignSolver is true only when no solver person was found, which lets the creation
            // step pick one.
            var newTicketModel = new NewTicketModel()
            {
                Ticket = ticket,
                Description = GetDescription(mainTicket, ruleCopyColumns, templateColumnValues, model, messageData),
                CustomColumns = ticketCustModel,
                LinkedObjects = GetLinkedObjects(mainTicket, ruleCopyColumns, model.TicketTemplate.id),
                AssignSolver = solverPersonId == null,
                LoadRequesterData = true,
                SendNotification = true,
                NullColumnsNotSetOnProcess = false
            };

            var newTicket = createTicketService.Create(newTicketModel);
            // The system person acts as the author of both the relation and the solver change.
            var systemId = personRepository.GetSystem().iPersonId;
            int leftId, rightId;

            // InDirection puts the new ticket on the left and the parent on the right. Otherwise
            // the order is reversed, with the same relation type either way.
            if (model.RelatedTicketRule.InDirection)
            {
                leftId = newTicket.iHdTicketId;
                rightId = mainTicket.iHdTicketId;
            }
            else
            {
                leftId = mainTicket.iHdTicketId;
                rightId = newTicket.iHdTicketId;
            }

            ticketRelationService.Create(leftId, rightId, model.RelatedTicketRule.TicketRelationTypeId, systemId);

            // Skipped when neither a person nor a group is known, leaving the solver to the
            // creation step.
            if (solverPersonId != null || solverGroupRoleId != null)
            {
                try
                {
                    // IgnoreRequiredColumns lets the solver change go through even if required
                    // columns of the new ticket are still empty.
                    changeSolverService.Change(newTicket.iHdTicketId, solverPersonId, solverGroupRoleId, null, null, systemId, Ticket.ChangeSolverFlags.IgnoreRequiredColumns);
                }
                catch (MissingPermissionException)
                {
                    // Skip changing solver when system differs on perrmission - worker trying to change solver to himself
                }

            }
        }

        /// <summary>
        /// Each mode falls back to the parent's requester when its own source is missing. A mode
        /// value not listed leaves liHdTicketUserPersonId at its default.
        /// </summary>
        void SetRequester(RelatedTicketRuleModel model, tHdTicket mainTicket, tHdTicket ticket)
        {
            switch (model.RelatedTicketRule.RelatedTicketRuleRequesterModeId)
            {
                case RelatedTicketRuleRequesterMode.ParentTicketRequester:
                    ticket.liHdTicketUserPersonId = mainTicket.liHdTicketUserPersonId;
                    break;

                case RelatedTicketRuleRequesterMode.ParentTicketSolver:
                    // Falls back to the parent's requester when the parent has no solver yet.
                    if (mainTicket.liHdTicketSolverPersonId != null)
                        ticket.liHdTicketUserPersonId = mainTicket.liHdTicketSolverPersonId.Value;
                    else
                        ticket.liHdTicketUserPersonId = mainTicket.liHdTicketUserPersonId;
                    break;

                case RelatedTicketRuleRequesterMode.Person:
                    if (model.RelatedTicketRule.RequesterPersonId != null)
                        ticket.liHdTicketUserPersonId = model.RelatedTicketRule.RequesterPersonId.Value;
                    else
                        ticket.liHdTicketUserPersonId = mainTicket.liHdTicketUserPersonId;
                    break;

                case RelatedTicketRuleRequesterMode.TicketCustomColumn:
                    if (model.RelatedTicketRule.RequesterColumnId != null)
                    {
                        // Returns null when the column is missing, removed or holds no parsable
                        // id. All three cases fall back to the parent's requester.
                        var personId = GetPersonIdFromTicketCustomColumn(model.RelatedTicketRule.RequesterColumnId.Value, mainTicket.iHdTicketId);

                        if (personId != null)
                            ticket.liHdTicketUserPersonId = personId.Value;
                        else
                            ticket.liHdTicketUserPersonId = mainTicket.liHdTicketUserPersonId;
                    }
                    else
                        ticket.liHdTicketUserPersonId = mainTicket.liHdTicketUserPersonId;
                    break;
            }
        }

        /// <summary>
        /// Reads a user-type custom column of the given ticket and returns the person id stored in
        /// it. A column of any other type throws instead of returning null, and the exception
        /// aborts CreateTicket before any ticket exists.
        /// </summary>
        int? GetPersonIdFromTicketCustomColumn(int columnId, int ticketId)
        {
            var column = columnRepository.GetById(columnId);

            if (column == null) return null;

            if (column.Type != "user")
                throw new InvalidOperationException($"The column with ID {columnId} must be of type user.");

            if (column.Removed != null) return null;

            // A user column is read as its raw person id, whatever the locale.
            var valueStr = customItemRepository.GetTicketValue(column.sColumn, ticketId, 1033)?.ToString();
            // Works on the value's string form: a stored "42" gives 42, while null or a
            // non-numeric value gives null.
            if (int.TryParse(valueStr, out int personId))
                return personId;

            return null;
        }

        /// <summary>
        /// Picks the SLA in priority order. First comes the parent's SLA if the rule copies it and
        /// the requester has it in the new section. Next is the template's default SLA if it parses
        /// and passes the same check. Otherwise 0 is used. For example, a template default of "7"
        /// that passes the check gives 7, and an empty default fails TryParse and gives 0.
        /// </summary>
        void SetSla(tHdTicket ticket, int mainTicketSlaId, IEnumerable<tColumn> ruleCopyColumns, IEnumerable<TicketTemplateColumnModel> templateColumnValues)
        {
            bool copySla = ruleCopyColumns.Any(c => c.sTable == "tHdTicket" && c.sColumn == "liHdTicketSlaId");
            if (copySla && personRepository.HasSlaInSection(ticket.liHdTicketUserPersonId, mainTicketSlaId, ticket.liHdTicketHdSectionId))
            {
                ticket.liHdTicketSlaId = mainTicketSlaId;
                return;
            }

            // Null when the template has no SLA column, which makes TryParse fail and moves on to
            // the last case.
            string templateSlaIdStr = templateColumnValues.FirstOrDefault(cv => cv.Column.sTable == "tHdTicket" && cv.Column.sColumn == "liHdTicketSlaId")?.ColumnValue.DefaultValue;
            if (int.TryParse(templateSlaIdStr, out int templateSlaId) && personRepository.HasSlaInSection(ticket.liHdTicketUserPersonId, templateSlaId, ticket.liHdTicketHdSectionId))
            {
                ticket.liHdTicketSlaId = templateSlaId;
                return;
            }

            ticket.liHdTicketSlaId = 0;
        }

        /// <summary>
        /// Runs four passes: copied simple columns from the parent, template defaults for uncopied
        /// simple columns, copied custom columns, then template defaults for uncopied custom
        /// columns. The two custom-column results are lazy sequences, evaluated only when
        /// ColumnValues is read.
        /// </summary>
        void SetColumns(tHdTicket ticket, tHdTicket mainTicket, CustomColumnsModel ccModel, IEnumerable<tColumn> ruleCopyColumns, IEnumerable<TicketTemplateColumnModel> templateColumnValues)
        {
            // SLA, description, attachments and objects are filtered out here, because SetSla,
            // GetDescription and GetLinkedObjects handle them.
            foreach (var column in ruleCopyColumns.Where(c => c.sTable == "tHdTicket" && IsSimpleColumn(c.sColumn)))
            {
                if (column.sColumn == "sHdTicket" && !string.IsNullOrEmpty(ticket.sHdTicket))
                    continue;

                var value = GetTicketProperty(mainTicket, column.sColumn);
                // Only null or empty strings count as empty, so numeric 0 or false is copied
                // as-is. mHdTicketNotice is never filled from the template here, because
                // GetDescription uses the template notice as the description.
                if (IsEmpty(value) && column.sColumn != "mHdTicketNotice")
                {
                    var templateCol = templateColumnValues.FirstOrDefault(v => v.Column.iColumnId == column.iColumnId);
                    if (templateCol != null)
                        value = StringLib.ParseColumnValue(templateCol.Column.Type, templateCol.ColumnValue.DefaultValue);
                }

                // Columns with no matching public property on tHdTicket are silently skipped.
                SetTicketProperty(ticket, column.sColumn, value);
            }

            // Columns not copied from the parent ticket take their values from the ticket template
            var missingColumns = templateColumnValues
                .Where(v => v.Column.sTable == "tHdTicket" && IsSimpleColumn(v.Column.sColumn)
                    && !ruleCopyColumns.Any(c => c.iColumnId == v.Column.iColumnId)
                    && v.Column.sColumn != "mHdTicketNotice");

            foreach (var templateCol in missingColumns)
            {
                if (templateCol.Column.sColumn == "sHdTicket" && !string.IsNullOrEmpty(ticket.sHdTicket))
                    continue;

                SetTicketProperty(ticket, templateCol.Column.sColumn, StringLib.ParseColumnValue(templateCol.Column.Type, templateCol.ColumnValue.DefaultValue));
            }

            // Copied custom values that are empty are replaced by the template default of the same
            // column name. Matching is by name here, not by column id.
            ccModel.ColumnValues = customItemRepository.GetValues(ruleCopyColumns.Where(c => c.sTable == "tHdTicketCust"), mainTicket.iHdTicketId)
                .Select(cv =>
                {
                    if (IsEmpty(cv.Value))
                    {
                        var templateCol = templateColumnValues.FirstOrDefault(v => v.Column.sTable == "tHdTicketCust" && v.Column.sColumn == cv.ColumnName);
                        if (templateCol != null)
                            return new ColumnValue { ColumnName = cv.ColumnName, Value = GetColumnValue(templateCol) };
                    }

                    return cv;
                });

            // Adds template defaults for custom columns the rule does not copy. Unlike simple
            // columns, these go through GetColumnValue rather than StringLib.ParseColumnValue.
            ccModel.ColumnValues = ccModel.ColumnValues.Union(templateColumnValues
                .Where(v => v.Column.sTable == "tHdTicketCust" && !ruleCopyColumns.Any(c => c.iColumnId == v.Column.iColumnId))
                .Select(tcv => new ColumnValue { ColumnName = tcv.Column.sColumn, Value = GetColumnValue(tcv) }));
        }

        /// <summary>
        /// The excluded names are exactly the columns that other helpers handle on their own.
        /// </summary>
        bool IsSimpleColumn(string column)
        {
            return column != "liHdTicketSlaId" && column != "@Attachments" && column != "@Description" && column != "Objects";
        }

        /// <summary>
        /// Whitespace such as " " is not empty, and neither is any non-string value, including 0.
        /// </summary>
        bool IsEmpty(object value)
        {
            return value == null || ((value as string) is { } s && string.IsNullOrEmpty(s));
        }

        /// <summary>
        /// For bit columns only "-1" means true, so "1", "true" or null all give false. Other types
        /// keep the raw default string.
        /// </summary>
        object GetColumnValue(TicketTemplateColumnModel tcv)
        {
            if (tcv.Column.Type == "bit")
                return tcv.ColumnValue.DefaultValue == "-1" ? true : false;

            return tcv.ColumnValue.DefaultValue;
        }

        /// <summary>
        /// GetProperty(string) matches public properties by exact, case-sensitive name. An unknown
        /// name does nothing rather than throwing.
        /// </summary>
        void SetTicketProperty(tHdTicket ticket, string propertyName, object propertyValue)
        {
            var prop = ticket.GetType().GetProperty(propertyName);
            if (prop != null)
            {
                prop.SetValue(ticket, propertyValue);
            }
        }

        /// <summary>
        /// Returns null for an unknown name, which IsEmpty then treats as empty.
        /// </summary>
        object GetTicketProperty(tHdTicket ticket, string propertyName)
        {
            var prop = ticket.GetType().GetProperty(propertyName);
            return prop?.GetValue(ticket);
        }

        /// <summary>
        /// Parses the HTML and removes only the first table whose class attribute contains the
        /// substring ticket-table. HTML without such a table comes back unchanged apart from the
        /// parse round-trip.
        /// </summary>
        static string RemoveTicketTable(string html)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(html);

            var table = doc.DocumentNode.SelectSingleNode("//table[contains(@class, 'ticket-table')]");
            table?.Remove();

            return doc.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// One of two branches runs. A rule description template gets the parent's starting act
        /// merged in. Otherwise the parent's description and attachments are copied or the template
        /// notice is used. Every collected document then gets a fresh placeholder key so the
        /// description points at the new attachments.
        /// </summary>
        HtmlTextModel GetDescription(tHdTicket mainTicket, IEnumerable<tColumn> copyColumns, IEnumerable<TicketTemplateColumnModel> templateColumnValues, RelatedTicketRuleModel model, MessageDataBaseModel templateData)
        {
            string description = string.Empty;
            var attachments = new List<Attachment>();
            var documentsToCopy = new List<tDocument>();
            bool copyDescription = false;
            bool copyAttachments = false;

            // In this branch the template text is the description. The parent's act only fills the
            // [$@Description$] placeholder.
            if (!string.IsNullOrEmpty(model.RelatedTicketRule.TicketDescriptionTemplate))
            {
                description = messageTemplateService.EvaluateForRelatedTicketRule(model.RelatedTicketRule.TicketDescriptionTemplate, mainTicket.iHdTicketId, templateData);

                if (mainTicket.liHdTicketStartingActId != null)
                {
                    // The act row is dereferenced without a null check. A null ActHtml becomes
                    // null here, and the placeholder is then filled with "-".
                    var html = actRepository.GetById(mainTicket.liHdTicketStartingActId.Value).ActHtml is { } actHtml ? RemoveTicketTable(actHtml) : null; // this no longer includes the main ticket table

                    description = description.Replace("[$@Description$]", html ?? "-");
                    // Runs only when the parent has a starting act. A description built from the
                    // template alone is returned as evaluated.
                    description = HtmlUtils.AddHtmlTags(propertyRepository, description, null);
                }

                // The rule's own documents are always copied in this branch.
                documentsToCopy.AddRange(documentRepository.GetByRelatedTicketRuleId(model.RelatedTicketRule.id));

                if (copyColumns.Any(c => c.sTable == "tHdTicket" && c.sColumn == "@Attachments"))
                {
                    // Embedded images are dropped, so only real file attachments of the parent's
                    // act come along.
                    if (mainTicket.liHdTicketStartingActId != null)
                        documentsToCopy.AddRange(documentRepository.GetByAct(mainTicket.liHdTicketStartingActId.Value, copyDescription).Where(d => !d.EmbededImage));
                }
            }
            else
            {
                if (mainTicket.liHdTicketStartingActId != null)
                {
                    if (copyColumns.Any(c => c.sTable == "tHdTicket" && c.sColumn == "@Description"))
                    {
                        // Unlike the template branch, the parent's act HTML is copied whole,
                        // ticket table included.
                        description = actRepository.GetById(mainTicket.liHdTicketStartingActId.Value).ActHtml;
                        copyDescription = true;
                    }
                    if (copyColumns.Any(c => c.sTable == "tHdTicket" && c.sColumn == "@Attachments"))
                    {
                        copyAttachments = true;
                    }

                    if (copyDescription || copyAttachments)
                    {
                        // The filter picks documents by the two flags. With both set, it matches
                        // every document. With description only, it keeps embedded images. With
                        // attachments only, it keeps non-embedded files.
                        documentsToCopy.AddRange(documentRepository.GetByAct(mainTicket.liHdTicketStartingActId.Value, copyDescription)
                            .Where(d => d.EmbededImage == copyDescription || d.EmbededImage == !copyAttachments)
                        );
                    }
                }

                // After this step copyDescription means the template notice became the
                // description. If the parent's description was copied, it is reset to false, which
                // controls the template-document step below.
                if (!copyDescription)
                {
                    var templateNotice = templateColumnValues.FirstOrDefault(cv => cv.Column.sTable == "tHdTicket" && cv.Column.sColumn == "mHdTicketNotice");
                    if (templateNotice != null)
                    {
                        description = templateNotice.ColumnValue.DefaultValueHtml;
                        copyDescription = true;
                    }
                }
                else { copyDescription = false; }

                // Examples: with the parent's description and attachments copied, no template
                // documents are added. With the template notice used and attachments copied,
                // copyAttachments becomes false and only the template's embedded images are added.
                // With the notice used and no attachments copied, all template documents are
                // added.
                if (!copyAttachments || copyDescription)
                {
                    // Inverted so the filter below reuses the same expression. For example, with
                    // no description and no attachments copied, it becomes true and the filter
                    // keeps only non-embedded template files.
                    copyAttachments = !copyAttachments;
                    documentsToCopy.AddRange(documentRepository.GetByTicketTemplate(model.TicketTemplate.id, copyDescription).Where(d => d.EmbededImage == copyDescription || d.EmbededImage == !copyAttachments));
                }
            }

            // The documents from the repositories are changed in place.
            foreach (var doc in documentsToCopy)
            {
                var newKey = Guid.NewGuid();
                // Must run before the id is cleared, because the placeholder is matched on the old
                // document id.
                description = description.Replace($"[$cid:{doc.iDocumentId}$]", $"[$cid:{newKey}$]");
                doc.iDocumentId = 0;
                attachments.Add(new Attachment(doc, newKey));
            }

            return new HtmlTextModel(description, attachments);
        }

        /// <summary>
        /// Returns the parent's linked nodes when the rule copies Objects, and otherwise the
        /// template's nodes. The two are never combined.
        /// </summary>
        IEnumerable<int> GetLinkedObjects(tHdTicket mainTicket, IEnumerable<tColumn> copyColumns, int templateId)
        {
            if (copyColumns.Any(c => c.sTable == "tHdTicket" && c.sColumn == "Objects"))
                return ticketNodeRepository.GetLinkedNodes(mainTicket.iHdTicketId);
            else
                return ticketTemplateRepository.GetNodeIds(templateId);
        }

        /// <summary>
        /// Runs the generated query for the parent ticket. CreateTicket treats a null result as the
        /// rule not applying.
        /// </summary>
        private MessageDataBaseModel GetSubjectDataModel(string whereCondition, int ticketId)
        {
            var query = BuildRelatedTicketRuleTestQuery(whereCondition);

            return relatedTicketRuleRepository.GetSubjectDataModel(ticketId, query);
        }

        private string BuildRelatedTicketRuleTestQuery(string whereCondition)
        {
            var messageTemplateQuery = new StringBuilder($@"
                select Query.* from 
				(
					select top 1
						t.iHdTicketId as TicketID,
						t.sHdTicket as TicketTitle,
						t.sHdTicketMessageTag as TicketMessageTag,
						p.TicketType as TicketServiceProcess,
						t.sHdTicketUserEmail as TicketRequesterEmail,
						t.sHdTicketUser as TicketRequesterName,
						s.sHdSection as TicketService,
						s.sHdSectionPhone as TicketServicePhone,
						solver.sPersonEmail as TicketSolverEmail,
						solver.sPerson as TicketSolverName,
						ts.TicketState as TicketStatus,
						t.FirstReactionDeadline,
						t.dHdTicketDeadline as TicketDeadline,
						t.Impact,
						t.Urgency,
						t.Priority,
						t.RelatedAccountId,
						t.sHdTicketGroup,
						t.sHdTicketDeviceCode,
						[Objects] = (select top 1 txtName from TicketNode join tblNode on intNodeId = NodeId where TicketId = t.iHdTicketId),
						requester.sPersonMobile as TicketRequesterMobile,
						requester.Email2 as TicketRequesterEmail2,
						requester.sPersonPhone as TicketRequesterPhoneToWork,
						requester.Phone2 as TicketRequesterPhoneToWork2,
						requester.mPersonContact as TicketRequesterOtherContacts,
						requester.sPersonDepartment as TicketRequesterDepartment,
						requester.sPersonWorkPosition as TicketRequesterPosition,
						requester.sPersonOffice as TicketRequesterOffice,
						requesterManager.sPerson as TicketRequesterManagerName,
						requester.sPersonPersonalNumber as TicketRequesterPersonalNumber,
						requesterAccount.sAccount as TicketRequesterAccountName,
						solver.sPersonMobile as TicketSolverMobile,
						solver.Email2 as TicketSolverEmail2,
						solver.sPersonPhone as TicketSolverPhoneToWork,
						solver.Phone2 as TicketSolverPhoneToWork2,
						solver.mPersonContact as TicketSolverOtherContacts,
						solver.sPersonDepartment as TicketSolverDepartment,
						solver.sPersonWorkPosition as TicketSolverPosition,
						solver.sPersonOffice as TicketSolverOffice,
						solverManager.sPerson as TicketSolverManagerName,
						solver.sPersonPersonalNumber as TicketSolverPersonalNumber,
						solverAccount.sAccount as TicketSolverAccountName,
						sla.sSla as TicketSLA,
						requestedFor.sPerson as TicketRequestedForName,
						requestedFor.sPersonMobile as TicketRequestedForMobile,
						requestedFor.sPersonEmail as TicketRequestedForEmail,
						requestedFor.Email2 as TicketRequestedForEmail2,
						requestedFor.sPersonPhone as TicketRequestedForPhoneToWork,
						requestedFor.Phone2 as TicketRequestedForPhoneToWork2,
						requestedFor.mPersonContact as TicketRequestedForOtherContacts,
						requestedFor.sPersonDepartment as TicketRequestedForDepartment,
						requestedFor.sPersonWorkPosition as TicketRequestedForPosition,
						requestedFor.sPersonOffice as TicketRequestedForOffice,
						requestedForManager.sPerson as TicketRequestedForManagerName,
						requestedFor.sPersonPersonalNumber as TicketRequestedForPersonalNumber,
						requestedForAccount.sAccount as TicketRequestedForAccountName,
						t.liHdTicketHdSectionId as SectionID,
						t.liHdTicketSlaId as SlaID,
						t.liHdTicketUserPersonId as TicketRequesterID,
						requester.liAccountId as TicketRequesterAccountID,
						t.liHdTicketSolverPersonId as TicketSolverID,
						solver.liAccountId as TicketSolverAccountID,
						t.RequestedForPersonId as RequestedForPersonID,
						requestedFor.liAccountId as TicketRequestedForAccountID
					from tHdTicket t
					inner join tHdSection s on s.iHdSectionId = t.liHdTicketHdSectionId
					inner join TicketType p on p.id = s.TicketTypeId
					inner join TicketState ts on ts.id = t.TicketStateId
					inner join tSla sla on sla.iSlaId = t.liHdTicketSlaId
					inner join tPerson requester on requester.iPersonId = t.liHdTicketUserPersonId
					left join tPerson solver on solver.iPersonId = t.liHdTicketSolverPersonId
					left join tPerson requesterManager on requesterManager.iPersonId = requester.liPersonManagerPersonId
					left join tPerson solverManager on solverManager.iPersonId = solver.liPersonManagerPersonId
					left join tAccount requesterAccount on requesterAccount.iAccountId = requester.liAccountId
					left join tAccount solverAccount on solverAccount.iAccountId = solver.liAccountId
					left join tPerson requestedFor on requestedFor.iPersonId = t.RequestedForPersonId 
					left join tPerson requestedForManager on requestedForManager.iPersonId = requestedFor.liPersonManagerPersonId
					left join tAccount requestedForAccount on requestedForAccount.iAccountId = requestedFor.liAccountId
                    where t.iHdTicketId = @ticketId
				) Query
				inner join ({GetCustTableSubselect("tHdTicketCust", "liHdTicketId", "TC")}) as tHdTicketCust on tHdTicketCust.liHdTicketId = Query.TicketID
				inner join ({GetCustTableSubselect("tHdSectionCust", "liHdSectionId", "TS")}) as TicketService on liHdSectionId = Query.SectionID
				inner join ({GetCustTableSubselect("tSlaCust", "liSlaId", "TSLA")}) as TicketSLA on liSlaId = Query.SlaID
				inner join ({GetCustTableSubselect("tPersonCust", "liPersonId", "TR")}) as TicketRequester on TicketRequester.liPersonId = Query.TicketRequesterID
				left join ({GetCustTableSubselect("tAccountCust", "liAccountId", "TRA")}) as TicketRequesterAccount on TicketRequesterAccount.liAccountId = Query.TicketRequesterAccountID
				left join ({GetCustTableSubselect("tPersonCust", "liPersonId", "TSOL")}) as TicketSolver on TicketSolver.liPersonId = Query.TicketSolverID
				left join ({GetCustTableSubselect("tAccountCust", "liAccountId", "TSOLA")}) as TicketSolverAccount on TicketSolverAccount.liAccountId = Query.TicketSolverAccountID
				left join ({GetCustTableSubselect("tPersonCust", "liPersonId", "TRF")}) as TicketRequestedFor on TicketRequestedFor.liPersonId = Query.RequestedForPersonID
				left join ({GetCustTableSubselect("tAccountCust", "liAccountId", "TRFA")}) as TicketRequestedForAccount on TicketRequestedForAccount.liAccountId = Query.TicketRequestedForAccountID
				");

            // The rule's condition is appended as-is in parentheses, so it can refer to Query
            // columns and to aliases such as tHdTicketCust or TicketRequester. With no condition,
            // only the ticket id and the joins filter the row.
            if (!string.IsNullOrEmpty(whereCondition))
                messageTemplateQuery.Append($"where ({whereCondition})");

            return messageTemplateQuery.ToString();
        }

        /// <summary>
        /// Builds a subselect that returns the foreign key plus every custom column of the table.
        /// Column names have "]" doubled for bracket quoting. For example, tPersonCust with prefix
        /// TR and a column Dept gives select liPersonId, TR.[Dept] from tPersonCust as TR. An int
        /// column flagged bUseColumnValue is instead resolved to its mColumnValue text under the
        /// same name.
        /// </summary>
        private string GetCustTableSubselect(string table, string foreignKeyColumn, string prefix)
        {
            var tableQuery = new StringBuilder($"select {foreignKeyColumn}");

            var customColumns = columnRepository.GetAll(table);

            // With a null column list the subselect returns only the foreign key column.
            if (customColumns != null)
            {
                foreach (var column in customColumns)
                {
                    var columnName = column.sColumn.Replace("]", "]]");
                    var valueSql = column.bUseColumnValue && column.Type == "int"
                        ? ", (SELECT mColumnValue FROM tColumnValue WHERE iColumnValueId = {1}.[{0}]) as [{0}]"
                        : ", {1}.[{0}]";

                    tableQuery.AppendFormat(valueSql, columnName, prefix);
                }
            }

            tableQuery.AppendFormat(" from {0} as {1}", table, prefix);

            return tableQuery.ToString();
        }

        /// <summary>
        /// Returns the rules stored for the given ticket state, as the repository loads them.
        /// </summary>
        public IEnumerable<RelatedTicketRuleModel> GetRelatedTicketRules(int stateId)
        {
            Log.Trace("{StateId}", stateId);

            return relatedTicketRuleRepository.GetAllByStateId(stateId, false);
        }
    }
}
