/*
 * A section item in the form editor, with order, optional column, title, expand flag and a ColSpan
 * that starts at 2. AnotherSectionOccurrences may list mapping records for the same form section
 * in other sections, or be null.
 */
using System.Collections.Generic;

namespace Mimerex.WebApp.Models.Sections.FormEditor;

public class SectionModel : ItemModel
{
    public int Order { get; set; }

    public int? Column { get; set; }

    public string? Title { get; set; }

    public int Id { get; set; }

    public bool Expand { get; set; }

    public int SectionId { get; set; }

    public int ColSpan { get; set; } = 2;

    public List<SectionFormSectionMapping>? AnotherSectionOccurrences { get; set; }

    /// <summary>
    /// Returns Title, which may be null.
    /// </summary>
    public override string ToString() => Title;
}
