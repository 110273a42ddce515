namespace Mimerex.RestApi.Services.AM.Interfaces;

/// <summary>
/// Asset check settings.
/// </summary>
public interface IAssetCheckService
{
    /// <summary>
    /// Function returns information whether the asset check process is active (Value of SettingsCode 41 is equal 1).
    /// </summary>    
    bool IsAssetConfirmationByResponsibleUsersActive();            
}
