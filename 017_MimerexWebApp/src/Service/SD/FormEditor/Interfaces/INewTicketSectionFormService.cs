using Mimerex.WebApp.Models.Admin.FormEditor;
using Mimerex.WebApp.Models.Sections.FormEditor;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.SD.FormEditor.Interfaces;

/// <summary>
/// Contract for the new ticket form of a service: its columns, items, sections, text blocks, and
/// the editor data that shapes them. Methods taking localeId return content for that language.
/// </summary>
public interface INewTicketSectionFormService {
    /// <summary>
    /// Loads default new ticket form columns.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Collection of new ticket form columns</returns>
    Task<IEnumerable<ColumnModel>> GetDefaultFormColumnsAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Loads shown columns for new ticket form by section's id
    /// </summary>
    /// <param name="sectionId">Unique identifier of service</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Collection of section's new ticket form columns</returns>
    Task<IEnumerable<ColumnModel>> GetShownColumnsAsync(int sectionId, CancellationToken cancellationToken);

    /// <summary>
    /// Loads new ticket form items by section's id
    /// </summary>
    /// <param name="sectionId">Unique identifier of service</param>
    /// <param name="localeId">Locale id</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>List of section's new ticket form items</returns>
    Task<IEnumerable<ItemModel>> GetFormItemsAsync(int sectionId,int localeId, CancellationToken cancellationToken);

    /// <summary>
    /// Loads new ticket form sections by section's id
    /// </summary>
    /// <param name="sectionId">Unique identifier of service</param>
    /// <param name="localeId">Current language</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>List of section's new ticket form sections</returns>
    Task<IEnumerable<NewTicketFormSectionModel>> GetFormSectionsAsync(int sectionId, int localeId, CancellationToken cancellationToken);

    /// <summary>
    /// Loads detail of the text block by its Id
    /// </summary>
    /// <param name="textBlockId">Unique identifier of text block</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>TextBlockModel</returns>
    Task<TextBlockModel> GetTextBlockByIdAsync(int textBlockId, CancellationToken cancellationToken);

    /// <summary>
    /// Determines whether section references a ticket name template
    /// </summary>
    /// <param name="sectionId">Unique identifier of section</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>bool</returns>
    Task<bool> IsTicketNameTemplateAsync(int sectionId, CancellationToken cancellationToken);

    /// <summary>
    /// Gets all data for form editor
    /// </summary>
    /// <param name="sectionIds">Section ids</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>SectionFormEditorModel</returns>
    Task<SectionFormEditorModel> GetFormEditorDataAsync(string sectionIds, CancellationToken cancellationToken);

    /// <summary>
    /// Updates all data for form editor
    /// </summary>
    /// <param name="model">SectionFormEditorModel</param>
    /// <param name="cancellationToken">Cancellation token</param>
    Task UpdateFormAsync(SectionFormEditorModel model, CancellationToken cancellationToken);

    /// <summary>
    /// Loads text blocks
    /// </summary>
    /// <param name="sectionId">Identifier of section</param>
    /// <param name="localeId">Current language</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Collection of form items</returns>
    Task<IEnumerable<TextBlockModel>> GetTextBlocksBySectionIdAsync(int sectionId, int localeId, CancellationToken cancellationToken);
}
