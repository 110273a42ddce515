/*
 * Top-level asset detail page model that marks the detail type as asset, keeps the requested tab
 * and stores the nullable id as a string.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.AM.Asset;

public class AssetDetailModel : DetailBaseModel
{
    public AssetDetailModel(int? id, string tab) : base()
    {
        Id = id.ToString();
        Type = DetailType.Asset;
        Name = Localization.MyEntrustedAsset;
        Tab = tab;
    }
}
