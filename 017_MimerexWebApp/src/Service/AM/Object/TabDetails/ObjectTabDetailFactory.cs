/*
 * Chooses the model builder for an object detail tab. Registered tab services are indexed by tab
 * name, and the active tab name on the content model selects one. Names with no registered service
 * are resolved as custom tabs for the current person.
 */
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Service.AM.Object.TabDetails.Interfaces;
using Mimerex.WebApp.Service.Common.Detail.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;

namespace Mimerex.WebApp.Service.AM.Object.TabDetails;

/// <summary>
/// Immutable factory creates object detail model. Column tab model is updated from request
/// </summary>
public class ObjectTabDetailFactory : IObjectTabDetailFactory
{
    private readonly Dictionary<string, IObjectTabDetailService> services;
    private readonly ICustomTabsService customTabsService;
    private readonly ICurrentPersonService currentPersonService;

    public ObjectTabDetailFactory(IEnumerable<IObjectTabDetailService> tabDetailServices, ICustomTabsService customTabsService, ICurrentPersonService currentPersonService)
    {
        // Names are compared ignoring case, so two services whose names differ only in case make
        // ToDictionary throw during construction.
        this.services = tabDetailServices.ToDictionary(s => s.TabName, StringComparer.OrdinalIgnoreCase);
        this.customTabsService = customTabsService;
        this.currentPersonService = currentPersonService;
    }

    public async Task<DetailBaseTabDetailModel> CreateTabDetailAsync(ObjectDetailContentModel model, CancellationToken cancellationToken)
    {
        if (services.TryGetValue(model.ActiveTab, out var service))
            return await service.CreateTabDetailAsync(model, cancellationToken);

        // No registered service matched, so the name is treated as a custom tab of an object
        // entity.
        return customTabsService.GetCustomActiveTab(model.ActiveTab, Entity.Object, model.Id, currentPersonService.GetCurrentPersonId());
    }
}
