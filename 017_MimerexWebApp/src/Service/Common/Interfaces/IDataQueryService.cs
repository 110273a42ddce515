/*
 * Manages DataQuery records: create, update, delete, enable or disable, and permissions for roles
 * and persons. It also offers helpers that split a query text into query, init and cleaning
 * sections and read its columns. The using static directive brings GroupMembers' nested Members
 * type into scope.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.Admin.DataQueries;
using static Mimerex.WebApp.Models.GroupMembers;

namespace Mimerex.WebApp.Service.Common.Interfaces
{
    public interface IDataQueryService
    {
        void AddPermission(int id, IEnumerable<int> roleIds, IEnumerable<int> personIds);
        void CreateOrUpdate(DataQuery dataQuery);
        void Delete(IEnumerable<int> ids);
        void DeletePermission(int id, IEnumerable<int> roleIds, IEnumerable<int> personIds);
        void EnableOrDisable(IEnumerable<int> ids, bool enable);
        DataQuery GetById(int id);
        IEnumerable<Members> GetPermissions(int id, bool withRemoved = true);
        IEnumerable<DataQuery> GetQueriesForUser(int personId);
        /// <summary>
        /// id is nullable, so the name check can run without an existing query id.
        /// </summary>
        bool IsNameAlreadyUsed(int? id, string name);
        IEnumerable<ColumnTypes> UpdateQuery(int id, string query);
        int CreateExample(DataQuery dataQuery);
        string ExtractQuerySection(string query);
        string ExtractInitSection(string query);
        IEnumerable<ColumnTypes> GetDataQueryColumns(string customQuery, int customId);
        string ExtractCleaningSection(string query);
        string ComposeStateString(string columnString);
        string FormatVariablesIntoDeclare(string initSection);
    }
}
