/*
 * Registers the context components with Castle Windsor. The web service and webhook contexts and
 * events and the database context are scoped, so each Windsor scope gets its own instance. The
 * external configuration is a singleton, built once by ConfigurationFactory.ProvideConfiguration.
 */
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;

namespace Mimerex.API.Setting
{
	public class ContextInstaller : IWindsorInstaller
	{
		public void Install(IWindsorContainer container, IConfigurationStore store)
		{
			container.Register(Component.For<Context.IWebServiceContext>().ImplementedBy<Context.WebServiceContext>().LifestyleScoped());
			container.Register(Component.For<Context.IClearableWebServiceEvent>().ImplementedBy<Context.WebServiceEvent>().LifestyleScoped());
			// The database context comes from DbContextFactory.GetDbContext rather than a
			// constructor. The false argument leaves it managed by the container, and the
			// registration carries the explicit name ApiDbContextRegistration.
			container.Register(Component.For<Mimerex.Context.DB.IDbContext>().UsingFactoryMethod(() => Context.DbContextFactory.GetDbContext(),false).LifestyleScoped().Named("ApiDbContextRegistration"));
			container.Register(Component.For<Context.IWebhookContext>().ImplementedBy<Context.WebhookContext>().LifestyleScoped());
			container.Register(Component.For<Context.IWebhookEvent>().ImplementedBy<Context.WebhookEvent>().LifestyleScoped());
			container.Register(Component.For<Context.IExternalConfiguration>().UsingFactoryMethod<Context.IExternalConfiguration>(Context.ConfigurationFactory.ProvideConfiguration).LifestyleSingleton());
		}
	}
}
