/*
 * Static entry points for computer-related work: each method hands a lambda to
 * ActionInvoker<IComputerService>, which supplies the service instance, and awaits the service
 * call inside it.
 */
using System.Threading;
using System.Threading.Tasks;

using Mimerex.API.AM.Model.Detection;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Internal;

public class Agent
{   
    #region Public methods

    public static async Task<int> GetComputerIdAsync(AgentData agentData, CancellationToken cancellationToken)
    {
        return await ActionInvoker<IComputerService>.InvokeActionAsync(async (s) =>
        {
            // The agent data and token go to the service unchanged, and the resolved identifier is
            // returned as the task result.
            return await s.GetIdAsync(agentData, cancellationToken);
        });
    }
    public static async Task AddMissingPropsToAmTemplateAndUnifyAsync(CancellationToken cancellationToken)
    {
        await ActionInvoker<IComputerService>.InvokeActionAsync(async (s) =>
        {
            await s.AddMissingPropsToAmTemplateAndUnifyAsync(cancellationToken);
        });
    }
    #endregion Public methods
}
