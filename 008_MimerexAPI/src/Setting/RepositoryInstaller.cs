/*
 * Scans this assembly, including non-public types, for RepositoryBase subclasses and registers
 * each one under all its interfaces as transient, so every resolve yields a new instance.
 */
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;

namespace Mimerex.API.Setting
{
	public class RepositoryInstaller : IWindsorInstaller
	{
		public void Install(IWindsorContainer container, IConfigurationStore store)
		{
			container.Register(
				Classes
					   .FromAssemblyContaining(GetType())
					   .IncludeNonPublicTypes()
						.BasedOn<Common.Repository.Implementation.RepositoryBase>()
						.WithServiceAllInterfaces()
						.LifestyleTransient()
				);
		}
	}
}
