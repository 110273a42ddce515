/*
 * Contract for a command tied to an Entity and a string Id. It is shown and run for an entity id
 * and a person id.
 */
using Mimerex.API.Common.Model.CustomApps;
using Microsoft.Data.SqlClient;

namespace Mimerex.Apps.API
{
    public interface IEntityCommand : ICustomWS
    {
        string Id { get; set; }

        Entity? Entity { get; set; }

        // on show
        EntityCommandShowResult Show(int entityId, int personId);

        // on run
        CommandResult Run(int entityId, int personId);
    }
}
