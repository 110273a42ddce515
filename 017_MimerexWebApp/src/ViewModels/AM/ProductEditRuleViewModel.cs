/*
 * Form model for a product detection rule based on a file or registry entry. Both constructors
 * fill `RuleTypes`, so the list is present right after construction. Product and file version
 * ranges are kept both as text and as pairs of MS and LS numbers. `SetProductVersion` and
 * `SetFileVersion` fill those pairs.
 */
using Mimerex.API.AM;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mimerex.WebApp.ViewModels.AM;

public class ProductEditRuleViewModel
{
    public bool IsPopup { get; set; }

    public bool IsEdit { get; set; }

    public int EditingRuleId { get; set; }

    public int ProductId { get; set; }

    public string RuleIds { get; set; }

    public IEnumerable<SelectListItem> RuleTypes { get; set; }

    public string RuleType { get; set; }

    public string ProductName { get; set; }

    public string Vendor { get; set; }

    public string ProductVersion { get; set; }

    public DateTime Date { get; set; }

    public string Path { get; set; }

    public string OriginalFileName { get; set; }

    public string FileName { get; set; }

    public string FileExtension { get; set; }

    public int FileSize { get; set; }

    public string ProductVersionFrom { get; set; }

    public string ProductVersionTo { get; set; }

    public int? ProductVersionFromMS { get; set; }

    public int? ProductVersionFromLS { get; set; }

    public int? ProductVersionToMS { get; set; }

    public int? ProductVersionToLS { get; set; }

    public string FileVersion { get; set; }

    public string FileVersionFrom { get; set; }

    public string FileVersionTo { get; set; }

    public int? FileVersionFromMS { get; set; }

    public int? FileVersionFromLS { get; set; }

    public int? FileVersionToMS { get; set; }

    public int? FileVersionToLS { get; set; }

    public string Comments { get; set; }

    public string FileDescription { get; set; }

    public ProductEditRuleViewModel()
    {
        this.RuleTypes = this.GetRuleTypes();
    }

    public ProductEditRuleViewModel(int id)
    {
        this.ProductId = id;
        this.RuleTypes = this.GetRuleTypes();
    }

    /// <summary>
    /// Copies the two tuple parts of each bound into the four file-version properties; null parts
    /// stay null. The text fields `FileVersionFrom` and `FileVersionTo` are not touched.
    /// </summary>
    public void SetFileVersion((int? MS, int? LS) from, (int? MS, int? LS) to)
    {
        this.FileVersionFromMS = from.MS;
        this.FileVersionFromLS = from.LS;
        this.FileVersionToMS = to.MS;
        this.FileVersionToLS = to.LS;
    }

    /// <summary>
    /// Same as `SetFileVersion`, but for the product-version range.
    /// </summary>
    public void SetProductVersion((int? MS, int? LS) from, (int? MS, int? LS) to)
    {
        this.ProductVersionFromMS = from.MS;
        this.ProductVersionFromLS = from.LS;
        this.ProductVersionToMS = to.MS;
        this.ProductVersionToLS = to.LS;
    }

    /// <summary>
    /// The blank entry comes first and is preselected, so no rule type is chosen by default. The
    /// values "File" and "Registry" are fixed while the display texts are localized.
    /// </summary>
    public IEnumerable<SelectListItem> GetRuleTypes()
    {
        var notSelected = new SelectListItem("", "", true);
        var fileRuleType = new SelectListItem(Localization.File, "File");
        var registryRuleType = new SelectListItem(Localization.Registry, "Registry");
        return new List<SelectListItem>()
        {
            notSelected,
            fileRuleType,
            registryRuleType
        };
    }
}
