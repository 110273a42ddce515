/*
 * Specializes the general command model for commands run on one ticket: the description comes from
 * GetCommand rather than GetGeneralCommand, and Execute also sends the ticket id.
 */
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Model.CustomApps.Requests;
using Mimerex.API.SD;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.Custom
{
    public class TicketCustomCommandModel : CustomGeneralCommandModel, IExecuteCommandModel
    {
        public int TicketId { get; set; }

        /// <summary>
        /// The base parameterless constructor runs first, so these two properties end up assigned
        /// twice.
        /// </summary>
        public TicketCustomCommandModel()
        {
            TicketId = 0;
            CommandDesc = new CommandDesc();
            CommandResult = new CommandResult();
        }

        /// <summary>
        /// The base parameterless constructor also runs before this body, and its placeholders are
        /// then replaced.
        /// </summary>
        public TicketCustomCommandModel(int commandId, int ticketId)
        {
            TicketId = ticketId;
            CommandDesc = CustomApps.GetCommand(
                new GetCommandRequest()
                {
                    CommandId = commandId
                });
            CommandResult = new CommandResult();
        }

        /// <summary>
        /// This hides rather than overrides the base method: a call through a
        /// CustomGeneralCommandModel reference runs the general command, while re-listing
        /// IExecuteCommandModel maps interface calls here.
        /// </summary>
        new public void Execute()
        {
            CommandResult = CustomApps.RunTicketCustomCommand(
                new RunCustomTicketCommandRequest()
                {
                    CommandId = CommandDesc.id,
                    PersonId = PersonPrincipal.CurrentPersonId,
                    TicketId = TicketId
                });
        }
    }
}
