/*
 * Layout contract for a form editor item: its order, an optional column, a column span, a title
 * and an id.
 */
namespace Mimerex.WebApp.ViewModels.Admin.FormEditor;

public interface IFormEditorItemViewModel
{
    int Order { get; set; }
    int? Column { get; set; }
    int ColSpan { get; set; }
    string Title { get; set; }
    int Id { get; set; }
}
