/*
 * Stores saved SQL data queries and the people and roles allowed to run them, and describes the
 * columns a query would return. Every method gets a ScopeInfo from ConnectionScope.Get and runs
 * its Dapper call on that scope's connection and transaction. Permissions are rows linking a query
 * to either a person or a role. A user's queries are found through direct person rows or through
 * membership of a linked role. FormatQuery wraps caller-supplied SQL sections around
 * sys.dm_exec_describe_first_result_set, so Execute and GetDataQueryColumns return column names,
 * types and errors rather than data.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Collections.Generic;

namespace Mimerex.WebApp.Repository.Common;

public class DataQueryRepository : IDataQueryRepository
{
    public void AddPermissionPerson(int id, IEnumerable<int> personIds)
    {
        using (ScopeInfo scope = ConnectionScope.Get())
        {
            var sql = $"INSERT INTO DataQueryPermission" +
                $"                             (DataQueryId, PersonId)" +
                $"                            SELECT @id, P.iPersonId" +
                $"                              FROM tPerson P" +
                $"                             WHERE P.iPersonId in @personIds and P.iPersonId NOT IN(select PersonId from DataQueryPermission where DataQueryId = @id and PersonId is not null)";
            scope.Connection.Execute(sql, new { id, personIds }, scope.Transaction);
        }
    }

    /// <summary>
    /// Same pattern as AddPermissionPerson, applied to roles: only ids present in tRole and not yet
    /// linked to this query get a row.
    /// </summary>
    public void AddPermissionRole(int id, IEnumerable<int> roleIds)
    {
        using (ScopeInfo scope = ConnectionScope.Get())
        {
            var sql = $"INSERT INTO DataQueryPermission" +
                $"                             (DataQueryId, RoleId)" +
                $"                            SELECT @id, R.iRoleId" +
                $"                              FROM tRole R" +
                $"                             WHERE R.iRoleId in @roleIds and R.iRoleId NOT IN(select RoleId from DataQueryPermission where DataQueryId = @id and RoleId is not null)";
            scope.Connection.Execute(sql, new { id, roleIds }, scope.Transaction);
        }
    }

    public void Create(DataQuery dataQuery)
    {
        using (ScopeInfo scope = ConnectionScope.Get())
        {
            scope.Connection.Insert(dataQuery, scope.Transaction);
        }
    }

    /// <summary>
    /// Runs two statements in one batch: it removes the query row and the saved grid layout profile
    /// value tied to this query. Because id is an int, only digits enter the string; id 7 targets
    /// the value name ending in DataQueryResultGrid_7.
    /// </summary>
    public void Delete(int id)
    {
        using (ScopeInfo scope = ConnectionScope.Get())
        {
            var sql = $"delete DataQuery where id = @id" +
                $"                             delete ProfileValue where ValueName = 'Software\\ALC\\Service Desk\\Layout\\Admin\\DataQueryResultGrid_{id}'";

            scope.Connection.Execute(sql, new { id }, scope.Transaction);
        }
    }

    /// <summary>
    /// Removes this query's rows that match any given person id or any given role id, so one call
    /// can drop persons and roles together.
    /// </summary>
    public void DeletePermission(int id, IEnumerable<int> roleIds, IEnumerable<int> personIds)
    {
        using (ScopeInfo scope = ConnectionScope.Get())
        {
            var sql = $"delete DataQueryPermission where DataQueryId = @id and (PersonId in @personIds or RoleId in @roleIds)";
            scope.Connection.Execute(sql, new { id, roleIds, personIds }, scope.Transaction);
        }
    }

    public void EnableOrDisable(int id, bool enable)
    {
        using (ScopeInfo scope = ConnectionScope.Get())
        {
            var sql = $"update DataQuery set IsEnabled = @enable where id = @id";

            scope.Connection.Execute(sql, new { id, enable }, scope.Transaction);
        }
    }

    public IEnumerable<Models.Admin.DataQueries.ColumnTypes> Execute(string initSection, string queryParams, string cleaningSection, DynamicParameters whereParameters)
    {
        var sql = FormatQuery(initSection, queryParams, cleaningSection);
        
        using (ScopeInfo scope = ConnectionScope.Get())
        {
            return scope.Connection.Query<Models.Admin.DataQueries.ColumnTypes>(sql, whereParameters, scope.Transaction);
        }
    }

    public IEnumerable<Models.Admin.DataQueries.ColumnTypes> GetDataQueryColumns(string initSection, string queryParams, string querySection, string cleaningSection)
    {
        var sql = FormatQuery(initSection, queryParams, cleaningSection);
        
        using (ScopeInfo scope = ConnectionScope.Get())
        {
            return scope.Connection.Query<Models.Admin.DataQueries.ColumnTypes>(sql, new { query = querySection }, scope.Transaction);
        }
    }

    private string FormatQuery(string initSection, string queryParams, string cleaningSection)
    {
        var parameters = queryParams == string.Empty ? "NULL" : "@params";
        // Each described column is joined to sys.types to get its type name. A column with an
        // error has a null type id, so it matches every sys.types row; Type is forced to '' for
        // such rows, and distinct collapses them to one row carrying the error message.
        var secondSql = $"select distinct \r\n" +
                        $"\t                            t.name Name, \r\n" +
                        $"\t                            case when t.error_state is not null then '' else o.name end Type, \r\n" +
                        $"\t                            t.system_type_id TypeId, \r\n" +
                        $"\t                            column_ordinal as [Order],\r\n" +
                        $"\t                            t.error_state as HasError,\r\n" +
                        $"\t                            t.error_message as ErrorMessage\r\n" +
                        $"                            FROM sys.dm_exec_describe_first_result_set (@query, {parameters}, 0)  t\r\n" +
                        $"\t                            cross apply sys.types o\r\n" +
                        $"                            where (t.system_type_id =  o.user_type_id) or (t.system_type_id is null and t.error_state is not null)\r\n" +
                        $"\t\t\t\t\t\t\torder by column_ordinal\r\n" +
                        $"                            ";

        var fullQuery = $@"
            {initSection}
            {queryParams}
            {secondSql}
            {cleaningSection}";

        return fullQuery;
    }

    /// <summary>
    /// Dapper.Contrib looks the row up by key and returns null when no row has this id.
    /// </summary>
    public DataQuery? GetById(int id)
    {
        using (ScopeInfo scope = ConnectionScope.Get())
        {
            return scope.Connection.Get<DataQuery>(id, scope.Transaction);
        }
    }

    /// <summary>
    /// Lists persons (IsGroup 0) and roles (IsGroup 1) linked to the query in one result, with
    /// Login falling back from sPersonLogin to SamAccountName. With withRemoved false, persons with
    /// a removal date are left out, but roles are never filtered.
    /// </summary>
    public IEnumerable<Models.GroupMembers.Members> GetPermissions(int id, bool withRemoved = true)
    {
        using (ScopeInfo scope = ConnectionScope.Get())
        {
            var sql = $"select" +
                $"		0 as IsGroup," +
                $"		P.sPerson as Name," +
                $"		isnull(P.sPersonLogin, P.SamAccountName) as Login," +
                $"		P.iPersonId as Id," +
                $"       P.PersonPortraitHash as PersonPortraitHash" +
                $"	from tPerson P" +
                $"	inner join DataQueryPermission DQP on P.iPersonId = DQP.PersonId" +
                $"	where DQP.DataQueryId = @id {(withRemoved ? "" : "and P.dPersonRemoved IS NULL")} " +
                $"" +
                $"	union" +
                $"" +
                $"	select" +
                $"		1 as IsGroup," +
                $"		R.sRole as Name," +
                $"		'' as Login," +
                $"        R.iRoleId as Id," +
                $"        null as PersonPortraitHash" +
                $"	from tRole R" +
                $"	inner join DataQueryPermission DQP on R.iRoleId = DQP.RoleId" +
                $"	where DQP.DataQueryId = @id";
            return scope.Connection.Query<Models.GroupMembers.Members>(sql, new { id }, scope.Transaction);
        }
    }

    /// <summary>
    /// Returns a query if the person is linked directly or belongs to a linked role, and excludes
    /// disabled queries. Distinct removes repeats when both paths or several roles match, and
    /// results are sorted by name.
    /// </summary>
    public IEnumerable<DataQuery> GetQueriesForUser(int personId)
    {
        using (ScopeInfo scope = ConnectionScope.Get())
        {
            var sql = $"select distinct DQ.* from DataQuery DQ" +
                $"	inner join DataQueryPermission DQP on DQ.id = DQP.DataQueryId" +
                $"	left join tRolePerson RP on RP.liRolePersonRoleId = DQP.RoleId" +
                $"	where (DQP.PersonId = @personId or RP.liRolePersonPersonId = @personId) and DQ.IsEnabled = 1 order by DQ.Name";
            return scope.Connection.Query<DataQuery>(sql, new { personId }, scope.Transaction);
        }
    }

    /// <summary>
    /// True only when the name belongs to a different query. With a row id 5 named X, (5, X) gives
    /// false, while (null, X) or (8, X) gives true; only the first matching id is compared.
    /// </summary>
    public bool IsNameAlreadyUsed(int? id, string name)
    {
        using (ScopeInfo scope = ConnectionScope.Get())
        {
            var sql = $"select id from DataQuery where Name = @name";
            var dataQueryId = scope.Connection.QueryFirstOrDefault<int?>(sql, new { name }, scope.Transaction);

            return dataQueryId != null && dataQueryId != id;
        }
    }

    public void Update(DataQuery dataQuery)
    {
        using (ScopeInfo scope = ConnectionScope.Get())
        {
            scope.Connection.Update(dataQuery, scope.Transaction);
        }
    }

    public void UpdateQuery(int id, string query, string error)
    {
        using (ScopeInfo scope = ConnectionScope.Get())
        {
            var sql = $"update DataQuery set SqlQuery = @query, ErrorMessage = @error where id = @id";

            scope.Connection.Execute(sql, new { id, query, error }, scope.Transaction);
        }
    }

    public void CreateNewExample(DataQuery model)
    {
        using (ScopeInfo scope = ConnectionScope.Get())
        {
            scope.Connection.Insert(model, scope.Transaction);
        }
    }

    /// <summary>
    /// Counts queries whose name contains the text anywhere, so Sales also counts Sales 2 and Old
    /// Sales; % or _ inside name act as LIKE wildcards.
    /// </summary>
    public int ExampleCountWithSameName(string name)
    {
        using (ScopeInfo scope = ConnectionScope.Get())
        {
            var sql = $"select count(*) from DataQuery where Name like '%' + @name + '%'";

            return scope.Connection.ExecuteScalar<int>(sql, new { name }, scope.Transaction);
        }
    }
}
