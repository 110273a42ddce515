/*
 * Registers utility components: one shared AutoMapper IMapper built from AutoMapperConfig's
 * configuration, a transient exception log, and a transient database connection.
 */
using System.Data;
using AutoMapper;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Microsoft.Data.SqlClient;

namespace Mimerex.API.Setting
{
	public class UtilsInstaller : IWindsorInstaller
	{
		public void Install(IWindsorContainer container, IConfigurationStore store)
		{
			container.Register(Component.For<IMapper>().UsingFactoryMethod(() => Utils.AutoMapperConfiguration.AutoMapperConfig.Configuration.CreateMapper()).LifestyleSingleton());
			container.Register(Component.For<Utils.IExceptionLog>().ImplementedBy<Utils.ExceptionLog>().LifestyleTransient());
			// Each resolve gives a new SqlConnection with no connection string, so the caller must
			// set one before opening.
			container.Register(Component.For<IDbConnection>().UsingFactoryMethod(() => new SqlConnection()).LifestyleTransient());
		}
	}
}
