/*
 * Adds the Connectors authentication middleware to an OWIN pipeline, passing it a fresh default
 * options object.
 */
using Mimerex.Rest.Api.Infrastructure.Auth.Connectors;

namespace Owin
{
	public static class ConnectorsAuthenticationExtension
	{
		public static void UseConnectorsAuthentication(this IAppBuilder appBuilder)
		{
			appBuilder.Use<ConnectorsAuthenticationMiddleware>(new ConnectorsAuthenticationOptions());
		}
	}
}
