/*
 * Registers typed factories: interfaces with no implementation for which Windsor generates proxies
 * that resolve components from the container. The two event factories are scoped, and the eight
 * other factories are singletons shared for the container's lifetime.
 */
using Castle.Facilities.TypedFactory;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;

namespace Mimerex.API.Setting
{
	public class FactoryInstaller : IWindsorInstaller
	{
		public void Install(IWindsorContainer container, IConfigurationStore store)
		{
			// The facility has to be added before the AsFactory registrations below, because they
			// depend on it to build the factory proxies.
			container.AddFacility<TypedFactoryFacility>();
			
			//Context factory       
			container.Register(Component.For<Context.IClearableWebServiceEventFactory>().AsFactory().LifestyleScoped());

			//Settning factory
			container.Register(Component.For<Context.ItPropertyRepositoryFactory>().AsFactory().LifestyleSingleton());
			container.Register(Component.For<Context.IPersonServiceFactory>().AsFactory().LifestyleSingleton());
			container.Register(Component.For<SD.Service.IStateChangeServiceFactory>().AsFactory().LifestyleSingleton());
			container.Register(Component.For<SD.Service.IEmailServiceFactory>().AsFactory().LifestyleSingleton());
			container.Register(Component.For<SD.Service.IChangeStateDependencyFactory>().AsFactory().LifestyleSingleton());
			container.Register(Component.For<SD.Service.ITicketServiceFactory>().AsFactory().LifestyleSingleton());
			container.Register(Component.For<SD.Service.INotificationServiceFactory>().AsFactory().LifestyleSingleton());
			container.Register(Component.For<SD.Service.ITicketTypeServiceFactory>().AsFactory().LifestyleSingleton());
			// Like the web service event factory, this is scoped so it matches the scoped webhook
			// context and event it resolves alongside.
			container.Register(Component.For<Context.IWebhookEventFactory>().AsFactory().LifestyleScoped());
			
		}
	}
}
