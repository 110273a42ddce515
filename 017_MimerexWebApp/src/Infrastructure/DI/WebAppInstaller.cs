/*
 * Scans the entry assembly by namespace to register controllers, services and repositories, then
 * adds the two authentication event handlers. All of them use a scoped lifestyle, so one instance
 * serves each scope. Types outside the listed namespaces are not picked up by these scans.
 */
using System.Reflection;
using Mimerex.WebApp.Infrastructure.Auth;
using Castle.MicroKernel.Registration;
using Castle.Windsor;

namespace Mimerex.WebApp.Infrastructure.DI
{
    public class WebAppInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, Castle.MicroKernel.SubSystems.Configuration.IConfigurationStore store)
        {
            // Controllers resolve by their own concrete type, and the true flag also takes in
            // nested namespaces.
            container.Register(
                Classes.FromAssembly(Assembly.GetEntryAssembly()!).IncludeNonPublicTypes()
                    .InNamespace("Mimerex.WebApp.Controllers", true)
                    .WithServiceSelf().LifestyleScoped()
            );

            // Services and repositories are exposed under every interface they implement, so
            // consumers resolve them by interface rather than by class.
            container.Register(
                Classes.FromAssembly(Assembly.GetEntryAssembly()!).IncludeNonPublicTypes()
                    .InNamespace("Mimerex.WebApp.Service", true)
                    .WithServiceAllInterfaces().LifestyleScoped()
            );

            container.Register(
                Classes.FromAssembly(Assembly.GetEntryAssembly()!).IncludeNonPublicTypes()
                    .InNamespace("Mimerex.WebApp.Repository", true)
                    .WithServiceAllInterfaces().LifestyleScoped()
            );

            container.Register(
                Component.For<CookieAuthenticationEventsMimerex>()
                .PropertiesIgnore(_ => true) //do not populate properties
                .LifestyleScoped()
            );
            container.Register(
                Component.For<EntraIdAuthenticationEventsMimerex>()
                .PropertiesIgnore(_ => true) //do not populate properties
                .LifestyleScoped()
            );



        }
    }

 
}
