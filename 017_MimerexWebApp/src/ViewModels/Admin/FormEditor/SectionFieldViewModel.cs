/*
 * A form editor item that places a section, with an Expand flag and a list of
 * SectionFormSectionMapping entries.
 */
using Mimerex.WebApp.Models.Sections.FormEditor;
using System.Collections.Generic;

namespace Mimerex.WebApp.ViewModels.Admin.FormEditor
{
    public class SectionFieldViewModel : IFormEditorItemViewModel
    {
        public int Order { get; set; }

        public int? Column { get; set; }

        /// <summary>
        /// ColSpan starts at 2. AnotherSectionOccurrences has no initializer and is null until it
        /// is set.
        /// </summary>
        public int ColSpan { get; set; } = 2;

        public string Title { get; set; }

        public int Id { get; set; }

        public bool Expand { get; set; }

        public List<SectionFormSectionMapping> AnotherSectionOccurrences { get; set; }
    }
}
