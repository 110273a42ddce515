namespace Mimerex.RestApi.Services.AM.Interfaces;

/// <summary>
/// Reception-confirmation settings.
/// </summary>
public interface IAssetAssignmentService
{
    /// <summary>
    /// Function returns information whether the reception confirmation process is required (On SettingsCode UseReceptionConfirmation=1).
    /// </summary>
    bool IsReceptionConfirmationRequired();
}
