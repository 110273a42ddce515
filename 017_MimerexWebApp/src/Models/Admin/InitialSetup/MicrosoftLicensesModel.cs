/*
 * Microsoft licenses setup section, available only with software asset management activation.
 * Completion can also come from the feature model the caller assigns.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Admin.Entra;
using Mimerex.WebApp.Shared.Enums;
using Mimerex.API.Common;

namespace Mimerex.WebApp.Models.Admin.InitialSetup;

public class MicrosoftLicensesModel : InitialSetupSectionBaseModel
{
    public override InitialSetupSection SectionId => InitialSetupSection.MicrosoftLicenses;

    public bool IsLoggedByEntra { get; set; }

    public EntraFeatureModel MicrosoftLicenses { get; set; } = null!;

    public bool IsMicrosoftLicensesEnabled { get; set; }

    public override bool Available => ActivationHelper.IsSoftwareAssetManagementActivated;

    /// <summary>
    /// MissingRights equal to false marks the section complete. MicrosoftLicenses starts as null
    /// and must be set before this is read.
    /// </summary>
    public override bool Completed => base.Completed || MicrosoftLicenses.MissingRights == false;
}
