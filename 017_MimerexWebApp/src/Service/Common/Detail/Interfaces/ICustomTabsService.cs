/*
 * Looks up custom tabs for an entity, entity id and person: the active tab by name, and the tabs
 * as EntityTabShowResult items.
 */
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.WebApp.Models.Detail;

namespace Mimerex.WebApp.Service.Common.Detail.Interfaces
{
    public interface ICustomTabsService
    {
        CustomViewTabModel GetCustomActiveTab(string activeTab, Entity entity, int entityId, int personId);
        IEnumerable<EntityTabShowResult> GetTabs(Entity entity, int entityId, int personId);
    }
}
