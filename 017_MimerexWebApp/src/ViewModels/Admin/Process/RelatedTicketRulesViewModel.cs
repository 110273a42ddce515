/*
 * Loads the rules grid for a state and looks up the process and state names to show.
 */
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Processes;

namespace Mimerex.WebApp.ViewModels.Admin.Process;

public class RelatedTicketRulesViewModel
{
    public RelatedTicketRulesGrid Grid { get; set; }
    public string ProcessName { get; set; }
    public string StateName { get; set; }

    public RelatedTicketRulesViewModel(int stateId)
    {
        Grid = new RelatedTicketRulesGrid(stateId);

        var state = TicketState.Get(stateId);
        // A state without a TicketTypeId is looked up as process 0.
        ProcessName = ProcessModel.GetProcessName(state.TicketTypeId ?? 0);
        StateName = state._TicketState;
    }
}
