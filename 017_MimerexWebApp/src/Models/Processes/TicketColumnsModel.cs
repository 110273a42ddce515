/*
 * Pairs a TicketColumnsGrid with its process. The id constructor also looks up the process name.
 * The dictionary constructor builds the grid from the dictionary and loads its state, leaving
 * ProcessId 0 and ProcessName null.
 */
using System.Collections.Generic;
using Mimerex.WebApp.Models.Grid;

namespace Mimerex.WebApp.Models.Processes
{
    public class TicketColumnsModel
    {
        public TicketColumnsGrid Grid { get; set; }
        public int ProcessId { get; set; }
        public string ProcessName { get; set; }

        public TicketColumnsModel(int id)
        {
            Grid = new TicketColumnsGrid(id);
            ProcessName = ProcessModel.GetProcessName(id);
            ProcessId = id;
        }

        public TicketColumnsModel(Dictionary<string, string> additionalData)
        {
            Grid = new TicketColumnsGrid(additionalData);
            Grid.LoadState();
        }
    }
}
