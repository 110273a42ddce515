/*
 * Reads the AI assistant's settings and feature switches from two sources: a JSON property
 * obtained through the injected property repository, and optional customer columns in the
 * service-desk ticket and section tables. Before reading a customer column, each database check
 * asks sys.columns whether it exists, so schemas without it answer false instead of failing. A
 * separate probe checks whether the database defines a type named vector.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Repository.Implementation;
using Mimerex.Context.DB;
using Dapper;
using Newtonsoft.Json;

namespace Mimerex.API.AI.Repository.Implementation
{
    internal class AssistantSettingsRepository : RepositoryBase, IAssistantSettingsRepository
    {
        private readonly IPropertyRepository propertyRepository;

        public AssistantSettingsRepository(IDbContext dbContext, IPropertyRepository propertyRepository)
            : base(dbContext)
        {
            this.propertyRepository = propertyRepository;
        }

        /// <summary>
        /// Null or empty JSON, or JSON that throws while parsing, yields a new default
        /// AssistantSettings. A parse failure is logged only at trace level before falling through
        /// to that default.
        /// </summary>
        public AssistantSettings Get()
        {
            Log.Trace();
            try 
            {
                var setting = propertyRepository.ServiceDeskAIAssistant_Settings.Value;
                if (!string.IsNullOrEmpty(setting))
                {
                    var result = JsonConvert.DeserializeObject<AssistantSettings>(setting);
                    return result;
                }
            } 
            catch (Exception ex) 
            {
                Log.Trace(ex, "Error while parsing {PropertyName} property.", nameof(propertyRepository.ServiceDeskAIAssistant_Settings));
            }
            return new AssistantSettings();
        }

        public bool IsAssistantFindTicketsSolutionEnabled()
        {
            Log.Trace();
            // The select runs through sp_executesql so the batch still compiles on databases where
            // the column is missing. The result is true when at least one section row has the flag
            // set to 1. No matching row gives null, which maps to false.
            string query = @"if exists (select 1 from sys.columns where name = N'AssistantFindTicketsSolution' and object_id = OBJECT_ID(N'dbo.tHdSectionCust'))
begin
    exec sp_executesql N'
	    select top 1 AssistantFindTicketsSolution
	    from tHdSectionCust sc
        where sc.AssistantFindTicketsSolution = 1'
end
else
begin
	select 0
end";
            using (var connectionScope = dbContext.GetScope())
            {
                var result = connectionScope.Connection.QueryFirstOrDefault<bool?>(query, transaction: connectionScope.Transaction);
                return result ?? false;
            }
        }

        private bool IsSettingsFromCustEnabled(int entityId, string columnIdName, string tableName, string columnName)
        {
            Log.Trace("{EntityId}, {ColumnName}", entityId, columnName);
            using (var connectionScope = dbContext.GetScope())
            {

                // Only columnName is a bound parameter and is wrapped with QUOTENAME. tableName
                // and columnIdName are spliced into the text by C# interpolation. For ticket 42
                // and column X, this returns X from the tHdTicketCust row where liHdTicketId = 42.
                // A missing column selects 0, and a missing row or NULL value gives null; both end
                // as false. If several rows match, the first is used.
                var query = $@"if exists (select 1 from sys.columns where name = @columnName and object_id = OBJECT_ID(N'dbo.{tableName}'))
begin
    declare @sql nvarchar(max) = N'select ' + QUOTENAME(@columnName) + N' from {tableName} where {columnIdName} = @entityId'
    exec sp_executesql @sql, N'@entityId int', @entityId
end
else
begin
	select 0
end";
                var result = connectionScope.Connection.QueryFirstOrDefault<bool?>(query, new { entityId, columnName }, transaction: connectionScope.Transaction);
                return result ?? false;
            }
        }

        public bool IsSettingsFromTicketCustEnabled(int ticketId, string columnName)
        {
            Log.Trace("{TicketId}, {ColumnName}", ticketId, columnName);
            return IsSettingsFromCustEnabled(ticketId, "liHdTicketId", "tHdTicketCust", columnName);
        }

        public bool IsSettingsFromSectionCustEnabled(int serviceId, string columnName)
        {
            Log.Trace("{ServiceId}, {ColumnName}", serviceId, columnName);
            return IsSettingsFromCustEnabled(serviceId, "liHdSectionId", "tHdSectionCust", columnName);
        }

        public bool IsDbSemanticSearchAvailable()
        {
            Log.Trace();
            using (var connectionScope = dbContext.GetScope())
            {
                // ExecuteScalar yields default 0 when sys.types has no row named vector, so the
                // result is false. It is true only when the query returns 1.
                var result = connectionScope.Connection.ExecuteScalar<int>("SELECT 1 FROM sys.types WHERE name = 'vector'", transaction: connectionScope.Transaction);
                return result == 1;
            }
        }
    }
}
