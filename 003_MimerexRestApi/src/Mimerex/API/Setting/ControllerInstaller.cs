/*
 * Registers controller types with Windsor by scanning assemblies for subclasses of four base
 * types; each is resolvable by its own concrete type and lives for one web request.
 */
using System.Web.Http;
using Castle.Facilities.AspNet.SystemWeb;
using Castle.MicroKernel;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Microsoft.AspNet.OData;
using Mimerex.Rest.Api.Controllers;
using Mimerex.Rest.Api.Controllers.SCIM;

namespace Mimerex.API.Setting
{
	public class ControllerInstaller : IWindsorInstaller
	{
		public void Install(IWindsorContainer container, IConfigurationStore store)
		{
			// WithServiceSelf registers each class under its concrete type rather than under any
			// interface.
			container.Register(Classes.FromThisAssembly().IncludeNonPublicTypes().BasedOn<BaseApiController>().WithServiceSelf().LifestylePerWebRequest());
			container.Register(Classes.FromThisAssembly().IncludeNonPublicTypes().BasedOn<ApiController>().WithServiceSelf().LifestylePerWebRequest());
			// Scans the OData library's assembly rather than this one, so the metadata controller
			// types defined there are registered as well.
			container.Register(Classes.FromAssembly(typeof(VersionedMetadataController).Assembly).IncludeNonPublicTypes().BasedOn<VersionedMetadataController>().WithServiceSelf().LifestylePerWebRequest());
			container.Register(Classes.FromThisAssembly().IncludeNonPublicTypes().BasedOn<BaseScimController>().WithServiceSelf().LifestylePerWebRequest());
		}
	}
}
