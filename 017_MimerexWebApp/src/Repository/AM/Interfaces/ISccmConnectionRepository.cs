/*
 * Declares create, read by id, update and delete for SCCM connection records; Delete takes the
 * entity rather than an id.
 */
using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Repository.AM.Interfaces;

public interface ISccmConnectionRepository
{
    SccmConnection GetById(int id);
    void Create(SccmConnection sccmConnection);
    void Update(SccmConnection sccmConnection);
    void Delete(SccmConnection sccmConnection);
}
