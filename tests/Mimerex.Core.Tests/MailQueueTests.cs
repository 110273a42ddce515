/*
 * Follows a notification mail from end to end. The test seeds an SMTP row and a helpdesk section
 * in the fixture's database. It then asks the notification service of a freshly wired scope to
 * answer a rejected message. Last, it reads the newest row of the MailMessage table and parses its
 * EML bytes. The constructor points the library's database context at the fixture, so the library
 * and the test's own SQL use the same database.
 */
using System.Text;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.Context;
using Mimerex.Context.Provider;
using Xunit;

namespace Mimerex.Core.Tests;

/// <summary>
/// A mail built by 008's notification code (the answer to a rejected incoming message) is queued
/// as EML bytes and reads back through the Rebex stand-in with its subject, addresses, body and
/// attachment.
/// </summary>
[Collection("LibraryLifecycle")]
public class MailQueueTests : IClassFixture<SqlServerFixture>
{
    readonly SqlServerFixture server;

    public MailQueueTests(SqlServerFixture server)
    {
        this.server = server;
        MimerexContext.DbContextProvider = new AsyncDbContextProvider(() => server.ConnectionString);
    }

    [Fact]
    public void RejectedMessageAnswer_IsQueuedAndRoundTripsThroughSaveAndLoad()
    {
        using (var connection = new SqlConnection(server.ConnectionString))
        {
            connection.Open();
            // Deleting tSmtp first leaves exactly one SMTP row. Section 901 is the id passed to
            // the notification below, and its e-mail is expected as the sender of the answer.
            using var setup = new SqlCommand(
                "DELETE tSmtp; INSERT INTO tSmtp (sSmtpAddress, nSmtpPort) VALUES (@smtp, '25');" +
                "INSERT INTO tHdSection (iHdSectionId, sHdSection, sHdSectionEmail) VALUES (@id, @name, @email);", connection);
            setup.Parameters.AddWithValue("@smtp", "127.0.0.1");
            setup.Parameters.AddWithValue("@id", 901);
            setup.Parameters.AddWithValue("@name", "Helpdesk");
            setup.Parameters.AddWithValue("@email", "desk@example.com");
            setup.ExecuteNonQuery();
        }

        using (var scope = WiringTests.NewScope())
        {
            var incoming = new System.Net.Mail.MailMessage();
            incoming.Attachments.Add(new System.Net.Mail.Attachment(new MemoryStream(Encoding.UTF8.GetBytes("log line")), "error.log", "text/plain"));
            scope.ServiceProvider.GetRequiredService<INotificationServiceFactory>().Create().NotifyUserOnMessageRejected(
                901, "Jan Novak", "jan@example.com", "desk@example.com", "2026-12-13 10:00", null,
                "FW: Printer broken", "The printer on floor 2 is broken.", null, incoming.Attachments);
        }

        byte[] eml;
        using (var connection = new SqlConnection(server.ConnectionString))
        {
            connection.Open();
            // Takes the row with the highest id, which is the mail queued by the call above as
            // long as nothing else queues mail in between.
            using var read = new SqlCommand("SELECT TOP 1 EmlMail FROM MailMessage ORDER BY id DESC", connection);
            eml = (byte[])read.ExecuteScalar()!;
        }
        var message = new Rebex.Mail.MailMessage();
        message.Load(new MemoryStream(eml));

        // The answer's subject is expected to replace the incoming FW: prefix with RE:.
        Assert.Equal("RE: Printer broken", message.Subject);
        Assert.Equal("desk@example.com", message.From[0].Address);
        Assert.Equal("jan@example.com", message.To[0].Address);
        Assert.Contains("The printer on floor 2 is broken.", message.BodyText);
        Assert.Contains("The printer on floor 2 is broken.", message.BodyHtml);
        var attachment = Assert.Single(message.Attachments);
        Assert.Equal("error.log", attachment.FileName);
    }
}
