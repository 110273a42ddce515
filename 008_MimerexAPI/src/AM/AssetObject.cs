using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM;
/// <summary>
/// The user-object properties that SCIM carries in its own attributes (work address and the
/// fax, home and pager numbers), keyed by kind code; the SCIM user's custom property extension
/// leaves them out.
/// </summary>
public static class AssetObject
{
    public static readonly IReadOnlyDictionary<tblKind.KindCode, string> KindCodeScimNameMap = new Dictionary<tblKind.KindCode, string>
    {
        { tblKind.KindCode.TFLD_ICARACT, "addresses[type eq \"work\"].country" },
        { tblKind.KindCode.TFLD_IPHONE, "addresses[type eq \"work\"].streetAddress" },
        { tblKind.KindCode.TFLD_IMOBIL, "addresses[type eq \"work\"].postalCode" },
        { tblKind.KindCode.TFLD_IFAX, "phoneNumbers[type eq \"fax\"].value" },
        { tblKind.KindCode.TFLD_IHOME_PHONE, "phoneNumbers[type eq \"home\"].value" },
        { tblKind.KindCode.TFLD_IPAGER, "phoneNumbers[type eq \"pager\"].value" },
    };
}
