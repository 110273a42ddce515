/*
 * Registers every BaseRepository subclass in this assembly, including non-public ones, with
 * Windsor, exposed through all its interfaces.
 */
using Castle.Facilities.AspNet.SystemWeb;
using Castle.MicroKernel;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Mimerex.Rest.Api.Repositories.Common.Implementation;

namespace Mimerex.API.Setting
{
	public class RepositoryInstaller : IWindsorInstaller
	{
		/// <summary>
		/// Dependents within one web request receive the same repository instance.
		/// </summary>
		public void Install(IWindsorContainer container, IConfigurationStore store)
		{
			// Repositories
			container.Register(Classes.FromThisAssembly()
				.IncludeNonPublicTypes()
				.BasedOn<BaseRepository>()
				.WithServiceAllInterfaces()
				.LifestylePerWebRequest());
		}
	}
}
