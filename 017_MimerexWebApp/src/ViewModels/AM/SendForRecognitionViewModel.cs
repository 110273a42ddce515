/*
 * Form model for sending products for recognition. The tip is shown only when unknown-software
 * search is off and SaaS settings are not hidden. Product names split on commas become keys with
 * empty descriptions, so "a,b" gives keys a and b. A repeated name makes `ToDictionary` throw, and
 * null input leaves the dictionary null.
 */
using Mimerex.WebApp.Service.AM;

namespace Mimerex.WebApp.ViewModels.AM;

public class SendForRecognitionViewModel
{
    public Dictionary<string, string> ProductDescriptions { get; set; }

    public bool NotifyOnLibraryUpdate { get; set; } = true;

    public bool ShowTip { get; set; }

    public bool SendAnonymous { get; set; }

    public string ContactEmail { get; set; }

    public SendForRecognitionViewModel(string products)
    {
        var serverService = new ServerService();
        var swLibModel = serverService.GetSwLibSetting();
        this.ShowTip = !swLibModel.SearchUnknownSW && !API.Common.DbProperty.SaaS_HideSettings;

        this.ProductDescriptions = products != null ? products.Split(',').ToDictionary(x => x, x => string.Empty) : null;
    }

    public SendForRecognitionViewModel()
    {
    }
}
