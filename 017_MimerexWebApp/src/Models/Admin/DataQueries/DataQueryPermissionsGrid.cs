/*
 * Lists the people and roles that hold a permission on one data query. DeclareColumns sets up a
 * checkbox, a portrait name, type, login, run flag and tenant, plus hidden person, role and
 * portrait data columns. DataQueryPermissionsSelectResponse builds one SQL text that unions person
 * grants and role grants for the grid's QueryId. CustomViewParameters turns each Name cell into
 * portrait data taken from the hidden columns. The query id goes to the client through
 * OnInitialSelect and comes back through the dictionary constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using ColumnDefinition = Mimerex.WebApp.Models.Grid.ColumnDefinition;

namespace Mimerex.WebApp.Models.Admin.DataQueries;

public class DataQueryPermissionsGrid : WebGrid
{
    /// <summary>
    /// The order here matches the Index values 0 to 4 that DeclareColumns sets by hand on the first
    /// five columns.
    /// </summary>
    public enum ColumnIds
    {
        cCheckBoxSelect,
        Name             ,
        Type             , 
        PersonLogin      ,
        RunQuery ,
        Tenant 
    };
        
    public new const string   PROFILE_NAME 	    = @"Admin\DataQueryPermissionsGrid";

    public int                QueryId            { get; set; }

    /// <summary>
    /// Columns and saved state are loaded before QueryId is assigned; here QueryId is read only
    /// when a select is built or its parameters are sent.
    /// </summary>
    public DataQueryPermissionsGrid(int queryId):base(PROFILE_NAME)
    {
        AllowHighlight     = true;

        DeclareColumns();
        LoadState();
        QueryId            = queryId;
    }

    public DataQueryPermissionsGrid(Dictionary<string, string> additionalData):base(PROFILE_NAME)
    {
        // A missing key leaves QueryId at 0, and a value that is not an integer makes int.Parse
        // throw a FormatException.
        if (additionalData.ContainsKey("QueryId"))
            QueryId        = int.Parse(additionalData["QueryId"]);

        AllowHighlight     = true;

        DeclareColumns();
        LoadState();
    }
        
    public override bool EmptyInitialSelect()           { return true;                    }
    public override string GetInitialProfileValue()     { return Resources.Localization.Admin_DataQueryPermissions_StateString;  }

    public override void OnInitialSelect(SelectCallbackResponse response)
    {
        // Sent so the dictionary constructor can restore the query id on later callbacks.
        response.AdditionalParameters["QueryId"] = QueryId.ToString();
    }
        
    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
    {
        if (model == null)
            return new DataQueryPermissionsSelectResponse(this);

        return new DataQueryPermissionsSelectResponse(model, this);
    }

    public override Dictionary<string, Object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
    {
        // Group rows have a null PersonId, so the last argument is true only for person rows. All
        // three values come from the hidden data columns declared below.
        if (dbColumn == "Name")
        {
            return PortraitModel.GetPortraitCellData(
                rowData["PersonId"], 
                rowData["Name"],
                rowData["PersonPortraitHash"],
                false,
                rowData["PersonId"] != null
            );
        }

        return base.CustomViewParameters(dbColumn, rowData);
    }
        
    public override void DeclareColumns()
    {
        // The checkbox column has no header text and no database column.
        AddColumn("", "", SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/CheckboxCell.cshtml",
                    ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter | ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox).Index            = 0;
        AddColumn(Resources.Localization.GroupSlashMember, "Name",  SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/PortraitCell.cshtml", 
                                                            ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft).Index                          = 1;
        AddColumn(Resources.Localization.Type, "Type",    SqlDbType.NVarChar, 
                                                            flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft).Index                          = 2;
        AddColumn(Resources.Localization.LoginName, "PersonLogin", SqlDbType.NVarChar, 
                                                            flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft).Index                   = 3;
        AddColumn(Resources.Localization.RunQuery, "RunQuery", SqlDbType.Bit, 
                                                            flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft).Index                        = 4;
        AddDbColumn<ColumnIds>       (Resources.Localization.Tenant, ColumnIds.Tenant, SqlDbType.NVarChar,            flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            
        // The row's key: its person's or group's name, the one column both kinds of row carry.
        AddDataColumn("Name", true);
        // These hidden values feed the portrait cell built in CustomViewParameters.
        AddDataColumn("PersonId", false);
        AddDataColumn("RoleId", false);
        AddDataColumn("PersonPortraitHash", false);
    }
        
    public override string DefaultSortExpression() 
    {
        // Sorting by name interleaves person and group rows alphabetically.
        return "Name ASC";
    }
        
    public class DataQueryPermissionsSelectResponse : SelectCallbackResponse
    {
        public DataQueryPermissionsSelectResponse(DataQueryPermissionsGrid grid) : base(grid) { }
        public DataQueryPermissionsSelectResponse(CallbackModel model, DataQueryPermissionsGrid grid) : base(model, grid) { }

        /// <summary>
        /// Both halves of the union return the same eight columns in the same order, because UNION
        /// pairs columns by position. A person grant joins tPerson and takes its login from
        /// sPersonLogin, or SamAccountName when that is null; a role grant has null person fields.
        /// RunQuery is fixed at 1 in both halves. The left joins keep rows that have no tenant,
        /// with Tenant null, and UNION rather than UNION ALL drops exact duplicate rows.
        /// </summary>
        protected override void FormatQuery()
        {
            _query = $"select \r\n" +
                     $"\t\t\t\t   sPerson as Name,\r\n" +
                     $"\t\t\t\t   @personType AS Type,\r\n" +
                     $"\t\t\t\t   iPersonId  as PersonId,\r\n" +
                     $"\t\t\t\t   null as RoleId,\r\n" +
                     $"\t\t\t\t   P.PersonPortraitHash as PersonPortraitHash,\r\n" +
                     $"\t\t\t\t   isnull(P.sPersonLogin, P.SamAccountName) as PersonLogin,\r\n" +
                     $"                   cast(1 as bit) as RunQuery,\r\n" +                   
                     $"                   t.[Name] as Tenant  \r\n\t\t\t\t   from DataQueryPermission DQP \r\n\t\t\t\t   join tPerson P on DQP.PersonId = P.iPersonId\r\n                   left join AzureAdTenant t on P.AzureAdTenantId=t.id\r\n\t\t\t\t   where DataQueryId = @queryId\r\n\t\t\t\t   \r\n\t\t\t\t   union \r\n\t\t\t\t   \r\n\t\t\t\t   select \r\n\t\t\t\t   sRole as Name,\r\n\t\t\t\t   @groupType AS Type,\r\n\t\t\t\t   null as PersonId,\r\n\t\t\t\t   iRoleId as RoleId,\r\n\t\t\t\t   null as PersonPortraitHash,\r\n\t\t\t\t   null as PersonLogin,\r\n                   cast(1 as bit) as RunQuery,\r\n                   t.[Name] as Tenant   \r\n\t\t\t\t   from DataQueryPermission DQP \r\n\t\t\t\t   join tRole R on DQP.RoleId = R.iRoleId\r\n                   left join AzureAdTenant t on R.AzureAdTenantId = t.id\r\n\t\t\t\t   where DataQueryId = @queryId";
            _whereParameters.Add("queryId", ((DataQueryPermissionsGrid)_grid).QueryId);
            // The type labels are read in the default database culture, so the text in the Type
            // column does not depend on the current viewer's culture.
            _whereParameters.Add("personType", Resources.Localization.ResourceManager.GetString("PersonShort", tLocale.GetDefaultDbCultureInfo()));
            _whereParameters.Add("groupType", Resources.Localization.ResourceManager.GetString("Group", tLocale.GetDefaultDbCultureInfo()));
        }
    }
}
