/*
 * Declares async persistence for a section's new-ticket form: its shown columns, form sections,
 * text blocks and object classes, plus a few column and class lookups. Every member returns a Task
 * and requires a CancellationToken with no default. The delete members differ in shape:
 * DeleteFormFieldsAsync takes only a section id, while the section and text block deletes also
 * take id collections.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.Admin.FormEditor;
using Mimerex.WebApp.Models.Sections.FormEditor;
using ColumnModel = Mimerex.WebApp.Models.Sections.FormEditor.ColumnModel;

namespace Mimerex.WebApp.Repository.SD.FormEditor.Interfaces;

public interface INewTicketFormEditorRepository
{
	Task<IEnumerable<ColumnModel>> GetShownColumnsAsync(int sectionId, int typeId, CancellationToken cancellationToken);
	Task<IEnumerable<ColumnModel>> GetRequiredColumnsNotInEditorAsync(int sectionId, int typeId, CancellationToken cancellationToken);
	/// <summary>
	/// Takes the same order, column and required values as InsertFormColumnAsync in
	/// ITicketStatusFormEditorRepository, but keyed by section id rather than state id.
	/// </summary>
	Task InsertColumnAsync(int sectionId, int columnId, int order, int column, bool required, CancellationToken cancellationToken);
	Task DeleteFormFieldsAsync(int sectionId, CancellationToken cancellationToken);
	
	Task<IEnumerable<NewTicketFormSectionModel>> GetFormSectionsAsync(int sectionId, int localeId, CancellationToken cancellationToken);
	Task InsertSectionAsync(NewTicketFormSection section, CancellationToken cancellationToken);
	Task UpdateSectionAsync(NewTicketFormSection section, CancellationToken cancellationToken);
	/// <summary>
	/// sectionsToPersevere is an id collection passed with the section id. DeleteTextBlocksAsync
	/// takes two such collections, one for text blocks and one for documents.
	/// </summary>
	Task DeleteFormSectionsAsync(int sectionId, IEnumerable<int> sectionsToPersevere, CancellationToken cancellationToken);

	/// <summary>
	/// Both localized getters, for form sections and text blocks, take a localeId, while
	/// GetTextBlockByIdAsync does not.
	/// </summary>
	Task<IEnumerable<TextBlockModel>> GetTextBlocksBySectionIdAsync(int sectionId, int localeId, CancellationToken cancellationToken);
	Task<TextBlockModel> GetTextBlockByIdAsync(int textBlockId, CancellationToken cancellationToken);
	Task<int> InsertTextBlockAsync(TextBlockModel data, CancellationToken cancellationToken);
	Task UpdateTextBlockAsync(TextBlockModel data, CancellationToken cancellationToken);
	Task DeleteTextBlocksAsync(int sectionId, IEnumerable<int> textBlocksToPersevere, IEnumerable<int> documentsToPersevere, CancellationToken cancellationToken);
	
	/// <summary>
	/// Takes the same section id and object class id collection as DeleteNodeClassesNotInListAsync,
	/// so callers can pass one list to both.
	/// </summary>
	Task InsertNodeClassesNotInListAsync(int sectionId, IEnumerable<int> objectClasses, CancellationToken cancellationToken);
	Task DeleteNodeClassesNotInListAsync(int sectionId, IEnumerable<int> objectClasses, CancellationToken cancellationToken);
	
	/// <summary>
	/// SuggestDictModel is nested in the Models.Database.tblDict type and is qualified in full
	/// here.
	/// </summary>
	Task<IEnumerable<Models.Database.tblDict.SuggestDictModel>> GetObjectClassesAsync(int sectionId, CancellationToken cancellationToken);

	/// <summary>
	/// Takes a collection of section ids rather than one, as does GetTicketNameTemplateAsync. That
	/// method returns a single string for the whole collection.
	/// </summary>
	Task<bool> HaveNodeClassesDifferencesAsync(IEnumerable<int> sectionIds, CancellationToken cancellationToken);
	
	Task<string> GetTicketNameTemplateAsync(IEnumerable<int> sectionIds, CancellationToken cancellationToken);

	Task<IEnumerable<Models.Sections.FormEditor.ColumnModel>> GetDefaultFormColumnsAsync(CancellationToken cancellationToken);
	
	Task<Models.Sections.FormEditor.ColumnModel> GetNameColumnAsync(CancellationToken cancellationToken);

	/// <summary>
	/// Returns int?, so a field name may resolve to no class id. CopyClassLocalizationsAsync takes
	/// a plain int, so the value has to be checked for null before it is passed on.
	/// </summary>
	Task<int?> GetClassIdAsync(string objectFieldName, CancellationToken cancellationToken);

	Task CopyClassLocalizationsAsync(int classId, int sectionId, CancellationToken cancellationToken);
}
