/*
 * Starts the web site on its own fresh database for each test and talks to it over HTTP without
 * following redirects. One test checks that an anonymous request for the home page is sent to the
 * login page, and that this page renders a password form. The other writes a person row with a
 * stored password hash before the site starts. It then signs in through the login form with a
 * wrong password and with the right one, and checks that the home page answers Forbidden
 * afterwards.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;
using Mimerex.Tests.Shared;
using Xunit;

namespace Mimerex.Site.Tests;

/// <summary>
/// The web site started as its user starts it (its own Program, appsettings.json and the project
/// folder as working folder) on a free loopback port, against a fresh database made from Database/.
/// </summary>
public class SiteTests
{
    [Fact]
    public async Task Home_WithoutSignIn_RedirectsToTheLoginPage_WhichRenders()
    {
        using var site = new ProgramProcess("017_MimerexWebApp", "Mimerex.WebApp", TestSqlServer.NewDatabase("Site"));
        using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false })
        {
            BaseAddress = new Uri($"http://127.0.0.1:{site.Port}"),
            Timeout = TimeSpan.FromMinutes(5),
        };

        var home = await client.GetAsync("/");

        Assert.Equal(HttpStatusCode.Redirect, home.StatusCode);
        var login = home.Headers.Location!;
        // The Location header may be absolute or relative, so the path is compared in either case.
        // StartsWith leaves room for a query string after /Account/Login.
        Assert.StartsWith("/Account/Login", login.IsAbsoluteUri ? login.PathAndQuery : login.OriginalString);

        // Follows the redirect by hand, since the handler does not.
        var page = await client.GetAsync(login);
        var html = await page.Content.ReadAsStringAsync();

        Assert.Equal(HttpStatusCode.OK, page.StatusCode);
        Assert.Contains("<form", html);
        Assert.Contains("type=\"password\"", html);
    }

    [Fact]
    public async Task SignIn_WithTheRightPassword_LeadsHome_WhichTheModulesWithoutAKeyDeny()
    {
        var database = TestSqlServer.NewDatabase("SiteSignIn");
        // The person is inserted before the site starts, so the site finds this account on its
        // first request.
        using (var connection = new SqlConnection(database))
        {
            connection.Open();
            using var person = new SqlCommand(@"INSERT dbo.tPerson (sPerson, sPersonLogin, sPersonPswd, bPersonSystem, bHidden, bPersonGuest, bPersonAccountDisabled, bPersonShared, App, IsSample, iPersonLocaleId, PersonBehaviorId, dPersonCreated)
VALUES (N'Tess Tester', N'tester', @hash, 0, 0, 0, 0, 0, 0, 0, 1033, 1, GETUTCDATE())", connection);
            // The login's stored hash: SHA-1 of the password, upper-case hex.
            person.Parameters.AddWithValue("@hash", Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.ASCII.GetBytes("secret1"))));
            person.ExecuteNonQuery();
        }
        using var site = new ProgramProcess("017_MimerexWebApp", "Mimerex.WebApp", database);
        // The cookie container keeps the sign-in cookie, so the final request to "/" is made as
        // the signed-in person.
        using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() })
        {
            BaseAddress = new Uri($"http://127.0.0.1:{site.Port}"),
            Timeout = TimeSpan.FromMinutes(5),
        };

        // Reads the login form again on every call, so each post carries a fresh token taken from
        // the page it answers.
        async Task<HttpResponseMessage> SignIn(string password)
        {
            var form = await client.GetStringAsync("/Account/Login");
            var token = Regex.Match(form, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            return await client.PostAsync("/Account/Login", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["__RequestVerificationToken"] = token, ["Mode"] = "loginOnly", ["Username"] = "tester", ["Password"] = password, ["InfiniteLogin"] = "false",
            }));
        }

        var refused = await SignIn("wrong");
        // A wrong password redisplays the form with status 200 and a validation summary, with no
        // redirect.
        Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
        Assert.Contains("validation-summary-errors", await refused.Content.ReadAsStringAsync());

        var signedIn = await SignIn("secret1");
        // The right password matches the stored hash, and the client is redirected to "/".
        Assert.Equal(HttpStatusCode.Redirect, signedIn.StatusCode);
        Assert.Equal("/", signedIn.Headers.Location!.OriginalString);
        // The home screen wants the service-desk or asset module, and no key is ever accepted.
        Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync("/")).StatusCode);
    }
}
