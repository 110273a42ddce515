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
        Expired = 7,
        // The states the subscription observer and the lifecycle notifications use; their ids
        // follow the ones above.
        New = 8,
        Created = 9,
        Ok = 10,
        Error = 11,
        InternalError = 12,
        NoChangeNotifications = 13,
        SubscriptionMissed = 14,
        MissedNotification = 15,
        Invalidated = 16,
        MarkedForExpiration = 17,
        MarkedForDeletion = 18,
        Deleted = 19,
        SuccessfulUnsubscribe = 20,
        RequestedUnsubscribingNoNotifications = 21
    }
}
