/*
 * Declares tblDict lookups by class id, with Exists accepting null, and renaming of a type.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;

namespace Mimerex.API.Common.Repository.Interfaces;

public interface IDictRepository
{
    bool Exists(int? classId);
    tblDict GetByClassId(int classId);
    void UpdateTypeName(int typeId, string name);
}
