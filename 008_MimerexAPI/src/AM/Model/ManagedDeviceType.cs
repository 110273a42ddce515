/*
 * Managed device kinds, with Computer as 0 and MobilePhone as 1.
 */
namespace Mimerex.API.AM.Model
{
    public enum ManagedDeviceType
    {
        Computer,
        MobilePhone
    }
}
