/*
 * Supplies the custom tabs shown on an entity's detail page, taken from the custom-apps API.
 * GetTabs caches the fetched list per entity, entity id and person for ten seconds, with a flag
 * that resets it on user-access changes. GetCustomActiveTab removes the custom prefix from a tab
 * name and looks the id up in that cached list. FetchCustomTabs is the factory the cache calls on
 * a miss.
 */
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Model.CustomApps.Requests;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Service.Common.Detail.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Service.Common.Detail;

/// <summary>
/// Implements <see cref="ICustomTabsService"/> using the custom-apps API client.
/// Tabs are cached per entity/entityId/personId for <see cref="CacheExpirationSeconds"/> seconds.
/// </summary>
public class CustomTabsService : ICustomTabsService
{
	private readonly ICustomAppsClientService m_customAppsClientService;
	private const int CacheExpirationSeconds = 10;

	public CustomTabsService(ICustomAppsClientService customAppsClientService)
	{
		m_customAppsClientService = customAppsClientService;
	}

	public IEnumerable<EntityTabShowResult> GetTabs(Entity entity, int entityId, int personId)
	{
		return CacheUtil.GetOrCreateCachedItem(
			CacheIdUtils.EntityCustomTabs(entity, entityId, personId),
			() => FetchCustomTabs(entity, entityId, personId),
			cacheExpiration: System.TimeSpan.FromSeconds(CacheExpirationSeconds),
			flags: CacheUtil.SpecialCacheFlags.ResetOnUserAccessChanged);
	}

	public CustomViewTabModel GetCustomActiveTab(string activeTab, Entity entity, int entityId, int personId)
	{
		// A name without the custom-tab prefix is rejected with 400 Bad Request instead of
		// returning null.
		if (!activeTab.StartsWith(DetailBaseHeaderModel.CustomTabNamePrefix))
			throw new CustomHttpException(System.Net.HttpStatusCode.BadRequest);

		// The range drops exactly the prefix length, so the prefix followed by "42" yields the id
		// "42".
		string customTabId = activeTab[DetailBaseHeaderModel.CustomTabNamePrefix.Length..];
		var tabs = GetTabs(entity, entityId, personId);
		// Ids must match exactly. With duplicate ids the first match wins, and a missing id also
		// gives 400.
		var foundTab = System.Linq.Enumerable.FirstOrDefault(tabs, v => v.Id == customTabId)
			?? throw new CustomHttpException(System.Net.HttpStatusCode.BadRequest);

		return new CustomViewTabModel(foundTab);
	}

	private IEnumerable<EntityTabShowResult> FetchCustomTabs(Entity entity, int entityId, int personId)
	{
		var result = new List<EntityTabShowResult>();
		// When apps are disabled the empty list is returned, and the cache stores it like any
		// other result.
		if (!Mimerex.Apps.Apps.AreAppsEnabled)
			return result;

		// Only tickets get view tabs, and they come before the entity tabs. A null response from
		// IView_Show adds nothing.
		if (entity == Entity.SD_Ticket)
			result.AddRange(m_customAppsClientService.IView_Show(new GetCustomTicketViewRequest { TicketId = entityId, PersonId = personId })
				?.Select(EntityTabShowResult.ViewDescToShowTab) ?? System.Linq.Enumerable.Empty<EntityTabShowResult>());

		// Entity tabs are added for every entity type, including tickets.
		result.AddRange(m_customAppsClientService.IEntityTab_Show(new GetCustomEntityTabRequest
		{
			Entity = entity,
			EntityId = entityId,
			PersonId = personId,
		}));

		return result;
	}
}
