/*
 * Registers every BaseService subclass in this assembly, including non-public ones, so callers
 * resolve it through any interface it implements.
 */
using Castle.Facilities.AspNet.SystemWeb;
using Castle.MicroKernel;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Mimerex.Rest.Api.Services.Common.Implementation;

namespace Mimerex.API.Setting
{
	public class ServiceInstaller : IWindsorInstaller
	{
		public void Install(IWindsorContainer container, IConfigurationStore store)
		{
			// One instance per web request, shared by its dependents.
			container.Register(
				Classes.FromThisAssembly()
				.IncludeNonPublicTypes()
				.BasedOn<BaseService>()
				.WithServiceAllInterfaces()
				.LifestylePerWebRequest()
			);
		}
	}
}
