using Mimerex.WebApp.Models.Detail;

namespace Mimerex.WebApp.Models.AM.Asset;

/// <summary>
/// Asset detail - documents tab.
/// </summary>
public class AssetDocumentsTabModel : DetailBaseTabDetailModel
{
    /// <summary>
    /// Must equal the tab name used in AssetHeaderDetailModel.LoadTabs.
    /// </summary>
    public const string TabName = "documents";

    public int Id { get; set; }

    /// <summary>
    /// Documents count.
    /// </summary>
    public int DocumentsCount { get; protected set; }

    /// <summary>
    /// Documents grid.
    /// </summary>
    public MyAssetDocumentsGrid Grid { get; private set; }

    public AssetDocumentsTabModel(int id)
    {
        Path = "~/Views/AM/Asset/Detail/_Documents.cshtml";
        Id = id;
        this.Grid = new MyAssetDocumentsGrid(id);
        this.Grid.LoadState();
    }
}
