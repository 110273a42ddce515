/*
 * Runs each call first through the app invoker held in the cache under WS_AppInvoker and then
 * through a LocalCodeAppInvoker, so handlers from both sources receive the same lambda. Activation
 * checks ask only the cached invoker.
 */
using Mimerex.Apps;
using Mimerex.Apps.API;
using System;

namespace Mimerex.Custom.Apps.WebService.AppUtils
{
    
    public class CombinedAppInvoker : IAppInvoker
    {
        public void Invoke<T>(Action<T> call) where T : ICustomWS
        {
            IAppInvoker apps = Mimerex.API.Utils.CacheUtil.GetOrCreateCachedItem("WS_AppInvoker", () => new AppInvoker(), 1140, 0, true);
            IAppInvoker localApps = new LocalCodeAppInvoker();

            // Cached handlers are called first and local ones after them.
            apps.Invoke(call);
            localApps.Invoke(call);
        }

        public bool IsInterfaceActivated(Type interfaceType)
        {
            IAppInvoker apps = Mimerex.API.Utils.CacheUtil.GetOrCreateCachedItem("WS_AppInvoker", () => new AppInvoker(), 1140, 0, true);
            
            return apps.IsInterfaceActivated(interfaceType);
        }
    }
}
