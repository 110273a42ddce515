/*
 * Supports the form editor: loading and saving form data within a FormEditorContext, column search
 * and adding columns to processes, section and status JavaScript, filled form tables, and new
 * field column values. Every member except BuildFilledFormTable is asynchronous and cancellable.
 */
using Mimerex.WebApp.Models.Admin.FormEditor;
using Mimerex.WebApp.Models.Sections.FormEditor;

namespace Mimerex.WebApp.Service.SD.FormEditor.Interfaces
{
    public interface IFormEditorService
    {
        Task<SectionFormEditorModel> GetFormEditorDataAsync(FormEditorContext context, CancellationToken cancellationToken);
        Task<IEnumerable<ColumnModel>> FindColumnsAsync(string searchQuery, FormEditorContext context, IEnumerable<int> excludeColumnIds, CancellationToken cancellationToken);
        Task UpdateFormAsync(SectionFormEditorModel model, CancellationToken cancellationToken);
        Task<Models.SectionJavascriptModel> GetJavascriptAsync(int? sectionId, int? statusId, CancellationToken cancellationToken);
        Task<int> SaveJavascriptAsync(int id, string code, int? sectionId, int? statusId, CancellationToken cancellationToken);
        Task AddColumnToProcessAsync(int columnId, int? processId, List<int> sectionIds, CancellationToken cancellationToken);
        /// <summary>
        /// localeId and standardValues default to null, so a call may pass only a section id and
        /// the sections.
        /// </summary>
        string BuildFilledFormTable(
            int sectionId,
            IEnumerable<NewTicketFormSectionModel> sections,
            int? localeId = null,
            StandardColumnValues standardValues = null);
        /// <summary>
        /// sectionsIds is a string here, while AddColumnToProcessAsync takes section ids as a
        /// List&lt;int&gt;.
        /// </summary>
        Task<bool> CanBeColumnEditedAsync(int columnId, string sectionsIds, CancellationToken cancellationToken);
        Task<NewFieldEditModel> GetNewFieldByIdAsync(int id, CancellationToken cancellationToken);
        Task CreateOrUpdateColumnValuesAsync(NewFieldEditModel model, List<NewFieldColumnValues> existingColumns, CancellationToken cancellationToken);
        Task<IEnumerable<NewFieldColumnValues>> GetColumnValuesByFieldIdAsync(int fieldId, CancellationToken cancellationToken);
    }
}
