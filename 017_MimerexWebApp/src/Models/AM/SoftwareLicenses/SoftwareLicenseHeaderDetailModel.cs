/*
 * Builds the header and tab bar of the software license detail page. LoadHeader by id fetches the
 * license through GetById with the injected ISoftwareLicenseService and hands it to the model
 * overload. That overload sets Id, fills the header with the disabled-account and exceeded flags
 * from the service, creates the tabs and then marks the requested tab active. Id must be set
 * before LoadTabs, because each tab URL is built from it.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Service.AM.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Models.AM.SoftwareLicenses;

public class SoftwareLicenseHeaderDetailModel : DetailBaseHeaderModel
{
    private readonly ISoftwareLicenseService SoftwareLicenseService;

    public SoftwareLicenseHeaderDetailModel(ISoftwareLicenseService softwareLicenseService)
    {
        SoftwareLicenseService = softwareLicenseService;
    }

    public SoftwareLicenseModel SoftwareLicense { get; set; }

    public void LoadHeader(int id, string tab)
    {
        // The fetched model then takes the same path as one supplied by a caller.
        LoadHeader(new SoftwareLicenseModel().GetById(id, SoftwareLicenseService, true), tab);
    }

    public void LoadHeader(SoftwareLicenseModel model, string tab)
    {
        Id = model.Id;
        SoftwareLicense = model;
        var header = new SoftwareLicenseDetailHeaderModel(SoftwareLicense);
        // Each header load makes two more service calls, which supply the warning flags shown in
        // the header.
        header.IsAssignedToDissabledAccount = SoftwareLicenseService.IsAssignedToDisabledAccount(model.Id);
        header.IsExceeded = SoftwareLicenseService.IsExceeded(model.Id);
        Header = header;

        // Tabs must exist before SetActiveTab runs, since it checks the requested name against
        // them.
        Tabs = LoadTabs();
        SetActiveTab(tab);
    }

    private void SetActiveTab(string tab)
    {
        // Falls back to "general" when tab is null, empty or not a tab name. For example,
        // "products" is kept and "foo" becomes "general".
        ActiveTab = !string.IsNullOrEmpty(tab) && Tabs.Any(t => t.Name == tab) ? tab : "general";
        // The lambda marks a tab active only when its name equals ActiveTab.
        Tabs.Map(t =>
        {
            t.Active = t.Name == ActiveTab;
            return true;
        });
    }

    public override List<DetailBaseTabModel> LoadTabs(bool loadCustomTabs = false)
    {
        // Each tab name is used both as the tab value in its URL and as the key that SetActiveTab
        // matches against.
        var tabGeneral = new DetailBaseTabModel("general", Resources.Localization.General, GetURl(Id, "general"), DetailTabMode.Communication, new TabIcon("info_20_regular"));
        var tabAssignment = new DetailBaseTabModel("assignment", Resources.Localization.Assignment, GetURl(Id, "assignment"), DetailTabMode.Communication, new TabIcon("phone_laptop_20_regular")) { ShowTabCount = true };
        var tabProducts = new DetailBaseTabModel("products", Resources.Localization.Products, GetURl(Id, "products"), DetailTabMode.Communication, new TabIcon("apps_20_regular")) { ShowTabCount = true };
        var tabDocuments = new DetailBaseTabModel("attachments", Resources.Localization.Attachments, GetURl(Id, "attachments"), DetailTabMode.Communication, new TabIcon("attach_20_regular")) { ShowTabCount = true };
        var tabRelatedLicenses = new DetailBaseTabModel("relatedLicenses", Resources.Localization.RelatedLicenses, GetURl(Id, "relatedLicenses"), DetailTabMode.Communication, new TabIcon("link_20_regular")) { ShowTabCount = true };
        var tabLogs = new DetailBaseTabModel("log", Resources.Localization.Diary, GetURl(Id, "log"), DetailTabMode.Communication, new TabIcon("book_20_regular"));

        // The tabs appear in this fixed order, starting with general and ending with log.
        var tabs = new List<DetailBaseTabModel>
        {
            tabGeneral,
            tabAssignment,
            tabProducts,
            tabDocuments,
            tabRelatedLicenses,
            tabLogs
        };

        return tabs;
    }

    public string GetURl(int id, string tab)
    {
        // Routes to the SoftwareLicense controller's Index action with id and tab as route values,
        // for example id 5 with tab "log".
        return UrlHelper.Action("Index", "SoftwareLicense", new { id, tab });
    }
}
