/*
 * Declares data access for rebuilding a query view: reading property kinds, the view's current
 * definition and its columns, and running raw SQL.
 */
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;

namespace Mimerex.API.Common.Repository.Interfaces
{
    public interface IQueryViewUpdaterRepository
    {
        IEnumerable<KindStruct> GetPropertyKinds(string preferredProperties, int top = 100);

        void ExecuteSqlStatement(string sqlStatement);

        string GetCurrentQueryDefinition(string viewName);

        IEnumerable<string> GetExistingColumnNames(string query);
    }
}
