namespace Mimerex.API.AM.Model;

/// <summary>
/// A property's placeholder in an object type's name template: "[$NodeCust.ColumnName$]", the
/// form the database procedures replace by the object's value (rule conditions put a source
/// before it, as in "[$Object.NodeCust.ColumnName$]").
/// </summary>
public static class ObjectTemplateNameVariable
{
    public const string Prefix = "[$NodeCust.";
    public const string Suffix = "$]";

    public static string FullString(string columnName, string source = "")
        => "[$" + source + "NodeCust." + columnName + Suffix;
}
