/*
 * Exposes the current caller's context: application and SCIM app names, client IP, computer name
 * and organization.
 */
namespace Mimerex.API.Common.Service.Interfaces
{
    public interface IApplicationContextService
    {
        string ScimAppName { get; }

        string GetApplicationName();

        string GetUserIPAddress();

        string GetUserComputerName();

        string GetOrganization();
    }
}
