/*
 * Tracks an import record by the int id that Create returns; the setters, Get and SetJobId take
 * that id.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Repository.Interfaces;

public interface IImportRepository
{
    int Create(Import model);
    void SetFinished(int id, bool error = false);
    void SetCheckFinished(int id, bool error);
    /// <summary>
    /// The created and updated counts and the created object id default to 0, so a progress update
    /// may pass only the percentage and printout.
    /// </summary>
    void SetProgress(int id, int progress, string printout, int countCreated = 0, int countUpdated = 0, int createdObjectId = 0);
    void SetError(int id, bool error);
    Import Get(int id);
    void SetJobId(int id, long jobId);
}
