/*
 * Bundles the assets and documents awaiting confirmation with their grid and two flags, one
 * requiring user authentication and one marking responsibility for the assets.
 */
using Mimerex.WebApp.Models.AssetConfirmation;
using System.Collections.Generic;

namespace Mimerex.WebApp.ViewModels.AM;

public class AssetConfirmationViewModel
{
    public IEnumerable<AssetConfirmationModel> Assets { get; set; }

    public IEnumerable<DocumentConfirmationModel> Documents { get; set; }

    public AssetConfirmationGrid Grid { get; set; }

    public bool RequireUserAuthentication { get; set; }

    public bool IsResponsibleForAssets { get; set; }
}
