/*
 * Immutable pair of HTML title and HTML value, both fixed at construction.
 */
namespace Mimerex.WebApp.Models.Admin.FormEditor;

public class FilledFormRow
{
    public string HtmlTitle { get; }
    public string HtmlValue { get; }

    public FilledFormRow(string htmlTitle, string htmlValue)
    {
        HtmlTitle = htmlTitle;
        HtmlValue = htmlValue;
    }
}
