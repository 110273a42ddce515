/*
 * Fills the AddCompilerProvider hook with one CompilerProvider per scope, so each planner scope
 * resolves its own ICompilerProvider.
 */
using Microsoft.Extensions.DependencyInjection;
using Mimerex.Service.Infrastructure.Providers;
using Mimerex.Service.Infrastructure.Providers.Interfaces;

namespace Mimerex.Service.Infrastructure
{
    public static partial class ServiceExtensions
    {
        static partial void AddCompilerProvider(IServiceCollection collection)
        {
            collection.AddScoped<ICompilerProvider, CompilerProvider>();
        }
    }
}
