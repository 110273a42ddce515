/*
 * Declares synchronous reads of a named property value and a nullable integration token.
 */
namespace Mimerex.RestApi.Repositories.Common.Interfaces;

public interface IPropertyRepository
{
    public string GetValue(string propertyName);
    public string? GetDevOpsIntegrationToken(string tokenNumber);
}
