/*
 * Declares calls into custom apps: listing entity tabs, listing entity commands and running one
 * command, each taking its own request model.
 */
using System.Collections.Generic;
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Model.CustomApps.Requests;

namespace Mimerex.API.SD.Service.Interfaces
{
    public interface ICommonCustomAppsClientService
    {
        List<EntityTabShowResult> IEntityTab_Show(GetCustomEntityTabRequest request);
        List<EntityCommandShowResult> IEntityCommand_Show(GetCustomEntityCommandRequest request);
        CommandResult IEntityCommand_Run(RunCustomEntityCommandRequest request);
    }
}
