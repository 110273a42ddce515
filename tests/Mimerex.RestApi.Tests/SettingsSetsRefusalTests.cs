using System.Net;
using Xunit;

namespace Mimerex.RestApi.Tests;

/// <summary>
/// The built REST API on a fresh database, signed in with an app account: the AssetSettings,
/// Modules and UserBase sets and Attachments/receivedMessage answer with the refusal of their
/// module check (no licence key is ever accepted).
/// </summary>
public class SettingsSetsRefusalTests(RestApiHost host) : IClassFixture<RestApiHost>
{
    private const string Login = "sets-client";
    private const string Password = "pässword 2";

    [Theory]
    [InlineData("/V1/assetSettings", "AmEnterpriseApiOrSnmp")]
    [InlineData("/v1/Modules", "SDorAMEnterpriseApiOrTAOrOA")]
    [InlineData("/v1/UserBase(1)", "SDorAMEnterpriseApiOrTAOrOA")]
    [InlineData("/v1/attachments/receivedMessage", "SDEnterpriseApiOrTAOrOA")]
    public async Task TheSetIsRefusedByTheModuleCheck(string path, string modules)
    {
        lock (host)
        {
            if (TestSqlServerScalar("SELECT COUNT(*) FROM dbo.tPerson WHERE sPersonLogin = @login") == 0)
            {
                AppAccount.Create(host.ConnectionString, Login, Password);
            }
        }
        var request = new HttpRequestMessage(HttpMethod.Get, path);
        request.Headers.Authorization = AppAccount.Header(Login, Password);

        var response = await host.Client.SendAsync(request);

        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        Assert.Contains($"Module {modules} is not activated.", await response.Content.ReadAsStringAsync());
    }

    private int TestSqlServerScalar(string sql) => Convert.ToInt32(Mimerex.Tests.Shared.TestSqlServer.Scalar(host.ConnectionString, sql, ("@login", Login)));
}
