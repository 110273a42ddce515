/*
 * Whether a product is added as a software profile or as an exception.
 */
namespace Mimerex.WebApp.Models.SWProfiles
{
    public enum AddProductType
    {
        SoftwareProfile,
        SoftwareException
    }
}
