/*
 * Builds the header of the ticket detail page: the tabs the current person may see, each with its
 * URL and icon, and which tab and communication mode are active. GetHeaderDetailModel caches the
 * result briefly per ticket, person, tab, mode, workflow flag and custom-tab flag. On building,
 * GetHeaderDetail creates the model, GetTabs fills its tabs and SetActiveTab marks the active
 * ones. The communication tab is always first; for role holders its child radio tabs switch log
 * modes, and its commands are hidden when another tab or the diary mode is active. Other tabs
 * appear only when their tab detail services allow them.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.Common.Model.CustomApps;
using static Mimerex.API.Common.PersonRights;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.SD.Ticket.Detail;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Detail.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.Detail.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.TabDetails.Interfaces;

namespace Mimerex.WebApp.Service.SD.Ticket.Detail;

/// <summary>
/// Service class for managing ticket header detail operations.
/// </summary>
public class TicketHeaderDetailService(
    ICurrentPersonService currentPersonService,
    IDatabaseService databaseService,
    ICustomTabsService customTabsService,
    IPersonRightsService personRightsService,
    ITicketObjectsTabDetailService objectsTabDetailService,
    ITicketApprovalsTabDetailService approvalsTabDetailService,
    ITicketRelationsTabDetailService relationsTabDetailService,
    ITicketAssistantTabDetailService assistantTabDetailService)
    : ITicketHeaderDetailService
{
    private readonly ICurrentPersonService _currentPersonService = currentPersonService;
    private readonly IDatabaseService _databaseService = databaseService;
    private readonly ICustomTabsService _customTabsService = customTabsService;
    private readonly IPersonRightsService _personRightsService = personRightsService;
    private readonly ITicketObjectsTabDetailService _objectsTabDetailService = objectsTabDetailService;
    private readonly ITicketApprovalsTabDetailService _approvalsTabDetailService = approvalsTabDetailService;
    private readonly ITicketRelationsTabDetailService _relationsTabDetailService = relationsTabDetailService;
    private readonly ITicketAssistantTabDetailService _assistantTabDetailService = assistantTabDetailService;
    /// <summary>
    /// Cached header models expire after this many seconds, so tab visibility and rights are
    /// evaluated again on the next build after that.
    /// </summary>
    private const int CacheSecs = 1;

    #region Public methods

    /// <inheritdoc />
    public TicketHeaderDetailModel GetHeaderDetailModel(TicketDetailsModel detailModel,
        string tab,
        int useCustomWorkflow = 1,
        bool loadCustomTabs = false)
    {
        // The key holds every input that changes the result, plus the current person, because tab
        // visibility depends on that person's rights. For ticket 42, person 7, tab "general", mode
        // Communication, workflow 1 and no custom tabs it is
        // "TicketHeaderDetailModel_42_7_general_Communication_1_False".
        var cacheKey = $"TicketHeaderDetailModel_{detailModel.iHdTicketId}_{_currentPersonService.GetCurrentPersonId()}_{tab}_{detailModel.TabMode}_{useCustomWorkflow}_{loadCustomTabs}";
        return CacheHelper.GetOrCreateWithLock(
            cacheKey,
            () => GetHeaderDetail(detailModel, tab, useCustomWorkflow, loadCustomTabs),
            TimeSpan.FromSeconds(CacheSecs),
            CacheUtil.SpecialCacheFlags.LocalOnly
            );
    }

    #endregion

    #region Private helper methods

    private TicketHeaderDetailModel GetHeaderDetail(TicketDetailsModel detailModel,
        string tab,
        int useCustomWorkflow = 1,
        bool loadCustomTabs = false)
    {
        var model = new TicketHeaderDetailModel
        {
            TicketModel = detailModel,
            Id = detailModel.iHdTicketId,
            UseCustomWorkflow = useCustomWorkflow,
            Header = new TicketDetailHeaderModel(detailModel)
        };

        // Tabs must exist before SetActiveTab, which accepts a requested tab only if it appears in
        // this list.
        model.Tabs = GetTabs(model, loadCustomTabs);

        SetActiveTab(model, tab);

        return model;
    }

    private List<DetailBaseTabModel> GetTabs(TicketHeaderDetailModel model, bool loadCustomTabs)
    {
        DetailBaseTabModel? communicationTab = null;
        var findInLogIcon = new TabIcon
        {
            Description = Localization.FindInLog,
            HandlerName = "communication-search-button",
            Name = "search_20_regular"
        };

        var personId = _currentPersonService.GetCurrentPersonId();

        // The role mask combines None with every listed ticket and group role. The result decides
        // whether the communication tab gets child mode tabs or is a plain tab fixed to
        // Communication mode.
        var haveAccess = _personRightsService.HaveTicketRole(personId, model.Id, model.TicketModel.liHdTicketHdSectionId,
            TicketRoles.None
            | TicketRoles.Requester
            | TicketRoles.Opener
            | TicketRoles.Manager
            | TicketRoles.Executor
            | TicketRoles.Addressee
            | TicketRoles.Editor
            | TicketRoles.CommunicationEditor
            | TicketRoles.ImportanceEditor
            | TicketRoles.Worker
            | TicketRoles.RequesterGroup
            | TicketRoles.OpenerGroup
            | TicketRoles.AddresseeGroup
            | TicketRoles.ManagerGroup
            | TicketRoles.ExecutorGroup);

        if (haveAccess)
        {
            // Full-text search status decides two things: whether the top tab receives
            // findInLogIcon as its last constructor argument, and whether a Find in log function
            // entry is appended to the children.
            var fullTextSearchEnabled = _databaseService.IsFulltextSearchEnabled();
            // The parent tab links with the ticket's current TabMode, while each child radio tab
            // links to its own mode; SetActiveTab later marks the child whose mode matches.
            communicationTab = new DetailBaseTabModel("communication",
                Localization.LogCommunication,
                GetTabUrl(model.Id, "communication", model.UseCustomWorkflow, model.TicketModel.TabMode),
                model.TicketModel.TabMode,
                new TabIcon("chat_20_regular"),
                fullTextSearchEnabled ? findInLogIcon : null)
            {
                SingleTab = false,
                TabClass = "communication-tab",
                ChildTabs =
                [
                    new DetailBaseTabModel("communication", Localization.LogCommunication, GetTabUrl(model.Id, "communication", model.UseCustomWorkflow, DetailTabMode.Communication), DetailTabMode.Communication, findInLogIcon){IsRadioButton = true},
                    new DetailBaseTabModel("communication", Localization.Important2, GetTabUrl(model.Id, "communication", model.UseCustomWorkflow, DetailTabMode.Important), DetailTabMode.Important, findInLogIcon){IsRadioButton = true},
                    new DetailBaseTabModel("communication", Localization.Requester, GetTabUrl(model.Id, "communication", model.UseCustomWorkflow, DetailTabMode.Requester), DetailTabMode.Requester, findInLogIcon){IsRadioButton = true},
                    new DetailBaseTabModel("communication", Localization.Attachments, GetTabUrl(model.Id, "communication", model.UseCustomWorkflow, DetailTabMode.Attachments), DetailTabMode.Attachments, findInLogIcon){IsRadioButton = true},
                    new DetailBaseTabModel("communication", Localization.LogDetailed, GetTabUrl(model.Id, "communication", model.UseCustomWorkflow, DetailTabMode.Detailed), DetailTabMode.Detailed, findInLogIcon){IsRadioButton = true},
                    new DetailBaseTabModel(TabType.Divider),
                    new DetailBaseTabModel(TabType.Function, Localization.ExpandAll, "expandCollapseAll();", "expand-collapse-all", "arrow_expand_all_20_regular")
                ]
            };

            if (_currentPersonService.HasInsiderPreviewEnabled())
            {
                // Index 1 puts the diary right after the first Communication entry. With insider
                // preview the order runs Communication, Diary, Important, Requester, Attachments,
                // Detailed, divider, expand all.
                communicationTab.ChildTabs.Insert(
                    1,
                    new DetailBaseTabModel("communication", Localization.CommunicationDiary, GetTabUrl(model.Id, "communication", model.UseCustomWorkflow, DetailTabMode.CommunicationDiary), DetailTabMode.CommunicationDiary, findInLogIcon){IsRadioButton = true});
            }

            if (fullTextSearchEnabled)
            {
                communicationTab.ChildTabs.Add(new DetailBaseTabModel(TabType.Function, Localization.FindInLog, "return;", "communication-search-button", "search_20_regular"));
            }
        }
        else
        {
            // Without any of those roles, no ChildTabs are set here and the link is fixed to
            // Communication mode.
            communicationTab = new DetailBaseTabModel("communication",
                Localization.LogCommunication,
                GetTabUrl(model.Id, "communication", model.UseCustomWorkflow, DetailTabMode.Communication),
                DetailTabMode.Communication,
                new TabIcon("chat_20_regular"));
        }

        var generalTab = new DetailBaseTabModel("general",
            Localization.General,
            GetTabUrl(model.Id, "general", model.UseCustomWorkflow, DetailTabMode.Communication),
            DetailTabMode.Communication,
            new TabIcon("info_20_regular"));

        var workflowTab = new DetailBaseTabModel("workflow",
            Localization.Workflow,
            GetTabUrl(model.Id, "workflow", model.UseCustomWorkflow, DetailTabMode.Communication),
            DetailTabMode.Communication,
            new TabIcon("flow_20_regular"));



        // General and workflow always follow communication. The optional tabs come after them in
        // the order relations, objects, approvals, assistant, then custom tabs.
        var tabs = new List<DetailBaseTabModel>
        {
            communicationTab!,
            generalTab,
            workflowTab
        };

        // Relations visibility is checked without the ticket, unlike the objects, approvals and
        // assistant checks, which are given the ticket model.
        if (_relationsTabDetailService.ShowTab())
        {
            var relationsTab = new DetailBaseTabModel("relations",
                Localization.Links,
                GetTabUrl(model.Id, "relations", model.UseCustomWorkflow, DetailTabMode.Communication),
                DetailTabMode.Communication,
                new TabIcon("link_20_regular"))
            {
                ShowTabCount = true
            };

            tabs.Add(relationsTab);
        }

        if (_objectsTabDetailService.ShowTab(model.TicketModel))
        {
            // The variable is reused to hold the objects tab's open-in-new-tab icon. The
            // communication tabs built above still reference the find-in-log icon instance they
            // were given.
            findInLogIcon = new TabIcon
            {
                Description = Localization.OpenInNewTab,
                HandlerName = "objects-openInNewTab-button",
                Name = "open_20_regular"
            };

            var objectsTab = new DetailBaseTabModel("objects",
                Localization.Objects,
                GetTabUrl(model.Id, "objects", model.UseCustomWorkflow, DetailTabMode.Communication),
                DetailTabMode.Communication,
                new TabIcon("phone_laptop_20_regular"),
                findInLogIcon)
            {
                ShowTabCount = true
            };

            tabs.Add(objectsTab);
        }

        if (_approvalsTabDetailService.ShowTab(model.TicketModel))
        {
            var approvalsTab = new DetailBaseTabModel("approvals",
                Localization.ApprovalsTab,
                GetTabUrl(model.Id, "approvals", model.UseCustomWorkflow, DetailTabMode.Communication),
                DetailTabMode.Communication,
                new TabIcon("thumb_like_dislike_20_regular"))
            {
                ShowTabCount = true
            };

            tabs.Add(approvalsTab);
        }

        if (_assistantTabDetailService.ShowTab(model.TicketModel))
        {
            var aiAssistantTab = new DetailBaseTabModel("assistant",
                Localization.Assistant,
                GetTabUrl(model.Id, "assistant", model.UseCustomWorkflow, DetailTabMode.Communication),
                DetailTabMode.Communication,
                new TabIcon("sparkle_20_regular"));

            tabs.Add(aiAssistantTab);
        }

        if (loadCustomTabs)
        {
            // Each custom tab from the service becomes a tab named with the custom prefix plus its
            // id, so id 5 yields the prefix followed by "5". No mode is passed, since only
            // "communication" URLs carry one.
            var tabResults = _customTabsService.GetTabs(Entity.Ticket, model.Id, personId);
            foreach (var tabShow in tabResults)
            {
                var tabName = DetailBaseHeaderModel.CustomTabNamePrefix + tabShow.Id;
                var tab = new DetailBaseTabModel(
                    tabName,
                    tabShow.Name,
                    GetTabUrl(model.Id, tabName, model.UseCustomWorkflow),
                    DetailTabMode.Communication
                    );

                tabs.Add(tab);
            }
        }

        return tabs;
    }

    /// <summary>
    /// Only "communication" URLs carry tabMode, and useCustomWorkflow is added only when it differs
    /// from 1. For id 42, tab "general" and workflow 0 the route values are id, tab and
    /// useCustomWorkflow; with workflow 1 the last one is dropped.
    /// </summary>
    private string GetTabUrl(int Id,
        string tab,
        int useCustomWorkflow = 1,
        DetailTabMode tabMode = DetailTabMode.Communication)
    {
        return tab switch
        {
            // This is courious so for "communication" we use different URL route with tabMode
            "communication" when useCustomWorkflow == 1 => UrlHelper.Action("Index", "Ticket", new { id = Id, tab, tabMode }),
            "communication" => UrlHelper.Action("Index", "Ticket", new { id = Id, tab, useCustomWorkflow, tabMode }),
            _ when useCustomWorkflow == 1 => UrlHelper.Action("Index", "Ticket", new { id = Id, tab }),
            _ => UrlHelper.Action("Index", "Ticket", new { id = Id, tab, useCustomWorkflow })
        };
    }

    private void SetActiveTab(TicketHeaderDetailModel model, string tab)
    {
        // A requested tab that is empty or absent from the built list falls back to
        // "communication", which GetTabs always adds first.
        model.ActiveTab = !string.IsNullOrEmpty(tab) && model.Tabs.Any(t => t.Name == tab) ?
            tab
            : "communication";

        // The delegate sets Active to true only for the tab named ActiveTab and to false for the
        // rest.
        model.Tabs.Map(t =>
        {
            t.Active = t.Name == model.ActiveTab;
            return true;
        });

        // for communication - check mode 
        var communicationTab = model.Tabs.Where(x => x.Name == "communication").FirstOrDefault()!;
        // GetTabs sets ChildTabs only on the role-holder path. When ChildTabs is null, the mode
        // handling is skipped and TabMode is reset below.
        if (communicationTab.ChildTabs != null)
        {
            // check if communication is active - turn activeTab on mode's tab
            if (model.ActiveTab == "communication")
            {
                communicationTab.ChildTabs.Map(t =>
                {
                    // The child whose TabMode equals the ticket's TabMode becomes active; for
                    // example, mode Important highlights the Important entry.
                    t.Active = t.TabMode == model.TicketModel.TabMode;
                    return true;
                });
            }

            // if mode is not active - hide communication commands
            if (model.ActiveTab != "communication" || model.TicketModel.TabMode == DetailTabMode.CommunicationDiary)
            {
                HideCommunicationCommands(communicationTab);
            }

            // Returning here keeps the fallback below from overwriting the TabMode of a person who
            // has child mode tabs.
            return;
        }

        // for backward compatibility - session is not set
        model.TicketModel.TabMode = DetailTabMode.Communication;
    }

    /// <summary>
    /// Hides the divider, expand-all and search entries and the parent tab's end icon by appending
    /// CSS classes rather than removing them, so the child list and its order stay unchanged. Each
    /// lookup skips an entry that is missing.
    /// </summary>
    private static void HideCommunicationCommands(DetailBaseTabModel communicationTab)
    {
        // hide divider
        var divider = communicationTab.ChildTabs!.FirstOrDefault(x => x.Type == TabType.Divider);
        if (divider != null)
        {
            divider.TabClass += " hidden";
        }

        // hide expand all button
        var expandAll = communicationTab.ChildTabs!.FirstOrDefault(x => x.TabClass == "expand-collapse-all");
        if (expandAll != null)
        {
            expandAll.TabClass += " hidden";
        }

        // hide search button
        var search = communicationTab.ChildTabs!.FirstOrDefault(x => x.TabClass == "communication-search-button");
        if (search != null)
        {
            search.TabClass += " hidden";
        }

        if (communicationTab.EndIcon != null)
        {
            communicationTab.EndIcon.CssClass += " hide-icon";
        }
    }

    #endregion
}
