/*
 * Fills the AddMimerexApi hook; the call binds to the API library's extension method, not back
 * here.
 */
using Microsoft.Extensions.DependencyInjection;
using Mimerex.API.Setting;

namespace Mimerex.Service.Infrastructure
{
    public static partial class ServiceExtensions
    {
        static partial void AddMimerexApi(IServiceCollection collection)
        {
            collection.AddMimerexApi();
        }
    }
}
