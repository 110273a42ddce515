/*
 * Declares async form-editor queries over columns, processes and custom fields. Ids arrive in two
 * shapes: GetProcessIdWithNoColumnAsync and AddColumnToProcessAsync take a List<int>, while
 * CanBeColumnEditedAsync takes its section ids as one string. SuggestTicketTypeColumnsAsync also
 * takes its columns as a string.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.WebApp.Models.CustomItems;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Sections.FormEditor;

namespace Mimerex.WebApp.Repository.SD.FormEditor.Interfaces;

public interface IFormEditorRepository
{
	Task<IEnumerable<ColumnModel>> SuggestTicketTypeColumnsAsync(int typeId, string columns, CancellationToken cancellationToken);
	Task<IEnumerable<int>> GetProcessIdWithNoColumnAsync(int columnId, List<int> sectionIds, CancellationToken cancellationToken);
	Task AddColumnToProcessAsync(int fieldId, List<int> processes, CancellationToken cancellationToken);
	Task<bool> CanBeColumnEditedAsync(int columnId, string sectionsIds, CancellationToken cancellationToken);
	Task<CustomItemEditModel> GetFieldByIdAsync(int id, CancellationToken cancellationToken);
	Task<IEnumerable<NewFieldColumnValues>> GetColumnValuesByFieldIdAsync(int fieldId, CancellationToken cancellationToken);
}
