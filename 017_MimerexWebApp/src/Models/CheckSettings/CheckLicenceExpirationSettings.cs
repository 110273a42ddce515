/*
 * A check result that also lists product expiration strings.
 */
namespace Mimerex.WebApp.Models.CheckSettings;

public class CheckLicenceExpirationSettings: CheckSettingsItem
{
    public List<string> ProductsExpiration { get; set; } = [];
}
