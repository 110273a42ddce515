namespace Mimerex.API.AM.Model;

/// <summary>
/// The two switches of AssetAssignmentSettings that decide which asset assignment e-mails go out.
/// </summary>
public class AssetAssignmentSettingModel
{
    /// <summary>RequireReceptionConfirmation: the user must confirm receiving an asset.</summary>
    public bool UserConfirm { get; set; }

    /// <summary>SendNotificationOfReturnedAsset: the user is told when an asset is taken back.</summary>
    public bool AutoSend { get; set; }
}
