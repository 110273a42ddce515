/*
 * Returns, as a list of MimerexModule.ModuleId values, the modules falling outside autopilot.
 */
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;

namespace Mimerex.API.Common.Service.Interfaces
{
    /// <summary>
    /// Lists Mimerex modules.
    /// </summary>
    public interface IMimerexModuleService
    {
        List<MimerexModule.ModuleId> GetModulesOutsideAutopilot();
    }
}
