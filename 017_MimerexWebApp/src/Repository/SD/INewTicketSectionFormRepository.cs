/*
 * Declares the persistence contract behind a section's new-ticket form editor, covering field
 * columns, linked node classes, form sections and the ticket name template. Column queries take a
 * section id, a ticket type id or both, and several methods take lists of ids.
 */
using System.Collections.Generic;
using Mimerex.WebApp.Models.Database;
using static Mimerex.WebApp.Models.Database.tblDict;
using Mimerex.WebApp.Models.Sections.FormEditor;

namespace Mimerex.WebApp.Repository.SD
{
    public interface INewTicketSectionFormRepository
    {
        void DeleteFormFields(int sectionId);
        void DeleteNodeClassesNotInList(int sectionId, IEnumerable<int> objectClasses);
        /// <summary>
        /// Each column insert carries its position as an order and a column number, plus whether
        /// the field is required.
        /// </summary>
        void InsertColumn(int sectionId, int columnId, int order, int column, bool required);
        void InsertNodeClassesNotInList(int sectionId, IEnumerable<int> objectClasses);
        IEnumerable<ColumnModel> GetTicketTypesColumns(int typeId);
        IEnumerable<ColumnModel> GetShownColumns(int sectionId, int typeId);
        IEnumerable<ColumnModel> GetRequiredColumnsNotInEditor(int sectionId, int typeId);
        IEnumerable<SuggestDictModel> GetObjectClasses(int sectionId);
        IEnumerable<ColumnModel> GetDefaultFormColumns();
        ColumnModel GetNameColumn();
        /// <summary>
        /// Takes several section ids and gives one bool for the whole set.
        /// </summary>
        bool HaveNodeClassesDiferrences(IEnumerable<int> sectionsId);
        string GetTicketNameTemplate(IEnumerable<int> sectionsId);
        void InsertSection(NewTicketFormSection section);
        void UpdateSection(NewTicketFormSection section);
        IEnumerable<NewTicketFormSection> GetFormSections(int sectionId, int localeId);
        void DeleteFormSections(int sectionId, IEnumerable<int> sectionsToPersevere);
    }
}
