/*
 * Abstract base for a detail page header, holding tabs, record Id, header info and active tab.
 * Subclasses build the tab list in LoadTabs.
 */
using System.Collections.Generic;

namespace Mimerex.WebApp.Models.Detail;

public abstract class DetailBaseHeaderModel
{
    public static string CustomTabNamePrefix { get; } = "CustomView-";

    public List<DetailBaseTabModel> Tabs { get; set; } = new();
    public int Id { get; set; }
    public  DetailBaseHeaderInfoModel Header { get; set; }
    public string ActiveTab { get; set; }

    public abstract List<DetailBaseTabModel> LoadTabs(bool loadCustomTabs);
}
