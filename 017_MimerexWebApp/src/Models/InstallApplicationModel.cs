/*
 * Reads the stored setting once, at construction, that decides whether the install page shows the
 * AM agent link.
 */
using Mimerex.API.Common;

namespace Mimerex.WebApp.Models
{
    public class InstallApplicationModel
    {
        public InstallApplicationModel()
        {
            ShowAMAgentLink = DbProperty.WebApp_Settings_InstallApplications_ShowAmAgentLink;
        }
        public bool ShowAMAgentLink;
    }
}
