/*
 * Runs the settings checks asynchronously into a CheckSettingsModel, reads license module statuses
 * and license detail synchronously, and looks up the organization name asynchronously.
 */
using Mimerex.WebApp.Models.CheckSettings;
using Mimerex.WebApp.Models.License;

namespace Mimerex.WebApp.Service.Common.Interfaces
{
    public interface ICheckSettingsService
    {
        Task<CheckSettingsModel> RunAllChecksAsync(CancellationToken cancellationToken);
        List<LicenseModuleStatus> GetModuleStatuses();
        LicenseDetailModel GetLicenseDetail();
        Task<string> GetOrganizationNameAsync(CancellationToken cancellationToken);
    }
}
