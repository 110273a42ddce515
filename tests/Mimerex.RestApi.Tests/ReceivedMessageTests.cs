using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Mimerex.RestApi.Controllers;
using Mimerex.Tests.Shared;
using Xunit;

namespace Mimerex.RestApi.Tests;

/// <summary>
/// Attachments/receivedMessage, its action taken from the program's provider: the mail message
/// sent as the body is stored for the web site's ticket-from-mail page, which reads it by the id
/// answered.
/// </summary>
[Collection(ProgramProviderCollection.Name)]
public class ReceivedMessageTests(ProgramProvider program)
{
    [Fact]
    public async Task TheMessageSentIsStoredUnderTheIdAnswered()
    {
        int personId = program.NewPerson("outlook user");
        var eml = Encoding.ASCII.GetBytes("From: a@example.test\r\nTo: desk@example.test\r\nSubject: Printer\r\n\r\nThe printer is out of paper.\r\n");
        using var scope = program.Services.CreateScope();
        var attachments = program.Controller<AttachmentsController>(scope, personId, "Attachments");
        attachments.HttpContext.Request.Body = new MemoryStream(eml);

        var answer = await attachments.ReceivedMessage(CancellationToken.None);

        // As the web site's TicketFromMailModel reads it.
        var stored = (byte[])TestSqlServer.Scalar(program.ConnectionString, "SELECT EmlMail FROM ReceivedMessage WHERE id = @id", ("@id", answer.Id))!;
        Assert.Equal(eml, stored);
    }
}
