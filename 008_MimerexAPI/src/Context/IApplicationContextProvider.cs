/*
 * Supplies per-request context: the current person id, the application name, the user's IP and
 * computer name, the database, the organization and the connection string.
 */
namespace Mimerex.API.Context;

public interface IApplicationContextProvider
{

    int GetCurrentPersonId();

    string GetApplicationName();

    string GetUserIPAddress();

    string GetUserComputerName();

    string GetDatabaseName();

    string GetOrganization();

    string GetConnectionString();
}
