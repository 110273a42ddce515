/*
 * Links a form section id to a section id; the constructor takes them in that order.
 */
namespace Mimerex.WebApp.Models.Sections.FormEditor;

public class SectionFormSectionMapping
{
    public SectionFormSectionMapping() { }

    public SectionFormSectionMapping(int id, int sectionId)
    {
        FormSectionId = id;
        SectionId = sectionId;
    }

    public int FormSectionId { get; set; }
    public int SectionId { get; set; }

}
