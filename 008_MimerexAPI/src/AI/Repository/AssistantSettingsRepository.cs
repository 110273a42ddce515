/*
 * Reads the AI assistant's configuration from two sources: a JSON property value that is
 * deserialized into a settings object, and boolean flags stored in custom-field tables. The flags
 * are read with Dapper queries run inside a scope taken from the shared database context. Each
 * flag query first checks sys.columns, so a missing column yields false rather than an SQL error.
 * The ticket and section checks share one private helper and differ only in the table and id
 * column they pass.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using Newtonsoft.Json;
using NLog;
using Mimerex.API.AI.Repository.Interfaces;

namespace Mimerex.API.AI.Repository
{
  internal class AssistantSettingsRepository : RepositoryBase, IAssistantSettingsRepository
  { 
    private readonly IPropertyRepository propertyRepository;
    public AssistantSettingsRepository(IDbContext dbContext, IPropertyRepository propertyRepository) : base(dbContext)
    {
      this.propertyRepository = propertyRepository;
    }

    /// <summary>
    /// When the property is empty or its JSON fails to parse, this returns a default settings
    /// object, and a parse error is logged only at trace level.
    /// </summary>
    public AssistantSettings Get()
    {
      Log.Trace("");
      try
      {
        string settings = propertyRepository.ServiceDeskAIAssistant_Settings.Value;
        if (!string.IsNullOrEmpty(settings))
        {
          AssistantSettings settingsObject = JsonConvert.DeserializeObject<AssistantSettings>(settings);
          return settingsObject;
        }
      }
      catch (System.Exception ex)
      {
        Log.Trace(ex, "Error while parsing {PropertyName} property.", nameof(propertyRepository.ServiceDeskAIAssistant_Settings));
      }
      return new AssistantSettings();
    }

    public bool IsAssistantFindTicketsSolutionEnabled()
    {
      Log.Trace("");
      using (var scope = dbContext.GetScope())
      {
        // The column is selected through sp_executesql so the batch still compiles when the column
        // does not exist. The result is true if any section row has the flag set, and null, which
        // becomes false, if none does.
        var enabled = scope.Connection.QueryFirstOrDefault<bool?>(
          @"if exists (select 1 from sys.columns where name = N'AssistantFindTicketsSolution' and object_id = OBJECT_ID(N'dbo.tHdSectionCust'))
begin
    exec sp_executesql N'
	    select top 1 AssistantFindTicketsSolution
	    from tHdSectionCust sc
        where sc.AssistantFindTicketsSolution = 1'
end
else
begin
	select 0
end",
          transaction: scope.Transaction);
        return enabled ?? false;
      }
    }

    bool IsSettingsFromCustEnabled(int entityId, string columnIdName, string tableName, string columnName)
    {
      Log.Trace("{EntityId}, {ColumnName}", entityId, columnName);
      using (var scope = dbContext.GetScope())
      {
        // The column name is sent as a parameter and bracketed with QUOTENAME inside the dynamic
        // SQL. The table and id column names come from the two public callers.
        string query =
            $@"if exists (select 1 from sys.columns where name = @columnName and object_id = OBJECT_ID(N'dbo.{tableName}'))
begin
    declare @sql nvarchar(max) = N'select ' + QUOTENAME(@columnName) + N' from {tableName} where {columnIdName} = @entityId'
    exec sp_executesql @sql, N'@entityId int', @entityId
end
else
begin
	select 0
end";
        var enabled = scope.Connection.QueryFirstOrDefault<bool?>(
          query,
          param: new
          {
            entityId = entityId,
            columnName = columnName
          },
          transaction: scope.Transaction);
        // An entity with no matching row returns null, which maps to false.
        return enabled ?? false;
      }
    }

    public bool IsSettingsFromTicketCustEnabled(int ticketId, string columnName)
    {
      Log.Trace("{TicketId}, {ColumnName}", ticketId,  columnName);
      return IsSettingsFromCustEnabled(ticketId, "liHdTicketId", "tHdTicketCust", columnName);
    }

    public bool IsSettingsFromSectionCustEnabled(int serviceId, string columnName)
    {
      Log.Trace("{ServiceId}, {ColumnName}", serviceId, columnName);
      return IsSettingsFromCustEnabled(serviceId, "liHdSectionId", "tHdSectionCust", columnName);
    }

    public bool IsDbSemanticSearchAvailable()
    {
      Log.Trace("");
      using (var scope = dbContext.GetScope())
      {
        // ExecuteScalar returns 0 when the query yields no row, so the result is 1 only when a
        // type named vector exists.
        var dbSearchAvailable = scope.Connection.ExecuteScalar<int>(
          @"SELECT 1 FROM sys.types WHERE name = 'vector'",
          transaction: scope.Transaction);
        return dbSearchAvailable == 1;
      }
    }
  }
}
