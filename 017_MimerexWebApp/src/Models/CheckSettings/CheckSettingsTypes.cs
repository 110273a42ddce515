/*
 * Gives the outcome of a settings check and the kind of check made; both enums are numbered
 * implicitly from 0 in declaration order.
 */
using System.ComponentModel.DataAnnotations;

namespace Mimerex.WebApp.Models.CheckSettings
{
    public enum CheckSettingsType
    {
        Error,
        Ok,
        Warning,
    }

    public enum CheckSettingsCheckType
    {
        SdUsers,
        SdSolvers,
        SectionCoverage,
        AmLicence,
        LicenceExpiration,
        RestApiUrl,
        SectionLoadingMessages,
        EmailSubscriptionsTechnicalNotifications,
        EmailSubscriptionsProductUpdate
    }
}
