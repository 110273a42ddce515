/*
 * Declares column lookups by id, search within a process, suggestions for object relation fields,
 * and a check for a column in any query view.
 */
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;

namespace Mimerex.WebApp.Repository.Common.Interfaces;

public interface ICustomItemRepository
{
    bool ExistsColumnInAnyQueryView(string referencingTable, string columnName);
    IEnumerable<tColumn> FindColumnsForProcess(string searchQuery, int processId);
    tColumn GetById(int columnId);
    IEnumerable<tColumn> SuggestFieldsForObjectRelation(string searchQuery);
}
