/*
 * Returns the current person as a tPerson, either synchronously or asynchronously, and also
 * returns their locale id.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.Common.Service.Interfaces;

public interface ICurrentPersonService
{
    tPerson Get();
    Task<tPerson> GetAsync(CancellationToken cancellationToken = default);
    int GetLocaleId();
}
