/*
 * Adds the SCIM authentication middleware to an OWIN pipeline with fresh default options.
 */
using Mimerex.Rest.Api.Infrastructure.Auth.Scim;

namespace Owin
{
	public static class ScimAuthenticationExtension
	{
		public static void UseScimAuthentication(this IAppBuilder appBuilder)
		{
			appBuilder.Use<ScimAuthenticationMiddleware>(new ScimAuthenticationOptions());
		}
	}
}
