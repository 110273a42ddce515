using Dapper.Contrib.Extensions;
using System.CodeDom.Compiler;

namespace Mimerex.API.Common.Model.Database;

[Table("dbo.GraphSubscriptionStatus")]
[GeneratedCode("ModelGenerator", "")]
public partial class GraphSubscriptionStatus
{
    [ExplicitKey]
    public virtual int Id { get; set; }

    public virtual string Name { get; set; }
}

public partial class GraphSubscriptionStatus
{
    public enum GraphSubscriptionStatusId
    {
        Active = 1,
        NewlyActivated = 2,
        ServiceConfigurationChanged = 3,
        ReauthorizationRequired = 4,
        SubscriptionRemoved = 5,
        Missed = 6,
        Expired = 7
    }
}
