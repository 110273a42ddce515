/*
 * Carries the data for an application sync page: counts of installs, updates, deletions, total
 * changes and installed apps, the remote applications to change, the installed apps, and both
 * lists as JSON text. Nothing here keeps TotalChangeCount equal to the sum of the other counts.
 */
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;

namespace Mimerex.WebApp.ViewModels.Admin.Applications
{
    public class AppSyncViewModel
    {
        public int InstallCount { get; set; }

        public int UpdateCount { get; set; }

        public int DeleteCount { get; set; }

        public int TotalChangeCount { get; set; }

        public int InstalledCount { get; set; }

        public List<RemoteApplication> ToChange { get; set; } = new List<RemoteApplication>();

        public IEnumerable<App> Installed { get; set; } = System.Array.Empty<App>();

        /// <summary>
        /// Both JSON strings start as "[]", so a view that embeds them gets a valid empty array
        /// until they are filled.
        /// </summary>
        public string JsonAllChanges { get; set; } = "[]";

        public string JsonInstalled { get; set; } = "[]";

    }
}
