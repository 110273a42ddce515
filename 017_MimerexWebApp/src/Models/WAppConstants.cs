namespace Mimerex.WebApp.Models;

/// <summary>
/// Property kind codes (tblKind.intKindCode) and value behaviours (tblKindValue.KindValueBehaviorId)
/// that the web app's queries name.
/// </summary>
public static class WAppConstants
{
    public enum KindProperties
    {
        AssetAssignmentStatus = Mimerex.API.AM.Model.Kind.KindCode.StatusAssetAssignment,
    }

    /// <summary>
    /// Values of the asset assignment status: 1 is pending (as the asset check and the asset
    /// confirmation queries read it); the other two are numbers no row or caller gives.
    /// </summary>
    public enum KindValueBehaviour
    {
        AssetAssignmentStatusIndirect = 5,
        AssetAssignmentStatusChildAsset = 6,
    }
}
