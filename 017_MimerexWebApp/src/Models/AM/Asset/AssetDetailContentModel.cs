/*
 * Builds the content of an asset detail page for one requested tab. LoadDetail builds a header
 * model only to learn the active tab, because the header turns an empty, unknown or unavailable
 * tab into properties. LoadTabDetail then creates the matching tab model for the stored asset id,
 * so the software tab model is only built when the header offered that tab.
 */
using System.Net;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Detail;

namespace Mimerex.WebApp.Models.AM.Asset;

public class AssetDetailContentModel : DetailBaseContentModel
{
    public AssetDetailContentModel()
    {
    }

    /// <summary>
    /// Load all needed models for this tab.
    /// </summary>
    /// <param name="id"></param>
    /// <param name="tab"></param>
    public void LoadDetail(int id, string tab)
    {
        Id = id;

        var headerModel = new AssetHeaderDetailModel();
        headerModel.LoadHeader(id, tab, newPage: true);
        this.ActiveTab = headerModel.ActiveTab;
        this.TabDetail = this.LoadTabDetail();
    }

    public override DetailBaseTabDetailModel LoadTabDetail()
    {
        switch (ActiveTab)
        {
            case AssetPropertiesTabModel.TabName:
                return new AssetPropertiesTabModel(Id);
            case AssetSoftwareTabModel.TabName:
                return new AssetSoftwareTabModel(Id);
            case AssetDocumentsTabModel.TabName:
                return new AssetDocumentsTabModel(Id);
            // Any other tab name is answered as a bad request.
            default:
                throw new CustomHttpException(HttpStatusCode.BadRequest);
        }
    }
}
