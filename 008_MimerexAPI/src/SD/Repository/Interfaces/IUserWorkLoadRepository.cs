/*
 * Declares basic create, read, update and delete of tWorkLoad records keyed by int id.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Repository.Interfaces
{
    public interface IUserWorkLoadRepository
    {
        tWorkLoad GetById(int id);
        void Add(tWorkLoad model);
        void Update(tWorkLoad model);
        void Delete(int rightId);
    }
}
