
/*
 * Contract with one check, AutoAssignLicenseExists, answered as true or false without arguments.
 */
namespace Mimerex.Asset.Lib.Repository;

public interface ILicenseRepository
{
    bool AutoAssignLicenseExists();
}
