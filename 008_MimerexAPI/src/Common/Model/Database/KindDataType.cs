using Dapper.Contrib.Extensions;
using System.CodeDom.Compiler;

namespace Mimerex.API.Common.Model.Database;

[Table("dbo.KindDataType")]
[GeneratedCode("ModelGenerator", "")]
public partial class KindDataType
{
    public virtual string DataTypeName { get; set; }

    [Dapper.Contrib.Extensions.Key]
    public virtual int KindDataTypeId { get; set; }
}

public partial class KindDataType
{
    public enum KindDataTypeIdEnum
    {
        Text = 1,
        // Text is the string data type.
        String = Text,
        Date = 2,
        Float = 3,
        // Number is the float data type.
        Number = Float,
        User = 4,
        // Guessed ids: a hidden (system) property, which can't be edited, and the type offered by
        // no data-type list (a relation to objects of several classes).
        Hidden = 5,
        MultipleObjectClass = 6,
        // The property detail's names: Real is the float data type; an enumeration and a UI element
        // have no row: guessed ids that collide with none.
        Real = Float,
        Enumeration = 7,
        UIElement = 8,
    }
}
