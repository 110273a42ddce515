/*
 * Carries the form editor's context: mode, process, state, type, sections, object classes and
 * display options.
 */
using System.Collections.Generic;
using System.Linq;
using Mimerex.WebApp.Models.Sections.FormEditor;

namespace Mimerex.WebApp.Models.Admin.FormEditor;

public class FormEditorContext
{
    public FormEditorMode Mode { get; set; }
    public int ProcessId { get; set; }
    public int StateId { get; set; }
    public int TypeId { get; set; }
    public List<int> SectionIds { get; set; } = [];
    /// <summary>
    /// Returns the first entry of SectionIds, or 0 when the list is empty.
    /// </summary>
    public int SectionId => SectionIds.FirstOrDefault();
    public List<int> ObjectClasses { get; set; } = [];
    public bool Popup { get; set; }
    public int? SelectedColumnId { get; set; }
    public int? DefaultTicketTemplateId { get; set; }
    public bool? ShowCommentForRequesterInEditor { get; set; }
    public bool? ShowCommentForApproverInEditor { get; set; }
}
