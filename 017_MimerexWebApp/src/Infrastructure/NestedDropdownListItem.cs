/*
 * Dropdown tree node: a value/text pair with an optional list of child items of the same type;
 * NestedList stays null unless assigned.
 */
namespace Mimerex.WebApp.Infrastructure;

public class NestedDropdownListItem
{
    public NestedDropdownListItem()
    {
    }

    public NestedDropdownListItem(string value, string text)
    {
        this.Value = value;
        this.Text = text;
    }

    public string Text { set; get; }

    public string Value { set; get; }

    public List<NestedDropdownListItem> NestedList { set; get; }
}
