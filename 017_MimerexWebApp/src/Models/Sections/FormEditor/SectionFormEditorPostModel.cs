/*
 * Pairs a section id with a popup flag.
 */
namespace Mimerex.WebApp.Models.Sections.FormEditor;

public class SectionFormEditorPostModel
{
    public bool Popup { get; set; }
    public int SectionId { get; set; }
}
