/*
 * Builds the header and tab list shown on an asset object's detail page for the current person.
 * GetHeaderDetailModelAsync caches the whole model for a few seconds, and on a miss
 * GetHeaderDetailAsync builds it in a fixed order: the header, which has its own short cache, then
 * the tabs, then the active-tab marking. Which tabs appear depends on whether the object is a
 * template, on activated modules, on the person's global roles and on preview settings.
 * SetActiveTab must run after the tabs exist, and it can write the person's saved relations view
 * format back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.WebApp.Models.AM;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Infrastructure;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.AM.Object.Detail.Interfaces;
using Mimerex.WebApp.Service.Common.Detail.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.ViewModels;
using Microsoft.AspNetCore.Http;
using APIGlobalRoles = Mimerex.API.Common.PersonRights.GlobalRoles;

namespace Mimerex.WebApp.Service.AM.Object.Detail
{
    /// <summary>
    /// Assembles ObjectHeaderDetailModel instances from the object, health, rights, activation,
    /// object type and custom tab services injected below; it keeps no per-request state in fields.
    /// </summary>
    public class ObjectHeaderDetailService : IObjectHeaderDetailService
    {
        private readonly ICurrentPersonService _currentPersonService;
        private readonly ICustomTabsService _customTabsService;
        private readonly IObjectService _objectService;

        private readonly IObjectHealthService _objectHealthService;

        private readonly IPersonRightsService _personRightsService;
        private readonly IActivationKeyService _activationKeyService;

        private readonly IObjectTypeService _objectTypeService;
        private readonly Mimerex.API.AM.Service.Interfaces.IObjectService _apiObjectService;
        private readonly IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// Lifetime in seconds passed to both cache calls, for the full model and for the header
        /// alone.
        /// </summary>
        private const int CacheSecs = 5;

        public ObjectHeaderDetailService(ICurrentPersonService currentPersonService,
            ICustomTabsService customTabsService, IObjectService objectService,
            IObjectHealthService objectHealthService, IPersonRightsService personRightsService,
            IActivationKeyService activationKeyService, IObjectTypeService objectTypeService,
            Mimerex.API.AM.Service.Interfaces.IObjectService apiObjectService, IHttpContextAccessor httpContextAccessor)
        {
            _currentPersonService = currentPersonService;
            _customTabsService = customTabsService;
            _objectService = objectService;
            
            _objectHealthService = objectHealthService;
            _personRightsService = personRightsService;
            _activationKeyService = activationKeyService;
            _objectTypeService = objectTypeService;
            _apiObjectService = apiObjectService;
            _httpContextAccessor = httpContextAccessor;
        }

        /// <summary>
        /// The cache key holds every argument except the token, plus the person id and the "c"
        /// query value, so different people or options never share an entry; e.g. id 42, person 7,
        /// tab "diary", type "", None, false, true, no c gives
        /// "ObjectHeaderDetailModel:42:7:diary::None:False:True:".
        /// </summary>
        public async Task<ObjectHeaderDetailModel> GetHeaderDetailModelAsync(int id, string tab, string type = "",
            DetailTabMode tabMode = DetailTabMode.None, bool disableRelationsMap = false, bool loadCustomTabs = false, CancellationToken cancellationToken =default)
        {
            // With no HttpContext c is null and with no "c" query value it is empty; either way it
            // adds nothing to the key.
            var c = _httpContextAccessor.HttpContext?.Request.Query["c"].ToString();
            var key = $"ObjectHeaderDetailModel:{id}:{_currentPersonService.GetCurrentPersonId()}:{tab}:{type}:{tabMode}:" +
                      $"{disableRelationsMap}:{loadCustomTabs}:{c}";
            // On a miss the builder runs under the cache helper's lock and receives its token ct
            // instead of the caller's.
            return await CacheHelper.GetOrCreateWithLockAsync(key,
                ct => GetHeaderDetailAsync(id, tab, type, tabMode, disableRelationsMap, loadCustomTabs, ct),
                TimeSpan.FromSeconds(CacheSecs), cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Builds the model uncached; the header is awaited before the tabs are built.
        /// </summary>
        private async Task<ObjectHeaderDetailModel> GetHeaderDetailAsync(int id, string tab, string type = "",
            DetailTabMode tabMode = DetailTabMode.None, bool disableRelationsMap = false, bool loadCustomTabs = false, CancellationToken cancellationToken = default)
        {
            var model = new ObjectHeaderDetailModel
            {
                Id = id,
                Type = type,
                DisableRelationsMap = disableRelationsMap,
                Header = await GetObjectDetailHeaderModelAsync(id, cancellationToken),
                TabMode = tabMode
            };
            // Tabs are built after the header and replace whatever list the model started with.
            model.Tabs = await GetTabsAsync(model.Id, type, disableRelationsMap, loadCustomTabs, cancellationToken);

            // Must follow GetTabsAsync, since the active tab is chosen from the tabs built above.
            SetActiveTab(model, tab, tabMode);

            return model;
        }

        /// <summary>
        /// The header has its own cache keyed only by object id, person id and c, so requests that
        /// differ only in tab, type or flags share one header.
        /// </summary>
        private async Task<ObjectDetailHeaderModel> GetObjectDetailHeaderModelAsync(int id, CancellationToken cancellationToken)
        {
            var c = _httpContextAccessor.HttpContext?.Request.Query["c"].ToString();
            var key = $"ObjectDetailHeaderModel:{id}:{_currentPersonService.GetCurrentPerson().iPersonId}:{c}";
            return await CacheHelper.GetOrCreateWithLockAsync(key,
                ct => GetObjectDetailHeaderAsync(id, ct),
                TimeSpan.FromSeconds(CacheSecs), cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Gathers the object, its breadcrumb navigation, relation rights, a default template id
        /// and, where available, a health state into one header model.
        /// </summary>
        private async Task<ObjectDetailHeaderModel> GetObjectDetailHeaderAsync(int id, CancellationToken cancellationToken)
        {
            var currentPerson = _currentPersonService.GetCurrentPerson();
            // The node is dereferenced below for its class id whenever the person has one of the
            // admin roles.
            var node = await _objectService.GetByIdOrNotExistsCachedAsync(id, cancellationToken);
            var objectNavigations =

                await _objectService.GetBreadCrumbNavigationAsync(id, currentPerson.iPersonId, cancellationToken: cancellationToken);
            // The three relation roles are combined into one mask by bitwise OR and checked for
            // the current person.
            var hasGlobalRoles = _personRightsService.HaveGlobalRole(currentPerson.iPersonId,
                APIGlobalRoles.AssetAdministrators | APIGlobalRoles.AssetRelationsManagers | APIGlobalRoles.AssetRelationsReaders);
            var moduleConfigurationManagementActivated = _activationKeyService.IsModuleActivated(Mimerex.Global.ModuleInfo.ModuleId.am_ConfigurationManagement);
            // Relation view rights need both a matching global role and the configuration
            // management module.
            var userHasRelationViewRights = hasGlobalRoles && moduleConfigurationManagementActivated;
            // Stays 0 unless the person is an AM admin, an admin or a settings manager; a null
            // result from the object type service also becomes 0.
            var defaultTemplateId = 0;
            if (currentPerson.IsAMAdmin() || currentPerson.IsAdmin() || currentPerson.IsSettingsManager())
            {
                defaultTemplateId = await _objectTypeService.GetDefaultTemplateIdAsync(node.lintClassId, cancellationToken) ?? 0;
            }

            // Health is looked up only when configuration management and SD are both activated.
            if (_activationKeyService.IsModuleActivated(Mimerex.Global.ModuleInfo.ModuleId.am_ConfigurationManagement)
                && _activationKeyService.IsSdActivated())
            {
                var objectHealthModel = await _objectHealthService.GetObjectHealthAsync(id, currentPerson.iPersonId, cancellationToken);

                // The property pattern also rejects a null model, so a missing model or a missing
                // HealthId falls through to the header without health.
                if (objectHealthModel is { HealthId: not null })
                {
                    var objectHealth =
                        new ObjectHealthViewModel(objectHealthModel.HealthId.Value, objectHealthModel.Description);
                    return new ObjectDetailHeaderModel(id, node, objectNavigations, userHasRelationViewRights,
                        defaultTemplateId, objectHealth);
                }
            }
            // Header without a health state, used whenever the health branch above does not
            // return.
            return new ObjectDetailHeaderModel(id, node, objectNavigations, userHasRelationViewRights,
                defaultTemplateId);
        }

        /// <summary>
        /// Returns the tabs in display order: optional preview, property, then either the object
        /// tabs or the template rules tab, then diary, then custom tabs.
        /// </summary>
        private async Task<List<DetailBaseTabModel>> GetTabsAsync(int id, string type, bool disableRelationsMap, bool loadCustomTabs, CancellationToken cancellationToken)
        {
            // The object is loaded only for type "template" or "object"; for any other type, or if
            // the pattern finds no object, it is treated as a non-template.
            var isTemplateObj = false;
            if (type == "template" || type == "object")
            {
                if (await _objectService.GetByIdOrNotExistsCachedAsync(id, cancellationToken)
                    is { } obj)
                {
                    isTemplateObj = obj.IsTemplate;
                }
            }

            var tabs = new List<DetailBaseTabModel>();

            // The preview properties tab is offered only for non-template objects and people with
            // insider preview enabled.
            if (!isTemplateObj && _currentPersonService.HasInsiderPreviewEnabled())
            {
                var tab = new DetailBaseTabModel("propertyCards",
                                               Localization.Properties + " (" + Localization.Preview + ")",
                                               GetTabUrl(id, "propertyCards"), DetailTabMode.Communication,
                                               new TabIcon("info_20_regular"));
                tabs.Add(tab);
            }
            // Property is always present, which is why SetActiveTab can fall back to it.
            var propertyTab = new DetailBaseTabModel("property",
                               Localization.Properties,
                               GetTabUrl(id, "property"), DetailTabMode.Communication,
                               new TabIcon("info_20_regular"));
            tabs.Add(propertyTab);
            if (!isTemplateObj)
            {
                // The open-in-new-tab icon gets the "hide-icon" class when the person's saved
                // relations view format is the table view.
                var relationsOpenIcon = new TabIcon()
                {
                    Description = Localization.OpenInNewTab,
                    Name = "open_20_regular",
                    HandlerName = "relations-map-open-button " + (CurrentUserSettings.ObjectRelationTabViewFormat.Value == (int)DetailTabMode.Relations ? "hide-icon" : "")
                };
                var openObjectIcon = new TabIcon()
                {
                    Description = Localization.OpenInNewTab,
                    HandlerName = "objects-openInNewTab-button",
                    Name = "open_20_regular"
                };

                // Child objects tab for non-template objects, with a count badge and its own
                // open-in-new-tab icon.
                var childObjectsTab = new DetailBaseTabModel("childObjects",
                    Localization.ChildObjects,
                    GetTabUrl(id, "childObjects"), DetailTabMode.Communication,
                    new TabIcon("organization_20_regular"), openObjectIcon)
                    { ShowTabCount = true };
                tabs.Add(childObjectsTab);
                var person = _currentPersonService.GetCurrentPerson();
                var moduleConfigurationManagementActivated = ActivationHelper.IsConfigurationManagementActivated;
                // Relations need the configuration management module and at least one of the three
                // relation roles.
                bool userCanSeeRelations = moduleConfigurationManagementActivated
                                           && person.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators |
                                                                     tPerson.GlobalRoles.AssetRelationsManagers |
                                                                     tPerson.GlobalRoles.AssetRelationsReaders);
                // The && short-circuits, so the discarded-or-hidden check runs only for people who
                // may see relations.
                if (userCanSeeRelations && !(await _objectService.IsDiscardedOrHiddenAsync(id, cancellationToken)))
                {
                    // With the map allowed, one "relations" parent carries two radio child tabs,
                    // map and table, sharing that name; SetActiveTab later marks one of them
                    // active.
                    if (!disableRelationsMap)
                    {
                        var tab = new DetailBaseTabModel("relations",
                            Localization.Relations,
                            GetTabUrl(id, "relations"), DetailTabMode.Communication,
                            new TabIcon("iot_20_regular"),
                            relationsOpenIcon)
                        {
                            SingleTab = false,
                            ShowTabCount = true,
                            TabMode = DetailTabMode.RelationsMap,
                            ChildTabs = new List<DetailBaseTabModel>(2)
                            {
                                new DetailBaseTabModel("relations",
                                    Localization.Map, GetTabUrl(id, "relations", DetailTabMode.RelationsMap),
                                    DetailTabMode.RelationsMap, new TabIcon("iot_20_regular")){IsRadioButton = true},
                                new DetailBaseTabModel("relations",
                                    Localization.Table, GetTabUrl(id, "relations", DetailTabMode.Relations),
                                    DetailTabMode.Relations, new TabIcon("iot_20_regular")){IsRadioButton = true}
                            }
                        };
                        tabs.Add(tab);
                    }
                    else
                    {
                        // With the map disabled there is a single table-view relations tab with no
                        // child tabs, so SetActiveTab skips the view mode handling.
                        var relationsTab = new DetailBaseTabModel("relations",
                            Localization.Relations,
                            GetTabUrl(id, "relations", DetailTabMode.Relations), DetailTabMode.Relations,
                            new TabIcon("iot_20_regular"))
                        { ShowTabCount = true, TabMode = DetailTabMode.Relations };
                        tabs.Add(relationsTab);
                    }
                }

                // Software needs the Software or Licences module plus the Permissions flag on
                // ObjectDetailSoftwareTabModel.
                if ((_activationKeyService.IsModuleActivated(Mimerex.Global.ModuleInfo.ModuleId.am_Software)
                    || _activationKeyService.IsModuleActivated(Mimerex.Global.ModuleInfo.ModuleId.am_Licences))
                    && Models.AM.Object.Detail.ObjectDetailSoftwareTabModel.Permissions)
                {
                    var softwareTab = new DetailBaseTabModel("software", Localization.Software,
                        GetTabUrl(id, "software"), DetailTabMode.Communication,
                        new TabIcon("apps_20_regular"))
                    { ShowTabCount = true };
                    tabs.Add(softwareTab);
                }

                // GetSpecialAsync is awaited only when SD is activated; the special tickets object
                // itself gets no related tickets tab.
                if (ActivationHelper.IsSdActivated
                    && id != (await _apiObjectService.GetSpecialAsync(ObjectClass.Code.SpecialTickets, cancellationToken)).intNodeId)
                {
                    var relTicketsTab = new DetailBaseTabModel("relatedTickets", Localization.Tickets,
                        GetTabUrl(id, "relatedTickets"), DetailTabMode.Communication,
                        new TabIcon("slide_multiple_20_regular"))
                    { ShowTabCount = true };
                    tabs.Add(relTicketsTab);
                }

                // Attachments are always shown for non-template objects.
                var attachmentsTab = new DetailBaseTabModel("attachments", Localization.Attachments,
                    GetTabUrl(id, "attachments"), DetailTabMode.Communication,
                    new TabIcon("attach_20_regular"))
                { ShowTabCount = true };
                tabs.Add(attachmentsTab);
            }
            else
            {
                // Templates get no child, relation, software, ticket or attachment tabs; they only
                // get a rules tab when the object rules modules are activated.
                if (ActivationHelper.ObjectRulesModulesActivated)
                {
                    var rulesTab = new DetailBaseTabModel("objectRules", Localization.Rules,
                        GetTabUrl(id, "objectRules"), DetailTabMode.Communication,
                        new TabIcon("tray_item_remove_20_regular"))
                    { ShowTabCount = true };
                    tabs.Add(rulesTab);
                }
            }

            // Diary is always added after the type-specific tabs.
            var diaryTab = new DetailBaseTabModel("diary", Localization.Diary,
                GetTabUrl(id, "diary"), DetailTabMode.Communication,
                new TabIcon("book_20_regular"));
            tabs.Add(diaryTab);

            // Custom tabs come last, each named with the custom tab prefix plus its id, so their
            // names carry that prefix.
            if (loadCustomTabs)
            {
                var personId = _currentPersonService.GetCurrentPersonId();
                var customTabs = _customTabsService.GetTabs(Mimerex.API.Common.Model.CustomApps.Entity.Object, id, personId);
                foreach (var tab in customTabs)
                {
                    var tabKey = DetailBaseHeaderModel.CustomTabNamePrefix + tab.Id;
                    tabs.Add(new DetailBaseTabModel(tabKey, tab.Name, GetTabUrl(id, tabKey), DetailTabMode.Communication));
                }
            }

            return tabs;
        }

        /// <summary>
        /// Builds the Object/Index URL with id and tab as route values.
        /// </summary>
        private static string GetTabUrl(int id, string tab)
        {
            return UrlHelper.Action("Index", "Object", new { id, tab });
        }
        /// <summary>
        /// Only "relations" carries the view mode; e.g. id 42, "relations", RelationsMap gives
        /// route values id 42, tab relations, tabMode RelationsMap, while any other tab ignores the
        /// mode.
        /// </summary>
        private static string GetTabUrl(int id, string tab, DetailTabMode tabMode)
        {
            if(tab != "relations")
            {
                return UrlHelper.Action("Index", "Object", new { id, tab });
            }
            return UrlHelper.Action("Index", "Object", new { id, tab, tabMode });
        }

        /// <summary>
        /// Marks the requested tab active and, when the relations tab has map and table children,
        /// settles the view mode and saves it.
        /// </summary>
        private static void SetActiveTab(ObjectHeaderDetailModel model, string tab, DetailTabMode tabMode)
        {
            // An empty or unknown tab falls back to "property"; e.g. a request for "software" with
            // no software module activated shows property.
            model.ActiveTab = !string.IsNullOrEmpty(tab) && model.Tabs.Any(t => t.Name == tab) ? tab : "property";
            // The lambda sets Active only on the tab whose Name equals ActiveTab, and clears it on
            // the rest.
            model.Tabs.Map(t =>
                {
                    t.Active = t.Name == model.ActiveTab;
                    return true;
                });
            // ChildTabs is non-null only when the map variant of the relations tab was built.
            var relTab = model.Tabs.FirstOrDefault(t => t.Name == "relations");
            if (relTab?.ChildTabs != null)
            {
                // With no mode requested, the person's saved relations view format is used.
                if (tabMode == DetailTabMode.None)
                {
                    tabMode = (DetailTabMode)CurrentUserSettings.ObjectRelationTabViewFormat.Value;
                }

                // Any value other than table or map becomes map; e.g. Communication turns into
                // RelationsMap.
                if (tabMode != DetailTabMode.Relations && tabMode != DetailTabMode.RelationsMap)
                {
                    tabMode = DetailTabMode.RelationsMap;
                }
                // The chosen mode is written back only when it differs, so the person's next visit
                // opens the same view.
                if (CurrentUserSettings.ObjectRelationTabViewFormat.Value != (int)tabMode)
                {
                    CurrentUserSettings.ObjectRelationTabViewFormat.Value = (int)tabMode;
                }

                // Exactly the child whose TabMode matches is marked active, since the two children
                // differ in mode.
                relTab.ChildTabs.Map(t =>
                {
                    t.Active = t.TabMode == tabMode;
                    return true;
                });
                // The parent's mode mirrors the selected child.
                relTab.TabMode = tabMode;
            }
        }
    }
}
