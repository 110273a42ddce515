/*
 * Gives static code access to the application's service provider, which Program sets after Build.
 */
using static Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions;

namespace Mimerex.CustomApps.WebService.Infrastructure
{
    public static class DIContainerAccessor
    {
        internal static IServiceProvider Services;

        public static T Get<T>()
            where T : class
        {
            if (Services is null)
                throw new Exception("DIContainerAccessor has not been initialized.");

            // GetService returns null for an unregistered type, which fails the pattern and leads
            // to the throw.
            return Services.GetService(typeof(T)) is T t
                ? t
                : throw new Exception("Could not get service " + nameof(T));
        }
    }
}
