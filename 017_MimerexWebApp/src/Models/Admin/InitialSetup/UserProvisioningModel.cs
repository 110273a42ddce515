/*
 * Models the user-provisioning step of initial setup. It holds the Entra feature models and
 * enabled flags for portraits, presence, automatic replies, calendar and shifts, whether a SCIM
 * token was generated, and the SCIM REST API URL. Text picks the localized help text and link
 * according to whether sign-in is through Entra. The step is offered when ActivationHelper reports
 * IsSdActivated or IsAmActivated.
 */
using Mimerex.WebApp.Models.Admin.Entra;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Shared.Enums;

namespace Mimerex.WebApp.Models.Admin.InitialSetup;

public class UserProvisioningModel : InitialSetupSectionBaseModel
{
    public override InitialSetupSection SectionId => InitialSetupSection.UserProvisioning;

    public bool IsLoggedByEntra { get; set; }

    public EntraFeatureModel Portraits { get; set; }
    public EntraFeatureModel UserPresence { get; set; }
    public EntraFeatureModel AutoReplies { get; set; }
    public EntraFeatureModel Calendar { get; set; }
    public EntraFeatureModel Shifts { get; set; }

    public bool IsPortraitsFeatureEnabled { get; set; }
    public bool IsUserPresenceFeatureEnabled { get; set; }
    public bool IsAutoRepliesFeatureEnabled { get; set; }
    public bool IsCalendarFeatureEnabled { get; set; }
    public bool IsShiftsFeatureEnabled { get; set; }
    public bool IsTokenGenerated { get; set; }

    public string Text
    {
        get
        {
            // Entra sign-in pairs the Entra text with the initial-setup help page; otherwise the
            // Windows text is paired with the authentication guide.
            if (IsLoggedByEntra)
            {
                return string.Format(Localization.InitialSetup_UserProvisioning_Text_Entra, Infrastructure.Help.GetUrl("ui/administration/initial-setup/user-provisioning"));
            }

            return string.Format(Localization.InitialSetup_UserProvisioning_Text_Windows, Infrastructure.Help.GetUrl("admin-guide/users/authentication/"));
        }
    }

    public override bool Available => Infrastructure.ActivationHelper.IsSdActivated || Infrastructure.ActivationHelper.IsAmActivated;

    public override bool Completed
    {
        get
        {
            // Because && binds tighter than ||, this reads as base.Completed OR (none of the five
            // features reports missing rights AND a token exists). A null MissingRights counts as
            // false. For example, with base.Completed false and Calendar.MissingRights true, the
            // result is false even when IsTokenGenerated is true. Unless base.Completed is true,
            // all five models must be non-null before this is read.
            if (base.Completed
                || !Portraits.MissingRights.GetValueOrDefault()
                && !UserPresence.MissingRights.GetValueOrDefault()
                && !AutoReplies.MissingRights.GetValueOrDefault()
                && !Calendar.MissingRights.GetValueOrDefault()
                && !Shifts.MissingRights.GetValueOrDefault()
                && IsTokenGenerated)
            {
                return true;
            }

            return false;
        }
    }

    public string ScimRestApiUrl { get; set; }
}
