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
        User = 4,
    }
}
