/*
 * Sends authenticated GETs to the REST API hosted by the RestApiHost fixture and expects a 403
 * carrying the module names of each path's check, while a wrong password gets a 401. The
 * constructor runs for every test, so a static set records which hosts already have the app
 * account, and each host creates it once.
 */
using System.Net;
using Xunit;

namespace Mimerex.RestApi.Tests;

/// <summary>
/// The built REST API on a fresh database, signed in with an app account: every entity set of the
/// EDM that has a controller answers its GET, here with the refusal of the module check (no
/// licence key is ever accepted); a wrong password stays outside.
/// </summary>
public class EntitySetTests : IClassFixture<RestApiHost>
{
    private const string Login = "api-client";
    private const string Password = "pässword 1";

    private readonly HttpClient client;

    public EntitySetTests(RestApiHost host)
    {
        client = host.Client;
        // Locking on the host stops two constructors from both creating the account on that host's
        // database.
        lock (host)
        {
            if (!created.Contains(host))
            {
                AppAccount.Create(host.ConnectionString, Login, Password);
                created.Add(host);
            }
        }
    }

    /// <summary>
    /// Static, so it outlives the per-test instances; it is keyed by host because each fixture has
    /// its own connection string.
    /// </summary>
    private static readonly HashSet<RestApiHost> created = [];

    private async Task<HttpResponseMessage> Get(string path, string password = Password)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, path);
        // AppAccount.Header builds the header from the login and the given password, which
        // defaults to the account's real one.
        request.Headers.Authorization = AppAccount.Header(Login, password);
        return await client.SendAsync(request);
    }

    [Theory]
    [InlineData("/v1/Objects", "SDOrAMEnterpriseApiOrSnmp")]
    [InlineData("/V1/objects?$filter=isActive eq true and kindId eq 29", "SDOrAMEnterpriseApiOrSnmp")]
    [InlineData("/V1/objects/1", "SDOrAMEnterpriseApiOrSnmp")]
    [InlineData("/V1/objectTypes?$top=9999", "SDOrAMEnterpriseApiOrSnmp")]
    [InlineData("/V1/snmpObjectTypes?$top=9999", "AmEnterpriseApiOrSnmp")]
    [InlineData("/V1/systemSettings", "SDOrAMEnterpriseApiOrSnmp")]
    [InlineData("/webhooks/suggestallobjectproperties", "SDOrAMEnterpriseApiOrSnmp")]
    [InlineData("/v1/Tickets", "SDEnterpriseApiOrTAOrOA")]
    [InlineData("/v1/Users", "SDorAMEnterpriseApiOrTAOrOA")]
    [InlineData("/v1/Me", "SDorAMEnterpriseApiOrTAOrOA")]
    [InlineData("/v1/Services", "SDEnterpriseApiOrTAOrOA")]
    [InlineData("/v1/mails/AAMkAD1/recipients", "OA")]
    [InlineData("/v1/Acts(1)", "SDEnterpriseApiOrTAOrOA")]
    [InlineData("/v1/Attachments(1)", "SDEnterpriseApiOrTAOrOA")]
    [InlineData("/v1/columns/1/SuggestValues(query='a',serviceId=1)", "SDEnterpriseApiOrTAOrOA")]
    [InlineData("/v1/Groups", "SDOrAMEnterpriseApi")]
    [InlineData("/v1/Groups(1)/users(2)", "SDOrAMEnterpriseApi")]
    [InlineData("/v1/Organizations(1)", "SDOrAMEnterpriseApi")]
    [InlineData("/v1/Ocr?operationLocation=x", "AMEnterpriseApi")]
    public async Task TheSetIsRefusedByTheModuleCheck(string path, string modules)
    {
        var response = await Get(path);

        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        // The paths vary in casing, keys, functions and query options, and each is checked against
        // the exact module list its check reports.
        Assert.Contains($"Module {modules} is not activated.", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task AWrongPasswordIsUnauthorized()
    {
        // Authentication fails before any module check is reached, giving 401 rather than 403.
        var response = await Get("/v1/Tickets", "wrong");

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }
}
