/*
 * Declares the service behind the new-ticket form editor: it gathers available, shown and default
 * columns, form items and sections, and saves an edited form model.
 */
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Sections.FormEditor;
using System.Collections.Generic;

namespace Mimerex.WebApp.Service.SD
{
    public interface INewTicketSectionFormService
    {
        /// <summary>
        /// Section ids and excluded column ids arrive here as strings, while the search method
        /// below takes them as integer sequences.
        /// </summary>
        SectionFormEditorModel GetAvailibleColumns(string sectionIds, string excludeColumnIds, bool? isNameShown = null);
        IEnumerable<ColumnModel> FindColumnsForNewForm(string searchQuery, IEnumerable<int> sectionIds, IEnumerable<int> excludeColumnIds, bool? isNameShown = null);
        IEnumerable<ColumnModel> GetDefaultFormColumns();
        SectionFormEditorModel GetFormEditorData(string sectionIds);
        IEnumerable<ColumnModel> GetShownColumns(int sectionId);
        IEnumerable<ItemModel> GetFormItems(int sectionId, int localeId);
        IEnumerable<NewTicketFormSection> GetFormSections(int sectionId, int localeId);
        void UpdateNewTicketForm(SectionFormEditorModel sectionFormEditor);
    }
}
