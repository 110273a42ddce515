/*
 * Stores and reads object rules, their source and moved-object mappings, and their logs in SQL
 * Server through Dapper and Dapper.Contrib. Every method takes a scope from ConnectionScope.Get(),
 * runs on its connection, passes scope.Transaction so the statement joins whatever transaction the
 * scope carries, and disposes the scope when the method returns. Non-removed rules form an [Order]
 * sequence kept by GetNextOrder, Enable, Disable, MoveUp, MoveDown and RecalculateOrder. Remove is
 * a soft delete: it stamps Removed, and the ordering and counting queries filter on that column.
 */
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.Model.Database.MimerexModule;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Admin.ObjectRules;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;

namespace Mimerex.WebApp.Repository.AM
{
    public class ObjectRuleRepository : IObjectRuleRepository
    {
        public async Task<ObjectRule> Get(int id)
        {
            using ScopeInfo scope = ConnectionScope.Get();

            string query = "SELECT * FROM dbo.ObjectRule WHERE id = @id";

            // Dapper returns null here when no rule has this id.
            ObjectRule result = await scope.Connection.QueryFirstOrDefaultAsync<ObjectRule>(query, new { id }, transaction: scope.Transaction);

            return result;
        }

        public async Task Update(ObjectRule objectRule)
        {
            using ScopeInfo scope = ConnectionScope.Get();

            // Dapper.Contrib writes every mapped column of the row picked by the entity's key
            // property, so the whole ObjectRule must be loaded, not partly filled.
            await scope.Connection.UpdateAsync(objectRule, scope.Transaction);
        }

        public async Task<int> Insert(ObjectRule objectRule)
        {
            using ScopeInfo scope = ConnectionScope.Get();

            // Dapper.Contrib's InsertAsync returns the new identity value.
            int result = await scope.Connection.InsertAsync(objectRule, scope.Transaction);

            return result;
        }

        public async Task<int> GetNextOrder()
        {
            using ScopeInfo scope = ConnectionScope.Get();

            // MAX skips NULL orders, so disabled rules don't count; orders 1, 2 and 5 give 6, and
            // no ordered rule gives ISNULL(NULL, 0) + 1 = 1.
            string query = $@"SELECT ISNULL(MAX([Order]), 0) + 1 FROM dbo.ObjectRule WHERE Removed IS NULL";

            int result = await scope.Connection.QueryFirstOrDefaultAsync<int>(query, transaction: scope.Transaction);

            return result;
        }

        public async Task RecalculateOrder()
        {
            using ScopeInfo scope = ConnectionScope.Get();

            // Renumbers active ordered rules to 1..n and keeps their relative order, so orders 2,
            // 5 and 9 become 1, 2 and 3; the update on the CTE writes through to ObjectRule, and
            // rules with a NULL order or a Removed stamp are left alone.
            string query = $@"
            WITH OrderedRules AS (
                SELECT id, [Order], ROW_NUMBER() OVER (ORDER BY [Order]) AS NewOrder
                FROM ObjectRule
                WHERE Removed IS NULL AND [Order] IS NOT NULL
            )
            UPDATE OrderedRules
            SET [Order] = NewOrder
            ";

            await scope.Connection.ExecuteAsync(query, new { }, transaction: scope.Transaction);
        }

        public async Task RemoveFromMappingById(int id)
        {
            using ScopeInfo scope = ConnectionScope.Get();

            // Deletes every mapping row of the rule; followed by InsertIntoMapping calls, this
            // replaces a rule's mappings wholesale.
            string query = $@"
            delete from ObjectRuleMapping where ObjectRuleId = @id
            ";

            await scope.Connection.ExecuteAsync(query, new { id }, transaction: scope.Transaction);
        }

        public async Task InsertIntoMapping(ObjectRuleMapping model)
        {
            using ScopeInfo scope = ConnectionScope.Get();

            await scope.Connection.InsertAsync(model, scope.Transaction);
        }

        public async Task<ObjectDetail> GetDestination(int id)
        {
            using ScopeInfo scope = ConnectionScope.Get();

            // With ToObjectId set, the row is that node with IsType 0; otherwise id is the target
            // type, IsType is 1 and TemplateNodeId is the class's default template node or,
            // failing that, a joined template node of the class. The join can match several
            // template nodes of one class, and TOP 1 without ORDER BY keeps one of them; an
            // unknown rule id gives null.
            string query = @"
			select top 1
			CASE 
				WHEN ToObjectId IS NOT NULL THEN ToObjectId
				ELSE ToObjectTypeId
			END AS id,
			CASE 
				WHEN ToObjectId IS NULL THEN ISNULL(tc.DefaultObjectTemplateNodeId, tn.intNodeId)
				ELSE NULL
			END AS TemplateNodeId,
			CASE 
				WHEN ToObjectId IS NULL THEN 1
				ELSE 0
			END AS IsType,
			tn.lintIconId as IconId,
			tn.txtName as [Name]
			from ObjectRule obr
			LEFT JOIN tblNode tn 
				ON 
				(
					(obr.ToObjectId IS NULL AND obr.ToObjectTypeId = tn.lintClassId AND tn.IsTemplate = 1)
					OR
					(obr.ToObjectId IS NOT NULL AND obr.ToObjectId = tn.intNodeId)
				)
			LEFT JOIN tblClass tc ON tc.intClassId = obr.ToObjectTypeId
				where obr.id = @id 
			";

            ObjectDetail result = await scope.Connection.QueryFirstOrDefaultAsync<ObjectDetail>(query, new { id }, transaction: scope.Transaction);

            return result;
        }

        public async Task<IEnumerable<ObjectDetail>> GetSource(int id)
        {
            using ScopeInfo scope = ConnectionScope.Get();

            // @IsType is worked out once for the whole rule: 1 if any mapping names a type without
            // an object. That one value goes on every row and also picks the name source, tblDict
            // text for types and the node name otherwise, so a rule mixing both kinds reports all
            // rows one way. DISTINCT merges only rows equal in every column.
            string query = @"
DECLARE @IsType BIT;

SELECT @IsType = 
    CASE 
        WHEN EXISTS (
            SELECT 1 
            FROM ObjectRuleMapping obrm 
            WHERE obrm.ObjectRuleId = @id AND obrm.FromObjectTypeId IS NOT NULL AND obrm.FromObjectId IS NULL
        ) THEN 1 
        ELSE 0 
    END;

SELECT DISTINCT
    CASE
        WHEN obrm.FromObjectId IS NOT NULL THEN obrm.FromObjectId 
        WHEN obrm.FromObjectTypeId IS NOT NULL THEN obrm.FromObjectTypeId
    END AS id,
    CASE
        WHEN obrm.FromObjectTypeId IS NOT NULL THEN ISNULL(tc.DefaultObjectTemplateNodeId, tn.intNodeId)
        ELSE NULL
    END AS TemplateNodeId,
    @IsType AS IsType,
    CASE
        WHEN @IsType = 1 THEN td.txtText
        ELSE tn.txtName
    END AS [Name],
    tn.lintIconId AS IconId
FROM ObjectRuleMapping obrm 
LEFT JOIN tblNode tn 
ON 
(
    (obrm.FromObjectId IS NULL AND tn.lintClassId = obrm.FromObjectTypeId and tn.IsTemplate = 1)
    OR
    (tn.intNodeId = obrm.FromObjectId)
)
LEFT JOIN tblClass tc ON tc.intClassId = obrm.FromObjectTypeId
LEFT JOIN tblDict td ON td.lintClassId = obrm.FromObjectTypeId
WHERE obrm.ObjectRuleId = @id
  AND (
        obrm.FromObjectId IS NOT NULL 
        OR obrm.FromObjectTypeId IS NOT NULL
    );";

            IEnumerable<ObjectDetail> result = await scope.Connection.QueryAsync<ObjectDetail>(query, new { id }, transaction: scope.Transaction);

            return result;
        }

        public async Task<IEnumerable<ObjectDetail>> GetObjectsToMove(int id)
        {
            using ScopeInfo scope = ConnectionScope.Get();

            // The derived table gives one row per class of template nodes, taking the smallest
            // icon id and node id; because it is an inner join, types with no template node are
            // dropped. The IsType column carries the mapping's ObjectsOfAllTypes flag.
            string query = @"
 select DISTINCT
	ObjectsOfTypeId as id,
	ISNULL(tc.DefaultObjectTemplateNodeId, t.intNodeId) as TemplateNodeId,
	td.txtText as [Name],
	t.IconId as IconId,
	obrm.ObjectsOfAllTypes as IsType
	from ObjectRuleMapping obrm 
	left join tblDict td on td.lintClassId = obrm.ObjectsOfTypeId 
		inner join (
		select
			o.lintClassId,
			min(o.lintIconId) IconId,
			min(o.intNodeId) intNodeId
		from tblNode o
		where o.IsTemplate = 1 and o.lintClassId != 3
		group by o.lintClassId
	) t on t.lintClassId = obrm.ObjectsOfTypeId
	left join tblClass tc on tc.intClassId = obrm.ObjectsOfTypeId
	where ObjectRuleId = @id AND obrm.ObjectsOfTypeId IS NOT NULL";

            IEnumerable<ObjectDetail> result = await scope.Connection.QueryAsync<ObjectDetail>(query, new { id }, transaction: scope.Transaction);

            return result;
        }

        public async Task<bool> IsAnySoure(int id)
        {
            using ScopeInfo scope = ConnectionScope.Get();

            string query = $@"
            select 1 from ObjectRuleMapping obrm where obrm.FromAllObjects = 1 and obrm.ObjectRuleId = @id
            ";

            // One matching row maps to true; no row gives Dapper's default, false.
            bool result = await scope.Connection.QueryFirstOrDefaultAsync<bool>(query, new { id }, transaction: scope.Transaction);

            return result;
        }

        public async Task<bool> MoveAnyObject(int id)
        {
            using ScopeInfo scope = ConnectionScope.Get();

            string query = $@"
            select 1 from ObjectRuleMapping obrm where obrm.ObjectsOfAllTypes = 1 and obrm.ObjectRuleId = @id
            ";

            // Same pattern as IsAnySoure, checked on ObjectsOfAllTypes.
            bool result = await scope.Connection.QueryFirstOrDefaultAsync<bool>(query, new { id }, transaction: scope.Transaction);

            return result;
        }

        public async Task MoveUp(int id)
        {
            using ScopeInfo scope = ConnectionScope.Get();

            // Swaps with the rule one place higher: from order 3, the rule at 2 moves to 3 and
            // this rule takes 2. The neighbour must move first, otherwise the first update would
            // also catch this rule once it held @newOrder.
            string query = $@"
            declare @newOrder int
            select @newOrder = [Order] - 1 from ObjectRule where id = @id

            update ObjectRule set [Order] = [Order] + 1 where [Order] = @newOrder
            update ObjectRule set [Order] = @newOrder where id = @id
            ";

            await scope.Connection.ExecuteAsync(query, new { id }, transaction: scope.Transaction);
        }

        public async Task<int> GetCountForTemplateAsync(int objectId, IEnumerable<ModuleId> modules, CancellationToken cancellationToken = default)
        {
            using ScopeInfo scope = ConnectionScope.Get();

            // The filter is a fixed string, and Dapper expands IN @modules into one parameter per
            // module; with no modules, rules of every module are counted.
            string modulesFilter = (modules.Any()) ? " and obr.MimerexModuleId IN @modules" : string.Empty;

            // Counts rules that are not removed and touch the object's class: mappings that apply
            // to all objects or all types, name the class as source or moved type, or rules that
            // target the class. The LEFT JOIN keeps rules with no mappings so the ToObjectTypeId
            // test still applies, and COUNT(DISTINCT) stops a rule with several mappings from
            // counting more than once. An unknown objectId leaves @classId NULL, so only the two
            // all-flags can match.
            string query = $@"
DECLARE @classId INT = (
    SELECT tn.lintClassId 
    FROM tblNode tn 
    WHERE tn.intNodeId = @objectId
);

SELECT COUNT(DISTINCT obr.id) AS PocetRadku
FROM ObjectRule obr
LEFT JOIN ObjectRuleMapping obrm ON obrm.ObjectRuleId = obr.id
WHERE (   obrm.FromAllObjects = 1
       OR obrm.FromObjectTypeId = @classId
       OR obrm.ObjectsOfAllTypes = 1
       OR obrm.ObjectsOfTypeId = @classId
       OR obr.ToObjectTypeId = @classId )
  AND obr.Removed IS NULL
  {modulesFilter};"
;

            // CommandDefinition is what carries the cancellation token to Dapper.
            CommandDefinition command = new CommandDefinition(query, new { objectId, modules }, transaction: scope.Transaction, cancellationToken: cancellationToken);

            int result = await scope.Connection.QueryFirstOrDefaultAsync<int>(command);

            return result;
        }

        public async Task MoveDown(int id)
        {
            using ScopeInfo scope = ConnectionScope.Get();

            // Mirror of MoveUp: from order 3, the rule at 4 moves to 3 and this rule takes 4,
            // again with the neighbour updated first.
            string query = $@"
            declare @newOrder int
            select @newOrder = [Order] + 1 from ObjectRule where id = @id

            update ObjectRule set [Order] = [Order] - 1 where [Order] = @newOrder
            update ObjectRule set [Order] = @newOrder where id = @id 
            ";

            await scope.Connection.ExecuteAsync(query, new { id }, transaction: scope.Transaction);
        }

        public async Task Disable(int id)
        {
            using ScopeInfo scope = ConnectionScope.Get();

            // A NULL order takes the rule out of the sequence and leaves a gap, which
            // RecalculateOrder can close.
            string query = $@"
            update ObjectRule set IsEnabled = 0, [Order] = null where id = @id
            ";

            await scope.Connection.ExecuteAsync(query, new { id }, transaction: scope.Transaction);
        }

        public async Task Enable(int id)
        {
            using ScopeInfo scope = ConnectionScope.Get();

            // Puts the rule at the end with the same expression as GetNextOrder, worked out inside
            // this one statement.
            string query = $@"
            update ObjectRule set IsEnabled = 1, [Order] = (SELECT ISNULL(MAX([Order]), 0) + 1 FROM dbo.ObjectRule WHERE Removed IS NULL) where id = @id
            ";

            await scope.Connection.ExecuteAsync(query, new { id }, transaction: scope.Transaction);
        }

        public async Task Remove(int id)
        {
            using ScopeInfo scope = ConnectionScope.Get();

            // Stamps Removed with the UTC time, clears order and target object and disables the
            // rule, then clears node references in its mappings and logs. Type ids and the rows
            // themselves stay in place.
            string query = $@"
            UPDATE ObjectRule
            SET Removed = GETUTCDATE(), [Order] = null, ToObjectId = NULL, IsEnabled = 0
            WHERE id = @id

            UPDATE ObjectRuleMapping
            SET FromObjectId = NULL
            WHERE ObjectRuleId = @id

            UPDATE ObjectRuleLog
            SET FromNodeId = NULL, NodeId = NULL
            WHERE ObjectRuleId = @id
            ";

            await scope.Connection.ExecuteAsync(query, new { id }, transaction: scope.Transaction);
        }

        public async Task InsertLog(ObjectRuleLog model)
        {
            using ScopeInfo scope = ConnectionScope.Get();

            // Dapper.Contrib inserts the log row and the returned id is not passed back.
            await scope.Connection.InsertAsync(model, scope.Transaction);
        }

        public async Task<ObjectRuleLog> GetLog(int id)
        {
            using ScopeInfo scope = ConnectionScope.Get();

            string query = "SELECT * FROM ObjectRuleLog WHERE id = @id";

            // Returns null when no log has this id.
            ObjectRuleLog result = await scope.Connection.QueryFirstOrDefaultAsync<ObjectRuleLog>(query, new { id }, transaction: scope.Transaction);

            return result;
        }
    }
}
