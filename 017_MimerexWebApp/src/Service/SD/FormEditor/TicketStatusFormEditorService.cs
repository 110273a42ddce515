/*
 * Builds and saves the form shown for one ticket status of a process. Both read methods load the
 * status's columns, sections and text blocks from the status-form repository. They then force the
 * two comment columns in or out with ApplyForceColumnVisibility and merge everything into one list
 * sorted by Order. LoadFormViewAsync feeds the display and its script and editor URLs, while
 * GetFormEditorDataAsync feeds the editor, with in-text images put back into the text blocks.
 * UpdateFormAsync compares the submitted items with the stored ones by Id and issues delete,
 * update and insert calls for each item kind.
 */
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Sections.FormEditor;
using Mimerex.WebApp.Repository.SD.FormEditor.Interfaces;
using Mimerex.WebApp.Service.SD.FormEditor.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.WebApp.Service.SD.FormEditor
{
    /// <summary>
    /// Stateless apart from its injected dependencies, so every call reloads the form from the
    /// repositories.
    /// </summary>
    public class TicketStatusFormEditorService : ITicketStatusFormEditorService
    {
        /// <summary>
        /// Supplies the columns, sections and text blocks, and receives every insert, update and
        /// delete made by UpdateFormAsync.
        /// </summary>
        private readonly ITicketStatusFormEditorRepository _ticketStatusFormRepository;
        private readonly IFormEditorJavascriptRepository _javascriptRepository;
        private readonly API.SD.Repository.Interfaces.ITicketStateRepository _ticketStateRepository;
        private readonly API.Common.Repository.Interfaces.IColumnRepository _columnRepository;
        /// <summary>
        /// Used only to pick the locale for the status name in GetFormEditorDataAsync.
        /// </summary>
        private readonly Common.Interfaces.ICurrentPersonService _currentPersonService;

        public TicketStatusFormEditorService(
            ITicketStatusFormEditorRepository stateFormRepository,
            IFormEditorJavascriptRepository javascriptRepository,
            API.SD.Repository.Interfaces.ITicketStateRepository ticketStateRepository,
            API.Common.Repository.Interfaces.IColumnRepository columnRepository,
            Common.Interfaces.ICurrentPersonService currentPersonService)
        {
            _ticketStatusFormRepository = stateFormRepository;
            _javascriptRepository = javascriptRepository;
            _ticketStateRepository = ticketStateRepository;
            _columnRepository = columnRepository;
            _currentPersonService = currentPersonService;
        }

        /// <summary>
        /// The resolved flag values, not the null arguments, go into EditorFormUrl. For example, a
        /// null approver flag on a state where the comment is enabled produces an editor URL with
        /// showCommentForApprover=true, so the editor shows the same columns as this view.
        /// </summary>
        public async System.Threading.Tasks.Task<StateFormViewData> LoadFormViewAsync(
            int processId, int stateId, int localeId, bool? showCommentForApprover, bool? showCommentForRequester,
            System.Threading.CancellationToken cancellationToken)
        {
            // Columns are looked up by process and state, while sections and text blocks depend
            // only on the state and are fetched already localized for localeId.
            var formColumns = (await _ticketStatusFormRepository.GetFormColumnsAsync(processId, stateId, cancellationToken)).ToList();
            var formSections = (await _ticketStatusFormRepository.GetFormSectionsLocalizedAsync(stateId, localeId, cancellationToken)).ToList();
            var formTextBlocks = (await _ticketStatusFormRepository.GetTextBlockByStatusIdLocalizedAsync(stateId, localeId, cancellationToken)).ToList();

            // A null flag means the state's own setting decides; an explicit value from the caller
            // overrides it.
            if (!showCommentForApprover.HasValue)
            {
                showCommentForApprover = await _ticketStateRepository.IsCommentForApproverEnabledForStateAsync(stateId, cancellationToken);
            }
            // This must run before the merge below, because an injected column takes its Order
            // from the current maximum and is then sorted together with the rest.
            ApplyForceColumnVisibility(formColumns, formSections, formTextBlocks, "@CommentForApprover", showCommentForApprover);

            if (!showCommentForRequester.HasValue)
            {
                showCommentForRequester = await _ticketStateRepository.IsCommentForRequesterEnabledForStateAsync(stateId, cancellationToken);
            }
            ApplyForceColumnVisibility(formColumns, formSections, formTextBlocks, "@CommentForRequester", showCommentForRequester);

            var formItems = new List<ItemModel>();
            formItems.AddRange(formColumns);
            formItems.AddRange(formSections);
            formItems.AddRange(formTextBlocks);
            // OrderBy is a stable sort, so items with equal Order keep the order they were added
            // in: columns, then sections, then text blocks.
            formItems = formItems.OrderBy(i => i.Order).ToList();

            var javascript = await _javascriptRepository.GetAsync(null, stateId, cancellationToken);
            // The script URL is always built, but HasCustomJavascript is true only when a stored
            // record exists and its script text is non-empty.
            var hasCustomJs = javascript != null && !string.IsNullOrEmpty(javascript.Javascript);

            return new StateFormViewData
            {
                Items = formItems,
                HasCustomJavascript = hasCustomJs,
                JavascriptUrl = UrlHelper.Action("Javascript", "FormEditor", new { statusId = stateId }),
                EditorFormUrl = UrlHelper.Action("EditStateFormInit", "FormEditor", new
                {
                    processId,
                    stateId,
                    showCommentForApprover,
                    showCommentForRequester
                })
            };
        }

        /// <summary>
        /// Edits formColumns in place. Null leaves all lists untouched. True with the column absent
        /// appends it; false with the column present removes it; the other two cases change
        /// nothing. The new column's Order follows everything else: with items ordered 3, 5 and 7
        /// it gets 8, and with all three lists empty it gets 0.
        /// </summary>
        private void ApplyForceColumnVisibility(List<ColumnModel> formColumns, List<SectionModel> formSections, List<TextBlockModel> formTextBlocks, string columnName, bool? forceShow)
        {
            if (!forceShow.HasValue) return;

            // Only a column of the tHdTicket table matches, so a column of the same name from
            // another table neither blocks the insert nor gets removed.
            var col = formColumns.FirstOrDefault(c => c.ColumnName == columnName && c.TableName == "tHdTicket");

            if (forceShow.Value && col == null)
            {
                // Decides whether the new column follows existing items or starts at 0; maxOrder
                // stays 0 when all lists are empty.
                var hasOtherItems = formColumns.Count > 0 || formSections.Count > 0 || formTextBlocks.Count > 0;
                int maxOrder = 0;
                if (formColumns.Count > 0) maxOrder = Math.Max(maxOrder, formColumns.Max(c => c.Order));
                if (formSections.Count > 0) maxOrder = Math.Max(maxOrder, formSections.Max(s => s.Order));
                if (formTextBlocks.Count > 0) maxOrder = Math.Max(maxOrder, formTextBlocks.Max(t => t.Order));

                var sysCol = _columnRepository.GetByName("tHdTicket", columnName);

                if (sysCol == null) return; // systemColumn doesn't exist, cannot add

                // Id, title and type come from the system column definition, while layout is
                // fixed: column 0, name shown, required, mandatory. If the editor sends this
                // column back, UpdateFormAsync finds its Id among neither stored columns nor
                // deletions and inserts it.
                formColumns.Add(new ColumnModel
                {
                    Id = sysCol.iColumnId,
                    ColumnName = columnName,
                    TableName = "tHdTicket",
                    Title = sysCol.sTitle,
                    UseColumnValue = sysCol.bUseColumnValue,
                    DataType = sysCol.Type,
                    Multiline = sysCol.Multiline,
                    Order = hasOtherItems ? maxOrder + 1 : 0,
                    Required = true,
                    Column = 0,
                    IsNameShown = true,
                    Type = ColumnType.Mandatory
                });
            }
            else if (forceShow == false && col != null)
            {
                // Removes it only from this in-memory list; stored form data is not changed here.
                formColumns.Remove(col);
            }
        }

        /// <summary>
        /// Sections and text blocks are loaded unlocalized so the editor works on raw values, while
        /// the status name is localized with the current person's locale. TypeId repeats processId.
        /// </summary>
        public async System.Threading.Tasks.Task<SectionFormEditorModel> GetFormEditorDataAsync(
            int processId, int stateId, bool? showCommentForApprover, bool? showCommentForRequester, System.Threading.CancellationToken cancellationToken)
        {
            var formColumns = (await _ticketStatusFormRepository.GetFormColumnsAsync(processId, stateId, cancellationToken)).ToList();
            var formSections = (await _ticketStatusFormRepository.GetFormSectionsAsync(stateId, cancellationToken)).ToList();
            var formTextBlocks = (await _ticketStatusFormRepository.GetTextBlockByStatusIdAsync(stateId, cancellationToken)).ToList();
            var status = await _ticketStateRepository.GetByIdAsync(stateId, _currentPersonService.GetCurrentPerson().LocaleId(), cancellationToken);

            // Each text block gets its stored images put back into its HTML and a new Guid per
            // load. UpdateFormAsync later passes that Guid, with the edited HTML, to
            // SaveImagesFromStore.
            foreach (var textBlock in formTextBlocks)
            {
                var templateImages = tDocument.GetByTicketStatusTransitionFormTextBlockId(textBlock.Id);

                textBlock.TextHtml = AttachmentHelper.InsertIntextImageToHtml(textBlock.TextHtml, templateImages, out _);
                textBlock.IntextImagesUniqueUploadId = Guid.NewGuid();
            }

            // Same fallback and forcing as in LoadFormViewAsync, so the editor and the view agree
            // on the comment columns.
            if (!showCommentForApprover.HasValue)
            {
                showCommentForApprover = await _ticketStateRepository.IsCommentForApproverEnabledForStateAsync(stateId, cancellationToken);
            }
            ApplyForceColumnVisibility(formColumns, formSections, formTextBlocks, "@CommentForApprover", showCommentForApprover);

            if (!showCommentForRequester.HasValue)
            {
                showCommentForRequester = await _ticketStateRepository.IsCommentForRequesterEnabledForStateAsync(stateId, cancellationToken);
            }
            ApplyForceColumnVisibility(formColumns, formSections, formTextBlocks, "@CommentForRequester", showCommentForRequester);

            var formItems = new List<ItemModel>();
            formItems.AddRange(formColumns);
            formItems.AddRange(formSections);
            formItems.AddRange(formTextBlocks);
            formItems = formItems.OrderBy(i => i.Order).ToList();

            var formModel = new SectionFormEditorModel
            {
                Mode = FormEditorMode.State,
                ProcessId = processId,
                StateId = stateId,
                StatusName = status.LocalizedState,
                TypeId = processId,
                FormItems = formItems,
            };

            return formModel;
        }

        /// <summary>
        /// Updates the form - inserts, updates, deletes columns/sections/textblocks
        /// </summary>
        public async System.Threading.Tasks.Task UpdateFormAsync(SectionFormEditorModel model, System.Threading.CancellationToken cancellationToken)
        {
            // A model without a state writes nothing and returns without error.
            if (model.StateId == 0) return;

            #region Columns

            // Columns are matched by Id: stored but not submitted is deleted, in both is updated,
            // submitted only is inserted. For example, stored {1, 2} and submitted {2, 3} give
            // delete 1, update 2, insert 3. A null Column is saved as 0.
            var formColumns = (await _ticketStatusFormRepository.GetFormColumnsAsync(model.ProcessId, model.StateId, cancellationToken)).ToList();
            var newColumns = model.FormItems.OfType<ColumnModel>().ToList();
            var newColumnIds = newColumns.Select(c => c.Id).ToHashSet();
            var existingColumnIds = formColumns.Select(c => c.Id).ToHashSet();

            foreach (var col in formColumns.Where(c => !newColumnIds.Contains(c.Id)))
            {
                await _ticketStatusFormRepository.DeleteFormColumnAsync(model.StateId, col.Id, cancellationToken);
            }

            foreach (var col in newColumns.Where(c => existingColumnIds.Contains(c.Id)))
            {
                await _ticketStatusFormRepository.UpdateFormColumnAsync(
                    model.StateId, col.Id, col.Order, col.Column ?? 0, col.Required, cancellationToken);
            }
            foreach (var col in newColumns.Where(c => !existingColumnIds.Contains(c.Id)))
            {
                await _ticketStatusFormRepository.InsertFormColumnAsync(
                    model.StateId, col.Id, col.Order, col.Column ?? 0, col.Required, cancellationToken);
            }
            #endregion

            #region Sections

            var formSections = (await _ticketStatusFormRepository.GetFormSectionsAsync(model.StateId, cancellationToken)).ToList();
            var newSections = model.FormItems.OfType<SectionModel>().ToList();
            // For sections an Id of 0 marks a new item, so zeros are left out of the keep-set.
            // Stored {4, 5} and submitted {5, 0, 0} give delete 4, update 5 and two inserts.
            var newSectionIds = newSections.Where(s => s.Id != 0).Select(s => s.Id).ToHashSet();
            var existingSectionIds = formSections.Select(s => s.Id).ToHashSet();

            foreach (var section in formSections.Where(s => !newSectionIds.Contains(s.Id)))
            {
                await _ticketStatusFormRepository.DeleteFormSectionAsync(model.StateId, section.Id, cancellationToken);
            }

            foreach (var section in newSections.Where(s => s.Id != 0 && existingSectionIds.Contains(s.Id)))
            {
                await _ticketStatusFormRepository.UpdateFormSectionAsync(model.StateId, section, cancellationToken);
            }
            foreach (var section in newSections.Where(s => s.Id == 0))
            {
                await _ticketStatusFormRepository.InsertFormSectionAsync(model.StateId, section, cancellationToken);
            }
            #endregion

            #region TextBlocks
            var imageIdsUsage = new List<int>();
            foreach (var tb in model.FormItems.OfType<TextBlockModel>())
            {
                foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(
                    tb.TextHtml ?? string.Empty, @"<img\s[^>]*\/Document\/Get\/(\d+)"))
                {
                    if (int.TryParse(m.Groups[1].Value, out var id))
                        imageIdsUsage.Add(id);
                }
            }

            var existingTextBlocks = (await _ticketStatusFormRepository.GetTextBlockByStatusIdAsync(model.StateId, cancellationToken)).ToList();
            // The Select mutates the submitted models themselves: script is stripped from the HTML
            // and null becomes an empty string. ToList makes this run once, before any comparison
            // or save.
            var newTextBlocks = model.FormItems.OfType<TextBlockModel>().Select(tb =>
            {
                tb.TextHtml = tb.TextHtml?.StripJavaScript(true) ?? string.Empty;
                return tb;
            }).ToList();
            // Text blocks follow the same Id rules as sections, with 0 meaning new.
            var newTextBlockIds = newTextBlocks.Where(t => t.Id != 0).Select(t => t.Id).ToHashSet();
            var existingTextBlockIds = existingTextBlocks.Select(t => t.Id).ToHashSet();

            foreach (var tb in existingTextBlocks.Where(t => !newTextBlockIds.Contains(t.Id)))
            {
                await _ticketStatusFormRepository.DeleteFormTextBlockAsync(model.StateId, tb.Id, cancellationToken);
            }

            foreach (var tb in newTextBlocks.Where(t => t.Id != 0 && existingTextBlockIds.Contains(t.Id)))
            {
                // First cannot fail here because the loop only visits Ids found in
                // existingTextBlockIds. Layout is copied onto the stored entity first.
                var existing = existingTextBlocks.First(t => t.Id == tb.Id);
                existing.Order = tb.Order;
                existing.ColSpan = tb.ColSpan;
                existing.Column = tb.Column;

                // The snapshot is taken after the layout copy but before the HTML is replaced, so
                // it pairs the new layout with the previously stored HTML.
                var oldModel = new TextBlockModel
                {
                    Id = existing.Id,
                    StatusId = model.StateId,
                    Order = existing.Order,
                    ColSpan = existing.ColSpan,
                    Column = existing.Column,
                    TextHtml = existing.TextHtml
                };

                // Its result becomes the stored HTML; it receives the submitted HTML, the upload
                // Guid from the editor, the block Id and the snapshot of the prior state.
                existing.TextHtml = tAct.SaveImagesFromStore(
                    tb.TextHtml, tb.IntextImagesUniqueUploadId, "TicketStatusTransitionFormTextBlockId", tb.Id,
                    tAct.HtmlObjectType.TicketStatusTransitionFormTextBlock, oldModel);

                await _ticketStatusFormRepository.UpdateFormTextBlockAsync(model.StateId, existing, cancellationToken);
            }
            // A new block is inserted first to obtain its Id, which SaveImagesFromStore needs, and
            // is then updated a second time with the rewritten HTML. Here the snapshot holds the
            // same HTML as the submission.
            foreach (var tb in newTextBlocks.Where(t => t.Id == 0))
            {
                var newTbId = await _ticketStatusFormRepository.InsertFormTextBlockAsync(model.StateId, tb, cancellationToken);
                tb.Id = newTbId;

                var oldModel = new TextBlockModel
                {
                    Id = tb.Id,
                    StatusId = model.StateId,
                    Order = tb.Order,
                    ColSpan = tb.ColSpan,
                    Column = tb.Column,
                    TextHtml = tb.TextHtml
                };

                tb.TextHtml = tAct.SaveImagesFromStore(
                    tb.TextHtml, tb.IntextImagesUniqueUploadId, "TicketStatusTransitionFormTextBlockId", tb.Id,
                    tAct.HtmlObjectType.TicketStatusTransitionFormTextBlock, oldModel);
                await _ticketStatusFormRepository.UpdateFormTextBlockAsync(model.StateId, tb, cancellationToken);
            }
            #endregion Textblocks
        }

        /// <summary>
        /// Returns the repository result unchanged, unlocalized and without in-text images
        /// reinserted.
        /// </summary>
        public async System.Threading.Tasks.Task<TextBlockModel> GetTextBlockByIdAsync(
            int textBlockId, System.Threading.CancellationToken cancellationToken)
        {
            var tb = await _ticketStatusFormRepository.GetTextBlockByIdAsync(textBlockId, cancellationToken);

            return tb;
        }
    }
}
