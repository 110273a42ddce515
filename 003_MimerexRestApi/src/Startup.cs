using System;
using System.Web;
using System.Web.Http;
using System.Web.Routing;
using System.Net.Http.Formatting;
using Mimerex.Global.Connection;
using Owin;
using Microsoft.Owin.Extensions;
using Microsoft.Owin.Security.OAuth;
using NLog;
using Mimerex.Rest.Api.Infrastructure.Auth;
using Mimerex.Rest.Api.Infrastructure.Auth.Scim;
using Mimerex.Rest.Api.Infrastructure.Auth.Connectors;
using Microsoft.AspNet.OData.Builder;
using Microsoft.AspNet.OData.Extensions;
using Newtonsoft.Json;
using Microsoft.AspNet.OData.Formatter;
using Microsoft.AspNet.OData.Routing;
using Microsoft.AspNet.OData.Routing.Conventions;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;
using System.Web.Http.Dependencies;
using Castle.Facilities.AspNet.SystemWeb;
using Castle.Windsor;
using System.Web.Http.Tracing;
using Mimerex.Rest.Api.Infrastructure;
using Castle.Windsor.Installer;
using Microsoft.Owin.Security.Jwt;
using Microsoft.Owin;
using System.Web.Http.Filters;
using System.Web.Http.Controllers;

namespace Mimerex.Rest.Api
{
	public class Startup
	{
		/// <summary>
		/// Order matters here. A request taken by a MapWhen branch runs only that branch's
		/// middleware and never reaches anything added later on the main pipeline.
		/// </summary>
		private void ConfigureAuth(IAppBuilder app)
		{
			// Paths match by whole segment and ignore case, so "/SCIM/Users" enters the SCIM
			// branch but "/scimx" does not. If bearer setup throws one of the caught types,
			// startup carries on without it and basic and Windows sign-in are still added. Other
			// exceptions stop startup.
			try
			{
				// Scim
				app.MapWhen(
					context => context.Request.Path.StartsWithSegments(new Microsoft.Owin.PathString("/scim")),
					appBuilder => appBuilder.UseScimAuthentication());

				// Coggnectors
				app.MapWhen(
					context => context.Request.Path.StartsWithSegments(new Microsoft.Owin.PathString("/Connectors")),
					appBuilder => appBuilder.UseConnectorsAuthentication());

				// Bearer
				// For Client<->Server tokens (sent by clients via "Authorization" header after successful SignOn)
				// Must be applied after app.MapWhen, beause if it is not fullfiled, next command is executed
				app.UseOAuthBearerAuthentication(AadAuthProvider.DefaultAuthOptions);
			}
			catch (InvalidOperationException)
			{
				// Cannot use OAuthBearerAuthentication because we cannot use hard-coded, appropriate AAD configuration
				// (need real Azure AD instance with well-known documents and stuff like this)
			}
			catch (UnknownTenantException)
			{
				// Cannot use OAuthBearerAuthentication because we cannot find appropriate AAD configuration that matches the tenant identifier
			}
			catch (AggregateException aggregateException)
			{
				// Only an unreachable key provider is logged; the other two caught failures pass
				// silently.
				Logger logger = LogManager.GetCurrentClassLogger();
				logger.Warn(
					aggregateException,
					"AAD authentication cannot be set up because key provider (login.microsoftonline.com) is not available.");
			}

			// Basic auth for SCIM
			// For API clients (sent via "Authorization" header)
			app.UseBasicAuthentication(BasicAuthProvider.AuthOptions);

			// Windows auth provider for integrated windows authentication
			app.Use(
				typeof(WindowsAuthProvider));
		}

		public void Configuration(IAppBuilder app)
		{
			ConfigureContext(app);
			ConfigureAuth(app);
		}

		private void ConfigureContext(IAppBuilder app)
		{
		}
	}
}
