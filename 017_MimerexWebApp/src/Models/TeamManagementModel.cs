/*
 * Creates the team management grid for the given person and loads its saved state right away. It
 * also carries a direct-subordinates-only flag.
 */
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Common;

namespace Mimerex.WebApp.Models
{
    public class TeamManagementModel
    {
        public TeamManagementModel(int personId)
        {
            tmGrid = new TeamManagementGrid(personId);
            tmGrid.LoadState();
        }

        public TeamManagementGrid tmGrid { get; set; }
        public bool ShowOnlyDirectSubordinates { get; set; } 
    }
}
