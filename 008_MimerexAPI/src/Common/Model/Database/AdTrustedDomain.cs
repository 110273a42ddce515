using Dapper.Contrib.Extensions;
using System.CodeDom.Compiler;

namespace Mimerex.API.Common.Model.Database;

[Table("dbo.AdTrustedDomain")]
[GeneratedCode("ModelGenerator", "")]
public partial class AdTrustedDomain
{
    public virtual string DomainName { get; set; }

    public virtual string Hostname { get; set; }

    [Dapper.Contrib.Extensions.Key]
    public virtual int id { get; set; }

    public virtual int Order { get; set; }

    public virtual bool Skip { get; set; }
}
