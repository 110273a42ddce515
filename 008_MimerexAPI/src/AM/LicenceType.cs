using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM;

/// <summary>
/// Types of a software licence (tblLicHist.LicTypeId) that the software overview treats apart.
/// </summary>
public enum LicenceType
{
    Multi = (int)tblLicHist.LicenseType.UnlimitedVolume,
    Float = (int)tblLicHist.LicenseType.Floating,
    // Client access licences: the SQL names type 5 "CAL"; they cover no installation.
    Using = 5,
}
