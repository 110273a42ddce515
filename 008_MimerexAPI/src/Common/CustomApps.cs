using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Model.CustomApps.Requests;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;
using System.Collections.Generic;

namespace Mimerex.API.Common
{
    /// <summary>
    /// Static hooks into the custom extensions' entity commands and tabs, for any entity. Every
    /// member forwards its request unchanged to ICustomAppsClientService through ActionInvoker.
    /// </summary>
    public static class CustomApps
    {
        public static List<EntityCommandShowResult> GetEntityCustomCommands(GetCustomEntityCommandRequest request)
        {
            return ActionInvoker<ICustomAppsClientService>.InvokeAction(service => service.IEntityCommand_Show(request));
        }

        public static CommandResult RunEntityCustomCommand(RunCustomEntityCommandRequest request)
        {
            return ActionInvoker<ICustomAppsClientService>.InvokeAction(service => service.IEntityCommand_Run(request));
        }

        public static List<EntityTabShowResult> GetEntityCustomTabs(GetCustomEntityTabRequest request)
        {
            return ActionInvoker<ICustomAppsClientService>.InvokeAction(service => service.IEntityTab_Show(request));
        }
    }
}
