/*
 * Names of the SCIM scheme and of the policy that requires its claim.
 */
namespace Mimerex.RestApi.Infrastructure.Auth
{
    public class ScimAuthDefaults
    {
        public const string AuthenticationScheme = "ScimAuth";
        public const string AuthenticationPolicy = "ScimAuthPolicy";
    }
}
