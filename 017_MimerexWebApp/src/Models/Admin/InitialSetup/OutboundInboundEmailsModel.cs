/*
 * Form model for the email setup section, holding the mail server connection type, application
 * registration values, mailbox and outbound addresses, and a target service id.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Shared.Enums;

namespace Mimerex.WebApp.Models.Admin.InitialSetup;

public class OutboundInboundEmailsModel : InitialSetupSectionBaseModel
{
    public override InitialSetupSection SectionId => InitialSetupSection.OutboundInboundEmails;

    /// <summary>
    /// New forms start with Microsoft Graph API selected as the connection type.
    /// </summary>
    public int MailServerConnectionTypeId { get; set; } = (int)MailServerConnectionType.MailServerConnectionTypeId.MicrosoftGraphApi;

    public string? ApplicationClientId { get; set; }

    public string? ApplicationTenantId { get; set; }

    public string? ClientSecret { get; set; }

    public string? MailboxAddress { get; set; }

    public string? OutboundAddress { get; set; }

    public int LoadIntoServiceId { get; set; }

    public bool ConfiguredElsewhere { get; set; }

    public override bool Available => ActivationHelper.IsSdActivated || ActivationHelper.IsAmActivated;

    /// <summary>
    /// ConfiguredElsewhere alone is enough to count as complete.
    /// </summary>
    public override bool Completed => base.Completed || ConfiguredElsewhere;
}
