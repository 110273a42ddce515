/*
 * Calls the Ocr controller with the Document Intelligence settings held in static DbProperty
 * values, so each test first sets them through Configure. The submit test points the endpoint at a
 * loopback TcpListener. ReadOneRequest captures the raw HTTP request, and the listener closes
 * without answering, so Post fails. The captured text is then checked for its path, key header and
 * JSON body. The other test checks the refusals for a disabled service and for a result location
 * off the configured host.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Mimerex.API.Common;
using Mimerex.RestApi.Controllers;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Models.Common;
using Xunit;

namespace Mimerex.RestApi.Tests;

/// <summary>
/// The Ocr set's actions, taken from the program's provider, with the Document Intelligence
/// settings pointed at this machine (the service itself can't be reached from here): the content
/// is followed to the request the service would get.
/// </summary>
[Collection(ProgramProviderCollection.Name)]
public class OcrTests(ProgramProvider program)
{
    [Fact]
    public async Task ContentIsSubmittedToTheReadModelOfTheConfiguredEndpoint()
    {
        int personId = program.NewPerson("scanning user");
        using var scope = program.Services.CreateScope();
        // Takes the one connection the service opens, reads its request and closes it unanswered.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        // Port 0 lets the system pick a free port, which is read back from LocalEndpoint to build
        // the endpoint URL.
        listener.Start();
        Configure(enabled: true, $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/");
        // Started before Post and awaited only after it, so the accept is already pending when the
        // service connects.
        var received = ReadOneRequest(listener);

        var content = Convert.ToBase64String(Encoding.ASCII.GetBytes("image bytes"));
        var ocr = program.Controller<OcrController>(scope, personId, "Ocr");
        // The connection closes with no response, so the call ends in HttpRequestException after
        // its request has been read.
        await Assert.ThrowsAsync<HttpRequestException>(() => ocr.Post(new Ocr { ContentBytes = content }, CancellationToken.None));
        listener.Stop();

        var request = await received;
        Assert.StartsWith("POST /documentintelligence/documentModels/prebuilt-read:analyze?api-version=", request);
        Assert.Contains("Ocp-Apim-Subscription-Key: test-key", request);
        Assert.EndsWith($"{{\"base64Source\":\"{content}\"}}", request);
    }

    [Fact]
    public async Task ADisabledServiceAndAForeignLocationAreRefused()
    {
        int personId = program.NewPerson("scanning user 2");
        using var scope = program.Services.CreateScope();
        Configure(enabled: false, "http://127.0.0.1:9/");

        var ocr = program.Controller<OcrController>(scope, personId, "Ocr");
        await Assert.ThrowsAsync<ForbiddenException>(() => ocr.Post(new Ocr { ContentBytes = "aW1hZ2U=" }, CancellationToken.None));
        await Assert.ThrowsAsync<BadRequestException>(() => ocr.Get("http://127.0.0.2:9/documentintelligence/documentModels/prebuilt-read/analyzeResults/1", CancellationToken.None));
    }

    /// <summary>
    /// These values are static and shared by the collection's tests, so each test sets all three
    /// before it calls the controller.
    /// </summary>
    private static void Configure(bool enabled, string endpoint)
    {
        DbProperty.DocumentIntelligence_Enabled = enabled;
        DbProperty.DocumentIntelligence_EndpointUrl = endpoint;
        DbProperty.DocumentIntelligence_Key = "test-key";
    }

    /// <summary>
    /// Reads until the blank line that ends the headers has arrived, plus the body length given by
    /// Content-Length (0 when that header is absent). With headers ending at index 180 and
    /// Content-Length 40, reading stops once 224 characters (180 + 4 + 40) are held.
    /// </summary>
    private static async Task<string> ReadOneRequest(TcpListener listener)
    {
        using var client = await listener.AcceptTcpClientAsync();
        var stream = client.GetStream();
        var request = new StringBuilder();
        var buffer = new byte[4096];
        int headerEnd, length = 0;
        do
        {
            request.Append(Encoding.UTF8.GetString(buffer, 0, await stream.ReadAsync(buffer)));
            headerEnd = request.ToString().IndexOf("\r\n\r\n", StringComparison.Ordinal);
            if (headerEnd >= 0)
            {
                var lengthHeader = request.ToString()[..headerEnd].Split("\r\n").FirstOrDefault(h => h.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase));
                length = lengthHeader == null ? 0 : int.Parse(lengthHeader["Content-Length:".Length..].Trim());
            }
        } while (headerEnd < 0 || request.Length < headerEnd + 4 + length);
        return request.ToString();
    }
}
