/*
 * Reads shared views: all of them as SharedViewExtended, and the int ids of those for one person.
 */
using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Service.Common.Interfaces
{
    public interface IGridService
    {
        List<SharedViewExtended> GetAllSharedViews();
        List<int> GetAllSharedViewsForUser(int personId);
    }
}
