/*
 * Holds a general custom command's description and the result of running it for the signed-in
 * person. The int constructor loads the description, and Execute then sends that description's id
 * and replaces CommandResult with the service's reply, so the description must be loaded before
 * running.
 */
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Model.CustomApps.Requests;
using Mimerex.API.SD;
using Mimerex.WebApp.Infrastructure;

namespace Mimerex.WebApp.Models.Custom
{
    public class CustomGeneralCommandModel : IExecuteCommandModel
    {
        public CommandDesc CommandDesc { get; set; }

        public CommandResult CommandResult { get; set; }

        /// <summary>
        /// Empty placeholders keep both properties non-null before any load or run.
        /// </summary>
        public CustomGeneralCommandModel()
        {
            CommandDesc = new CommandDesc();
            CommandResult = new CommandResult();
        }

        public CustomGeneralCommandModel(int commandId)
        {
            CommandDesc = CustomApps.GetGeneralCommand(
                new GetGeneralCommandRequest()
                {
                    CommandId = commandId
                });
            CommandResult = new CommandResult();
        }

        public void Execute()
        {
            CommandResult = CustomApps.RunCustomGeneralCommand(
                new RunCustomGeneralCommandRequest()
                {
                    CommandId = CommandDesc.id,
                    PersonId = PersonPrincipal.CurrentPersonId
                });
        }
    }
}
