/*
 * Registers the services: a few explicit components first, then a scan of ServiceBase subclasses
 * under all their interfaces. ICustomAppsClientService is resolved through a factory method that
 * picks one of three named implementations at resolve time. The choice depends on the repository's
 * CustomAppsWebServiceUrl setting and on whether ProviderSetting supplies a ready-made instance.
 */
using Mimerex.API.AM.Service;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.SD.Service;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;

namespace Mimerex.API.Setting
{
	public class ServiceInstaller : IWindsorInstaller
	{
		/// <summary>
		/// Component names that link the factory method's choice to the named registrations below.
		/// </summary>
		const string VoidCAServiceName = "VoidCAService";
		const string CAWSServiceName = "CAWSService";
		const string RealCAServiceName = "RealCAService";

		public void Install(IWindsorContainer container, IConfigurationStore store)
		{
			container.Register(Component.For<IRightsChangeLoggerService>().ImplementedBy<Common.Service.Implementation.RightsChangeLoggerService>().LifestyleScoped());
			container.Register(Component.For<ITicketTypeService>().ImplementedBy<SD.Service.Implementation.TicketTypeService>().LifestyleScoped());
			container.Register(Component.For<ICsvImporter>().ImplementedBy<AM.Service.Implementation.CsvImporter>().LifestyleTransient());
			container.Register(Component.For<IActService>().ImplementedBy<SD.Service.Implementation.ActService>().LifestyleTransient());

			// Registered before the named variants, this unnamed factory is the default that
			// Windsor returns for an unqualified resolve. The named variants are reached only
			// through it.
			container.Register(Component.For<ICustomAppsClientService>().UsingFactoryMethod((kernel, context) =>
			{
			   IPropertyRepository PropertyRepository = kernel.Resolve<IPropertyRepository>();
			   string serviceName;
			   // An empty URL always selects the void service. Otherwise an instance supplied in
			   // ProviderSetting wins over the real client, so a URL plus a supplied instance
			   // resolves CAWSService.
			   if (string.IsNullOrEmpty(PropertyRepository.CustomAppsWebServiceUrl.Value))
				   serviceName = VoidCAServiceName;
			   else
				   serviceName = ProviderSetting.CustomAppsClientService != null ? CAWSServiceName : RealCAServiceName;

			   // The transient repository is released once its setting has been read, so the
			   // container stops tracking it.
			   kernel.ReleaseComponent(PropertyRepository);

			   // The name has to match one of the registrations below. CAWSService exists only
			   // when the ProviderSetting instance is non-null, which is the same condition used
			   // to choose it.
			   return kernel.Resolve<ICustomAppsClientService>(serviceName);
			}).LifestyleTransient());

			//Register factories
			container.Register(Component.For<ICustomAppsClientService>().ImplementedBy(typeof (Common.Service.Implementation.CustomAppsClientService)).Named(RealCAServiceName).LifestyleTransient());
			container.Register(Component.For<ICustomAppsClientService>().ImplementedBy(typeof (Common.Service.Implementation.VoidCustomAppsWebService)).Named(VoidCAServiceName).LifestyleTransient());

			//Register factory for test purpose
			if (ProviderSetting.CustomAppsClientService != null)
				container.Register(Component.For<ICustomAppsClientService>().Instance(ProviderSetting.CustomAppsClientService).Named(CAWSServiceName).LifestyleTransient());

			//Scan remaining
			container.Register(
				Classes.FromAssemblyContaining(GetType())
					   .IncludeNonPublicTypes()
						.BasedOn<Common.Service.Implementation.ServiceBase>()
						.WithServiceAllInterfaces()
						.LifestyleTransient()
				);
		}
	}
}
