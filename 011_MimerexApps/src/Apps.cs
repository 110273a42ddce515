namespace Mimerex.Apps
{
    /// <summary>
    /// State of the custom-apps library as its hosts read it.
    /// </summary>
    public static class Apps
    {
        /// <summary>
        /// True once the host has set up the library (AppsConfig.ConnectionProvider is set by each
        /// host's InitApps/InitTenant); until then no app is offered or run.
        /// </summary>
        public static bool AreAppsEnabled => AppsConfig.ConnectionProvider != null;
    }
}
