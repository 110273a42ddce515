/*
 * Sets context info in one call, with an optional person id that defaults to null.
 */
namespace Mimerex.WebApp.Service.Common.Interfaces
{
    public interface IUtilsService
    {
        void SetContextInfo(int? personId = null);
    }
}
