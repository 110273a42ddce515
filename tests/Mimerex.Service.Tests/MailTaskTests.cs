/*
 * Tests the service's mail tasks against the loopback dovecot and postfix of the mail collection.
 * Settings are written through SQL, mail goes in over SMTP and is read back over IMAP, and each
 * task is run once through the service host. One test turns an incoming mail into a ticket and a
 * tagged reply into an act on that ticket. Another sends a queued message into a mailbox, and the
 * last checks that the EWS reader leaves the process-wide certificate callback unset when the
 * setting is absent.
 */
using MailKit;
using MailKit.Net.Imap;
using MailKit.Net.Smtp;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MimeKit;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Service.Services;
using Mimerex.Service.Tasks;
using Xunit;

namespace Mimerex.Service.Tests;

/// <summary>
/// The mail tasks against Debian's mail servers on loopback (MailServers): the section's mailbox
/// and the outbound SMTP server set in the product's own settings (tHdSection's IMAP columns, tSmtp).
/// </summary>
[Collection("mail")]
public class MailTaskTests : ServiceDatabase
{
    private readonly MailServers servers;

    public MailTaskTests(MailServers servers) : base("servicemail")
    {
        this.servers = servers;
    }

    /// <summary>
    /// Creates a ticket type with one state, a section with the fixed id 13 whose mailbox login is
    /// its own address on the test IMAP server, the section's tag pair, and a default SLA right for
    /// the requester in that section. Returns the section id.
    /// </summary>
    int Desk(string mailbox, int requester)
    {
        int typeId = Scalar("INSERT dbo.TicketType (TicketType) VALUES (N'Incident'); SELECT SCOPE_IDENTITY()");
        Execute("INSERT dbo.TicketState (TicketTypeId, TicketStateBehaviorId, TicketState) VALUES (@typeId, 1, N'New')", new { typeId });
        // MailServerConnectionTypeId 4: IMAP
        Execute(@"INSERT dbo.tHdSection (iHdSectionId, sHdSection, TicketTypeId, sHdSectionMessageTagPrefix, sHdSectionMessageTagSuffix, sHdSectionEmail,
                MailServerConnectionTypeId, sHdSectionImapServer, ImapPort, bHdSectionImapSsl, sHdSectionMailboxLogin, sHdSectionMailboxPassword)
            VALUES (13, N'Helpdesk', @typeId, N'[#', N']', @mailbox, 4, @host, @port, 0, @mailbox, @password)",
            new { typeId, mailbox, host = MailServers.Host, port = MailServers.ImapPort, password = MailServers.Password });
        // The section's tag pair, as saving a section stores it (SectionRepository.AddMessageTags).
        Execute("INSERT dbo.HdSectionMessageTag (Prefix, Suffix) VALUES (N'[#', N']')");
        int slaId = Scalar("INSERT dbo.tSla (sSla, nSlaDeadlineHours, nSlaReactionHours) VALUES (N'Standard', 24, 4); SELECT SCOPE_IDENTITY()");
        Execute("INSERT dbo.tSlaRights (liSlaRightsSlaId, liHdSectionId, liSlaRightsPersonId, bSlaRightsDefault) VALUES (@slaId, 13, @requester, 1)", new { slaId, requester });
        return 13;
    }

    static void Send(MimeMessage message)
    {
        using var smtp = new SmtpClient();
        smtp.Connect(MailServers.Host, MailServers.SmtpPort, MailKit.Security.SecureSocketOptions.None);
        smtp.Send(message);
        smtp.Disconnect(true);
    }

    /// <summary>
    /// Reconnects on every pass so newly delivered mail is seen, polling every 300 ms. After 20 s
    /// it returns whatever it has, so a short list fails the caller's assert rather than throwing
    /// here.
    /// </summary>
    static IList<MimeMessage> Inbox(string user, int atLeast)
    {
        for (var until = DateTime.UtcNow.AddSeconds(20); ; Thread.Sleep(300))
        {
            using var imap = new ImapClient();
            imap.Connect(MailServers.Host, MailServers.ImapPort, MailKit.Security.SecureSocketOptions.None);
            imap.Authenticate(user, MailServers.Password);
            imap.Inbox.Open(FolderAccess.ReadOnly);
            var messages = Enumerable.Range(0, imap.Inbox.Count).Select(i => imap.Inbox.GetMessage(i)).ToList();
            imap.Disconnect(true);
            if (messages.Count >= atLeast || DateTime.UtcNow > until)
                return messages;
        }
    }

    static MimeMessage Mail(string from, string to, string subject, string text, string? inReplyTo = null)
    {
        var message = new MimeMessage();
        message.From.Add(MailboxAddress.Parse(from));
        message.To.Add(MailboxAddress.Parse(to));
        message.Subject = subject;
        if (inReplyTo != null) message.InReplyTo = inReplyTo;
        message.Body = new TextPart("plain") { Text = text };
        return message;
    }

    [Fact]
    public async Task MailboxReaderTask_MailBecomesATicketAndAReplyToItsNotificationAnAct()
    {
        const string desk = "helpdesk@example.test";
        // The mail's sender address matches this person, and the later query finds the ticket by
        // this requester.
        int requester = Person("Karel Novy", "karel@example.test");
        int section = Desk(desk, requester);

        Send(Mail("karel@example.test", desk, "Printer is jammed", "The printer on floor 2 does not print."));
        // Waiting for delivery first ensures the reader task finds the mail in the mailbox.
        Assert.Single(Inbox(desk, 1));

        await Run<MailboxReaderTask>();

        Assert.True(Scalar("SELECT COUNT(*) FROM dbo.tHdTicket") == 1, Logged);
        int ticket = Scalar("SELECT iHdTicketId FROM dbo.tHdTicket WHERE sHdTicket = N'Printer is jammed' AND liHdTicketHdSectionId = @section AND liHdTicketUserPersonId = @requester", new { section, requester });
        Assert.Equal(1, Scalar("SELECT COUNT(*) FROM dbo.tAct WHERE liActHdTicketId = @ticket", new { ticket }));
        Assert.Contains("floor 2", (string)Value("SELECT TOP 1 ActHtml FROM dbo.tAct WHERE liActHdTicketId = @ticket", new { ticket })!);

        // The requester answers the ticket's notification: its subject carries the ticket's tag.
        Send(Mail("karel@example.test", desk, $"RE: Printer is jammed [#{ticket}]", "It works again after a restart."));
        // Exactly two messages means the first mail was still in the mailbox after the first run.
        Assert.Equal(2, Inbox(desk, 2).Count);

        await Run<MailboxReaderTask>();

        Assert.True(Scalar("SELECT COUNT(*) FROM dbo.tAct WHERE liActHdTicketId = @ticket", new { ticket }) == 2, Logged);
        // Because the tag in the subject routed the reply to the existing ticket, the section
        // still holds one ticket.
        Assert.Equal(1, Scalar("SELECT COUNT(*) FROM dbo.tHdTicket WHERE liHdTicketHdSectionId = @section", new { section }));
    }

    [Fact]
    public async Task MailSenderTask_SendsAQueuedMailIntoTheRecipientsMailbox()
    {
        // SendEmailMethodTypeId 3: SMTP with a user name and password (none here: the server takes mail from loopback)
        Execute("DELETE dbo.tSmtp; INSERT dbo.tSmtp (sSmtpAddress, nSmtpPort, bSmtpSsl, SendEmailMethodTypeId) VALUES (@host, @port, 0, 3)",
            new { host = MailServers.Host, port = MailServers.SmtpPort.ToString() });
        // Queued as the product's notifications queue theirs.
        var message = new Rebex.Mail.MailMessage { Subject = "Your request was solved", BodyText = "The new laptop is ready." };
        message.From.Add(new Rebex.Mime.Headers.MailAddress("servicedesk@example.test"));
        message.To.Add(new Rebex.Mime.Headers.MailAddress("eva@example.test"));
        // Queuing runs on the tenant's flow so the queue service writes into this test's database,
        // and the row count confirms the message is stored before the task runs.
        InTenant(sp => { sp.GetRequiredService<IMailQueueService>().Queue(message); return 0; });
        Assert.Equal(1, Scalar("SELECT COUNT(*) FROM dbo.MailMessage"));

        await Run<MailSenderTask>();

        // An emptied queue together with a delivered copy shows that the task sent the message
        // through postfix, which passed it to dovecot over LMTP.
        Assert.True(Scalar("SELECT COUNT(*) FROM dbo.MailMessage") == 0, Logged);
        var received = Assert.Single(Inbox("eva@example.test", 1));
        Assert.Equal("Your request was solved", received.Subject);
        Assert.Contains("The new laptop is ready.", received.TextBody);
    }

    [Fact]
    public void EwsReader_WithoutTheValidationSetting_LeavesTheProcessCertificateCheckAlone()
    {
        // A configuration that does not name DoCertificateValidation: certificates are validated.
        var configuration = new ConfigurationBuilder().Build();
        // The callback is process-wide, so it is cleared first; the final assert then shows that
        // the reader did not install one.
        System.Net.ServicePointManager.ServerCertificateValidationCallback = null;
        InTenant(sp =>
        {
            // ActivatorUtilities passes the given configuration to the constructor's matching
            // parameter and resolves the remaining parameters from the provider.
            var reader = ActivatorUtilities.CreateInstance<EwsReaderService>(sp, configuration);
            // No Exchange server here: reading fails after the certificate rule is applied.
            Assert.ThrowsAny<Exception>(() => reader.ReadMails(new Mimerex.Service.Infrastructure.EmailClient.EwsClient(), new Mimerex.API.Common.Model.Database.tHdSection(), new Dictionary<string, int>(), CancellationToken.None));
            return 0;
        });
        Assert.Null(System.Net.ServicePointManager.ServerCertificateValidationCallback);
    }
}
