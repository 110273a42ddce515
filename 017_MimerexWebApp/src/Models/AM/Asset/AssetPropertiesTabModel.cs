/*
 * Model for the properties tab of an asset detail page, holding the asset id and the partial view
 * path; NodeProperties is not set here.
 */
using System.Collections.Generic;
using Mimerex.WebApp.Models.Detail;

namespace Mimerex.WebApp.Models.AM.Asset;

/// <summary>
/// Asset detail - properties tab.
/// </summary>
public class AssetPropertiesTabModel : DetailBaseTabDetailModel
{
    /// <summary>
    /// Must equal the name the header gives this tab, because the content model switches on it.
    /// </summary>
    public const string TabName = "properties";

    public int Id { get; set; }

    public IEnumerable<NodeProperty> NodeProperties { get; set; }

    public AssetPropertiesTabModel(int id)
    {
        this.Id = id;
        Path = "~/Views/AM/Asset/Detail/_Properties.cshtml";
    }
}
