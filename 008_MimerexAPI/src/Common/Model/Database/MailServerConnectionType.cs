using Dapper.Contrib.Extensions;
using System.CodeDom.Compiler;

namespace Mimerex.API.Common.Model.Database;

[Table("dbo.MailServerConnectionType")]
[GeneratedCode("ModelGenerator", "")]
public partial class MailServerConnectionType
{
    [ExplicitKey]
    public virtual int Id { get; set; }

    public virtual string Name { get; set; }
}

public partial class MailServerConnectionType
{
    public enum MailServerConnectionTypeId
    {
        None = 1,
        MicrosoftGraphApi = 2,
        ExchangeServerBasic = 3,
        Imap = 4,
        ExchangeOnlineOauth = 5,
    }
}
