/*
 * Numbers eight initial setup sections from 1, so the default value 0 names no section.
 */
namespace Mimerex.WebApp.Shared;

public enum InitialSetupSection : int
{
    OrganizationsDefaults = 1,
    UserProvisioning = 2,
    MicrosoftIntune = 3,
    ServiceCatalog = 4,
    MicrosoftTeams = 5,
    OutboundInboundEmails = 6,
    AdditionalSteps = 7,
    RemoveSampleData = 8,
}
