/*
 * Software section of a scan: OS version, registry entries and scanned folders.
 */
namespace Mimerex.API.AM.Model.SwLibrary;

public record SwSoftwareDto(
    SwOsVersionInfoExDto OsVersionInfoEx,
    SwRegistryEntryDto[] RegistryList,
    SwFolderDto[] FileList);
