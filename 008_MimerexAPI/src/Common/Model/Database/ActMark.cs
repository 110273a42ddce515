using Dapper.Contrib.Extensions;
using System.CodeDom.Compiler;

namespace Mimerex.API.Common.Model.Database;

[Table("dbo.ActMark")]
[GeneratedCode("ModelGenerator", "")]
public partial class ActMark
{
    [Dapper.Contrib.Extensions.Key]
    public virtual byte id { get; set; }

    public virtual string Name { get; set; }
}

public partial class ActMark
{
    public enum ActMarkId
    {
        RequestSpecification = 1,
        // The SQL reads ids 1 and 2 as "marked important or solution".
        Important = RequestSpecification,
        RequestSolution = 2,
        // Ids the code does not show: the next free ones.
        Internal = 3,
        In = 4
    }
}
