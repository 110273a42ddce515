/*
 * Declares removal of a database property by id.
 */
namespace Mimerex.WebApp.Repository.Common.Interfaces;

public interface IDbPropertyRepository
{
    void Remove(int id);
}
