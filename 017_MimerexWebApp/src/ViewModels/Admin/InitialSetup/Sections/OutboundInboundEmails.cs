/*
 * Form model for the email step of initial setup: Exchange server, application client and tenant
 * ids, client secret, mailbox and outbound addresses, LoadIntoServiceId and a configured-elsewhere
 * flag.
 */
namespace Mimerex.WebApp.ViewModels.Admin.InitialSetup.Sections;

public class OutboundInboundEmails
{
    public string ExchangeServer { get; set; }
    public string ApplicationClientId { get; set; }
    public string ApplicationTenantId { get; set; }
    public string ClientSecret { get; set; }
    public string MailboxAddress { get; set; }
    public string OutboundAddress { get; set; }
    public int LoadIntoServiceId { get; set; }
    public bool ConfiguredElsewhere { get; set; }
}
