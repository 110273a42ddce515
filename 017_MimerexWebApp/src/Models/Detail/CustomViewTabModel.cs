/*
 * Custom view tab content: copies the URL from the tab result and points Path at the _CustomView
 * partial.
 */
using Mimerex.API.Common.Model.CustomApps;

namespace Mimerex.WebApp.Models.Detail;

public class CustomViewTabModel : DetailBaseTabDetailModel
{
    public string Url { get; set; }
    
    public CustomViewTabModel(EntityTabShowResult customTab)
    {
        this.Url = customTab.Url;
        this.Path = "~/Views/SD/Ticket/Detail/_CustomView.cshtml";
    }
}
