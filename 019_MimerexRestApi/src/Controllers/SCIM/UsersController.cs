using Microsoft.SCIM;
using Mimerex.Scim.Providers;

namespace Mimerex.RestApi.Controllers.SCIM
{
    /// <summary>SCIM users (scim/Users): the tenant's persons, through 013's UserProvider.</summary>
    public class UsersController : BaseScimController<Core2EnterpriseUser>
    {
        protected override ProviderBase CreateProvider(int tenantId) => new UserProvider(tenantId);

        protected override string SchemaIdentifier => SchemaIdentifiers.Core2EnterpriseUser;
    }
}
