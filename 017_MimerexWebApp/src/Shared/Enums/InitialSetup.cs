/*
 * Numbers the initial setup sections and their statuses from 1, so a default zero value matches
 * neither enum.
 */
namespace Mimerex.WebApp.Shared.Enums;

public enum InitialSetupSection
{
    OrganizationsDefaults = 1,
    UserProvisioning,
    MicrosoftIntune,
    ServiceCatalog,
    MicrosoftTeams,
    MicrosoftLicenses,
    OutboundInboundEmails,
    Reporting,
    AdditionalSteps,
    RemoveSampleData
}

public enum InitialSetupStatus
{
    Todo = 1,
    Skipped,
    Completed,
    Unavailable
}
