/*
 * Resolves the custom tabs shown on an entity's detail page. GetTabs caches them per entity,
 * entity id and current person for ten seconds and fills the cache through CreateTabs, which
 * gathers tabs from installed apps. GetCustomActiveTab maps a prefixed tab name back to one of
 * those cached tabs.
 */
using Mimerex.API.Utils;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Model.CustomApps.Requests;
using Mimerex.WebApp.Infrastructure;
using System;
using Mimerex.WebApp.Models.Detail;

namespace Mimerex.WebApp.Models.Custom
{
    public class CustomTabs
    {
        public static IEnumerable<EntityTabShowResult> GetTabs(Entity entity, int entityId)
        {
            //We use limited caching in case custom tab is somehow deactivated or updated or when user changes
            //We need to keep an eye out for everything too, as the tabs are user and entity specific
            var cid = CacheIdUtils.EntityCustomTabs(entity, entityId, PersonPrincipal.CurrentPersonId);
            return CacheUtil.GetOrCreateCachedItem(cid, () => CreateTabs(entity, entityId, PersonPrincipal.CurrentPersonId), TimeSpan.FromSeconds(10), CacheUtil.SpecialCacheFlags.Session);
        }

        public static CustomViewTabModel GetCustomActiveTab(string activeTab, Entity entity, int entityId)
        {
            // Anything without the custom-tab prefix, or whose id is not among the current
            // person's tabs, ends in a BadRequest exception.
            if (activeTab.StartsWith(DetailBaseHeaderModel.CustomTabNamePrefix))
            {
                // Stripping the prefix leaves the tab id, e.g. the prefix followed by "42" gives
                // "42", which is then compared with EntityTabShowResult.Id by exact string match.
                var customTabId = activeTab.Substring(DetailBaseHeaderModel.CustomTabNamePrefix.Length);
                var tabs = GetTabs(entity, entityId);
                var res = tabs.FirstOrDefault(V => V.Id == customTabId);
                var customTab = res == null ? null : new CustomViewTabModel(res);
                return customTab ?? throw new CustomHttpException(HttpStatusCode.BadRequest);
            }
            throw new CustomHttpException(HttpStatusCode.BadRequest);
        }

        internal static IEnumerable<EntityTabShowResult> CreateTabs(Entity entity, int entityId, int personId)
        {
            var res = new List<EntityTabShowResult>();

            // With apps disabled, the result is an empty list.
            if (Mimerex.Apps.Apps.AreAppsEnabled)
            {
                if (entity == Entity.ServiceDesk)
                {
                    // A null result from GetTicketCustomViews is treated as no custom views.
                    res.AddRange(Mimerex.API.SD.CustomApps.GetTicketCustomViews(new GetCustomTicketViewRequest { TicketId = entityId, PersonId = personId })?.Select(EntityTabShowResult.ViewDescToShowTab).ToList() ?? new List<EntityTabShowResult>());
                }

                // Runs for every entity, so service desk tickets get their ticket views first and
                // the generic entity tabs after them.
                res.AddRange(Mimerex.API.Common.CustomApps.GetEntityCustomTabs(new GetCustomEntityTabRequest { Entity = entity, EntityId = entityId, PersonId = personId }));
            }

            return res;
        }
    }
}
