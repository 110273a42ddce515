namespace Mimerex.API.AM.Model.SwLibrary;

/// <summary>
/// OSVERSIONINFOEX — os_details.
/// Propert nazvy dle MSDN (DwMajorVersion, SzCSDVersion, ...).
/// SzCSDVersion NIKDY null.
/// </summary>
public record SwOsVersionInfoExDto(
    int DwMajorVersion,
    int DwMinorVersion,
    int DwBuildNumber,
    int DwPlatformId,
    string SzCSDVersion,
    int WServicePackMajor,
    int WServicePackMinor,
    int WSuiteMask,
    int WProductType
);
