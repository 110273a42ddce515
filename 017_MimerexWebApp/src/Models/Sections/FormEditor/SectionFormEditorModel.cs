/*
 * View model for the section form editor. It holds the section ids being edited, the form items,
 * the shown and available columns, naming templates and several multi-edit switches. SectionId and
 * IsMultiEdit are both computed from SectionIds, so editing several sections at once is recognized
 * by the list length alone.
 */
using System.Collections.Generic;
using System.Linq;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Newtonsoft.Json;

namespace Mimerex.WebApp.Models.Sections.FormEditor;

public class SectionFormEditorModel
{
    public FormEditorMode Mode { get; set; }

    public int ProcessId { get; set; }

    public int StateId { get; set; }

    public string StatusName { get; set; }

    public List<int> SectionIds { get; set; } = [];

    /// <summary>
    /// Examples: an empty list gives 0, and [5, 7] gives 5.
    /// </summary>
    public int SectionId => SectionIds.FirstOrDefault();

    public bool Popup { get; set; }

    public string CustomUrl { get; set; }

    /// <summary>
    /// Starts as true unless explicitly cleared.
    /// </summary>
    public bool CustomUrlEnabled { get; set; } = true;

    public string SectionName { get; set; }

    public List<ItemModel> FormItems { get; set; }

    public int? SelectedColumnId { get; set; }

    public List<ColumnModel> ShowedColumns { get; set; }

    public List<ColumnModel> AvaliableColumns { get; set; }

    public string CustomDescriptionFieldName { get; set; }

    public string RequestNameTemplate { get; set; }

    public List<int> ObjectClasses { get; set; }

    public bool UseDescriptionFieldName { get; set; }

    public bool CustomFormMultiEdit { get; set; }
    public List<Infrastructure.NestedDropdownListItem> Variables { get; set; } = [];
    public bool MultiEditRequestNameEnabled { get; set; }
    public bool MultiEditObjectEnabled { get; set; }
    public bool MultiEditObjectsFieldNameEnabled { get; set; }
    public string ObjectsFieldName { get; set; }
    public bool MultiEditTicketDescriptionCustomNameEnabled { get; set; }
    /// <summary>
    /// True only for two or more section ids.
    /// </summary>
    public bool IsMultiEdit => SectionIds.Count() > 1;
    public int TypeId { get; set; }
    public int? DefaultTicketTemplateId { get; set; }

    /// <summary>
    /// Creates the three lists that have no initializer, so a new model never starts with them
    /// null.
    /// </summary>
    public SectionFormEditorModel()
    {
        ShowedColumns = [];
        AvaliableColumns = [];
        FormItems = [];
    }
}
