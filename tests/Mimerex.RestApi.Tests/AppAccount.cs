using Microsoft.Data.SqlClient;
using Mimerex.PortalLibs;

namespace Mimerex.RestApi.Tests;

/// <summary>
/// An app account (tPerson.App = 1, a login and the SHA-1 of its password, as WebPerson.AuthorizeApp
/// checks them) in a database, and the Basic header that signs in with it.
/// </summary>
public static class AppAccount
{
    public static int Create(string connectionString, string login, string password)
    {
        using var connection = new SqlConnection(connectionString);
        connection.Open();
        using var command = new SqlCommand(@"INSERT dbo.tPerson (sPerson, sPersonLogin, sPersonPswd, bPersonSystem, bHidden, bPersonGuest, bPersonAccountDisabled, bPersonShared, App, IsSample, iPersonLocaleId, PersonBehaviorId, dPersonCreated)
            VALUES (@login, @login, @password, 0, 0, 0, 0, 0, 1, 0, 1033, 1, GETUTCDATE()); SELECT SCOPE_IDENTITY()", connection);
        command.Parameters.AddWithValue("@login", login);
        command.Parameters.AddWithValue("@password", WebPerson.CalculateSha1(password));
        return Convert.ToInt32(command.ExecuteScalar());
    }

    public static System.Net.Http.Headers.AuthenticationHeaderValue Header(string login, string password) =>
        new("Basic", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{login}:{password}")));
}
