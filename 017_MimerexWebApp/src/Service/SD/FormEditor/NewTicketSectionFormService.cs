/*
 * Builds and saves the new-ticket form layout (columns, text blocks and form sections) for one or
 * several sections through the form-editor and section repositories. GetFormEditorDataAsync merges
 * each section's items into one editor model. When all sections share the same layout it keeps the
 * first one and records each form section's per-section ids; otherwise it falls back to default,
 * mandatory and common columns. UpdateFormAsync takes that model back and, inside one transaction
 * on the shared ConnectionScope, clears and rewrites each section's form items and copies the
 * section settings that the multi-edit flags allow.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Mappers.SD;
using Mimerex.WebApp.Models.Admin.FormEditor;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Sections.FormEditor;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Mimerex.WebApp.Repository.SD.FormEditor.Interfaces;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Mimerex.WebApp.Service.SD.Interfaces;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mimerex.WebApp.Service.SD.FormEditor
{
    public class NewTicketSectionFormService : Mimerex.WebApp.Service.SD.FormEditor.Interfaces.INewTicketSectionFormService
    {
        #region Constructor

        /// <summary>
        /// Every read and write of form fields, text blocks, form sections and node classes goes
        /// through this repository.
        /// </summary>
        private INewTicketFormEditorRepository newTicketFormEditorRepository;
        /// <summary>
        /// Used only to resolve the process id of a section in GetShownColumnsAsync.
        /// </summary>
        private IProcessService processService;
        /// <summary>
        /// Loads section rows; UpdateFormAsync writes the changed settings back through Update.
        /// </summary>
        private ISectionRepository sectionRepository;
        /// <summary>
        /// Supplies the default database locale used to load localized text blocks and form
        /// sections.
        /// </summary>
        private ILocaleRepository localeRepository;
        /// <summary>
        /// Only used to mark localized label fields of a section as needing an update.
        /// </summary>
        private ILocalizationService localizationService;

        public NewTicketSectionFormService(
            INewTicketFormEditorRepository newTicketFormEditorRepository,
            IProcessService processService,
            ISectionRepository sectionRepository,
            ILocaleRepository localeRepository,
            ILocalizationService localizationService)
        {
            this.newTicketFormEditorRepository = newTicketFormEditorRepository;
            this.processService = processService;
            this.sectionRepository = sectionRepository;
            this.localeRepository = localeRepository;
            this.localizationService = localizationService;
        }

        #endregion

        /// <summary>
        /// Writes the same editor model to every section in SectionIds, one section at a time, all
        /// inside one transaction that is committed only after the last section succeeds.
        /// </summary>
        public async Task UpdateFormAsync(SectionFormEditorModel sectionFormEditor, CancellationToken cancellationToken)
        {
            // With no sections there is nothing to write, so no scope or transaction is opened.
            if (!sectionFormEditor.SectionIds.Any())
            {
                return;
            }

            ScopeInfo scope = ConnectionScope.Get();

            try
            {
                // The single transaction spans all sections, so a failure on the third section
                // also undoes the first two.
                scope.BeginTransaction();

                foreach (int sectionId in sectionFormEditor.SectionIds)
                {
                    var sectionToUpdate = sectionRepository.GetById(sectionId);

                    // For each form section in the model, this picks the row id that belongs to
                    // the current section, or 0 if it has none. For example, occurrences
                    // {(FormSectionId 7, SectionId 3), (9, 5)} give 9 while sectionId is 5.
                    List<int> sectionsToPersevere = sectionFormEditor.FormItems.OfType<SectionModel>().Select(x => x.AnotherSectionOccurrences?.FirstOrDefault(y => y.SectionId == sectionId)?.FormSectionId ?? 0).ToList();
                    // These text-block ids are passed to DeleteTextBlocksAsync as the blocks to
                    // keep.
                    List<int> textBlocksToPersevere = sectionFormEditor.FormItems.OfType<TextBlockModel>().Select(x => x.Id)!.ToList();

                    try
                    {

                        var existingTextBlocksDocumentIds = new List<int>();

                        foreach (var textBlock in sectionFormEditor.FormItems.OfType<TextBlockModel>())
                        {
                            // Collects the document ids referenced by img tags in every text
                            // block. For example, an img whose src contains /Document/Get/42 adds
                            // 42. The list goes to DeleteTextBlocksAsync with the kept block ids.
                            var matches = System.Text.RegularExpressions.Regex.Matches(textBlock.TextHtml, @"<img\s[^>]*\/Document\/Get\/(\d+)");

                            foreach (System.Text.RegularExpressions.Match match in matches)
                            {
                                if (int.TryParse(match.Groups[1].Value, out int id))
                                {
                                    existingTextBlocksDocumentIds.Add(id);
                                }
                            }
                        }

                        // The three deletes run before any insert, so the loop below rebuilds the
                        // layout from the model rather than adding to the old one.
                        await newTicketFormEditorRepository.DeleteFormFieldsAsync(sectionId, cancellationToken);
                        await newTicketFormEditorRepository.DeleteTextBlocksAsync(sectionId, textBlocksToPersevere, existingTextBlocksDocumentIds, cancellationToken);
                        await newTicketFormEditorRepository.DeleteFormSectionsAsync(sectionId, sectionsToPersevere, cancellationToken);

                        foreach (ItemModel formColumn in sectionFormEditor.FormItems)
                        {
                            switch (formColumn)
                            {
                                case ColumnModel column:
                                    // A column without a Column position is stored as 0.
                                    await newTicketFormEditorRepository.InsertColumnAsync(sectionId, column.Id, column.Order, column.Column ?? 0, column.Required, cancellationToken);
                                    break;
                                case SectionModel section:
                                    {
                                        section.Order = formColumn.Order;
                                        if (section.AnotherSectionOccurrences != null)
                                        {
                                            // First throws if the occurrence list has no entry for
                                            // this section. Because Id is overwritten on each
                                            // outer iteration, the same SectionModel points at
                                            // each section's own row in turn.
                                            section.Id = section.AnotherSectionOccurrences.First(x => x.SectionId == sectionId).FormSectionId;
                                        }
                                        NewTicketFormSectionModel newTicketFormSection = section.ToNewTicketFormSection();
                                        newTicketFormSection.SectionId = sectionId;

                                        // Id 0 means the section has no row yet, so it is
                                        // inserted; any other id updates the existing row.
                                        if (section.Id == 0)
                                        {
                                            await newTicketFormEditorRepository.InsertSectionAsync(newTicketFormSection, cancellationToken);
                                        }
                                        else
                                        {
                                            await newTicketFormEditorRepository.UpdateSectionAsync(newTicketFormSection, cancellationToken);
                                        }

                                        break;
                                    }
                                case TextBlockModel textBlock:
                                    {
                                        // The HTML is stripped in place on the shared model, so
                                        // later sections in the outer loop receive
                                        // already-stripped text.
                                        textBlock.TextHtml = textBlock.TextHtml.StripJavaScript(true);
                                        TextBlockModel? textBlockDbModel = await newTicketFormEditorRepository.GetTextBlockByIdAsync(textBlock.Id, cancellationToken);

                                        // An existing block is reused only if it belongs to this
                                        // section. A block owned by another section (as in
                                        // multi-edit) or an unknown id gets a new copy in the else
                                        // branch.
                                        if (textBlockDbModel is not null && textBlockDbModel.SectionId == sectionId)
                                        {
                                            textBlockDbModel.Order = formColumn.Order;
                                            textBlockDbModel.ColSpan = formColumn.ColSpan;
                                            textBlockDbModel.Column = formColumn.Column;
                                            textBlockDbModel.TextHtml = Models.Database.tAct.SaveImagesFromStore(textBlock.TextHtml, textBlock.IntextImagesUniqueUploadId, "NewTicketFormTextBlockId", textBlock.Id, Models.Database.tAct.HtmlObjectType.NewTicketFormTextBlock, textBlockDbModel, null);

                                            await newTicketFormEditorRepository.UpdateTextBlockAsync(textBlockDbModel, cancellationToken);
                                        }
                                        else
                                        {
                                            TextBlockModel model = new()
                                            {
                                                SectionId = sectionId,
                                                Order = formColumn.Order,
                                                ColSpan = formColumn.ColSpan,
                                                Column = formColumn.Column,
                                                TextHtml = textBlock.TextHtml,
                                                Id = textBlock.Id
                                            };

                                            // The block is inserted first to obtain its database
                                            // id, because SaveImagesFromStore needs that id to
                                            // attach the stored images. It is then updated with
                                            // the rewritten HTML.
                                            model.Id = await newTicketFormEditorRepository.InsertTextBlockAsync(model, cancellationToken);
                                            model.TextHtml = Models.Database.tAct.SaveImagesFromStore(textBlock.TextHtml, textBlock.IntextImagesUniqueUploadId, "NewTicketFormTextBlockId", model.Id, Models.Database.tAct.HtmlObjectType.NewTicketFormTextBlock, model, null);

                                            await newTicketFormEditorRepository.UpdateTextBlockAsync(model, cancellationToken);
                                        }

                                        break;
                                    }
                            }
                        }

                        // Each setting below follows the same rule: a single-section edit always
                        // applies it, and a multi-edit applies it only when its own enabled flag
                        // is set.
                        if (!sectionFormEditor.IsMultiEdit || sectionFormEditor.MultiEditRequestNameEnabled)
                        {
                            sectionToUpdate.TicketNameTemplate = sectionFormEditor.RequestNameTemplate;
                        }

                        if (!sectionFormEditor.IsMultiEdit || sectionFormEditor.MultiEditObjectEnabled)
                        {
                            // Deleting the classes missing from the list and then inserting the
                            // missing ones brings the section's node classes in line with
                            // ObjectClasses.
                            await newTicketFormEditorRepository.DeleteNodeClassesNotInListAsync(sectionId, sectionFormEditor.ObjectClasses, cancellationToken);
                            await newTicketFormEditorRepository.InsertNodeClassesNotInListAsync(sectionId, sectionFormEditor.ObjectClasses, cancellationToken);
                        }

                        if (!sectionFormEditor.IsMultiEdit || sectionFormEditor.MultiEditObjectsFieldNameEnabled)
                        {
                            // A blank name is stored as null; otherwise surrounding whitespace is
                            // removed, so "  Devices " becomes "Devices".
                            sectionToUpdate.ObjectsFieldName = string.IsNullOrWhiteSpace(sectionFormEditor.ObjectsFieldName) ? null : sectionFormEditor.ObjectsFieldName.Trim();

                            if (!string.IsNullOrEmpty(sectionToUpdate.ObjectsFieldName))
                            {
                                // If a class with this name exists, its localizations are copied
                                // to the section. The label is marked for localization update
                                // either way.
                                int? classId = await newTicketFormEditorRepository.GetClassIdAsync(sectionToUpdate.ObjectsFieldName!, cancellationToken);

                                if (classId.HasValue)
                                {
                                    await newTicketFormEditorRepository.CopyClassLocalizationsAsync(classId.Value, sectionId, cancellationToken);
                                }

                                localizationService.MarkNeedUpdate("tHdSection", "ObjectsFieldName", sectionId);
                            }
                        }

                        if (!sectionFormEditor.IsMultiEdit || sectionFormEditor.MultiEditTicketDescriptionCustomNameEnabled)
                        {
                            sectionToUpdate.UseDescriptionFieldName = sectionFormEditor.UseDescriptionFieldName;
                            // The label becomes null when it is blank and the custom name is off,
                            // or when no label is given; otherwise it is trimmed.
                            sectionToUpdate.DescriptionFieldName = string.IsNullOrWhiteSpace(sectionFormEditor.CustomDescriptionFieldName) && !sectionFormEditor.UseDescriptionFieldName
                                ? null
                                : sectionFormEditor.CustomDescriptionFieldName?.Trim();

                            if (!string.IsNullOrEmpty(sectionToUpdate.DescriptionFieldName))
                            {
                                int? classId = await newTicketFormEditorRepository.GetClassIdAsync(sectionToUpdate.DescriptionFieldName!, cancellationToken);

                                if (classId.HasValue)
                                {
                                    await newTicketFormEditorRepository.CopyClassLocalizationsAsync(classId.Value, sectionId, cancellationToken);
                                }

                                localizationService.MarkNeedUpdate("tHdSection", "DescriptionFieldName", sectionId);
                            }
                        }

                        if (!sectionFormEditor.IsMultiEdit || sectionFormEditor.CustomFormMultiEdit)
                        {
                            // In multi-edit with CustomUrlEnabled off the URL is cleared to null;
                            // otherwise it is trimmed. The result is also written back onto the
                            // model, so later sections in the loop get the same value.
                            sectionFormEditor.CustomUrl = sectionFormEditor.IsMultiEdit && !sectionFormEditor.CustomUrlEnabled ? null : sectionFormEditor.CustomUrl?.Trim();
                            sectionToUpdate.sHdSectionNewHdTicketUrl = sectionFormEditor.CustomUrl;
                        }

                        // A default template id of 0 is stored as null, meaning no default
                        // template.
                        sectionToUpdate.DefaultTicketTemplateId = sectionFormEditor.DefaultTicketTemplateId == 0 ? null : sectionFormEditor.DefaultTicketTemplateId;

                        sectionRepository.Update(sectionToUpdate);
                    }
                    catch
                    {
                        // Rolls back the whole transaction, including sections already written,
                        // and rethrows so the caller sees the failure.
                        scope.RollbackTransaction();
                        throw;
                    }
                }

                scope.CommitTransaction();
            }
            finally
            {
                // The scope is disposed on every path, including after a rollback.
                scope.Dispose();
            }
        }

        /// <summary>
        /// Returns the columns shown on a section's form. Saved columns get the required columns
        /// appended, and the request-name column is added when missing. A section with no saved
        /// columns gets the default columns plus the required ones.
        /// </summary>
        public async Task<IEnumerable<ColumnModel>> GetShownColumnsAsync(int sectionId, CancellationToken cancellationToken)
        {
            int typeId = processService.GetBySectionId(sectionId).id;

            List<ColumnModel>? shown = (await newTicketFormEditorRepository.GetShownColumnsAsync(sectionId, typeId, cancellationToken))?.ToList();
            IEnumerable<ColumnModel> required = await newTicketFormEditorRepository.GetRequiredColumnsNotInEditorAsync(sectionId, typeId, cancellationToken);

            // Only sections with saved columns reach this branch; the default path below neither
            // adds the name column nor sets IsNameShown.
            if (shown.Any())
            {
                shown!.AddRange(required);

                var objectsColumn = shown.FirstOrDefault(x => x.SpecificColumnType == SpecificColumnType.Objects);

                if (objectsColumn is not null)
                {
                    objectsColumn.ObjectClassesSuggests.AddRange(await newTicketFormEditorRepository.GetObjectClassesAsync(sectionId, cancellationToken));
                }

                // When the saved layout already has a request-name column, every returned column
                // is flagged IsNameShown = true.
                if (shown.Any(x => x.SpecificColumnType == SpecificColumnType.RequestName))
                {
                    return shown.Select(c =>
                    {
                        c.IsNameShown = true;
                        return c;
                    }).ToList();
                }

                // Otherwise the name column is inserted at index 1, directly after the first saved
                // column (the branch guarantees at least one), and every column is flagged
                // IsNameShown = false.
                shown.Insert(1, await newTicketFormEditorRepository.GetNameColumnAsync(cancellationToken));

                return shown.Select(c =>
                {
                    c.IsNameShown = false;
                    return c;
                }).ToList();
            }

            // Section without saved columns: the default form columns plus the required columns
            // not in the editor.
            List<ColumnModel>? columns = (await newTicketFormEditorRepository.GetDefaultFormColumnsAsync(cancellationToken))?.ToList();

            columns!.AddRange(required);

            return columns;
        }

        /// <summary>
        /// Loads the editor model for a list of section ids. Each section's columns, text blocks
        /// and form sections are gathered and sorted by Order. These per-section lists are then
        /// merged, the shared settings are taken only where all sections agree, and the orders are
        /// renumbered.
        /// </summary>
        public async Task<SectionFormEditorModel> GetFormEditorDataAsync(string sectionIds, CancellationToken cancellationToken)
        {
            SectionFormEditorModel model = new();

            // The id string is turned into integers by ToIntList, and every later step iterates
            // this list.
            List<int> ids = sectionIds.ToIntList();

            var allSectionsAllItems = new List<List<ItemModel>>();

            var localeId = await localeRepository.GetDefaultDbLocaleIdAsync(cancellationToken);

            foreach (var id in ids)
            {
                IEnumerable<TextBlockModel> textBlocks = await newTicketFormEditorRepository.GetTextBlocksBySectionIdAsync(id, localeId, cancellationToken);

                foreach (var textBlock in textBlocks)
                {
                    var documentsContainer = tDocument.GetByNewTicketFormTextBlockId(textBlock.Id);
                    // Turns document references into inline images for the editor. The fresh GUID
                    // gives each block a new upload id that UpdateFormAsync passes to
                    // SaveImagesFromStore.
                    textBlock.TextHtml = Infrastructure.AttachmentHelper.InsertIntextImageToHtml(textBlock.TextHtml, documentsContainer, out documentsContainer);
                    textBlock.IntextImagesUniqueUploadId = Guid.NewGuid();
                }

                var sectionItems = new List<ItemModel>();

                sectionItems.AddRange(await GetShownColumnsAsync(id, cancellationToken));
                sectionItems.AddRange(textBlocks);

                IEnumerable<NewTicketFormSectionModel>? formSections = await newTicketFormEditorRepository.GetFormSectionsAsync(id, localeId, cancellationToken);

                sectionItems.AddRange(formSections?.ToSectionModelList() ?? (IEnumerable<ItemModel>)new List<SectionModel>());

                // Each section contributes one Order-sorted list; CompareList checks whether all
                // these lists describe the same layout.
                allSectionsAllItems.Add((sectionItems.OrderBy(x => x.Order)).ToList());
            }

            // Matching layouts can be edited as one form, so the first section's items stand for
            // all of them.
            if (CompareList(allSectionsAllItems))
            {
                model.FormItems = allSectionsAllItems.First();

                foreach (var sec in model.FormItems.OfType<SectionModel>())
                {
                    // For every form section, one mapping per loaded section is recorded: the row
                    // with the same Order in that section's list, including the first section
                    // itself. UpdateFormAsync uses these to find each section's own form-section
                    // row.
                    sec.AnotherSectionOccurrences = [];

                    foreach (var list in allSectionsAllItems)
                    {
                        var other = (SectionModel)list.First(x => x.Order == sec.Order && x is SectionModel);

                        sec.AnotherSectionOccurrences.Add(new SectionFormSectionMapping(other.Id, other.SectionId));
                    }
                }

                // The section name is shown only when a single section is being edited.
                if (ids.Count == 1)
                {
                    model.SectionName = sectionRepository.GetById(ids.First()).sHdSectionShort;
                }
            }
            else
            {
                // When layouts differ, text blocks and form sections are dropped. The editor
                // starts from the default columns, adds every section's mandatory columns, and
                // adds the columns that all sections share.
                model.FormItems.Clear();
                model.FormItems.AddRange(await newTicketFormEditorRepository.GetDefaultFormColumnsAsync(cancellationToken));

                foreach (var sectionItems in allSectionsAllItems)
                {
                    model.FormItems.AddRange(sectionItems.OfType<ColumnModel>().Where(c => c.Type == ColumnType.Mandatory));
                }

                // Only the first section's columns need checking, since a column common to all
                // sections must appear there too.
                foreach (var col in allSectionsAllItems.First().OfType<ColumnModel>())
                {
                    if (ColumnIsInAllSections(col, allSectionsAllItems))
                    {
                        model.FormItems.Add(col);
                    }
                }

                // A column can be added more than once by the steps above; DistinctBy keeps the
                // first item with each Id.
                model.FormItems = model.FormItems.DistinctBy(x => x.Id).ToList();
            }

            ColumnModel? objectColumn = model.FormItems.OfType<ColumnModel>().FirstOrDefault(x => x.SpecificColumnType == SpecificColumnType.Objects);

            // If the sections have different node classes, no single suggestion list fits them
            // all, so the object column's suggestions are cleared.
            if (objectColumn is not null && await newTicketFormEditorRepository.HaveNodeClassesDifferencesAsync(ids, cancellationToken))
            {
                objectColumn.ObjectClassesSuggests.Clear();
            }

            model.RequestNameTemplate = await newTicketFormEditorRepository.GetTicketNameTemplateAsync(ids, cancellationToken);
            // A field name is pre-filled only when all sections hold the same value; for example,
            // values "Devices" and null give two distinct entries and so null.
            List<string> objectsFieldNames = ids.Select(id => sectionRepository.GetById(id).ObjectsFieldName).Distinct().ToList();
            model.ObjectsFieldName = objectsFieldNames.Count == 1 ? objectsFieldNames.First() : null;
            List<string> customDescFieldNames = ids.Select(id => sectionRepository.GetById(id).DescriptionFieldName).Distinct().ToList();
            model.CustomDescriptionFieldName = customDescFieldNames.Count == 1 ? customDescFieldNames.First() : null;

            NormalizeOrder(model.FormItems);

            return model;
        }

        /// <summary>
        /// Renumbers Order on the items in place to consecutive values from 0. Consecutive items
        /// with ColSpan 1 that share an original Order keep one new order (one row). Any item whose
        /// ColSpan is not 1 gets its own order. Example: orders 0, 3, 3, 7 with ColSpans 2, 1, 1, 2
        /// become 0, 1, 1, 2.
        /// </summary>
        private static void NormalizeOrder(List<ItemModel> items)
        {
            List<ItemModel> sorted = items.OrderBy(x => x.Order).ToList();

            int currentOrder = 0;
            int? lastFullOrder = null;
            int newOrder = 0;

            for (int i = 0; i < sorted.Count; i++)
            {
                int itemOrder = sorted[i].Order;
                // An item whose ColSpan is not 1 is treated as full width and never shares a row.
                bool isCurrentFull = sorted[i].ColSpan != 1;
                bool isPrevFull = i > 0 && sorted[i - 1].ColSpan != 1;

                // A new order starts at the first item, at or after a full-width item, or when the
                // original order changes. Despite its name, lastFullOrder holds the previous
                // item's original order whatever its width.
                if (isCurrentFull || isPrevFull || lastFullOrder is null || itemOrder != lastFullOrder)
                {
                    currentOrder = newOrder++;
                }

                lastFullOrder = itemOrder;
                // sorted holds the same item objects, so this changes the caller's list items,
                // while the list keeps its own sequence.
                sorted[i].Order = currentOrder;
            }
        }

        /// <summary>
        /// True when every section's list contains a column with the same Id as col.
        /// </summary>
        private static bool ColumnIsInAllSections(ColumnModel col, List<List<ItemModel>> all)
        {
            return all.All(section =>
                section.OfType<ColumnModel>().Any(x => x.Id == col.Id)
            );
        }

        /// <summary>
        /// True when every section's item list matches the first one; the first is also compared
        /// with itself.
        /// </summary>
        private static bool CompareList(List<List<ItemModel>> list)
        {
            // A single section always matches itself.
            if (list.Count == 1)
            {
                return true;
            }

            List<ItemModel> pattern = list.First();

            return list.All(
                   obj => CompareSections(pattern, obj)
           );
        }

        /// <summary>
        /// Two lists match when they have the same count and each item in obj has a counterpart in
        /// other with equal Order, Title, Column and ColSpan that also passes CompareItem. Only the
        /// first such counterpart is checked.
        /// </summary>
        private static bool CompareSections(List<ItemModel> obj, List<ItemModel> other)
        {
            if (obj.Count != other.Count)
            {
                return false;
            }

            return obj.All(col =>
                CompareItem(col, other.FirstOrDefault(x =>
                    x.Order == col.Order &&
                    x.Title == col.Title &&
                    x.Column == col.Column &&
                    x.ColSpan == col.ColSpan))
            );
        }

        /// <summary>
        /// Items match only if both are present and of the same runtime type. Columns must also
        /// agree on Id and Type, and text blocks on TextHtml. Sections match on Title alone, and
        /// any other item type never matches.
        /// </summary>
        private static bool CompareItem(ItemModel? col, ItemModel? other) =>
            col is not null && other is not null &&
            col.GetType() == other.GetType() &&
            (col switch
            {
                ColumnModel c => c.Id == other.Id && c.Type == ((ColumnModel)other).Type,
                SectionModel s => col.Title == other.Title,
                TextBlockModel t => t.TextHtml == ((TextBlockModel)other).TextHtml,
                _ => false
            });

        public async Task<IEnumerable<NewTicketFormSectionModel>?> GetFormSectionsAsync(int sectionId, int localeId, CancellationToken cancellationToken)
        {
            return await newTicketFormEditorRepository.GetFormSectionsAsync(sectionId, localeId, cancellationToken);
        }

        /// <summary>
        /// Gathers form sections, text blocks and shown columns for one section in that order.
        /// Unlike GetFormEditorDataAsync, no inline images are inserted and no renumbering is done.
        /// </summary>
        public async Task<IEnumerable<ItemModel>> GetFormItemsAsync(int sectionId, int localeId, CancellationToken cancellationToken)
        {
            List<ItemModel> items = new();

            items.AddRange(await newTicketFormEditorRepository.GetFormSectionsAsync(sectionId, localeId, cancellationToken) is IEnumerable<NewTicketFormSectionModel> sections ? sections.ToSectionModelList() : new List<SectionModel>());
            items.AddRange(await newTicketFormEditorRepository.GetTextBlocksBySectionIdAsync(sectionId, localeId, cancellationToken));
            items.AddRange(await GetShownColumnsAsync(sectionId, cancellationToken));

            // OrderBy is stable, so items with equal Order keep the order in which they were
            // added: sections, then text blocks, then columns.
            return items.OrderBy(x => x.Order);
        }

        public async Task<TextBlockModel?> GetTextBlockByIdAsync(int textBlockId, CancellationToken cancellationToken)
        {
            return await newTicketFormEditorRepository.GetTextBlockByIdAsync(textBlockId, cancellationToken);
        }

        public async Task<IEnumerable<ColumnModel>> GetDefaultFormColumnsAsync(CancellationToken cancellationToken)
        {
            return await newTicketFormEditorRepository.GetDefaultFormColumnsAsync(cancellationToken);
        }

        /// <summary>
        /// True when the section has a ticket name template that is neither null nor empty.
        /// </summary>
        public async Task<bool> IsTicketNameTemplateAsync(int sectionId, CancellationToken cancellationToken)
        {
            string? result = await newTicketFormEditorRepository.GetTicketNameTemplateAsync(new[] { sectionId }, cancellationToken);
            return !string.IsNullOrEmpty(result);
        }

        public async Task<IEnumerable<TextBlockModel>> GetTextBlocksBySectionIdAsync(int liHdTicketHdSectionId, int localeId, CancellationToken cancellationToken)
        {
            return await newTicketFormEditorRepository.GetTextBlocksBySectionIdAsync(liHdTicketHdSectionId, localeId, cancellationToken);
        }
    }
}
