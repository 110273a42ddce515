/*
 * Removes an entry by its int id in one call.
 */
namespace Mimerex.WebApp.Service.Common.Interfaces
{
    public interface IDbPropertyService
    {
        void Remove(int id);
    }
}
