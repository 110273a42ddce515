/*
 * A model that runs a command through Execute and exposes its CommandResult.
 */
using Mimerex.API.Common.Model.CustomApps;

namespace Mimerex.WebApp.Models.Custom
{
    public interface IExecuteCommandModel
    {
        CommandResult CommandResult { get; set; }
        void Execute();
    }
}
