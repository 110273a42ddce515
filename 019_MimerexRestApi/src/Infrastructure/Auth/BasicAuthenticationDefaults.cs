/*
 * Scheme-name constants that AuthPolicy uses to register and select the Basic and Windows
 * handlers.
 */
namespace Mimerex.RestApi.Infrastructure.Auth
{
    public class BasicAuthenticationDefaults
    {
        public const string AuthenticationScheme = "Basic";
    }
    public class WinAuthDefaults
    {
        public const string AuthenticationScheme = "WinAuth";
    }
}
