/*
 * Drives the web site's first run over HTTP. Each test makes its own fresh database, starts the
 * site on it, and uses a client that keeps cookies and doesn't follow redirects, so a redirect's
 * target can be checked and the sign-in made by registering carries over to later requests.
 * Register reads the login page for its anti-forgery token and posts the registration form. Scalar
 * reads single values straight from the database to confirm what the site stored.
 */
using System.Net;
using System.Text.RegularExpressions;
using Mimerex.Tests.Shared;
using Xunit;

namespace Mimerex.Site.Tests;

/// <summary>
/// The web site's first run on a fresh database made from Database/: the first person registers as
/// the administrator and is sent to the licence key page, where no key is ever accepted.
/// </summary>
public class FirstRunTests
{
    /// <summary>
    /// With redirects not followed, a 302 and its Location header reach the test. The cookie
    /// container carries the sign-in cookie from one request to the next.
    /// </summary>
    static HttpClient Client(ProgramProcess site) => new(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() })
    {
        BaseAddress = new Uri($"http://127.0.0.1:{site.Port}"),
        Timeout = TimeSpan.FromMinutes(5),
    };

    /// <summary>
    /// Takes the hidden anti-forgery value from a form page. The pattern expects the attributes in
    /// name, type, value order; with no match it yields an empty string rather than throwing.
    /// </summary>
    static string Token(string html) => Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;

    static int Scalar(string database, string sql) => Convert.ToInt32(TestSqlServer.Scalar(database, sql));

    // The login page of a database with no administrator shows the registration form, which
    // registers the first administrator and signs them in.
    static async Task<HttpResponseMessage> Register(HttpClient client)
    {
        // This page must be fetched by the same client that posts. ASP.NET Core pairs the form's
        // anti-forgery token with a cookie set alongside it.
        var login = await client.GetStringAsync("/Account/Login");
        // The registration form on the login page shows that the database has no administrator
        // yet.
        Assert.Contains("action=\"/Register/Create\"", login);
        return await client.PostAsync("/Register/Create", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["__RequestVerificationToken"] = Token(login), ["Username"] = "admin", ["Password"] = "Secret-123", ["Password2"] = "Secret-123",
        }));
    }

    [Fact]
    public async Task FirstPerson_Registers_IsSignedInWithTheSampleData_AndIsSentToTheLicenceKeyPage()
    {
        // A new database for each test, so every test meets the first-run state.
        var database = TestSqlServer.NewDatabase("FirstRun");
        using var site = new ProgramProcess("017_MimerexWebApp", "Mimerex.WebApp", database);
        using var client = Client(site);

        var registered = await Register(client);

        // A redirect to "/" rather than a redisplayed form means the registration was accepted.
        Assert.Equal(HttpStatusCode.Redirect, registered.StatusCode);
        Assert.Equal("/", registered.Headers.Location!.OriginalString);
        // Exactly one person with the login admin exists, and a password is stored for it.
        Assert.Equal(1, Scalar(database, "SELECT COUNT(*) FROM dbo.tPerson WHERE sPersonLogin = N'admin' AND sPersonPswd IS NOT NULL"));
        // After the first registration, the AllowRegistration property reads 0.
        Assert.Equal(0, Scalar(database, "SELECT iPropertyValue FROM dbo.tProperty WHERE sProperty = N'AllowRegistration'"));
        // Registering also adds the sample rows: 6 people and 8 tickets flagged IsSample.
        Assert.Equal(6, Scalar(database, "SELECT COUNT(*) FROM dbo.tPerson WHERE IsSample = 1"));
        Assert.Equal(8, Scalar(database, "SELECT COUNT(*) FROM dbo.tHdTicket WHERE IsSample = 1"));
        // The spaces around ERROR keep the match to a standalone word in the site's output.
        Assert.DoesNotContain(" ERROR ", site.Output);

        var home = await client.GetAsync("/");
        // Once signed in, the home page sends the client to the key page instead of the login
        // page.
        Assert.Equal(HttpStatusCode.Redirect, home.StatusCode);
        Assert.Equal("/License/EnterKey", home.Headers.Location!.OriginalString);
        var enterKey = await client.GetStringAsync("/License/EnterKey");
        // The key form posts back to its own address with an ActivationKey field.
        Assert.Contains("action=\"/License/EnterKey\"", enterKey);
        Assert.Contains("name=\"ActivationKey\"", enterKey);
    }

    [Fact]
    public async Task TypedKey_IsRefused_AndNothingIsStored()
    {
        var database = TestSqlServer.NewDatabase("FirstRunKey");
        using var site = new ProgramProcess("017_MimerexWebApp", "Mimerex.WebApp", database);
        using var client = Client(site);
        // Registering first signs this client in as the administrator before the key page is used.
        Assert.Equal(HttpStatusCode.Redirect, (await Register(client)).StatusCode);

        // Each post fetches the key page again, so it carries a fresh token.
        async Task<HttpResponseMessage> Post(string key) => await client.PostAsync("/License/EnterKey", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["__RequestVerificationToken"] = Token(await client.GetStringAsync("/License/EnterKey")), ["ActivationKey"] = key,
        }));

        var empty = await Post("");
        // An empty key gets 200 with a validation error on ActivationKey, not a redirect.
        Assert.Equal(HttpStatusCode.OK, empty.StatusCode);
        Assert.Contains("field-validation-error\" data-valmsg-for=\"ActivationKey\"", await empty.Content.ReadAsStringAsync());

        var typed = await Post("MIMEREX-0000-1111-2222-3333");
        // A typed key passes the form and redirects to /License. Even so, no tDb row gains an
        // sDbActivation value.
        Assert.Equal(HttpStatusCode.Redirect, typed.StatusCode);
        Assert.Equal("/License", typed.Headers.Location!.OriginalString);
        Assert.Equal(0, Scalar(database, "SELECT COUNT(*) FROM dbo.tDb WHERE sDbActivation IS NOT NULL"));
        // The overview lists no module: none is activated.
        var overview = await client.GetAsync("/License/Index");
        Assert.Equal(HttpStatusCode.OK, overview.StatusCode);
        Assert.DoesNotContain("license__module", await overview.Content.ReadAsStringAsync());
    }
}
