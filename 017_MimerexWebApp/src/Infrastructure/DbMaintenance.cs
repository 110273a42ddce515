/*
 * Static forwards to Mimerex.API.Common.DbMaintenance that return its results. PlanDbRepair always
 * passes false to Repair.
 */
namespace Mimerex.WebApp.Infrastructure
{
    public class DbMaintenance
    {
        public static void UpdateReportViews()
        {
            Mimerex.API.Common.DbMaintenance.UpdateQueryViews();
        }

        public static bool PlanDbOptimization()
        {
           return Mimerex.API.Common.DbMaintenance.Run();
        }

        public static bool PlanDbRepair()
        {
            return Mimerex.API.Common.DbMaintenance.Repair(false);
        }
    }
}
