/*
 * Gives each application area a fixed number: Admin 0, AM 1, SD 2.
 */
namespace Mimerex.WebApp.Models
{
    public enum AppIds
    {
        Admin = 0,
        AM = 1,
        SD = 2,
    }
}
