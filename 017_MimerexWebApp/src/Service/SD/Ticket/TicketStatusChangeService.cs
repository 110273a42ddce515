/*
 * Prepares and applies ticket status changes and ticket resolutions for the web layer. The Build
 * methods create view models for a target state. They decide whether the approver and requester
 * comment editors are shown, and seed those editors with the user's signature and a fresh upload
 * id. GetFormDataAsync loads the form-editor layout for the ticket's type and state and groups its
 * columns and text blocks into sections. On post, ChangeTicketState or ResolveTicket open a
 * connection scope and begin a transaction. They then write required and form columns through
 * UpdateTicket and register a notification callback for custom apps, webhooks and the AI service
 * before changing state or resolving. Per-ticket values parked in the cache are read by
 * GetDataFromCache and removed by ClearCacheData, and a per-user "don't show warning" flag is kept
 * as a profile value mirrored in a four-hour cache.
 */
using Mimerex.API.AI.Service.Interfaces;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using static Mimerex.API.SD.Ticket;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using static Mimerex.WebApp.Infrastructure.Data.DelayedNotification;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Admin.FormEditor;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Exceptions;
using Mimerex.WebApp.Models.SD.Ticket;
using Mimerex.WebApp.Models.Sections.FormEditor;
using Mimerex.WebApp.Repository.SD.FormEditor.Interfaces;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Service.SD.FormEditor.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.Interfaces;
using Dapper.Contrib.Extensions;
using System.Globalization;

namespace Mimerex.WebApp.Service.SD.Ticket
{
    /// <summary>
    /// Holds no state beyond its injected dependencies. The acting user is read from
    /// PersonPrincipal on each call rather than passed in, so every method depends on the ambient
    /// request identity.
    /// </summary>
    public class TicketStatusChangeService : ITicketStatusChangeService
    {
        private readonly ITicketStateService _ticketStateService;
        private readonly ITicketStatusFormEditorRepository _ticketStatusFormEditorRepository;
        private readonly ITicketStatusFormEditorService _ticketStatusFormEditorService;
        private readonly ITemporaryDocumentsStore _temporaryDocumentsStore;
        private readonly Mimerex.API.Common.Service.Interfaces.IWebhookService _webhookService;
        private readonly IPersonService _personService;
        private readonly ITicketAIService _ticketAIService;
        private readonly IChangeSolverService _changeSolverService;
        private readonly ITicketStateRepository _ticketStateRepository;
        private readonly IResolveTicketService _resolveTicketService;
        private readonly IFormEditorService _formEditorService;
        private readonly IPropertyRepository _propertyRepository;
        private readonly IChangeDeadlineService _changeDeadlineService;
        private readonly IProfileValueService _profileValueService;

        /// <summary>
        /// Both constants share the same text. The cache key is suffixed with the person id, so
        /// person 42 is cached under DontShowWarning_42, while the profile value name stays
        /// unsuffixed.
        /// </summary>
        private const string DontShowWarningCacheId = "DontShowWarning";
        private const string DontShowWarningProfileValueName = "DontShowWarning";

        /// <summary>
        /// Only stores the injected dependencies; nothing is loaded or queried here.
        /// </summary>
        public TicketStatusChangeService(
            ITicketStateService ticketStateService,
            ITicketStatusFormEditorRepository ticketStatusFormEditorRepository,
            ITicketStatusFormEditorService ticketStatusFormEditorService,
            ITemporaryDocumentsStore temporaryDocumentsStore,
            Mimerex.API.Common.Service.Interfaces.IWebhookService webhookService,
            IPersonService personService,
            ITicketAIService ticketAIService,
            IChangeSolverService changeSolverService,
            ITicketStateRepository ticketStateRepository,
            IResolveTicketService resolveTicketService,
            IFormEditorService formEditorService,
            IPropertyRepository propertyRepository,
            IChangeDeadlineService changeDeadlineService,
            IProfileValueService profileValueService)
        {
            _ticketStateService = ticketStateService;
            _ticketStatusFormEditorRepository = ticketStatusFormEditorRepository;
            _ticketStatusFormEditorService = ticketStatusFormEditorService;
            _temporaryDocumentsStore = temporaryDocumentsStore;
            _webhookService = webhookService;
            _personService = personService;
            _ticketAIService = ticketAIService;
            _changeSolverService = changeSolverService;
            _ticketStateRepository = ticketStateRepository;
            _resolveTicketService = resolveTicketService;
            _formEditorService = formEditorService;
            _propertyRepository = propertyRepository;
            _changeDeadlineService = changeDeadlineService;
            _profileValueService = profileValueService;
        }

        /// <summary>
        /// Builds the model shown before moving a ticket to stateId. PrepareModelAsync fills the
        /// state name and required columns first, then the approval fields are reset and re-enabled
        /// only when the target state qualifies.
        /// </summary>
        public async Task<ChangeTicketStateModel> BuildChangeTicketStateModelAsync(int ticketId, int stateId, CancellationToken cancellationToken)
        {
            var model = new ChangeTicketStateModel(ticketId, stateId);
            await PrepareModelAsync(model, stateId, cancellationToken);

            // The reset comes after PrepareModelAsync, so whatever the constructor or LoadStuff
            // left in the approval fields is discarded before the state decides.
            model.ShowCommentForApproval = false;
            model.AttachmentsForApproval = null;
            model.ApprovalNotice = null;

            var state = TicketState.Get(stateId);

            // All three conditions must hold. Because && short-circuits, the repository query is
            // awaited only when the state is an approval state that starts automatically.
            if (state.IsApprovalState && state.ApprovalAutoStart && await _ticketStateRepository.IsCommentForApproverEnabledForStateAsync(stateId, cancellationToken))
            {
                model.ShowCommentForApproval = true;
                model.AttachmentsForApproval = new AttachmentsModel();
                var signatureHtml = PersonPrincipal.CurrentPerson.DefaultEmailSignatureHtml(ticketId);
                // An empty signature yields "" rather than null. ChangeTicketState processes
                // ApprovalNotice only when it is non-null, so a shown editor is still picked up
                // even without a signature.
                model.ApprovalNotice = string.IsNullOrEmpty(signatureHtml) ? "" : "<br />" + signatureHtml;
                // A new upload id per build ties inline images in this editor to one temporary
                // bucket. ChangeTicketState later collects attachments under the same
                // UniqueUploadIdForApproval, so the id must come back with the posted form.
                model.UniqueUploadIdForApproval = Guid.NewGuid();
                model.ApprovalNotice = AttachmentHelper.InsertIntextImageTemporaryToHtml(model.ApprovalNotice, model.UniqueUploadIdForApproval);
            }
            
            // Unlike the approval fields, the requester fields are not reset first. They are only
            // switched on here, when the state sends requester notifications and the repository
            // enables the requester comment.
            if (state.SendNotificationForRequester && await _ticketStateRepository.IsCommentForRequesterEnabledForStateAsync(stateId, cancellationToken))
            {
                model.ShowCommentForRequester = true;
                model.AttachmentsForRequester = new AttachmentsModel();
                var signatureHtml = PersonPrincipal.CurrentPerson.DefaultEmailSignatureHtml(ticketId);
                model.RequesterNotice = string.IsNullOrEmpty(signatureHtml) ? "" : "<br />" + signatureHtml;
                model.UniqueUploadIdForRequester = Guid.NewGuid();
                model.RequesterNotice = AttachmentHelper.InsertIntextImageTemporaryToHtml(model.RequesterNotice, model.UniqueUploadIdForRequester);
            }

            // Runs only when translation is both licensed and enabled. Each language becomes a
            // two-letter ISO code through CultureInfo, so a culture of de-DE yields "de".
            if (ActivationHelper.IsAutomaticContentTranslationActivated && _propertyRepository.AutomaticContentTranslation_Enabled.Value)
            {
                model.RequesterLanguageAbbr = new System.Globalization.CultureInfo(model.Ticket.RequesterPerson.LocaleId()).TwoLetterISOLanguageName;
                // When the ticket's section has no default language, the database default locale
                // is used instead.
                model.ServiceLanguageAbbr = new System.Globalization.CultureInfo(model.Ticket.Section.DefaultLanguageId ?? tLocale.GetDefaultDbLocaleId()).TwoLetterISOLanguageName;
            }

            return model;
        }
        /// <summary>
        /// Builds the resolve dialog model. The approval check targets the state that the ticket's
        /// Close behavior leads to, so the approver comment appears only if closing moves the
        /// ticket into an auto-starting approval state.
        /// </summary>
        public async Task<TicketResolveModel> BuildResolveModelAsync(int ticketId, CancellationToken cancellationToken)
        {
            var model = new TicketResolveModel(ticketId);
            var nextStateId = model.Ticket.NextState(TicketStateBehavior.BehaviorId.Close);
            var state = TicketState.Get(nextStateId);

            // No PrepareModelAsync runs here; the approval fields are reset directly before the
            // state check, and no requester editor is set up in this method.
            model.ShowCommentForApproval = false;
            model.AttachmentsForApproval = null;
            model.ApprovalNotice = null;

            if (state.IsApprovalState &&
                state.ApprovalAutoStart &&
                await _ticketStateRepository.IsCommentForApproverEnabledForStateAsync(nextStateId, cancellationToken))
            {
                model.ShowCommentForApproval = true;
                model.AttachmentsForApproval = new AttachmentsModel();

                var signatureHtml = PersonPrincipal.CurrentPerson.DefaultEmailSignatureHtml(ticketId);
                model.ApprovalNotice = string.IsNullOrEmpty(signatureHtml) ? "" : "<br />" + signatureHtml;

                model.UniqueUploadIdForApproval = Guid.NewGuid();
                model.ApprovalNotice = AttachmentHelper.InsertIntextImageTemporaryToHtml(
                    model.ApprovalNotice,
                    model.UniqueUploadIdForApproval);
            }

            if (ActivationHelper.IsAutomaticContentTranslationActivated && _propertyRepository.AutomaticContentTranslation_Enabled.Value)
            {
                model.RequesterLanguageAbbr = new System.Globalization.CultureInfo(model.Ticket.RequesterPerson.LocaleId()).TwoLetterISOLanguageName;
                model.ServiceLanguageAbbr = new System.Globalization.CultureInfo(model.Ticket.Section.DefaultLanguageId ?? tLocale.GetDefaultDbLocaleId()).TwoLetterISOLanguageName;
            }

            return model;
        }

        /// <summary>
        /// Refills the parts of a posted model that are rebuilt on the server, using the StateId
        /// the model carries. Approval and requester fields posted by the client are left as they
        /// are.
        /// </summary>
        public async Task ReloadPostedModelAsync(ChangeTicketStateModel model, CancellationToken cancellationToken)
        {
            await PrepareModelAsync(model, model.StateId, cancellationToken);
        }

        /// <summary>
        /// Replaces Required with a new list on every call, so calling it again on a reloaded model
        /// does not duplicate columns. LoadStuff is called last, after StateName and Required are
        /// set.
        /// </summary>
        private async Task PrepareModelAsync(ChangeTicketStateModel model, int stateId, CancellationToken cancellationToken)
        {
            model.Required = new List<tColumn>();
            model.StateName = _ticketStateService.GetById(stateId).LocalizedState;

            var required = await _ticketStatusFormEditorRepository.RequiredColumnsByStateIdAsync(stateId, cancellationToken);

            foreach (tColumn col in required)
            {
                model.Required.Add(col);
            }

            model.LoadStuff();
        }

        /// <summary>
        /// Copies seven cached per-ticket values into the model. The keys are built from the ticket
        /// id alone, and the TryGetFromCache results are ignored, so whatever each call leaves in
        /// its out variable is written to the model.
        /// </summary>
        public void GetDataFromCache(ChangeTicketStateModel model)
        {
            var ticketId = model.TicketId;

            CacheUtil.TryGetFromCache<int?>(CacheIdUtils.NewSolverId(ticketId), out int? newSolverId);
            model.NewSolverId = newSolverId;

            CacheUtil.TryGetFromCache<int?>(CacheIdUtils.NewSolverGroupId(ticketId), out int? newSolverGroupId);
            model.NewSolverGroupId = newSolverGroupId;

            CacheUtil.TryGetFromCache<bool>(CacheIdUtils.ReturnToMainSolver(ticketId), out bool returnToMainSolver);
            model.ReturnToMainSolver = returnToMainSolver;

            CacheUtil.TryGetFromCache<string>(CacheIdUtils.TicketMessage(ticketId), out string message);
            model.Message = message;

            CacheUtil.TryGetFromCache<WorkTimeCostModel>(CacheIdUtils.TicketCost(ticketId), out WorkTimeCostModel cost);
            model.Cost = cost;

            CacheUtil.TryGetFromCache<AttachmentsModel>(CacheIdUtils.AttachmentsForSolver(ticketId), out AttachmentsModel attachmentsModel);
            model.AttachmentsForSolver = attachmentsModel;

            CacheUtil.TryGetFromCache<Guid>(CacheIdUtils.UniqueUploadIdForSolver(ticketId), out Guid uniqueId);
            model.UniqueUploadIdForSolver = uniqueId;
        }

        /// <summary>
        /// Removes exactly the seven keys that GetDataFromCache reads; a value added to one method
        /// has to be added to the other.
        /// </summary>
        public void ClearCacheData(int ticketId)
        {
            CacheUtil.RemoveItem(CacheIdUtils.NewSolverId(ticketId));
            CacheUtil.RemoveItem(CacheIdUtils.NewSolverGroupId(ticketId));
            CacheUtil.RemoveItem(CacheIdUtils.ReturnToMainSolver(ticketId));
            CacheUtil.RemoveItem(CacheIdUtils.TicketMessage(ticketId));
            CacheUtil.RemoveItem(CacheIdUtils.TicketCost(ticketId));
            CacheUtil.RemoveItem(CacheIdUtils.AttachmentsForSolver(ticketId));
            CacheUtil.RemoveItem(CacheIdUtils.UniqueUploadIdForSolver(ticketId));
        }

        /// <summary>
        /// Loads the form layout for the ticket's type and target state in the given locale and
        /// returns columns, ordered sections, the aggregated custom-column values and the section's
        /// ObjectsFieldName. The two optional flags are passed through to LoadFormViewAsync
        /// unchanged.
        /// </summary>
        public async Task<TicketStateFormData> GetFormDataAsync(
            int stateId,
            int ticketId,
            int localeId,
            CancellationToken cancellationToken,
            bool? showCommentForApprover = null,
            bool? showCommentForRequester = null)
        {
            var ticket = tHdTicket.Get(ticketId);
            var ticketTypeId = ticket.Type.id;
            var sectionId = ticket.liHdTicketHdSectionId;

            StateFormViewData view = await _ticketStatusFormEditorService
                .LoadFormViewAsync(ticketTypeId, stateId, localeId, showCommentForApprover, showCommentForRequester, cancellationToken);
            List<ColumnModel> columns = view.Items.OfType<ColumnModel>().ToList();
            // Sections are sorted by Order here; BuildSections relies on this order to find each
            // section's upper bound from the next section.
            List<SectionModel> sections = view.Items.OfType<SectionModel>()
                .OrderBy(s => s.Order).ToList();
            List<TextBlockModel> textBlocks = view.Items.OfType<TextBlockModel>().ToList();

            // Current custom values of the ticket are keyed by column name, ignoring case.
            // ToDictionary throws if two columns share a name under that comparison.
            var ticketCustomValues = new CustomColumns(ticketId, PersonPrincipal.CurrentPersonId)
                .GetValues()
                .ToDictionary(cv => cv.Column.sColumn, cv => cv.Value, StringComparer.OrdinalIgnoreCase);

            foreach (TextBlockModel text in textBlocks)
            {
                // Each content-id reference in the text block HTML is swapped for a URL to the
                // Document/Get action with that document id, so the inline image resolves from the
                // stored document.
                foreach ((int id, string cid) in AttachmentHelper.GetCIDsFromHtml(text.TextHtml, false))
                {
                    text.TextHtml = text.TextHtml.Replace(cid, Mimerex.WebApp.Infrastructure.UrlHelper.DefaultAction("Get", "Document", new Microsoft.AspNetCore.Routing.RouteValueDictionary { { "Id", id } }));
                }
            }

            // The extended columns are built once, and BuildSections and the custom-value loop
            // below work on these same instances.
            List<NewTicketFormColumnExtended> columnsExtended = columns.Select(c => ToExtended(c, sectionId, ticketCustomValues)).ToList();
            List<NewTicketFormSectionModel> finalSections = BuildSections(columnsExtended, sections, textBlocks);

            // Collects the values of every custom-table column on the form into one CustomColumns
            // for the existing ticket (New = false), starting from an empty list.
            CustomColumns formCustom = new CustomColumns()
            {
                Id = ticketId,
                Table = "tHdTicketCust",
                New = false,
                AllColumns = false,
                PersonId = PersonPrincipal.CurrentPersonId,
                Values = new List<Mimerex.WebApp.Models.Database.ColumnValue>(),
            };

            // This filter compares the table name with ==, which is case-sensitive, whereas
            // ToExtended matches the same table name ignoring case.
            foreach (NewTicketFormColumnExtended model in columnsExtended
                .Where(c => c.DbColumn?.sTable == "tHdTicketCust" && c.Custom?.Values != null))
            {
                // Concat is deferred, so the combined values are read only when Values is
                // enumerated later.
                formCustom.Values = formCustom.Values.Concat(model.Custom.Values);
            }

            // The null-conditional access covers a section lookup that returns null, giving a null
            // ObjectsFieldName.
            var section = tHdSection.Get(sectionId, false);

            return new TicketStateFormData
            {
                Columns = columnsExtended,
                Sections = finalSections,
                FormCustomColumns = formCustom,
                ObjectsFieldName = section?.ObjectsFieldName,
            };
        }

        /// <summary>
        /// Turns a form-editor column into a form column of type User, which is the type
        /// BuildSections keeps. For custom-table columns the ticket's stored value becomes
        /// ValueFromTemplate, so the form opens with the current value.
        /// </summary>
        private static NewTicketFormColumnExtended ToExtended(
            Models.Sections.FormEditor.ColumnModel col, int sectionId, Dictionary<string, object> ticketCustomValues)
        {
            var dbColumn = new tColumn
            {
                iColumnId = col.Id,
                sTable = col.TableName,
                sColumn = col.ColumnName,
                sTitle = col.Title,
                Multiline = col.Multiline,
                bUseColumnValue = col.UseColumnValue,
                Type = col.DataType,
                RoleId = col.RoleId
            };

            var extended = new NewTicketFormColumnExtended
            {
                Id = col.Id,
                Order = col.Order,
                Column = col.Column,
                Title = col.Title,
                DbColumn = dbColumn,
                Required = col.Required,
                ColumnType = tHdSection.FormColumnType.User
            };

            // The table name is compared ignoring case here, so "THDTICKETCUST" also counts as a
            // custom column.
            if ("tHdTicketCust".Equals(col.TableName, StringComparison.OrdinalIgnoreCase))
            {
                // A custom column with no stored value keeps its default ValueFromTemplate.
                if (ticketCustomValues.TryGetValue(col.ColumnName, out object existingValue))
                {
                    extended.ValueFromTemplate = existingValue;
                }

                // PrepareCustomColumn is called for every custom column, whether or not a stored
                // value was found.
                extended.PrepareCustomColumn(sectionId, "");
            }

            return extended;
        }

        /// <summary>
        /// Groups items by Order. For example, with sections at 5 and 10, user columns 1, 3, 6, 12
        /// and text blocks 2 and 10: the top level gets columns 1 and 3 and block 2. Section 5 gets
        /// column 6 and block 10. The last section's bound is 12 + 1 = 13, so it gets column 12 and
        /// block 10 again.
        /// </summary>
        private static List<NewTicketFormSectionModel> BuildSections(
            List<NewTicketFormColumnExtended> columns,
            List<SectionModel> sections,
            List<TextBlockModel> textBlocks)
        {
            List<NewTicketFormSectionModel> finalSections = new();

            // Only User columns are grouped; columns of any other type are not placed in any
            // section.
            List<NewTicketFormColumnExtended> userColumns = columns
                .Where(c => c.ColumnType == tHdSection.FormColumnType.User)
                .ToList();

            // LastOrDefault takes the last column in list order, not the largest Order, so it
            // equals the maximum only when the columns arrive sorted.
            var maxColumnOrder = userColumns.LastOrDefault()?.Order ?? 0;

            // With no sections, the top-level bound is maxColumnOrder + textBlocks.Count + 1. For
            // example, 12 + 3 + 1 = 16, so a text block ordered 16 or higher is left out.
            var nextSectionOrder = sections.Any() ? sections.First().Order : maxColumnOrder + textBlocks.Count + 1;

            // The top level keeps only non-negative orders below the first section's order;
            // negative orders never land here.
            NewTicketFormSectionModel topLevel = new NewTicketFormSectionModel()
            {
                StaticColumns = true,
                Columns = userColumns
                    .Where(c => c.Order >= 0 && c.Order < nextSectionOrder)
                    .ToList(),
                TextBlocks = textBlocks
                    .Where(t => t.Order >= 0 && t.Order < nextSectionOrder)
                    .ToList()
            };
            topLevel.Items.AddRange(topLevel.Columns);
            topLevel.Items.AddRange(topLevel.TextBlocks);
            // Columns and text blocks are merged and sorted by Order, with Column breaking ties at
            // equal order.
            topLevel.Items = topLevel.Items
                .OrderBy(x => x.Order)
                .ThenBy(x => x.Column)
                .ToList();

            for (var i = 0; i < sections.Count; i++)
            {
                SectionModel section = sections[i];
                SectionModel nextSection = i + 1 < sections.Count ? sections[i + 1] : null;

                // The last section's upper bound is maxColumnOrder + 1, so columns above that
                // value fall outside every section.
                nextSectionOrder = nextSection?.Order ?? maxColumnOrder + 1;

                // Both bounds are exclusive, so a column whose Order equals a section's Order
                // falls into neither that section, the previous one nor the top level.
                var cols = userColumns
                    .Where(c => c.Order > section.Order && c.Order < nextSectionOrder)
                    .ToList();

                // Text blocks use inclusive bounds while columns use exclusive ones, so a block
                // whose order equals a section boundary can appear in two sections. The second
                // clause keeps blocks when sections are out of order or share an order, and every
                // later block in the last section.
                var texts = textBlocks
                    .Where(t => t.Order >= section.Order && (t.Order <= nextSectionOrder || section.Order >= nextSectionOrder || nextSection == null))
                    .ToList();

                // Each editor section becomes a named form section carrying its id, title, expand
                // setting and order.
                NewTicketFormSectionModel model = new NewTicketFormSectionModel()
                {
                    id = section.Id,
                    Name = section.Title,
                    Expand = section.Expand,
                    Order = section.Order,
                };
                model.Columns.AddRange(cols);
                model.TextBlocks.AddRange(texts);
                model.Items.AddRange(cols);
                model.Items.AddRange(texts);
                model.Items = model.Items
                    .OrderBy(x => x.Order)
                    .ThenBy(x => x.Column)
                    .ToList();

                finalSections.Add(model);
            }

            // The unnamed top-level group is inserted first, and only when it has at least one
            // column or text block.
            if (topLevel.Columns.Any() || topLevel.TextBlocks.Any())
            {
                finalSections.Insert(0, topLevel);
            }

            return finalSections;
        }

        /// <summary>
        /// Writes the posted values to the ticket and its custom columns and returns the names of
        /// changed ticket properties. It uses the transaction of the scope it obtains; both callers
        /// invoke it after calling BeginTransaction.
        /// </summary>
        private IEnumerable<string> UpdateTicket(RequiredColumnsModel model, TicketStateFormData formDefinition)
        {
            using ScopeInfo scope = ConnectionScope.Get();

            // The columns to apply are the state's required columns plus every tHdTicket column on
            // the form. Concat keeps duplicates when a column is both required and on the form.
            IEnumerable<string> columns = model.Required.Select(c => c.sColumn);

            if (formDefinition?.Columns != null)
            {
                columns = columns.Concat(
                    formDefinition.Columns
                        .Where(c => c.DbColumn?.sTable == "tHdTicket")
                        .Select(c => c.DbColumn.sColumn));
            }

            model.ApplySystemFields(columns);

            // The changed property names from SaveTicketChanges are the method's result. Callers
            // feed them to custom apps, webhooks and the AI service, and the entity is then
            // written through Dapper.Contrib inside the transaction.
            IEnumerable<string> changedTicketProperties = model.Ticket.SaveTicketChanges(null);
            scope.Connection.Update(model.Ticket, scope.Transaction);

            // A fresh CustomColumns carrying only status id, id and table is passed to
            // SaveTicketChanges. The custom properties it reports changed are applied with
            // UpdateValues but are not part of the returned list.
            CustomColumns customCols = new()
            {
                StatusId = model.CustomCols.StatusId,
                Id = model.CustomCols.Id,
                Table = model.CustomCols.Table,
            };

            IEnumerable<string> changedProperties = model.CustomCols.SaveTicketChanges(customCols);
            model.CustomCols.UpdateValues(changedProperties);

            if (model.RecalcNextTarget)
            {
                model.Ticket.RecalcInternalTargetTicketAlert(model.Ticket.iHdTicketId, true);
            }

            // Deadline must have a value whenever ChangeDeadline is set; reading .Value on an
            // empty nullable throws InvalidOperationException.
            if (model.ChangeDeadline)
            {
                _changeDeadlineService.Change(model.TicketId, model.Deadline!.Value, null, null, Mimerex.API.SD.Ticket.ChangeDeadlineFlags.None);
            }
            
            return changedTicketProperties;
        }

        /// <summary>
        /// Applies a posted status change in one transaction: optional solver change, field
        /// updates, notification registration, attachment handling and finally the state change
        /// itself.
        /// </summary>
        public void ChangeTicketState(ChangeTicketStateModel model, TicketStateFormData formDefinition = null)
        {
            if (model.Ticket == null)
            {
                throw new TicketNotFoundException(model.TicketId);
            }

            using ScopeInfo scope = ConnectionScope.Get();

            scope.BeginTransaction();

            // The form table is built from the posted model before the solver change and the field
            // updates run.
            HtmlTextModel formTable = BuildStatusChangeFormTable(model, formDefinition);

            // ChangeTicketSolver replaces model.Ticket with a freshly loaded ticket, so
            // UpdateTicket and ChangeState work on the entity as it stands after the solver
            // change.
            if (model.ChangeSolver)
            {
                ChangeTicketSolver(model);
            }
            
            // The auto-action is created before the update and receives the changed property names
            // afterwards.
            var customAutoAction = new CustomAutoAction(model.TicketId, PersonPrincipal.CurrentPersonId);
            
            // The profile value is written only when the user ticked the option and it is not
            // already recorded, so repeated posts do not rewrite it.
            if (model.DontShowWarning && !GetDontShowWarningStatus())
            {
                SetDontShowWarningForCurrentUser();
            }
            
            var changedProperties = UpdateTicket(model, formDefinition);
            customAutoAction.AddProperty(changedProperties);

            // The callback captures model and changedProperties and is registered with the scope;
            // custom apps, webhooks and the AI service receive the same list of changed ticket
            // properties.
            scope.AddNotification(new Notification(() =>
            {
                customAutoAction.CallCustomApps(CustomAutoAction.Service.OnTicketChange);
                _webhookService.WhenRequestFieldChanged(model.TicketId, PersonPrincipal.CurrentPersonId, changedProperties);
                _ticketAIService.UpdateTicketOnChange(model.TicketId, changedProperties);
            }));

            // Validation runs inside the open transaction, so an exception here means
            // CommitTransaction is never reached.
            model.AttachmentsForApproval?.Validate();
            model.AttachmentsForRequester?.Validate();
            model.AttachmentsForSolver?.Validate();

            HtmlTextModel approverText = null;
            // BuildChangeTicketStateModelAsync leaves ApprovalNotice null when the approver editor
            // is off and sets at least "" when it is on, so null here means no approver text.
            if (model.ApprovalNotice != null)
            {
                model.ApprovalNotice = tAct.ProcessHtmlAndImages(model.ApprovalNotice, model.UniqueUploadIdForApproval);
                IEnumerable<IAttachment> approvalAttachments = _temporaryDocumentsStore.ToApiAttachments(model.UniqueUploadIdForApproval);

                if (model.AttachmentsForApproval != null)
                {
                    // Inline editor images (UniqueUploadIdForApproval) and files from the
                    // attachment control (its own UniqueUploadId) are combined with Union.
                    approvalAttachments = approvalAttachments.Union(_temporaryDocumentsStore.ToApiAttachments(model.AttachmentsForApproval?.UniqueUploadId ?? throw new ArgumentNullException()));
                }
                approverText = new HtmlTextModel(model.ApprovalNotice, approvalAttachments);
            }

            HtmlTextModel requesterText = null;
            if (model.RequesterNotice != null)
            {
                // The requester text follows the same steps as the approver text, using the
                // requester's upload ids.
                model.RequesterNotice = tAct.ProcessHtmlAndImages(model.RequesterNotice, model.UniqueUploadIdForRequester);
                IEnumerable<IAttachment> requesterAttachments = _temporaryDocumentsStore.ToApiAttachments(model.UniqueUploadIdForRequester);

                if (model.AttachmentsForRequester != null)
                {
                    requesterAttachments = requesterAttachments.Union(_temporaryDocumentsStore.ToApiAttachments(model.AttachmentsForRequester?.UniqueUploadId ?? throw new ArgumentNullException()));
                }
                requesterText = new HtmlTextModel(model.RequesterNotice, requesterAttachments);
            }

            // The state change comes last, after the solver and field updates; it receives both
            // comment texts and the form table, and !model.ChangeSolver is passed so the flag
            // reflects whether the solver was already changed above. Its return value is
            // discarded.
            _ = model.Ticket.ChangeState(
                PersonPrincipal.CurrentPersonId,
                model.StateId,
                null,
                false,
                false,
                false,
                false,
                true,
                approverText,
                requesterText,
                false,
                !model.ChangeSolver,
                formTable);

            // Nothing above is committed until this point.
            scope.CommitTransaction();
        }

        /// <summary>
        /// Renders the filled status-change form as HTML, or returns null when there is no form
        /// definition with sections, when the model has no custom columns, or when the rendered
        /// result is empty.
        /// </summary>
        private HtmlTextModel BuildStatusChangeFormTable(RequiredColumnsModel model, TicketStateFormData formDefinition)
        {
            if (formDefinition?.Sections == null || model.CustomCols == null)
                return null;

            // Standard field values are gathered from the posted model; priority, impact and
            // urgency arrive as strings and are turned into ids by ParseId.
            var columnValues = new StandardColumnValues
            {
                Objects = model.Objects,
                RelatedAccountId = model.RelatedAccountId,
                DeviceCode = model.sHdTicketDeviceCode,
                PriorityId = ParseId(model.sPriority),
                ImpactId = ParseId(model.sImpact),
                UrgencyId = ParseId(model.sUrgency),
                SolverOrder = model.iHdTicketSolverOrder,
                Group = model.sHdTicketGroup,
                InternalTargetName = model.InternalTarget?.Name,
            };

            string result = _formEditorService.BuildFilledFormTable(
                model.Ticket.liHdTicketHdSectionId,
                formDefinition.Sections,
                standardValues: columnValues);

            return string.IsNullOrEmpty(result)
                ? null
                : new HtmlTextModel(result);
        }

        /// <summary>
        /// Resolves a ticket. Cost and attachments are checked first, then the field updates are
        /// committed in their own transaction, and only then is the ticket resolved and the model
        /// refreshed with the closure data.
        /// </summary>
        public void ResolveTicket(TicketResolveModel model, TicketStateFormData formDefinition = null)
        {
            if (model.Ticket == null)
            {
                throw new TicketNotFoundException(model.TicketId);
            }

            // An invalid cost stops the resolve before any transaction starts; a missing cost is
            // allowed and replaced by an empty model below.
            if (model.Cost != null && !model.Cost.Validate())
            {
                throw new Mimerex.API.SD.Exceptions.ValidationException(string.Empty, Localization.InvalidCostFormat);
            }

            WorkTimeCostModel timeCostModel = model.Cost ?? new WorkTimeCostModel();
            
            // process and save files in WYSIWYG editor
            model.RequesterNotice = tAct.ProcessHtmlAndImages(model.RequesterNotice, model.UniqueUploadIdForRequester);

            IEnumerable<IAttachment> attachments = _temporaryDocumentsStore.ToApiAttachments(model.AttachmentsForRequester.UniqueUploadId);
            model.AttachmentsForRequester?.Validate();
            // The requester email carries files from the attachment control plus images uploaded
            // inside the editor.
            attachments = attachments.Union(_temporaryDocumentsStore.ToApiAttachments(model.UniqueUploadIdForRequester));

            HtmlTextModel emailText = new (model.RequesterNotice, attachments);

            if (model.BackResolveDate != null)
            {
                // HasValue is taken from BackResolveUsed rather than from whether a date was
                // posted.
                model.BackResolveDate.HasValue = model.BackResolveUsed;
            }

            // The form table is built from the posted values before UpdateTicket changes the
            // ticket.
            HtmlTextModel formTable = BuildStatusChangeFormTable(model, formDefinition);

            using (ScopeInfo scope = ConnectionScope.Get())
            {
                try
                {
                    scope.BeginTransaction();

                    var customAutoAction = new CustomAutoAction(model.TicketId, PersonPrincipal.CurrentPersonId);
                    
                    var changedProperties = UpdateTicket(model, formDefinition);
                    customAutoAction.AddProperty(changedProperties);

                    scope.AddNotification(new Notification(() =>
                    {
                        customAutoAction.CallCustomApps(CustomAutoAction.Service.OnTicketChange);
                        _webhookService.WhenRequestFieldChanged(model.TicketId, PersonPrincipal.CurrentPersonId, changedProperties);
                        // The state id is appended for the AI service, since the state change done
                        // by Resolve below is not among changedProperties.
                        _ticketAIService.UpdateTicketOnChange(model.TicketId, changedProperties.Append("tHdTicket.TicketStateId"));
                    }));

                    scope.CommitTransaction();
                }
                catch (Exception)
                {
                    // Any failure during the update rolls back, and the bare throw rethrows the
                    // original exception with its stack trace.
                    scope.RollbackTransaction();
                    throw;
                }
            }

            // Flags start empty and gain DontNotifyUsers only when the user chose not to notify.
            Mimerex.API.SD.Ticket.ResolveFlags resolveFlags = 0;
            if (model.DontNotifyUser)
            {
                resolveFlags |= Mimerex.API.SD.Ticket.ResolveFlags.DontNotifyUsers;
            }
            // Resolve runs after the update transaction has been committed and its scope disposed,
            // so the field updates remain even if Resolve throws. The id it returns is stored on
            // the model.
            model.ResolvedActId = _resolveTicketService.Resolve(
                model.Ticket.iHdTicketId,
                PersonPrincipal.CurrentPersonId,
                emailText,
                cost: timeCostModel?.ToApiCostModel(),
                backResolved: model.BackResolveDate?.Value,
                flags: resolveFlags,
                statusChangeFormTable: formTable);

            // The ticket is reloaded so that the model shows closure date, closer, solver, state
            // and internal target as set by Resolve; other fields keep their posted values.
            tHdTicket ticket = tHdTicket.Get(model.Ticket.iHdTicketId);
            model.Ticket.ClosedDate = ticket.ClosedDate;
            model.Ticket.ClosedByPersonId = ticket.ClosedByPersonId;
            model.Ticket.liHdTicketSolverPersonId = ticket.liHdTicketSolverPersonId;
            model.Ticket.TicketStateId = ticket.TicketStateId;
            model.Ticket.iHdTicketSolverOrder = ticket.iHdTicketSolverOrder;
            model.Ticket.InternalTarget = ticket.InternalTarget;
            model.Ticket.InternalTargetDeadline = ticket.InternalTargetDeadline;
        }

        /// <summary>
        /// Reassigns the ticket's solver with a message and optional cost, then reloads
        /// model.Ticket so later steps see the new assignment.
        /// </summary>
        private void ChangeTicketSolver(ChangeTicketStateModel model)
        {
            // Images uploaded in the editor under UniqueUploadIdForSolver are always included;
            // solver attachments are added when an attachments model was posted.
            IEnumerable<IAttachment> attachments = _temporaryDocumentsStore.ToApiAttachments(model.UniqueUploadIdForSolver);
            if (model.AttachmentsForSolver != null)
            {
                attachments = attachments.Union(_temporaryDocumentsStore.ToApiAttachments(model.AttachmentsForSolver.UniqueUploadId));
            }

            HtmlTextModel message = new (model.Message, attachments);

            var newSolverId = model.NewSolverId;

            // Set new solver group
            int? newSolverGroupRoleId = (model.NewSolverGroupId == 0) ? null : model.NewSolverGroupId;
            
            // When the user neither returns the ticket to the main solver nor picks a solver or
            // group, the ticket goes to the current user. For example, with user 7 and ticket
            // group 3, if user 7 is not a member of group 3, the group becomes null and only the
            // solver is set.
            if (!model.ReturnToMainSolver && newSolverGroupRoleId == null && newSolverId == null)
            {
                // Notification on comment: Redirect the ticket to me
                newSolverId = PersonPrincipal.CurrentPersonId;
                
                // The solver group, which the ticket belongs to, is not permitted to the non-solver user,
                // so must be removed to redirect the ticket to successfully
                newSolverGroupRoleId = model.Ticket.SolverGroupRoleId;
                if (newSolverGroupRoleId != null && !_personService.IsMemberOfGroup(newSolverId.Value, newSolverGroupRoleId.Value))
                    newSolverGroupRoleId = null;
            }
            
            // The cost is passed as posted; it is not validated in this path.
            _changeSolverService.Change(
                model.TicketId,
                newSolverId,
                newSolverGroupRoleId,
                message,
                model.Cost?.ToApiCostModel(),
                null,
                Mimerex.API.SD.Ticket.ChangeSolverFlags.None);

            model.Ticket = tHdTicket.Get(model.TicketId);
        }

        /// <summary>
        /// Answers from a per-user cache entry that lives four hours. On a miss it reads the
        /// profile value, where any stored integer, including 0, counts as set.
        /// </summary>
        public bool GetDontShowWarningStatus()
        {
            return CacheUtil.GetOrCreateCachedItem(
                $"{DontShowWarningCacheId}_{PersonPrincipal.CurrentPersonId}",
                () =>
                {
                    var profileValue = _profileValueService.Get(PersonPrincipal.CurrentPersonId, DontShowWarningProfileValueName, false);
                    return profileValue != null && profileValue.IntValue.HasValue;
                },
                TimeSpan.FromHours(4)
            );
        }


        /// <summary>
        /// Stores 1 in the profile, then overwrites the cache with true so GetDontShowWarningStatus
        /// does not keep returning a cached false until expiry.
        /// </summary>
        public void SetDontShowWarningForCurrentUser()
        {
            _profileValueService.InsertOrUpdate(PersonPrincipal.CurrentPersonId, DontShowWarningProfileValueName, null, 1);
            CacheUtil.UpdateOrCreateItem($"{DontShowWarningCacheId}_{PersonPrincipal.CurrentPersonId}", true, TimeSpan.FromHours(4));
        }

        /// <summary>
        /// Null or empty gives null and "3" gives 3; any other non-numeric text makes int.Parse
        /// throw FormatException.
        /// </summary>
        private static int? ParseId(string value) => string.IsNullOrEmpty(value) ? null : int.Parse(value);
    }
}
