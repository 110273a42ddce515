/*
 * Runs one custom command against a given entity for the signed-in person and wraps the reply in a
 * CommandExecutedModel. Unlike the general and ticket models, the command is named by a string id
 * and no description is loaded before Execute.
 */
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Resources;
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.CustomApps.Requests;

namespace Mimerex.WebApp.Models.Custom
{
    public class EntityCustomCommandModel
    {
        public Entity Entity { get; set; }

        public int EntityId { get; set; }

        public string CommandId { get; set; }

        public EntityCustomCommandModel()
        {
            EntityId = 0;
        }

        public EntityCustomCommandModel(Entity entity, string commandId, int entityId)
        {
            EntityId = entityId;
            CommandId = commandId;
            Entity = entity;
        }

        public CommandExecutedModel Execute()
        {
            var commandResult = CustomApps.RunEntityCustomCommand(
                new RunCustomEntityCommandRequest()
                {
                    EntityId = EntityId,
                    CommandId = CommandId,
                    PersonId = PersonPrincipal.CurrentPersonId
                });

            var model = new CommandExecutedModel(commandResult);
            // The result-taking constructor leaves Entity unset, so it is copied here for
            // GetEntityControllerName to work on the returned model.
            model.Entity = Entity;
            return model;
        }
    }
}
