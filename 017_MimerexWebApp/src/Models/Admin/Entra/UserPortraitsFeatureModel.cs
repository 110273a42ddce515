/*
 * Defines the user-portraits Entra feature. It binds the feature to UserPortraitSynchronization
 * and the UserPortraits column, sets localized texts, and requests the single application
 * permission User.Read.All.
 */
using System.Collections.Generic;
using Mimerex.API.Context;

namespace Mimerex.WebApp.Models.Admin.Entra;

using Mimerex.WebApp.Resources;

public class UserPortraitsFeatureModel : EntraFeatureModel
{
    public UserPortraitsFeatureModel()
    {
        ApplicationType = IWebServiceAuthenticationProvider.ApplicationType.UserPortraitSynchronization;
        DbColumn = "UserPortraits";
        Label = Localization.UserPortraitsFromMicrosoftEntraId;
        Description = Localization.ImportPortraitsNeedsRights;
        ApplicationPermissions = new Dictionary<string, string>
        {
            {"df021288-bdef-4463-88db-98f22de89214", "User.Read.All"}
        };
    }
}
