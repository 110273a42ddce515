/*
 * Builds the tab strip of an asset detail page and picks the active tab. LoadHeader sets the id
 * first, because the tab URLs and the software-tab check read it. It then loads the tabs and only
 * after that chooses the active one, since that choice looks the name up in the loaded list. Tabs
 * come in a fixed order: properties, the optional software tab, then documents.
 */
using System.Collections.Generic;
using System.Linq;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.AM.Asset;

public class AssetHeaderDetailModel : DetailBaseHeaderModel
{
    public AssetHeaderDetailModel()
    {
    }

    public void LoadHeader(int id, string tab, bool newPage)
    {
        this.Id = id;
        this.Header = new AssetDetailHeaderModel(id, newPage);
        this.Tabs = this.LoadTabs();
        this.SetActiveTab(tab);
    }

    /// <summary>
    /// Set tab which should be initialized
    /// </summary>
    /// <param name="tab"></param>
    private void SetActiveTab(string tab)
    {
        // Names compare case-sensitively, so null, empty, "Software" or a name missing from the
        // list, such as software for a non-computer, all fall back to "properties".
        this.ActiveTab = !string.IsNullOrEmpty(tab) && this.Tabs.Any(t => t.Name == tab) ? tab : "properties";
        // The lambda marks the tab whose name equals ActiveTab as active and clears the flag on
        // the others; tab names are unique, so one tab ends up active.
        this.Tabs.Map(t =>
        {
            t.Active = t.Name == this.ActiveTab;
            return true;
        });
    }

    public override List<DetailBaseTabModel> LoadTabs(bool loadCustomTabs = false)
    {
        var tabProperties = new DetailBaseTabModel(name: "properties",
            displayName: Localization.Properties,
            url: GetURl(Id, "properties"),
            tabMode: DetailTabMode.Communication,
            startIcon: new TabIcon("info_20_regular"));

        List<DetailBaseTabModel> tabs = new List<DetailBaseTabModel>() { tabProperties };
        // The software tab appears only for computers the current user manages software for.
        // A requested "software" tab that isn't available opens the properties tab (SetActiveTab).
        bool showSoftwareTab = API.AM.Object.IsComputer(Id) &&
                               PersonPrincipal.Current.LocalIdentity.IsComputerSwManager(Id);
        if (showSoftwareTab)
        {
            var tabSoftware = new DetailBaseTabModel(
                name: "software",
                displayName: Localization.Software,
                url: GetURl(Id, "software"),
                tabMode: DetailTabMode.Communication,
                startIcon: new TabIcon("apps_20_regular")
            );
            tabs.Add(tabSoftware);
        }

        var tabDocuments = new DetailBaseTabModel(
            name: "documents",
            displayName: Localization.Documents,
            url: GetURl(Id, "documents"),
            tabMode: DetailTabMode.Communication,
            startIcon: new TabIcon("document_folder_20_regular")
        );
        // Documents is added last, after the optional software tab.
        tabs.Add(tabDocuments);

        return tabs;
    }

    public string GetURl(int id, string tab)
    {
        // Each tab URL points to the MyAsset Detail action with the asset id and the tab name as
        // route values, for example id 42 and "documents".
        return UrlHelper.Action(controller: "MyAsset", action: "Detail", values: new { id, tab });
    }
}
