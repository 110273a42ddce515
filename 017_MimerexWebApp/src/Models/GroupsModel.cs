/*
 * Holds a groups grid, created empty whenever the model is constructed.
 */
namespace Mimerex.WebApp.Models
{
    public class GroupsModel
    {
        public Groups.GroupsGrid Grid { get; set; }

        public GroupsModel()
        {
            Grid = new Groups.GroupsGrid();
        }
    }
}
