/*
 * Builds an allowed-states list for a process state and preselects the states given as
 * comma-separated ids.
 */
using Mimerex.WebApp.Models.Processes;

namespace Mimerex.WebApp.ViewModels.Admin.Process;

public class AllowedStatesViewModel
{
    public AllowedStatesList AllowedStatesList { get; set; }

    public AllowedStatesViewModel(string statesIds, int processId, int stateId) 
    {
        AllowedStatesList = new AllowedStatesList(processId, stateId);

        // Null or empty leaves nothing selected; "3,5" selects "3" and "5".
        if (!string.IsNullOrEmpty(statesIds))
        {
            AllowedStatesList.SelectedKeyValues.AddRange(statesIds.Split(','));
        }
    }
}
