/*
 * Defines the user-presence Entra feature. It binds the feature to UsersPresence and the
 * UserPresence column, sets localized texts, and requests one application permission,
 * Presence.Read.All.
 */
using System.Collections.Generic;
using Mimerex.API.Context;

namespace Mimerex.WebApp.Models.Admin.Entra;

using Mimerex.WebApp.Resources;

public class UserPresenceFeatureModel : EntraFeatureModel
{
    public UserPresenceFeatureModel()
    {
        ApplicationType = IWebServiceAuthenticationProvider.ApplicationType.UsersPresence;
        DbColumn = "UserPresence";
        Label = Localization.UserPresence;
        Description = Localization.PresenceCantBeAccessed;
        ApplicationPermissions = new Dictionary<string, string>
        {
            {"a70e0c2d-e793-494c-94c4-118fa0a67f42", "Presence.Read.All"}
        };
    }
}
