/*
 * Enumerations naming each initial setup section and its progress status.
 */
namespace Mimerex.WebApp.ViewModels.Admin.InitialSetup;

/// <summary>
/// Values start at 1, so a default zero value matches no named member.
/// </summary>
public enum InitialSetupStatus
{
    Todo = 1,
    Skipped = 2,
    Completed = 3,
    Unavailable = 4
}

public enum InitialSetupSection
{
    OrganizationsDefaults = 1,
    UserProvisioning = 2,
    MicrosoftIntune = 3,
    ServiceCatalog = 4,
    MicrosoftTeams = 5,
    OutboundInboundEmails = 6,
    AdditionalSteps = 7,
    RemoveSampleData = 8
}
