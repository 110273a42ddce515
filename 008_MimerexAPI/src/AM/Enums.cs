using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM
{
    /// <summary>
    /// Names the REST API (019) asks PersonRights.HaveGlobalRole with, each on the role behaviour
    /// it stands for.
    /// </summary>
    public static class Enums
    {
        public static class GlobalRole
        {
            public const RoleBehavior.BehaviorId AssetManagementAdministrator = RoleBehavior.BehaviorId.AssetAdministrators;
            public const RoleBehavior.BehaviorId Configurator = RoleBehavior.BehaviorId.AssetManagers;
            public const RoleBehavior.BehaviorId SelfService = RoleBehavior.BehaviorId.RegisteredUsers;
            public const RoleBehavior.BehaviorId SelfServiceApprover = RoleBehavior.BehaviorId.TicketRequesterAuthority;
        }
    }
}
