/*
 * Runs the built REST API against a fresh database seeded with one tenant, drives its SCIM
 * endpoints over HTTP as a directory would, and checks both the JSON answers and the rows left in
 * the database. ScimHost is an xUnit class fixture, so one API process, one database and one
 * tenant are shared by every test in the class, and the tests therefore use distinct user and
 * group names. Send attaches the tenant's secret as a bearer token and serializes any body as SCIM
 * JSON. Json asserts the status and parses the answer, and CreateUser builds on both to return a
 * new person's id.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Data.SqlClient;
using Mimerex.Tests.Shared;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Mimerex.RestApi.Tests;

/// <summary>
/// SCIM provisioning as a directory does it: the built REST API on a fresh database holding one
/// Entra tenant whose SCIM secret's hash is stored as the web site stores it; requests with that
/// secret create, find, patch and delete the tenant's persons (scim/Users) and roles (scim/Groups).
/// </summary>
public class ScimProvisioningTests : IClassFixture<ScimProvisioningTests.ScimHost>
{
    /// <summary>
    /// Plain secret that Send passes as the bearer token; only its hash goes into the database, so
    /// the fixture and the API must derive that hash the same way for any request to pass.
    /// </summary>
    const string Secret = "Scim-secret-of-tenant-1";
    /// <summary>
    /// Media type of every request body, and the one CreateUser expects back on a created user.
    /// </summary>
    const string ScimJson = "application/scim+json";
    readonly ScimHost host;

    public ScimProvisioningTests(ScimHost host)
    {
        this.host = host;
    }

    /// <summary>The REST API with a fresh database and one tenant holding the secret's hash.</summary>
    public sealed class ScimHost : IDisposable
    {
        readonly ProgramProcess program;

        /// <summary>
        /// Database made for this fixture; the API process and the direct SQL checks both use this
        /// string.
        /// </summary>
        public string ConnectionString { get; } = TestSqlServer.NewDatabase("RestScim");
        public int TenantId { get; }
        public HttpClient Client { get; }

        public ScimHost()
        {
            // The hash as the web site's Entra settings store it and ScimAuth computes it: SHA-256 of
            // the secret's UTF-16 bytes, in lowercase hex.
            var hash = Convert.ToHexStringLower(SHA256.HashData(Encoding.Unicode.GetBytes(Secret)));
            // The tenant row is written before the API process starts, so it is already there when
            // the first request comes in.
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                // SCOPE_IDENTITY returns the new tenant's key as a decimal, hence the
                // Convert.ToInt32 below; the tenant's external id is a fresh GUID on each run.
                using var insert = new SqlCommand("INSERT dbo.AzureAdTenant (AzureTenantId, Name, ScimSecretTokenHash, ScimSecretTokenHashLastGenerated) VALUES (@tenant, N'Contoso', @hash, GETUTCDATE()); SELECT SCOPE_IDENTITY()", connection);
                insert.Parameters.AddWithValue("@tenant", Guid.NewGuid().ToString());
                insert.Parameters.AddWithValue("@hash", hash);
                TenantId = Convert.ToInt32(insert.ExecuteScalar());
            }
            // Started with the same connection string, so the API reads the tenant just inserted.
            program = new ProgramProcess("019_MimerexRestApi", "Mimerex.RestApi", ConnectionString);
            Client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{program.Port}") };
        }

        /// <summary>
        /// Runs a query on the fixture's database with named parameters and returns its first
        /// value; the tests use it to check rows the API wrote.
        /// </summary>
        public object Scalar(string sql, params (string Name, object Value)[] parameters) => TestSqlServer.Scalar(ConnectionString, sql, parameters);

        public void Dispose()
        {
            // The client is disposed before the process it talks to.
            Client.Dispose();
            program.Dispose();
        }
    }

    /// <summary>
    /// Builds one request and sends it through the shared client. A null secret leaves the
    /// Authorization header out, while a wrong secret still sends one. A body is turned into a
    /// JObject first, so anonymous objects and dictionaries both serialize to plain JSON.
    /// </summary>
    async Task<HttpResponseMessage> Send(HttpMethod method, string url, object body = null, string secret = Secret)
    {
        var request = new HttpRequestMessage(method, url);
        if (secret != null)
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", secret);
        if (body != null)
            request.Content = new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, ScimJson);
        return await host.Client.SendAsync(request);
    }

    /// <summary>
    /// Reads the body before asserting, so a wrong status shows both code and text, e.g. "409:
    /// {...}"; the body must be a JSON object, because JObject.Parse throws on empty or array text.
    /// </summary>
    static async Task<JObject> Json(HttpResponseMessage response, HttpStatusCode expected)
    {
        var text = await response.Content.ReadAsStringAsync();
        Assert.True(response.StatusCode == expected, $"{(int)response.StatusCode}: {text}");
        return JObject.Parse(text);
    }

    /// <summary>
    /// Posts a SCIM user whose userName also serves as its work email, with a fresh externalId on
    /// each call, and returns the id the API gave it as a string.
    /// </summary>
    async Task<string> CreateUser(string userName, string givenName, string familyName)
    {
        var response = await Send(HttpMethod.Post, "/scim/Users", new Dictionary<string, object>
        {
            ["schemas"] = new[] { "urn:ietf:params:scim:schemas:core:2.0:User" },
            ["externalId"] = Guid.NewGuid().ToString(),
            ["userName"] = userName,
            ["active"] = true,
            ["displayName"] = $"{givenName} {familyName}",
            ["name"] = new { givenName, familyName, formatted = $"{givenName} {familyName}" },
            ["emails"] = new[] { new { type = "work", primary = true, value = userName } },
        });
        var created = await Json(response, HttpStatusCode.Created);
        // The created user must come back as SCIM JSON, not as plain application/json.
        Assert.Equal(ScimJson, response.Content.Headers.ContentType?.MediaType);
        return (string)created["id"];
    }

    [Fact]
    public async Task UserIsCreatedFoundByUserNamePatchedAndDeleted()
    {
        var id = await CreateUser("barbara@contoso.test", "Barbara", "Jensen");

        // The SCIM id is the person's numeric key: that person row must carry the login and belong
        // to the fixture's tenant.
        Assert.Equal(host.TenantId, Convert.ToInt32(host.Scalar("SELECT AzureAdTenantId FROM tPerson WHERE iPersonId = @id AND sPersonLogin = N'barbara@contoso.test'", ("@id", int.Parse(id)))));
        // The filter expression holds spaces and quotes, so it is URL-escaped.
        var found = await Json(await Send(HttpMethod.Get, "/scim/Users?filter=" + Uri.EscapeDataString("userName eq \"barbara@contoso.test\"")), HttpStatusCode.OK);
        Assert.Equal(1, (int)found["totalResults"]);
        Assert.Equal(id, (string)found["Resources"][0]["id"]);
        Assert.Equal("Jensen", (string)found["Resources"][0]["name"]["familyName"]);

        // Two Replace operations in one PatchOp. The answer is expected to be 204 with no body, so
        // the changes are checked by reading the user back.
        var patched = await Send(HttpMethod.Patch, $"/scim/Users/{id}", new Dictionary<string, object>
        {
            ["schemas"] = new[] { "urn:ietf:params:scim:api:messages:2.0:PatchOp" },
            ["Operations"] = new object[]
            {
                new { op = "Replace", path = "name.familyName", value = "Smith" },
                new { op = "Replace", path = "displayName", value = "Barbara Smith" },
            },
        });
        Assert.Equal(HttpStatusCode.NoContent, patched.StatusCode);
        var read = await Json(await Send(HttpMethod.Get, $"/scim/Users/{id}"), HttpStatusCode.OK);
        Assert.Equal("Smith", (string)read["name"]["familyName"]);
        Assert.Equal("Barbara Smith", (string)read["displayName"]);

        // After the delete, SCIM no longer finds the user (404), but its row stays in tPerson with
        // dPersonRemoved set; a DBNull there would cast to null and fail NotNull.
        Assert.Equal(HttpStatusCode.NoContent, (await Send(HttpMethod.Delete, $"/scim/Users/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Send(HttpMethod.Get, $"/scim/Users/{id}")).StatusCode);
        Assert.NotNull(host.Scalar("SELECT dPersonRemoved FROM tPerson WHERE iPersonId = @id", ("@id", int.Parse(id))) as DateTime?);
    }

    [Fact]
    public async Task GroupIsCreatedWithItsMemberAsTheTenantsRoleAndDeleted()
    {
        var memberId = await CreateUser("adele@contoso.test", "Adele", "Vance");

        var group = await Json(await Send(HttpMethod.Post, "/scim/Groups", new Dictionary<string, object>
        {
            ["schemas"] = new[] { "urn:ietf:params:scim:schemas:core:2.0:Group" },
            ["externalId"] = Guid.NewGuid().ToString(),
            ["displayName"] = "Contoso printers",
            ["members"] = new[] { new { value = memberId } },
        }), HttpStatusCode.Created);
        // A group id carries a leading 'g' before the role key, e.g. "g12" gives role 12.
        var roleId = int.Parse(((string)group["id"]).TrimStart('g'));

        Assert.Equal(host.TenantId, Convert.ToInt32(host.Scalar("SELECT AzureAdTenantId FROM tRole WHERE iRoleId = @id AND sRole = N'Contoso printers'", ("@id", roleId))));
        // The member named in the request becomes exactly one link row between the role and the
        // person.
        Assert.Equal(1, Convert.ToInt32(host.Scalar("SELECT COUNT(*) FROM tRolePerson WHERE liRolePersonRoleId = @role AND liRolePersonPersonId = @person", ("@role", roleId), ("@person", int.Parse(memberId)))));
        var read = await Json(await Send(HttpMethod.Get, $"/scim/Groups/{group["id"]}"), HttpStatusCode.OK);
        Assert.Equal(memberId, (string)read["members"].Single()["value"]);

        Assert.Equal(HttpStatusCode.NoContent, (await Send(HttpMethod.Delete, $"/scim/Groups/{group["id"]}")).StatusCode);
        // Unlike a deleted user, a deleted group leaves no row behind in tRole.
        Assert.Equal(0, Convert.ToInt32(host.Scalar("SELECT COUNT(*) FROM tRole WHERE iRoleId = @id", ("@id", roleId))));
    }

    [Fact]
    public async Task SecondGroupOfTheSameNameIsRefusedAsADuplicate()
    {
        // Holds only schemas and displayName; the same object is posted twice.
        var body = new { schemas = new[] { "urn:ietf:params:scim:schemas:core:2.0:Group" }, displayName = "Contoso finance" };
        await Json(await Send(HttpMethod.Post, "/scim/Groups", body), HttpStatusCode.Created);

        // The second post must get 409 with a JSON message naming the group, and no second role
        // row may appear.
        var second = await Json(await Send(HttpMethod.Post, "/scim/Groups", body), HttpStatusCode.Conflict);

        Assert.Equal("Group with name Contoso finance already exists.", (string)second["message"]);
        Assert.Equal(1, Convert.ToInt32(host.Scalar("SELECT COUNT(*) FROM tRole WHERE sRole = N'Contoso finance'")));
    }

    [Fact]
    public async Task RequestWithoutTheTenantsSecretIsRefused()
    {
        // A request with no Authorization header and one with a wrong bearer secret both get 401.
        // The second one is a write, and the count after it shows that no role was made.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Send(HttpMethod.Get, "/scim/Users?filter=" + Uri.EscapeDataString("userName eq \"x\""), secret: null)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await Send(HttpMethod.Post, "/scim/Groups", new { displayName = "Intruders" }, secret: "not-the-secret")).StatusCode);
        Assert.Equal(0, Convert.ToInt32(host.Scalar("SELECT COUNT(*) FROM tRole WHERE sRole = N'Intruders'")));
    }
}
