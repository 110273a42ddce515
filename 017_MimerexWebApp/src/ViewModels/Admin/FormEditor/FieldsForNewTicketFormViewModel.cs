/*
 * Holds the settings for the form editor page: its mode, the chosen sections, process, state and
 * type ids, the URL and naming options for multi-edit, the form items and the variables offered.
 * SectionId, IsMultiEdit and IsStateMode are computed from the other values and are not stored.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Sections.FormEditor;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.ViewModels.Admin.FormEditor
{
    public class FieldsForNewTicketFormViewModel
    {
        public FormEditorMode Mode { get; set; }

        public List<int> SectionIds { get; set; } = new List<int>();

        public int ProcessId { get; set; }

        public int StateId { get; set; }

        /// <summary>
        /// This yields the first section, or 0 when the list is empty. For example, [5, 7] gives 5
        /// and [] gives 0.
        /// </summary>
        public int SectionId => SectionIds.FirstOrDefault();

        public int TypeId { get; set; }

        public bool Popup { get; set; }

        public int? SelectedColumnId { get; set; }

        /// <summary>
        /// CustomUrlEnabled starts as true.
        /// </summary>
        public bool CustomUrlEnabled { get; set; } = true;

        public string CustomUrl { get; set; }

        public string SectionName { get; set; }

        public string StatusName { get; set; }

        /// <summary>
        /// This is true only with two or more sections. For example, [5, 7] gives true and [5]
        /// gives false.
        /// </summary>
        public bool IsMultiEdit => SectionIds.Count > 1;

        public string RequestNameTemplate { get; set; }

        public bool MultiEditRequestNameEnabled { get; set; }

        public bool MultiEditObjectEnabled { get; set; }

        public bool MultiEditTicketDescriptionCustomNameEnabled { get; set; }

        public bool UseDescriptionFieldName { get; set; }

        public bool MultiEditObjectsFieldNameEnabled { get; set; }

        public string ObjectsFieldName { get; set; }

        public int? DefaultTicketTemplateId { get; set; }

        public bool IsStateMode => Mode == FormEditorMode.State;

        public List<IFormEditorItemViewModel> FormItems { get; set; } = new();

        public List<NestedDropdownListItem> Variables { get; set; } = new();

        public string CustomDescriptionFieldName { get; set; }

        public bool CustomFormMultiEdit { get; set; }
    }
}
