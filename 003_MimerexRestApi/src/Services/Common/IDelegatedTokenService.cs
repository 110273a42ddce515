/*
 * Asynchronously obtains a token string for the requested scope.
 */
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Services.Common
{
    public interface IDelegatedTokenService
    {
        Task<string> GetDelegatedTokenAsync(string scope);
    }
}
