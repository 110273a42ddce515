/*
 * Returns the current context from MimerexContext's provider when one is registered; otherwise
 * builds a new ApiDbContext over the configured connection provider on each call.
 */
using Mimerex.API.Setting;
using Mimerex.Context;
using Mimerex.Context.DB;

namespace Mimerex.API.Context;

internal static class DbContextFactory
{
    public static IDbContext GetDbContext()
    {
        if (MimerexContext.DbContextProvider != null)
        {
            return MimerexContext.DbContextProvider.GetCurrentContext();
        }
        else
        {
            return new ApiDbContext(ProviderSetting.ConnectionProvider);
        }
    }
}
