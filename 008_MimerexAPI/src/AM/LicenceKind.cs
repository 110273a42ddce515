using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM;

/// <summary>
/// Quantity kinds of a software licence (tblLicHist.LicKindId) that the software overview
/// counts apart: per user and per core; the others count per device.
/// </summary>
public enum LicenceKind
{
    User = (int)tblLicHist.LicenseKind.PerUser,
    Core = (int)tblLicHist.LicenseKind.PerPhysicalCore,
}
