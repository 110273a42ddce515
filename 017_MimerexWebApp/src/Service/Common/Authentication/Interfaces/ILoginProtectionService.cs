/*
 * Computes a delay synchronously from a login attempt number, and checks a response against a
 * LoginProtection model asynchronously.
 */
using Mimerex.WebApp.Models;

namespace Mimerex.WebApp.Service.Common.Authentication.Interfaces
{
    public interface ILoginProtectionService
    {
        int GetLoginProtectionDelay(int loginTry);

        Task<bool> ValidateAsync(LoginProtection model, string response, CancellationToken cancellationToken);
    }
}
