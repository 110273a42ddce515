/*
 * Model for the software tab of an asset detail page, wrapping a software grid for the asset.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Detail;

namespace Mimerex.WebApp.Models.AM.Asset;

/// <summary>
/// Asset detail - software tab.
/// </summary>
public class AssetSoftwareTabModel : DetailBaseTabDetailModel
{
    public const string TabName = "software";

    public int Id { get; set; }

    /// <summary>
    /// Nodes software grid.
    /// </summary>
    public NodeSoftwareGrid Grid { get; private set; }

    public string LastSwDetection { get; set; }

    public AssetSoftwareTabModel(int id)
    {
        Path = "~/Views/AM/Asset/Detail/_Software.cshtml";
        Id = id;
        // The grid starts in basic mode and switches to extended only when the current user is a
        // software manager of this computer; its saved state is loaded right after creation.
        NodeSoftwareGrid.SoftwareGridModes mode = NodeSoftwareGrid.SoftwareGridModes.basic;
        bool isSwManager = PersonPrincipal.Current.LocalIdentity.IsComputerSwManager(Id);
        if (isSwManager)
        {
            mode = NodeSoftwareGrid.SoftwareGridModes.extended;
        }

        this.Grid = new NodeSoftwareGrid(Id, mode);
        this.Grid.LoadState();
    }
}
