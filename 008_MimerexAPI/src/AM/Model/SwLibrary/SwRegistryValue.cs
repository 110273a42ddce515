/*
 * Registry value row; RegPath starts as an empty string rather than null.
 */
namespace Mimerex.API.AM.Model.SwLibrary;

public class SwRegistryValue
{
    public int RegKeyId { get; init; }
    public string RegPath { get; init; } = "";
    public string? RegKey { get; init; }
    public string? RegValue { get; init; }
}
