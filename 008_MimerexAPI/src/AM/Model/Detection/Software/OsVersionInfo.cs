using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Model.Detection.Software;

/// <summary>
/// The scanned computer's OSVERSIONINFO(EX). JSON scans carry it as "osVersionInfoEx" with the
/// structure's field names (dwMajorVersion, szCSDVersion, wServicePackMajor, ...); in the archive
/// its fields are ints (the CSD version a string) in that order, the extended fields only in
/// OsVersionInfoEx.
/// </summary>
public class OsVersionInfo
{
    public int DwMajorVersion { get; set; }
    public int DwMinorVersion { get; set; }
    public int DwBuildNumber { get; set; }
    public int DwPlatformId { get; set; }
    public string SzCSDVersion { get; set; }
    public int WServicePackMajor { get; set; }
    public int WServicePackMinor { get; set; }
    public int WSuiteMask { get; set; }
    public int WProductType { get; set; }

    /// <summary>Whether the extended fields (service pack, suite, product type) were scanned.</summary>
    public bool IsExtendedStructure { get; set; }

    public OsVersionInfo()
    {
    }

    public OsVersionInfo(DetectionArchive ar, bool isExtendedStructure)
    {
        IsExtendedStructure = isExtendedStructure;
        DwMajorVersion = ar.ReadInt();
        DwMinorVersion = ar.ReadInt();
        DwBuildNumber = ar.ReadInt();
        DwPlatformId = ar.ReadInt();
        SzCSDVersion = ar.ReadString();
        if (isExtendedStructure)
        {
            WServicePackMajor = ar.ReadInt();
            WServicePackMinor = ar.ReadInt();
            WSuiteMask = ar.ReadInt();
            WProductType = ar.ReadInt();
        }
    }

    public void Store(int detectId, IDetectionRepository detectionRepository)
    {
        detectionRepository.StoreOsInfo(new tblOsVersionInfo
        {
            lintDetectId = detectId,
            intMajorVersion = DwMajorVersion,
            intMinorVersion = DwMinorVersion,
            intBuildNumber = DwBuildNumber,
            intPlatformId = DwPlatformId,
            txtCSDVersion = SzCSDVersion,
            intServicePackMajor = IsExtendedStructure ? WServicePackMajor : null,
            intServicePackMinor = IsExtendedStructure ? WServicePackMinor : null,
            intSuiteMask = IsExtendedStructure ? WSuiteMask : null,
            intProductType = IsExtendedStructure ? WProductType : null,
        });
    }
}
