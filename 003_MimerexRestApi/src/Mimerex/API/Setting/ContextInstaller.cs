/*
 * Registers IDbContext with Windsor, handing out whatever context the shared provider reports as
 * current.
 */
using Castle.Facilities.AspNet.SystemWeb;
using Castle.MicroKernel;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Mimerex.Context;
using Mimerex.Context.DB;
using Castle.MicroKernel.Lifestyle;

namespace Mimerex.API.Setting
{
	public class ContextInstaller : IWindsorInstaller
	{
		public void Install(IWindsorContainer container, IConfigurationStore store)
		{
			// Transient, so each resolve asks the provider again; the true flag marks the instance
			// as externally managed, so Windsor does not dispose it.
			container.Register(Component.For<IDbContext>()
				.UsingFactoryMethod(() => MimerexContext.DbContextProvider.GetCurrentContext(), true)
				.LifestyleTransient()
			);
		}
	}
}
