/*
 * Static wrapper that forwards a section update to IGraphSubscriptionSectionSettingsService
 * through ActionInvoker.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Internal;

public static class GraphSubscriptionSectionSettings
{
    public static void Update(tHdSection section)
    {
        ActionInvoker<IGraphSubscriptionSectionSettingsService>.InvokeAction(Service => Service.Update(section));
    }
}
