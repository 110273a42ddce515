using Dapper.Contrib.Extensions;
using Microsoft.Graph.Models;
using System.CodeDom.Compiler;

namespace Mimerex.API.Common.Model.Database;

[Table("dbo.AutomaticRepliesStatus")]
[GeneratedCode("ModelGenerator", "")]
public partial class AutomaticRepliesStatus
{
    [ExplicitKey]
    public virtual int Id { get; set; }

    public virtual string Name { get; set; }

    public static Status GetDbStatus(Microsoft.Graph.Models.AutomaticRepliesStatus? status)
        => status switch
        {
            Microsoft.Graph.Models.AutomaticRepliesStatus.Disabled => Status.Disabled,
            Microsoft.Graph.Models.AutomaticRepliesStatus.AlwaysEnabled => Status.AlwaysEnabled,
            Microsoft.Graph.Models.AutomaticRepliesStatus.Scheduled => Status.Scheduled,
            _ => Status.Disabled,
        };
}

public partial class AutomaticRepliesStatus
{
    public enum Status
    {
        Disabled = 1,
        AlwaysEnabled = 2,
        Scheduled = 3,
    }
}
