/*
 * Plain data holders: a property value for one object and kind, with inheritance and edit flags,
 * and tblKind extended with a localized name.
 */
using Mimerex.API.AM;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.WebApp.Models.AM.Property;

public class ObjectProperty
{
    public int ObjectId { get; set; }
    public int KindId { get; set; }
    public object Value { get; set; }
    public bool Inherited { get; set; }
    public bool Inheritable { get; set; }
    public bool CanModify { get; set; }
}

public class tblKindLoc : tblKind
{
    public string LocalizedName { get; set; }
}
