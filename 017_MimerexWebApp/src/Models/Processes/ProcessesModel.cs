/*
 * Holds a ProcessesGrid that is created, with its state loaded, on construction.
 */
using Mimerex.WebApp.Models.Grid;

namespace Mimerex.WebApp.Models.Processes
{
    public class ProcessesModel
    {
        public ProcessesGrid Grid { get; set; }

        public ProcessesModel()
        {
            this.Grid = new ProcessesGrid();
        }
    }
}
