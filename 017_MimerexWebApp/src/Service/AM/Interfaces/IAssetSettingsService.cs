/*
 * Gets and sets asset assignment and asset check settings, and lists print report templates for a
 * set of type ids.
 */
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;

namespace Mimerex.WebApp.Service.AM.Interfaces
{
    public interface IAssetSettingsService
    {
        AssetAssignmentSettings GetAssetAssignmentSettings();

        /// <summary>
        /// Returns a bool, as SetAssetCheckSettings does, so each setter reports its outcome to the
        /// caller.
        /// </summary>
        bool SetAssetAssignmentSettings(AssetAssignmentSettings newSettings);

        List<PrintReportTemplate> GetPrintReportTemplates(IEnumerable<int> typeIds);

        AssetCheckSettings GetAssetCheckSettings();

        bool SetAssetCheckSettings(AssetCheckSettings newSettings);
    }
}
