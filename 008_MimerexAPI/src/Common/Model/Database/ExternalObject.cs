using Dapper.Contrib.Extensions;
using System.CodeDom.Compiler;

namespace Mimerex.API.Common.Model.Database;

[Table("dbo.ExternalObject")]
[GeneratedCode("ModelGenerator", "")]
public partial class ExternalObject
{
    public virtual string ExternalId { get; set; }

    public virtual int? ExternalObjectTypeId { get; set; }

    [Dapper.Contrib.Extensions.Key]
    public virtual int Id { get; set; }

    public virtual string Name { get; set; }
}

public partial class ExternalObject
{
    public enum Type
    {
        User = 1,
    }
}
