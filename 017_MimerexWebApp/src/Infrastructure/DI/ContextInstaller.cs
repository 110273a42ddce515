/*
 * Tells Windsor how to build IDbContext: each resolve asks the shared context provider for its
 * current context rather than creating a new one.
 */
using Mimerex.Context;
using Mimerex.Context.DB;
using Castle.MicroKernel.Registration;
using Castle.Windsor;

namespace Mimerex.WebApp.Infrastructure.DI
{
    public class ContextInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, Castle.MicroKernel.SubSystems.Configuration.IConfigurationStore store)
        {
            container.Register(
                Component.For<IDbContext>()
                    .UsingFactoryMethod<IDbContext>(() => MimerexContext.DbContextProvider.GetCurrentContext(), true) 
                    .LifestyleTransient()
                    .IsDefault()
            );
        }
    }
}
