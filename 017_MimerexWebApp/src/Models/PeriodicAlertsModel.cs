/*
 * Holds the periodic-alerts grid, which the constructor creates fresh.
 */
namespace Mimerex.WebApp.Models
{
    public class PeriodicAlertsModel
    {
        public PeriodicAlertsGrid Grid { get; set; }
        public PeriodicAlertsModel()
        {
            Grid = new PeriodicAlertsGrid();
        }
    }
}
