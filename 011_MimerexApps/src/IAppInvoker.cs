using Mimerex.Apps.API;
using System;

namespace Mimerex.Apps
{
    // mode for invoking certified and non certified apps
    public interface IAppInvoker
    {
        // Method invokes callback (delegate) for all apps that implements ICustomWS
        // T is interface for specific apps (ICommand, ITicketAutoAction...)
        // certifiedAppsMode specifies which apps will be invoked with callback (AllApps, CertifiedAppsOnly etc...)
        // use this.callingMethod for logging
        void Invoke<T>(Func<T, bool> call, CertifiedAppsMode certifiedAppsMode, int? personId = null, string? callingMethod = null) where T : ICustomWS;

        // checks if specific interface has activated any app
        bool IsInterfaceActivated(Type interfaceType, CertifiedAppsMode certifiedAppsMode);

        // Mode that is used for invoking all or specified apps
        public enum CertifiedAppsMode
        {
            /// <summary>
            /// Values are implicit, 0 to 3 by position. Inserting or reordering members changes
            /// them wherever they are stored or cast as numbers.
            /// </summary>
            AllApps,
            CertifiedAppsOnly,
            NonCertifiedAppsOnly,
            NoApps
        }
    }
}
