/*
 * Reads and inserts icons; the name and class lookups return int? ids that can be empty, unlike
 * GetById.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Repository.Interfaces;

public interface IIconRepository
{
    tblIcon GetById(int id);
    int Insert(tblIcon icon);
    int? GetIdByName(string name);
    int? GetIdByObjectClass(int classId);
}
