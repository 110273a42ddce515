/*
 * Declares data query management: create, update, delete, enabling, per-person and per-role
 * permissions, examples and query text updates, plus reading result columns and executing the
 * query sections with Dapper parameters.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.Admin.DataQueries;
using static Mimerex.WebApp.Models.GroupMembers;
using Dapper;
using System.Collections.Generic;

namespace Mimerex.WebApp.Repository.Common.Interfaces;

public interface IDataQueryRepository
{
    void AddPermissionPerson(int id, IEnumerable<int> personIds);
    void AddPermissionRole(int id, IEnumerable<int> roleIds);
    void Create(DataQuery dataQuery);
    void Delete(int id);
    void DeletePermission(int id, IEnumerable<int> roleIds, IEnumerable<int> personIds);
    void EnableOrDisable(int id, bool enable);
    DataQuery GetById(int id);
    /// <summary>
    /// withRemoved defaults to true.
    /// </summary>
    IEnumerable<Members> GetPermissions(int id, bool withRemoved = true);
    IEnumerable<DataQuery> GetQueriesForUser(int personId);
    /// <summary>
    /// id may be null.
    /// </summary>
    bool IsNameAlreadyUsed(int? id, string name);
    void Update(DataQuery dataQuery);
    void UpdateQuery(int id, string query, string error);
    /// <summary>
    /// Metoda vytvori novy zaznam v example tabulce
    /// </summary>
    /// <param name="model"></param>
    void CreateNewExample(DataQuery model);

    int ExampleCountWithSameName(string name);
    /// <summary>
    /// GetDataQueryColumns takes a querySection that Execute does not; Execute instead takes
    /// DynamicParameters for the where conditions.
    /// </summary>
    IEnumerable<ColumnTypes> GetDataQueryColumns(string initSection, string queryParams, string querySection, string cleaningSection);
    IEnumerable<ColumnTypes> Execute(string initSection, string queryParams, string cleaningSection, DynamicParameters whereParameters);
}
