using Microsoft.SCIM;
using Mimerex.Scim.Providers;

namespace Mimerex.RestApi.Controllers.SCIM
{
    /// <summary>SCIM groups (scim/Groups): the tenant's roles, through 013's GroupProvider.</summary>
    public class GroupsController : BaseScimController<Core2Group>
    {
        protected override ProviderBase CreateProvider(int tenantId) => new GroupProvider(tenantId);

        protected override string SchemaIdentifier => SchemaIdentifiers.Core2Group;
    }
}
