/*
 * Layout properties shared by form editor items; the column may be null.
 */
namespace Mimerex.WebApp.Models.Sections.FormEditor;

public interface ItemModel
{
    int Order { get; set; }
    int? Column { get; set; }
    int ColSpan { get; set; }
    string Title { get; set; }
    int Id { get; set; }
}
