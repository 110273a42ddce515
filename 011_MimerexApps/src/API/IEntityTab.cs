/*
 * Contract for a tab tied to an Entity and a string Id, shown for an entity id and person id.
 */
using Mimerex.API.Common.Model.CustomApps;
using Microsoft.Data.SqlClient;

namespace Mimerex.Apps.API
{
    public interface IEntityTab : ICustomWS
    {
        string Id { get; set; }

        Entity? Entity { get; set; }

        // on show (ticketId or actId)
        EntityTabShowResult Show(int entityId, int personId);
    }
}
