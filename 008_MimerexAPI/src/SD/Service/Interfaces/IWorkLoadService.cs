/*
 * Declares adding, updating and deleting tWorkLoad records, with deletion by id.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Service.Interfaces;

internal interface IWorkLoadService
{
    void Add(tWorkLoad model);

    void Update(tWorkLoad model);

    void Delete(int id);
}
