
/*
 * Lists rights subject types; each member's data-type attribute value repeats its number, and its
 * ContextEnum ties it to a SecurityObjectType, with User going to Person.
 */
namespace Mimerex.WebApp.Models.Admin.Rights
{
    public enum TypeEnum
    {
        [HtmlDataAttr("data-type", "1")]
        [ContextEnum(SecurityObjectType.Section)]
        Section = 1,
        [HtmlDataAttr("data-type", "2")]
        [ContextEnum(SecurityObjectType.Person)]
        User = 2,
        [HtmlDataAttr("data-type", "3")]
        [ContextEnum(SecurityObjectType.Role)]
        Role = 3
    }
}
