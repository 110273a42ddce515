using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Common;

/// <summary>
/// Static entry points for database maintenance: the report (query) views, the planned
/// optimisation and the repair, handed on to their services.
/// </summary>
public static class DbMaintenance
{
    public static void UpdateQueryViews()
    {
        ActionInvoker<IQueryViewUpdaterService>.InvokeAction(service => service.UpdateAll());
    }

    /// <summary>False when a maintenance run is already going on.</summary>
    public static bool Run()
    {
        return ActionInvoker<IDbMaintenanceService>.InvokeAction(service => service.RunMaintenance());
    }

    public static bool Repair(bool forceRun)
    {
        return ActionInvoker<IDbMaintenanceService>.InvokeAction(service => service.DbRepair(forceRun));
    }
}
