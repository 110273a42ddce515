/*
 * Carries a request to grant one data query to people and roles. The query id is fixed at
 * construction, and RunQuery starts out true.
 */
using System.Collections.Generic;

namespace Mimerex.WebApp.Models.Admin.DataQueries;

public class DataQueryAddPermissionModel
{
    public int                  QueryId     { get; set; }
    public List<int>            PersonIds   { get; set; }
    public List<int>            RoleIds     { get; set; }
    public int?                 PermissionId{ get; set; }
    public bool                 RunQuery    { get; set; } = true;

    public DataQueryAddPermissionModel(int id)
    {
        QueryId = id; 
    }
}
