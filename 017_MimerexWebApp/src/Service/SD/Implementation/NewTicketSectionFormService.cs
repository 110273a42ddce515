/*
 * Loads, compares and saves the new-ticket form layout of one or more sections, built from
 * columns, nested form sections and HTML text blocks. GetFormEditorData builds an ordered item
 * list per section and merges them: matching lists give one shared layout, and differing lists
 * fall back to default, mandatory and common columns. The SectionModel mappings it fills
 * (AnotherSectionOccurrences) let UpdateNewTicketForm find each shared form section's row in each
 * target section. UpdateNewTicketForm writes the edited layout to every chosen section in one
 * transaction. GetAvailibleColumns and FindColumnsForNewForm list pickable columns from the
 * sections' ticket types plus their custom columns.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Sections.FormEditor;
using Mimerex.WebApp.Repository.SD;
using Mimerex.WebApp.Repository.SD.Implementation;
using AutoMapper;
using Dapper;
using System.Data;
using System.Text.RegularExpressions;

namespace Mimerex.WebApp.Service.SD.Implementation
{
    public class NewTicketSectionFormService : INewTicketSectionFormService
    {
        #region Members
        /// <summary>
        /// Each dependency is constructed here rather than injected, so every instance of this
        /// service owns its own repositories and services, which all methods share.
        /// </summary>
        private readonly ISectionRepository sectionRepository = new Repository.SD.Implementation.SectionRepository();
        private readonly INewTicketSectionFormRepository sectionFormRepository = new Repository.SD.Implementation.NewTicketSectionFormRepository();
        private readonly INewTicketFormTextBlockRepository textBlockFormRepository = new Repository.SD.Implementation.NewTicketFormTextBlockRepository();
        private readonly IProcessesService processesService = new ProcessesService();
        private readonly IProcessService processService = new ProcessService();
        private readonly ICustomColumnsService customColumnsService = new CustomColumnsService();
        #endregion

        /// <summary>
        /// Maps SectionModel to NewTicketFormSection and back, and custom columns to ColumnModel.
        /// </summary>
        private AutoMapper.IMapper mapper = Infrastructure.AutoMapperConfig.Configuration.CreateMapper();

        /// <summary>
        /// Applies one editor layout to every id in SectionIds. All sections share one transaction,
        /// which is committed only after the loop. The first exception rolls everything back and is
        /// rethrown, so no section is left partly saved.
        /// </summary>
        public void UpdateNewTicketForm(SectionFormEditorModel sectionFormEditor)
        {
            // An empty SectionIds returns before any connection scope or transaction is opened.
            if (!sectionFormEditor.SectionIds.Any()) return;

            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();
                foreach (int sectionId in sectionFormEditor.SectionIds)
                {
                    tHdSection? section = sectionRepository.GetById(sectionId);
                    List<SectionModel> sectionOccurrences = sectionFormEditor.FormItems.Where(y => y is SectionModel).Cast<SectionModel>().ToList();
                    // For each SectionModel, takes the FormSectionId mapped to the current
                    // section, or 0 when it has no mapping. Example: one section mapped to row 15
                    // here and one with null occurrences gives [15, 0].
                    List<int> formSectionsIds = sectionOccurrences.Select(x => x.AnotherSectionOccurrences?.FirstOrDefault(y => y.SectionId == sectionId)?.FormSectionId ?? 0).ToList();
                    List<int> textBlockFormIds = sectionFormEditor.FormItems.Where(y => y is TextBlockModel).Select(x => x.Id).ToList();
                    try
                    {
                        // Ids of images referenced from every text block's HTML, collected before
                        // the deletes so DeleteFormTextBlocks receives them.
                        List<int> savedImageIds = new List<int>();
                        foreach (var item in sectionFormEditor.FormItems)
                        {
                            //vytáhnout ID imgs z textu tohotlenc
                            if (item is TextBlockModel)
                            {
                                TextBlockModel tb = (TextBlockModel)item;

                                // Regular expression to find img tags and capture the document id
                                string imgRegex = @"<img\s[^>]*\/Document\/Get\/(\d+)";
                                // Matches an img tag whose attributes contain /Document/Get/
                                // followed by digits, capturing the digits. For example, <img
                                // src="/Document/Get/42"> yields 42. A null TextHtml makes
                                // Regex.Matches throw, which rolls back the whole save.
                                MatchCollection matches = Regex.Matches(tb.TextHtml, imgRegex);

                                // Loop through all matches and extract the document id
                                foreach (Match match in matches)
                                {
                                    // Digit runs too long for an int fail TryParse and are
                                    // skipped.
                                    if (int.TryParse(match.Groups[1].Value, out int imageID))
                                    {
                                        savedImageIds.Add(imageID);
                                    }
                                }

                            }
                        }

                        // Old rows are cleared before the loop below writes the layout again.
                        // Columns are always re-inserted, while text blocks and form sections are
                        // either updated or inserted.
                        sectionFormRepository.DeleteFormFields(sectionId);
                        textBlockFormRepository.DeleteFormTextBlocks(sectionId, textBlockFormIds, savedImageIds);
                        sectionFormRepository.DeleteFormSections(sectionId, formSectionsIds);


                        foreach (ItemModel item in sectionFormEditor.FormItems)
                        {
                            if (item is ColumnModel)
                            {
                                // A null Column is stored as 0.
                                sectionFormRepository.InsertColumn(sectionId, item.Id, item.Order, item.Column ?? 0, ((ColumnModel)item).Required);
                            }
                            if (item is SectionModel)
                            {
                                SectionModel tmp = (SectionModel)item;
                                tmp.Order = item.Order;
                                // Swaps in the row id that belongs to the current section, so one
                                // shared SectionModel updates a different row in each section. The
                                // Id is reassigned on every pass of the outer loop.
                                if(tmp.AnotherSectionOccurrences != null)
                                    tmp.Id = tmp.AnotherSectionOccurrences.FirstOrDefault(x => x.SectionId == sectionId).FormSectionId;

                                // The mapped entity's SectionId is overwritten so the row is
                                // always written under the section being processed.
                                NewTicketFormSection formSection = mapper.Map<NewTicketFormSection>(tmp);
                                formSection.SectionId = sectionId;

                                // Id 0 marks a form section with no row yet in this section.
                                if (tmp.Id == 0)
                                {
                                    sectionFormRepository.InsertSection(formSection);
                                }
                                else
                                {
                                    sectionFormRepository.UpdateSection(formSection);
                                }
                            }
                            if (item is TextBlockModel)
                            {
                                TextBlockModel tmp = (TextBlockModel)item;

                                // The HTML is passed through StripJavaScript before the change
                                // check and saving, so both see the processed text.
                                tmp.TextHtml = tmp.TextHtml.StripJavaScript(true);

                                NewTicketFormTextBlock? tb = textBlockFormRepository.GetById(tmp.Id);

                                // An existing block is updated only when it belongs to this
                                // section. An id from another section, or one with no row, falls
                                // through to inserting a new block here.
                                if (tb != null && tb.SectionId == sectionId)
                                {
                                    tb.Order = item.Order;
                                    tb.ColSpan = item.ColSpan;
                                    tb.Column = item.Column;
                                    // Images are stored before the comparison below, so the change
                                    // check uses the HTML as it will be saved.
                                    tmp.TextHtml = tAct.SaveImagesFromStore(tmp.TextHtml, tmp.IntextImagesUniqueUploadId, "NewTicketFormTextBlockId", tmp.Id, tAct.HtmlObjectType.NewTicketFormTextBlock, tb);

                                    // Comparison ignores leading and trailing whitespace. A real
                                    // change marks this block's TextHtml localizations as needing
                                    // update, inside the same transaction.
                                    if (tmp.TextHtml.Trim() != tb.TextHtml.Trim())
                                    {
                                        scope.Connection.Query<int>("update tLocalization set NeedsUpdate = 1 where (sTable = 'NewTicketFormTextBlock' and sAttribute = 'TextHtml' and iRecordId=@Id);", new { Id = item.Id }, scope.Transaction);
                                    }

                                    tb.TextHtml = tmp.TextHtml;
                                    textBlockFormRepository.Update(tb);
                                }
                                else
                                {
                                    //fix pro vytvoření formuláře
                                    var data = new NewTicketFormTextBlock()
                                    {
                                        SectionId = sectionId,
                                        Order = item.Order,
                                        ColSpan = item.ColSpan,
                                        Column = item.Column,
                                        TextHtml = tmp.TextHtml,
                                        id = tmp.Id
                                    };
                                    // The row is inserted first because SaveImagesFromStore needs
                                    // the new id. The rewritten HTML then needs a second write
                                    // through Update.
                                    data.id = textBlockFormRepository.Insert(data);
                                    data.TextHtml = tAct.SaveImagesFromStore(tmp.TextHtml, tmp.IntextImagesUniqueUploadId, "NewTicketFormTextBlockId", data.id, tAct.HtmlObjectType.NewTicketFormTextBlock, data);
                                    textBlockFormRepository.Update(data);
                                }

                            }
                        }
                        // With single-section editing the setting is always applied. In multi-edit
                        // it is applied only when its enable flag is set. The two blocks below use
                        // the same pattern.
                        if (!sectionFormEditor.IsMultiEdit || sectionFormEditor.MultiEditRequestNameEnabled)
                        {
                            section.TicketNameTemplate = sectionFormEditor.RequestNameTemplate;
                        }
                        if (!sectionFormEditor.IsMultiEdit || sectionFormEditor.MultiEditObjectEnabled)
                        {
                            // Deleting and then inserting against ObjectClasses brings the
                            // section's node classes in line with that list.
                            sectionFormRepository.DeleteNodeClassesNotInList(sectionId, sectionFormEditor.ObjectClasses);
                            sectionFormRepository.InsertNodeClassesNotInList(sectionId, sectionFormEditor.ObjectClasses);
                        }
                        if (!sectionFormEditor.IsMultiEdit || sectionFormEditor.CustomFormMultiEdit)
                        {
                            // In multi-edit with the custom URL not enabled, the URL becomes null.
                            // This also changes the editor model itself, so later sections in the
                            // loop read null too.
                            sectionFormEditor.CustomUrl = sectionFormEditor.IsMultiEdit && !sectionFormEditor.CustomUrlEnabled ? null : sectionFormEditor.CustomUrl;
                            section.sHdSectionNewHdTicketUrl = sectionFormEditor.CustomUrl;
                        }

                        // A template id of 0 is stored as null.
                        section.DefaultTicketTemplateId = sectionFormEditor.DefaultTicketTemplateId == 0 ? null : sectionFormEditor.DefaultTicketTemplateId;

                        sectionRepository.Update(section);

                    }
                    catch
                    {
                        // Rollback happens before the rethrow, and the loop stops at the first
                        // failing section.
                        scope.RollbackTransaction();
                        throw;
                    }
                }
                scope.CommitTransaction();
            }
        }

        /// <summary>
        /// Gathers the columns of every ticket type linked to the given sections, then appends
        /// their custom columns and removes excluded ids. When isNameShown has a value, it is
        /// written onto every returned column.
        /// </summary>
        public SectionFormEditorModel GetAvailibleColumns(string sectionIds, string excludeColumnIds,  bool? isNameShown = null)
        {
            var sectionIdList = sectionIds.ToIntList();
            var excludeColumnIdsArray = excludeColumnIds.ToIntList();
            var ticketTypeIds = processesService.GetBySectionIds(sectionIdList);

            List<ColumnModel> columns = new List<ColumnModel>();

            foreach (int ticketTypeId in ticketTypeIds)
            {
                columns.AddRange(sectionFormRepository.GetTicketTypesColumns(ticketTypeId));
            }

            // DistinctBy keeps the first column seen for each Id. The result is then sorted by
            // title.
            columns = columns.DistinctBy(x => x.Id).OrderBy(x => x.Title).ToList();

            var ticketTypeCustomColumnIds = columns.Select(item => item.Id).ToList();

            var customColumns = customColumnsService.GetAllTicketCustomColumns(ticketTypeCustomColumnIds);

            var customColumnsList = mapper.Map<List<ColumnModel>>(customColumns);
            var customColumnsListSortedByName = customColumnsList.OrderBy(x => x.Title).ToList();

            // Custom columns are sorted separately and placed after the standard ones, not merged
            // into one alphabetical list. No Id de-duplication is done between the two groups.
            columns.AddRange(customColumnsListSortedByName);
            columns = columns.Where(x => !excludeColumnIdsArray.Contains(x.Id)).ToList();
            if (isNameShown != null)
            {
                // Select is used for its side effect, setting the flag on each column object in
                // place.
                columns = columns.Select(c => { c.IsNameShown = isNameShown.Value; return c; }).ToList();
            }

            return new SectionFormEditorModel()
            {
                AvaliableColumns = columns,
            };
        }
        /// <summary>
        /// Returns a section's saved columns plus required columns missing from the editor. When
        /// saved columns exist, it also fills object class suggestions for the first Objects column
        /// and makes sure a request name column is present. When none are saved, it returns default
        /// columns plus the missing required ones, with IsNameShown left untouched.
        /// </summary>
        public IEnumerable<ColumnModel> GetShownColumns(int sectionId)
        {
            int ticketTypeId = processService.GetBySectionId(sectionId).id;
            var columns = sectionFormRepository.GetShownColumns(sectionId, ticketTypeId)?.ToList();
            var missingColumns = sectionFormRepository.GetRequiredColumnsNotInEditor(sectionId, ticketTypeId);
            if (columns.Any())
            {

                columns.AddRange(missingColumns);
                columns.FirstOrDefault(x => x.SpecificColumnType == SpecificColumnType.Objects)?.ObjectClassesSuggests.AddRange(sectionFormRepository.GetObjectClasses(sectionId));

                if (columns.Any(x => x.SpecificColumnType == SpecificColumnType.RequestName))
                {
                    return columns.Select(c => { c.IsNameShown = true; return c; }).ToList();
                }
                // Any() above guarantees at least one element, so index 1 is valid. For example,
                // [A, B] becomes [A, Name, B]. The inserted column's Order is left as the
                // repository gives it.
                columns.Insert(1, sectionFormRepository.GetNameColumn());
                return columns.Select(c => { c.IsNameShown = false; return c; }).ToList();

            }
            var list = sectionFormRepository.GetDefaultFormColumns()?.ToList();
            list.AddRange(missingColumns);
            return list;
        }
        public SectionFormEditorModel GetFormEditorData(string sectionIds)
        {
            SectionFormEditorModel result = new SectionFormEditorModel();
            var ids = sectionIds.ToIntList();

            List<List<ItemModel>> itemsList = new List<List<ItemModel>>();
            //1st prepare editor data
            foreach (int id in ids)
            {
                var items = new List<ItemModel>();
                // Text blocks are read in the default locale. In-text images are put back into the
                // HTML, and each block gets a fresh upload Guid that UpdateNewTicketForm later
                // passes to SaveImagesFromStore.
                var textBlocks = textBlockFormRepository.GetBySectionId(id, tLocale.GetDefaultDbLocaleId());
                foreach (TextBlockModel tb in textBlocks)
                {
                    IEnumerable<tDocument> docs = tDocument.GetByNewTicketFormTextBlockId(tb.Id);
                    tb.TextHtml = AttachmentHelper.InsertIntextImageToHtml(tb.TextHtml, docs, out docs);
                    tb.IntextImagesUniqueUploadId = Guid.NewGuid();
                }
                //existující column,snippet, section
                items.AddRange(GetShownColumns(id));
                items.AddRange(textBlocks);
                items.AddRange(mapper.Map<List<NewTicketFormSection>, List<SectionModel>>(sectionFormRepository.GetFormSections(id, tLocale.GetDefaultDbLocaleId())?.ToList()));

                // Sorting by Order makes the first section's list, which may become the shared
                // layout, come out in display order.
                itemsList.Add(items.OrderBy(x => x.Order).ToList());
            }

            if (CompareList(itemsList))
            {
                // přiřazení jedné collection

                result.FormItems = itemsList.First();


                //pro sekce přidání mapperu všech ostatních id sekcí odpovídajících 1.
                foreach (ItemModel formSection in result.FormItems.Where(x => x is SectionModel))
                {
                    ((SectionModel)formSection).AnotherSectionOccurrences = new List<SectionFormSectionMapping>();
                    // Includes the first list itself, pairing each form section with the
                    // SectionModel at the same Order in every section. Example: sections 3 and 7
                    // with a form section at order 4 give two mappings, one per section, each with
                    // that section's row id.
                    foreach (var nextFormItemsList in itemsList)
                    {
                        var tmp = (SectionModel)nextFormItemsList.FirstOrDefault(x => x.Order == formSection.Order && x is SectionModel);
                        ((SectionModel)formSection).AnotherSectionOccurrences.Add(new SectionFormSectionMapping(tmp.Id, tmp.SectionId));
                    }

                }

                // The section name is filled only when exactly one section is edited.
                if (ids.Count() == 1)
                {
                    result.SectionName = sectionRepository.GetById(ids.FirstOrDefault()).sHdSectionShort;
                }
            }
            else
            {
                result.FormItems.Clear();
                // Differing layouts are rebuilt from columns only: defaults first, then every
                // section's mandatory columns, then columns present in all sections. Text blocks
                // and form sections are dropped.
                result.FormItems.AddRange(sectionFormRepository.GetDefaultFormColumns());

                foreach (List<ItemModel> items in itemsList)
                {
                    result.FormItems.AddRange(items.Where(x => x is ColumnModel && ((ColumnModel)x).Type == ColumnType.Mandatory));
                }

                foreach (ColumnModel col in itemsList.First().Where(x => x is ColumnModel))
                {
                    if (ColumnIsInAllSections(col, itemsList))
                    {
                        result.FormItems.Add(col);
                    }

                }

                // DistinctBy keeps the first occurrence, so a default column wins over later
                // copies with the same Id.
                result.FormItems = result.FormItems.DistinctBy(x => x.Id).ToList();
            }

            // Only the first Objects column is considered. The cast holds because of the type
            // check in the filter.
            ColumnModel objectColumn = (ColumnModel)result.FormItems.FirstOrDefault(x => x is ColumnModel && ((ColumnModel)x).SpecificColumnType == SpecificColumnType.Objects);
            if (objectColumn != null)
            {
                // When the sections' node classes differ, the suggestions are cleared so one
                // section's classes are not shown as shared.
                if (sectionFormRepository.HaveNodeClassesDiferrences(ids))
                {
                    objectColumn.ObjectClassesSuggests.Clear();
                }
            }

            result.RequestNameTemplate = sectionFormRepository.GetTicketNameTemplate(ids);

            NormalizeOrder(result.FormItems);

            return result;
        }


        /// <summary>
        /// Renumbers items to consecutive ranks from 0 by their original Order, and equal originals
        /// share a rank. Example: 5, 5, 9, 12 become 0, 0, 1, 2. Only the Order values change, not
        /// the order of the passed list.
        /// </summary>
        private void NormalizeOrder(List<ItemModel> items)
        {
            var orderedItems = items.OrderBy(item => item.Order).ToList();
            int currentOrder = 0;
            int previousOriginalOrder = 0;

            for (int i = 0; i < orderedItems.Count; i++)
            {
                int originalOrder = orderedItems[i].Order;
                if (i > 0 && originalOrder == previousOriginalOrder)
                {
                    orderedItems[i].Order = orderedItems[i - 1].Order;
                }
                else
                {
                    orderedItems[i].Order = currentOrder;
                    currentOrder++;
                }
                previousOriginalOrder = originalOrder;
            }
        }

        public IEnumerable<ColumnModel> GetDefaultFormColumns()
        {
            return sectionFormRepository.GetDefaultFormColumns();
        }

        public IEnumerable<NewTicketFormSection> GetFormSections(int sectionId, int localeId)
        {
            return sectionFormRepository.GetFormSections(sectionId, localeId);
        }

        /// <summary>
        /// Combines form sections, text blocks and shown columns in the given locale, sorted by
        /// Order. OrderBy is stable, so on equal Order the sections come before text blocks and
        /// text blocks before columns.
        /// </summary>
        public IEnumerable<ItemModel> GetFormItems(int sectionId, int localeId)
        {
            List<ItemModel> items = new List<ItemModel>();
            items.AddRange(mapper.Map<List<NewTicketFormSection>, List<SectionModel>>(sectionFormRepository.GetFormSections(sectionId, localeId)?.ToList()));
            items.AddRange(textBlockFormRepository.GetBySectionId(sectionId, localeId));
            items.AddRange(GetShownColumns(sectionId));
            return items.OrderBy(x => x.Order);
        }



        #region COMPARERS


        /// <summary>
        /// True only when every list holds a ColumnModel with the same Id. An empty list of lists
        /// gives true.
        /// </summary>
        private bool ColumnIsInAllSections(ColumnModel col, List<List<ItemModel>> formColumnsList)
        {
            foreach (var formColumnsItem in formColumnsList)
            {
                if (!formColumnsItem.Where(y => y is ColumnModel).Where(x => x.Id == col.Id).Any()) return false;
            }
            return true;
        }

        /// <summary>
        /// A single list counts as matching. Otherwise the first list is compared with every list,
        /// itself included.
        /// </summary>
        private bool CompareList(List<List<ItemModel>> listOfShowedItems)
        {
            if (listOfShowedItems.Count == 1)
            {
                return true;
            }

            var firstSecton = listOfShowedItems.FirstOrDefault();

            foreach (var otherSection in listOfShowedItems)
            {
                if (!CompareSections(firstSecton, otherSection)) return false;
            }

            return true;
        }

        /// <summary>
        /// Each item in obj must find one in other with equal Order, Title, Column and ColSpan that
        /// passes CompareItem. Equal counts then rule out extra items in other.
        /// </summary>
        private bool CompareSections(List<ItemModel> obj, List<ItemModel> other)
        {
            foreach (ItemModel col in obj)
            {
                if (!CompareItem(col, other.Where(x => x.Order == col.Order && x.Title == col.Title && x.Column == col.Column && x.ColSpan == col.ColSpan).FirstOrDefault()))
                {
                    return false;
                }
            }

            return obj.Count == other.Count;
        }

        /// <summary>
        /// Items match only when they have the same runtime type and a missing partner is false.
        /// Columns also need the same Id and Type, sections the same Title, and text blocks
        /// identical HTML.
        /// </summary>
        private bool CompareItem(ItemModel col, ItemModel other)
        {
            if (col == null || other == null) return false;
            if (col.GetType() != other.GetType()) return false;
            if (col is ColumnModel && col.Id == other.Id && ((ColumnModel)col).Type == ((ColumnModel)other).Type)
            {
                return true;
            }
            if (col is SectionModel && col.Title == other.Title)
            {
                return true;
            }
            if (col is TextBlockModel)
            {
                var tbCol = (TextBlockModel)col;
                var tbOther = (TextBlockModel)other;
                if (tbCol.TextHtml == tbOther.TextHtml)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Builds the same column list as GetAvailibleColumns from already parsed ids. It then
        /// keeps titles that contain the query, ignoring diacritics and case.
        /// </summary>
        public IEnumerable<ColumnModel> FindColumnsForNewForm(string searchQuery, IEnumerable<int> sectionIds, IEnumerable<int> excludedColumnIds, bool? isNameShown = null)
        {
            var ticketTypeIds = processesService.GetBySectionIds(sectionIds);

            List<ColumnModel> columns = new List<ColumnModel>();

            foreach (int ticketTypeId in ticketTypeIds)
            {
                columns.AddRange(sectionFormRepository.GetTicketTypesColumns(ticketTypeId));
            }

            columns = columns.DistinctBy(x => x.Id).OrderBy(x => x.Title).ToList();

            var ticketTypeCustomColumnIds = columns.Select(item => item.Id).ToList();

            var customColumns = customColumnsService.GetAllTicketCustomColumns(ticketTypeCustomColumnIds);

            var customColumnsList = mapper.Map<List<ColumnModel>>(customColumns);
            var customColumnsListSortedByName = customColumnsList.OrderBy(x => x.Title).ToList();

            columns.AddRange(customColumnsListSortedByName);
            columns = columns.Where(x => !excludedColumnIds.Contains(x.Id)).ToList();
            if (isNameShown != null)
            {
                columns = columns.Select(c => { c.IsNameShown = isNameShown.Value; return c; }).ToList();
            }

            // A null query is treated as an empty string. Take(100) caps the result after
            // filtering, so it returns the first matches in order: standard columns by title, then
            // custom ones.
            var result = columns.Where(x => x.Title.StripDiacritics().ContainsIgnoreCase((searchQuery ?? string.Empty).StripDiacritics())).Take(100).ToList();
            return result;
        }
    }
}
