/*
 * Declares async persistence for the form shown at a ticket state: its columns, form sections and
 * text blocks. Each has get, insert, update and delete members keyed by state id. Sections and
 * text blocks also have localized getters that take a locale id. The aliases bind ColumnModel,
 * SectionModel and TextBlockModel to the Sections.FormEditor types.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.WebApp.Models.CustomItems;
using Mimerex.WebApp.Models.Database;
using ColumnModel = Mimerex.WebApp.Models.Sections.FormEditor.ColumnModel;
using SectionModel = Mimerex.WebApp.Models.Sections.FormEditor.SectionModel;
using TextBlockModel = Mimerex.WebApp.Models.Sections.FormEditor.TextBlockModel;

namespace Mimerex.WebApp.Repository.SD.FormEditor.Interfaces;

public interface ITicketStatusFormEditorRepository
{
	/// <summary>
	/// This is the only member that takes a processId alongside the stateId.
	/// </summary>
	Task<IEnumerable<ColumnModel>> GetFormColumnsAsync(int processId, int stateId, CancellationToken cancellationToken);
	
	/// <summary>
	/// Insert and update take the same state id, column id, order, column and required values.
	/// Delete needs only the state id and column id.
	/// </summary>
	Task InsertFormColumnAsync(int stateId, int columnId, int order, int column, bool required, CancellationToken cancellationToken);
	Task UpdateFormColumnAsync(int stateId, int columnId, int order, int column, bool required, CancellationToken cancellationToken);
	Task DeleteFormColumnAsync(int stateId, int columnId, CancellationToken cancellationToken);
	/// <summary>
	/// Returns tColumn records rather than the ColumnModel used by the other column members.
	/// </summary>
	Task<IEnumerable<tColumn>> RequiredColumnsByStateIdAsync(int stateId, CancellationToken cancellationToken);

	Task<IEnumerable<SectionModel>> GetFormSectionsAsync(int stateId, CancellationToken cancellationToken);
	Task<IEnumerable<SectionModel>> GetFormSectionsLocalizedAsync(int stateId, int localeId, CancellationToken cancellationToken);
	/// <summary>
	/// Section and text block inserts return an int, while column insert returns no value.
	/// </summary>
	Task<int> InsertFormSectionAsync(int stateId, SectionModel section, CancellationToken cancellationToken);
	Task UpdateFormSectionAsync(int stateId, SectionModel section, CancellationToken cancellationToken);
	Task DeleteFormSectionAsync(int stateId, int sectionId, CancellationToken cancellationToken);

	Task<IEnumerable<TextBlockModel>> GetTextBlockByStatusIdAsync(int stateId, CancellationToken cancellationToken);
	Task<IEnumerable<TextBlockModel>> GetTextBlockByStatusIdLocalizedAsync(int stateId, int localeId, CancellationToken cancellationToken);
	/// <summary>
	/// This is the only text block member keyed by its own id rather than a state id.
	/// </summary>
	Task<TextBlockModel> GetTextBlockByIdAsync(int id, CancellationToken cancellationToken);
	Task<int> InsertFormTextBlockAsync(int stateId, TextBlockModel textBlock, CancellationToken cancellationToken);
	Task UpdateFormTextBlockAsync(int stateId, TextBlockModel textBlock, CancellationToken cancellationToken);
	Task DeleteFormTextBlockAsync(int stateId, int textBlockId, CancellationToken cancellationToken);
}
