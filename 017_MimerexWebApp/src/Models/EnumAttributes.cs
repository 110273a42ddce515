namespace Mimerex.WebApp.Models;

/// <summary>
/// Names the value of another enum (of the core library's context) that an enum member stands
/// for, e.g. FillTicketList.OnlyRemoved for FillTicketListBy.Removed.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class ContextEnumAttribute : Attribute
{
    public object Value { get; }

    public ContextEnumAttribute(object value)
    {
        Value = value;
    }
}

/// <summary>
/// An HTML data attribute (name and value) that an enum member carries into the page, e.g.
/// data-type="1".
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public sealed class HtmlDataAttrAttribute : Attribute
{
    public string Name { get; }

    public string Value { get; }

    public HtmlDataAttrAttribute(string name, string value)
    {
        Name = name;
        Value = value;
    }
}
