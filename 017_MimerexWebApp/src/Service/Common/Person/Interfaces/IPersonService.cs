/*
 * Counts a person's assets for a user node, and looks up a tPerson by node id.
 */
using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Service.Common.Person.Interfaces
{
    public interface IPersonService
    {
        int GetPersonAssetCount(int userNodeId, int personId);
        tPerson GetByNodeId(int nodeId);
    }
}
