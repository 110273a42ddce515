/*
 * Declares obtaining a token for a scope; the result may be null.
 */
namespace Mimerex.RestApi.Services.Common.Interfaces;

public interface IDelegatedTokenService
{
    Task<string?> GetDelegatedTokenAsync(string scope);
}
