/*
 * Defines the automatic-replies Entra feature. The constructor ties it to the AutomaticReplies
 * application type and the AutomaticReplies database column, sets localized texts, flags it as
 * preview, and requests the single application permission MailboxSettings.Read.
 */
using System.Collections.Generic;
using Mimerex.API.Context;

namespace Mimerex.WebApp.Models.Admin.Entra;

using Mimerex.WebApp.Resources;

public class AutoRepliesFeatureModel : EntraFeatureModel
{
    public AutoRepliesFeatureModel()
    {
        ApplicationType = IWebServiceAuthenticationProvider.ApplicationType.AutomaticReplies;
        DbColumn = "AutomaticReplies";
        Label = Localization.AutoRepliesLabel;
        Description = Localization.AutoRepliesDescription;
        IsPreview = true;
        ApplicationPermissions = new Dictionary<string, string>
        {
            {"40f97065-369a-49f4-947c-6a255697ae91", "MailboxSettings.Read"}
        };
    }
}
