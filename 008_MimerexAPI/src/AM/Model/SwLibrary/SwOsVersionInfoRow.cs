/*
 * Holds operating system version fields as plain integers and one optional string; init-only
 * setters mean each value is set in an object initializer and then only read.
 */
namespace Mimerex.API.AM.Model.SwLibrary;

public class SwOsVersionInfoRow
{
    public int MajorVersion { get; init; }
    public int MinorVersion { get; init; }
    public int BuildNumber { get; init; }
    public int PlatformId { get; init; }
    public string? CSDVersion { get; init; }
    public int ServicePackMajor { get; init; }
    public int ServicePackMinor { get; init; }
    public int SuiteMask { get; init; }
    public int ProductType { get; init; }
}
