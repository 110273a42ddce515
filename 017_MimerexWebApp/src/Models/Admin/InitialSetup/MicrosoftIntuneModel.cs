/*
 * Intune connector setup section, which needs both Am and endpoint-connector activation.
 * Instructions fills a localized template with the Intune help link.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Admin.Entra;
using Mimerex.WebApp.Shared.Enums;
using Mimerex.API.Common;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.Admin.InitialSetup;

public class MicrosoftIntuneModel : InitialSetupSectionBaseModel
{
    public override InitialSetupSection SectionId => InitialSetupSection.MicrosoftIntune;

    public bool IsLoggedByEntra { get; set; }

    public EntraFeatureModel Intune { get; set; } = null!;

    public bool IsIntuneFeatureEnbled { get; set; }

    public string Instructions => string.Format(Localization.InitialSetup_MicrosoftIntune_Instructions, Help.GetUrl("modules/mimerex-endpoint-management-connectors/intune/"));
    public override bool Available => ActivationHelper.IsAmActivated && ActivationHelper.IsEndpointConnectorsActivated;

    /// <summary>
    /// The section is also complete when MissingRights equals false. Intune starts as null, so it
    /// must be assigned before Completed is read.
    /// </summary>
    public override bool Completed => base.Completed || Intune.MissingRights == false;
}
