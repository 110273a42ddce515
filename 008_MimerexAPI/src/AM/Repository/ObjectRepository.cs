/*
 * Gives the asset layer its SQL Server access to nodes: it reads, creates, copies, moves and
 * removes rows in tblNode and its NodeCust row, keeps the ancestor table tblNodeParent in step,
 * and answers counting, responsibility and permission questions. Most public methods open a scope
 * from the injected context, run one Dapper command or stored procedure on the scope's connection
 * and transaction, and dispose the scope before returning. Several sync and async pairs share a
 * private builder that returns a CommandDefinition, so both paths send the same SQL. Tree
 * questions use two sources: lintParentId holds only the direct parent, while tblNodeParent lists
 * each (node, ancestor) pair, including the node paired with itself as AddParentToSelf writes it,
 * which is why many queries filter lintNodeId != lintParentNodeId. Copy writes no tblNodeParent
 * rows, so a copied node gets its ancestry only when the caller follows it with CopyParents and
 * AddParentToSelf using the id Copy returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using Mimerex.API.Common.Repository;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.Model.Database.tblClass;
using Mimerex.Context.DB;
using static Mimerex.API.AM.Model.ObjectClass;
using static Mimerex.API.AM.Model.Kind;
using Mimerex.API.AM.Model;
using static Dapper.Contrib.Extensions.SqlMapperExtensions;
using System.Runtime.CompilerServices;
using Mimerex.API.Utils;
using Mimerex.API.AM.Model.CsvImport;
using FastMember;
using Microsoft.Data.SqlClient;
using Mimerex.API.AM.Model.ObjectSorting;
using Mimerex.API.AI.Model;

namespace Mimerex.API.AM.Repository
{
    /// <summary>
    /// The dbContext field and the Log member used throughout come from RepositoryBase; this class
    /// adds no fields of its own, so each call works only through the scope it opens and holds
    /// nothing between calls.
    /// </summary>
    internal class ObjectRepository : RepositoryBase, IObjectRepository
    {
        /// <summary>
        /// Hands the context to the base class and sets up nothing else; every method asks the
        /// context for a scope on each call.
        /// </summary>
        public ObjectRepository(IDbContext dbContext)
            : base(dbContext)
        {

        }

        /// <summary>
        /// Answers whether a node row with this id exists. A null id returns false before any scope
        /// or query is opened, so callers can pass an optional id straight through.
        /// </summary>
        public bool Exists(int? objectId)
        {
            Log.Trace("{ObjectId}", objectId);
            if (!objectId.HasValue)
                return false;

            using (var scope = dbContext.GetScope())
            {
                // The query returns the single value 1 when a row matches; with no row Dapper
                // yields default(bool), which is false, so no separate count is needed.
                return scope.Connection.QuerySingleOrDefault<bool>("select TOP 1 1 from tblNode where intNodeId = @objectId",
                    new { objectId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Returns the whole tblNode row for one id, or null when no row matches; the SQL lives in
        /// GetByIdCommand so the async twin runs the same statement.
        /// </summary>
        public tblNode GetById(int objectId)
        {
            Log.Trace("{ObjectId}", objectId);
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QuerySingleOrDefault<tblNode>(GetByIdCommand(objectId, scope.Transaction));
            }
        }

        /// <summary>
        /// Async twin of GetById; the cancellation token travels inside the CommandDefinition, so
        /// cancelling stops the database call itself.
        /// </summary>
        public async Task<tblNode> GetByIdAsync(int objectId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{ObjectId}", objectId);

            using var scope = dbContext.GetScope();
            return await scope.Connection.QuerySingleOrDefaultAsync<tblNode>(GetByIdCommand(objectId, scope.Transaction, cancellationToken));
        }

        /// <summary>
        /// Builds the select-by-id command used by both GetById variants, binding the id as a
        /// parameter and attaching the caller's transaction so the read sees uncommitted work of
        /// the same scope.
        /// </summary>
        private CommandDefinition GetByIdCommand(int objectId, IDbTransaction transaction, CancellationToken cancellationToken = default)
        {
            Log.Trace("{ObjectId}", objectId);
            
            return new CommandDefinition(
                commandText: "select * from tblNode where intNodeId = @objectId",
                parameters: new { objectId },
                transaction: transaction,
                flags: CommandFlags.Pipelined,
                cancellationToken: cancellationToken
            );
        }

        /// <summary>
        /// Lists the ids of the direct children only, found through the lintParentId column rather
        /// than tblNodeParent, so grandchildren are not included.
        /// </summary>
        public IEnumerable<int> GetFirstLevelChildIds(int parentObjectId, bool removeDiscarded)
        {
            Log.Trace("{ParentObjectId} {RemoveDiscarded}", parentObjectId, removeDiscarded);
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<int>(GetFirstLevelChildIdsCommand(parentObjectId, removeDiscarded, scope.Transaction));
            }
        }

        public async Task<IEnumerable<int>> GetFirstLevelChildIdsAsync(int parentObjectId, bool removeDiscarded, CancellationToken cancellationToken = default)
        {
            Log.Trace("{ParentObjectId} {RemoveDiscarded}", parentObjectId, removeDiscarded);

            using var scope = dbContext.GetScope();
            return await scope.Connection.QueryAsync<int>(GetFirstLevelChildIdsCommand(parentObjectId, removeDiscarded, scope.Transaction, cancellationToken));
        }

        /// <summary>
        /// With removeDiscarded true the filter IsDiscarded = 0 is appended; for example, a parent
        /// with children 11 (discarded) and 12 gives 11, 12 when false and only 12 when true. The
        /// Buffered flag makes Dapper read all rows before the scope is disposed.
        /// </summary>
        private CommandDefinition GetFirstLevelChildIdsCommand(int parentObjectId, bool removeDiscarded, IDbTransaction? transaction, CancellationToken cancellationToken = default)
        {
            var sql = "select intNodeId from tblNode where lintParentId = @parentObjectId "
                + (removeDiscarded ? " and IsDiscarded = 0 " : "");

            return new CommandDefinition(
                commandText: sql,
                new { parentObjectId },
                transaction: transaction,
                flags: CommandFlags.Pipelined | CommandFlags.Buffered,
                cancellationToken: cancellationToken
            );
        }

        /// <summary>
        /// Returns every node that tblNodeParent lists under the given node, at any depth, read
        /// from the ancestor table rather than from lintParentId. The parent itself appears too
        /// whenever it has its own self row, since no lintNodeId != lintParentNodeId filter is
        /// applied.
        /// </summary>
        public IEnumerable<int> GetComputerSetIds(int parentObjectId)
        {
            Log.Trace("{ParentObjectId}", parentObjectId);
            using (var scope = dbContext.GetScope())
            {
                var sql = "select np.lintNodeId from tblNodeParent np where np.lintParentNodeId = @parentObjectId";

                return scope.Connection.Query<int>(sql, new { parentObjectId }, scope.Transaction, buffered: true);
            }
        }

        /// <summary>
        /// Returns nodes of one class. The kind id is bound as a parameter; only includeHidden is
        /// logged.
        /// </summary>
        public IEnumerable<tblNode> GetByKind(tblClass.ClassCode kindId, bool includeHidden = false)
        {
            Log.Trace("{IncludeHidden}", includeHidden);
            using (var scope = dbContext.GetScope())
            {
                // The predicate keeps visible rows when includeHidden is false (IsHidden must
                // equal 0) and drops the IsHidden test entirely when it is true, because
                // @includeHidden = 1 then holds for every row.
                var sql = @"select * from tblNode where lintClassId = @kindId and (IsHidden = @includeHidden or @includeHidden = 1)";

                return scope.Connection.Query<tblNode>(sql, new { kindId, includeHidden }, scope.Transaction);
            }
        }
        
        /// <summary>
        /// Looks up existing nodes of a named class that match one CSV row on its key fields,
        /// building one equality condition per key column. It returns null, not an empty list, when
        /// a nodeid key is present but unparsable or zero, or when any key value cannot be read or
        /// converted, so callers must check for null separately from no matches.
        /// </summary>
        public IEnumerable<tblNode> GetByKeyValues(DataRow row, Dictionary<string, int> keyFieldsDict, Dictionary<string, tblKind> propertyDict, string className, bool check, bool searchScrapped, ImportCsvSettingsInternal settings)
        {
            Log.Trace("{ClassName} {Check} {SearchScrapped}", className, check, searchScrapped);

            using (var scope = dbContext.GetScope())
            {
                int nodeId = 0;
                var i = 0;
                var dynamicParameters = new DynamicParameters();
                var conditions = new List<string>();

                foreach (var keyField in keyFieldsDict.Keys)
                {
                    // A key field named nodeid (in any letter case) is matched by id instead of by
                    // a NodeCust column, and it ends the loop: conditions built for key fields
                    // before it stay, any after it are ignored.
                    if (keyField.ToLower() == "nodeid")
                    {
                        // TryParse leaves nodeId at 0 when the cell is empty, null or not a
                        // number, which the next test turns into a null result.
                        int.TryParse(row[keyFieldsDict[keyField]]?.ToString(), out nodeId);
                        if (nodeId != 0)
                            break;
                        else
                            return null;
                    }

                    object valueToCheck;
                    try
                    {
                        // The cell is cast to string and converted according to the property's
                        // data type using the import settings; a cell that is not a string, a key
                        // missing from propertyDict, or a failed conversion all throw here and are
                        // caught below.
                        valueToCheck = CsvHelpers.ConvertFromCsv((string)row[keyFieldsDict[keyField]], propertyDict[keyField.ToLower()].KindDataTypeId, settings, out _);
                    }
                    catch (Exception)
                    {
                        // Any failure to read or convert a key value abandons the lookup with null
                        // rather than searching with a partial key.
                        return null;
                    }

                    // Column names come from propertyDict, keyed by the lowercased field name, and
                    // are bracketed into the SQL text; the values go in as numbered parameters, so
                    // two key fields give "nc.[A] = @value0 and nc.[B] = @value1".
                    conditions.Add($"nc.[{propertyDict[keyField.ToLower()].ColumnName}] = @value{i}");
                    dynamicParameters.Add($"value{i}", valueToCheck);
                    i++;
                }

                // With no key conditions the join yields an empty string and the query below adds
                // no column filter, matching every visible node of the class.
                var conditionText = string.Join(" and ", conditions);
                // The class name is lowercased here and compared with lower(d.txtText), so the
                // class match ignores letter case on both sides.
                dynamicParameters.Add("class", className.ToLower(), DbType.String);

                var sql = $@"
select 
    n.*
from tblNode n
    join tblDict d on d.lintClassId=n.lintClassId
    join NodeCust nc on nc.NodeId = n.intNodeId
where n.IsHidden=0
	and lower(d.txtText)=@class
    {(!string.IsNullOrEmpty(conditionText) ? "and " + conditionText : "")}
    ";

                // Unless scrapped rows are wanted, discarded nodes are left out of the match.
                if (!searchScrapped)
                {
                    sql += "\r\n    and n.IsDiscarded = 0";
                }
                // The id filter is added to the text only when a nodeid key was parsed, yet the
                // parameter is always supplied below, so the SQL text and parameter set stay
                // consistent in both cases.
                if (nodeId != 0)
                {
                    sql += "\r\n    and n.intNodeId=@NodeId";
                }

                dynamicParameters.Add("NodeId", nodeId, DbType.Int32);

                // Buffered so all matching rows are read while the scope is still open.
                return scope.Connection.Query<tblNode>(sql, dynamicParameters, scope.Transaction, buffered: true);
            }
        }

        /// <summary>
        /// Finds an active node of the given class whose name column equals entityName, returning
        /// its id as Key and the name as Value. The name column is looked up per class through
        /// GetNamePropertyName. When nothing matches, the result is the default KeyValuePair, Key 0
        /// and Value null, which callers can test before creating the entity.
        /// </summary>
        public KeyValuePair<int, string> GetOrganizationalStructureEntity(ClassCode classCode, string entityName, int parentNodeId)
        {
            Log.Trace("{EntityName} {ParentNodeId}", entityName, parentNodeId);
            using (var scope = dbContext.GetScope())
            {
                // GetNamePropertyName opens its own scope while this one is still open, and its
                // result is written straight into the SQL text below, so it must name a real
                // NodeCust column.
                var nameProperty = GetNamePropertyName(classCode);

                // A parentNodeId of 0 turns the parent filter off, so the name is matched anywhere
                // in the tree; TOP 1 keeps a single row when several nodes share a name.
                var sql = $@"
                         SELECT top 1
                            n.intNodeId as [Key],
	                        nc.{nameProperty} as [Value]
                        FROM tblNode n
                        left join NodeCust nc on n.intNodeId = nc.NodeId
                        WHERE
	                        n.lintClassId = @classCode
	                        and nc.{nameProperty} = @entityName
                            and (@parentNodeId = 0 OR (n.lintParentId = NULL) OR (n.lintParentId = @parentNodeId))
                            and n.IsActive = 1
                    ";

                return scope.Connection.QuerySingleOrDefault<KeyValuePair<int, string>>(sql, new { classCode, entityName, parentNodeId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Creates a node of the class under the given parent from the class template, writes
        /// entityName into the class's name column, recalculates the stored node name, and returns
        /// the new id with the name.
        /// </summary>
        public KeyValuePair<int, string> CreateOrganizationalStructureEntity(ClassCode classCode, string entityName, int parentNodeId)
        {
            Log.Trace("{EntityName} {ParentNodeId}", entityName, parentNodeId);
            using (var scope = dbContext.GetScope())
            {
                // The steps run in one batch in this order: spCreateNodeFromTemplate returns the
                // new id, the NodeCust update needs that id, and spCalcNodeName must run after the
                // name column is written so the derived node name reflects it.
                var sql = $@" 
                        DECLARE	@return_value int

                        EXEC @return_value = dbo.spCreateNodeFromTemplate @classCode, @objectName, @parentNodeId, null, 0, 0, 1, null
                        update NodeCust set {GetNamePropertyName(classCode)} = @objectName where NodeId = @return_value
                        exec dbo.spCalcNodeName @return_value
                        SELECT @return_value as [Key], @objectName as [Value]";

                // The C# entityName is bound as @objectName, the name the batch uses; the final
                // SELECT maps to Key and Value through its column aliases.
                return scope.Connection.QuerySingleOrDefault<KeyValuePair<int, string>>(sql, new { classCode, objectName = entityName, parentNodeId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Derives the NodeCust column that holds a class's name from the class's
        /// ObjectNameTemplate by stripping the template markers. It does not log and opens a
        /// separate scope.
        /// </summary>
        private string GetNamePropertyName(ClassCode classCode)
        {
            using (var scope = dbContext.GetScope())
            {
                // For a template "[$NodeCust.Name$]" the two REPLACE calls remove "[$NodeCust."
                // and "$]", leaving "Name". Any other text in the template stays in the result,
                // and a class with no row gives null.
                var sql = @"
                        DECLARE @nameProperty nvarchar(max)
                        SELECT @nameProperty = REPLACE(REPLACE(ObjectNameTemplate, '[$NodeCust.', ''), '$]', '')
                                               FROM tblClass WHERE intClassId = @classCode
                        SELECT @nameProperty";

                return scope.Connection.QuerySingleOrDefault<string>(sql, new { classCode }, scope.Transaction);
            }
        }

        /// <summary>
        /// Returns class ids along the organisational pattern, ordered from the shallowest path
        /// length to the deepest. The pattern is taken from template nodes of class 81: one row
        /// with the class of a template's parent, plus the classes of all nodes tblNodeParent lists
        /// under those templates.
        /// </summary>
        public List<int> GetOrganizationalStructureClassIdPattern()
        {
            Log.Trace("");
            using (var scope = dbContext.GetScope())
            {
                // UNION ALL keeps both branches, GROUP BY then merges repeated (class, path
                // length) pairs, and ORDER BY MAX(PathLen) sorts the classes by depth; for
                // instance, classes at path lengths 1, 2 and 3 come back in that order.
                var sql = @"
                    SELECT 
                        subq.lintClassId
                    FROM (
                        SELECT TOP 1
                            parent.lintClassId, 
                            parent.PathLen
                        FROM tblNode n
                        JOIN tblNode AS parent ON n.lintParentId = parent.intNodeId
                        WHERE n.IsTemplate = 1 AND n.lintClassId = 81

                        UNION ALL    

                        SELECT 
                            n.lintClassId,
                            n.PathLen
                        FROM tblNode tr
                        INNER JOIN dbo.tblNodeParent np ON tr.intNodeId = np.lintParentNodeId
                        INNER JOIN dbo.tblNode n ON np.lintNodeId = n.intNodeId
                        WHERE tr.IsTemplate = 1 AND tr.lintClassId = 81
                    ) subq
                    GROUP BY subq.lintClassId, subq.PathLen
                    ORDER BY MAX(subq.PathLen) ASC;";

                // ToList reads every row before the scope is disposed.
                return scope.Connection.Query<int>(sql, null, scope.Transaction).ToList();
            }
        }

        /// <summary>
        /// Returns the lowest-id active root node (no parent) whose class id is the enum value of
        /// folderType. Only intNodeId is selected, so every other property of the returned tblNode
        /// keeps its default value; the result is null when no such folder exists.
        /// </summary>
        public tblNode GetImportedObjectsFolder(ImportedObjectsFolderType folderType)
        {
            Log.Trace("");
            using (var scope = dbContext.GetScope())
            {
                // The folder type is cast to int and written into the SQL text as the class id,
                // since it is a number rather than user text.
                var sql = $@"
                    select top 1 
                        intNodeId 
                    from tblNode 
                    where lintClassId={(int)folderType} and lintParentId is null and IsActive = 1
                    order by intNodeId";

                return scope.Connection.QuerySingleOrDefault<tblNode>(sql, null, scope.Transaction);
            }
        }

        /// <summary>
        /// Writes one tblLog row for the node with the current UTC time, log kind 2 and the given
        /// text and person.
        /// </summary>
        public void LogDiaryWarning(int objectId, int personId, string txtText)
        {
            Log.Trace("{ObjectId} {PersonId} {TxtText}", objectId, personId, txtText);
            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Query(@"
                    insert tblLog (lintNodeId, dteLog,lintLogKindId,liLogPersonId,txtLog)
                    values (@objectId, getutcdate(), 2, @personId, @txtText)
                    ", new { objectId, personId, txtText }, scope.Transaction, buffered: true);
            }
        }

        /// <summary>
        /// Sets the icon of one node by id; nothing in the statement limits it to folder nodes.
        /// </summary>
        public void UpdateIconOnImportedObjectsFolder(int objectId, int iconId)
        {
            Log.Trace("{ObjectId} {IconId}", objectId, iconId);
            using (var scope = dbContext.GetScope())
            {
                scope.Connection.ExecuteScalar(@"
                update tblNode
                set lintIconId = @iconId
                where intNodeId = @objectId", new { objectId, iconId }, transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// Finds the set node that holds the default template of a class: it follows
        /// tblClass.DefaultObjectTemplateNodeId to the template node and takes that node's parent
        /// when the parent is of class ObjectSet.
        /// </summary>
        public int GetComputerTemplateSetId(int computerClassId)
        {
            Log.Trace("{ComputerClassId}", computerClassId);
            using (var scope = dbContext.GetScope())
            {
                // ExecuteScalar returns an object; "as int?" turns both no row and a database NULL
                // into null, which "?? 0" maps to 0. So 0 comes back when the class has no default
                // template, the template is not flagged IsTemplate, or its parent is not an
                // ObjectSet, because the left join then yields NULL.
                return scope.Connection.ExecuteScalar(
                    $@"select
	s.intNodeId
from tblClass c
	join tblNode n on n.intNodeId=c.DefaultObjectTemplateNodeId
	left join tblNode s on s.intNodeId=n.lintParentId and s.lintClassId={(int)tblClass.ClassCode.ObjectSet}
where c.intClassId=@classId
	and n.IsTemplate=1",
                    new { classId = computerClassId },
                    transaction: scope.Transaction) as int? ?? 0;
            }
        }

        /// <summary>
        /// Creates a node by running spCreateNodeFromTemplate and returns the procedure's return
        /// value as the new id. Optional arguments bind as NULL when not given, and created is
        /// bound as DbType.DateTime.
        /// </summary>
        public int CreateFromTemplate(int objectClass, string objectName, int? parentObjectId, int? creatorPersonId, bool skipGenerateFromSequence = false, int? computerSetId = null, DateTime? created = null)
        {
            Log.Trace("{ObjectClass} {ObjectName} {ParentObjectId} {CreatorPersonId} {SkipGenerateFromSequence} {ComputerSetId} {Created}",
                objectClass,
                objectName,
                parentObjectId,
                creatorPersonId,
                skipGenerateFromSequence,
                computerSetId,
                created);

            using var scope = dbContext.GetScope();
            var p = new DynamicParameters();
            p.Add("@templateClass", objectClass);
            p.Add("@name", objectName);
            p.Add("@target", parentObjectId);
            p.Add("@person", creatorPersonId);
            p.Add("@skipGenerateFromSequence", skipGenerateFromSequence);
            p.Add("@computerSetId", computerSetId);
            p.Add("@created", created, DbType.DateTime);
            // A ReturnValue parameter captures the value the procedure returns with RETURN, not a
            // result set; it can only be read after Execute has run.
            p.Add("@nodeId", null, DbType.Int32, ParameterDirection.ReturnValue);

            // CommandType.StoredProcedure makes ADO.NET call the procedure by name with the named
            // parameters above, so their names must match the procedure's parameter names.
            scope.Connection.Execute($"spCreateNodeFromTemplate", p, transaction: scope.Transaction, commandType: CommandType.StoredProcedure);

            // Reads the captured return value; this is the id of the created node.
            return p.Get<int>("@nodeId");
        }

        /// <summary>
        /// Appends one history row for a node; the insert lives in AddHistoryCommand so the async
        /// twin writes the same columns.
        /// </summary>
        public void AddHistory(ObjectHistoryModel hist)
        {
            Log.Trace("");
            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(AddHistoryCommand(hist, scope.Transaction));
            }
        }

        public async Task AddHistoryAsync(ObjectHistoryModel hist, CancellationToken cancellationToken = default)
        {
            Log.Trace("");
            using var scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(AddHistoryCommand(hist, scope.Transaction, cancellationToken));
        }

        /// <summary>
        /// Builds the tblHistory insert: the time is GETUTCDATE() on the server, lintDetectId is
        /// always NULL, and the two operand names are passed through TrimToLength(255) when not
        /// null.
        /// </summary>
        private CommandDefinition AddHistoryCommand(ObjectHistoryModel hist, IDbTransaction? transaction, CancellationToken cancellationToken = default)
        {
            Log.Trace("");

            return new CommandDefinition(
                    commandText: @"INSERT INTO tblHistory (lintNodeId, lintDetectId, liPersonId, dteDateTime, intFlags, lintOpNodeId, txtOpNodeName, lintOp2NodeId, txtOp2NodeName)
				VALUES (@objectId, null, @personId, GETUTCDATE(), @flags, @opObjectId, @opObjectName, @op2ObjectId, @op2ObjectName)",
                    parameters: new
                    {
                        objectId = hist.ObjectId,
                        personId = hist.PersonId,
                        flags = hist.Flags,
                        opObjectId = hist.OpObjectId,
                        opObjectName = hist.OpObjectName?.TrimToLength(255),
                        op2ObjectId = hist.Op2ObjectId,
                        op2ObjectName = hist.Op2ObjectName?.TrimToLength(255)
                    },
                    transaction: transaction,
                    flags: CommandFlags.Pipelined,
                    cancellationToken: cancellationToken
                );
        }

        /// <summary>
        /// Returns the root ancestor of a node: the ancestor in tblNodeParent whose lintParentId is
        /// null. A root node returns itself when it has its own self row, and 0 comes back when no
        /// such ancestor exists.
        /// </summary>
        public int GetTopObjectId(int objectId)
        {
            Log.Trace("{ObjectId}", objectId);
            var sql = @"
                select n.intNodeId 
                from tblNodeParent np 
	                join tblNode n on n.intNodeId=np.lintParentNodeId 
                where np.lintNodeId=@objectId and n.lintParentId is null";
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QuerySingleOrDefault<int>(sql, new { objectId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Returns the hidden node of a class with the lowest id, or null; shares its command with
        /// the async twin.
        /// </summary>
        public tblNode GetSpecialObjectByClassId(Code objectClassCode)
        {
            Log.Trace("{ObjectClassCode}", objectClassCode);
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QuerySingleOrDefault<tblNode>(GetSpecialObjectByClassId(objectClassCode, scope.Transaction));
            }
        }

        public async Task<tblNode> GetSpecialObjectByClassIdAsync(Code objectClassCode, CancellationToken cancellationToken = default)
        {
            Log.Trace("{ObjectClassCode}", objectClassCode);

            using var scope = dbContext.GetScope();
            return await scope.Connection.QuerySingleOrDefaultAsync<tblNode>(GetSpecialObjectByClassId(objectClassCode, scope.Transaction, cancellationToken));
        }

        /// <summary>
        /// Selects only hidden nodes (IsHidden = 1) and orders by id so that, when several exist,
        /// the same one is returned each time.
        /// </summary>
        private CommandDefinition GetSpecialObjectByClassId(Code objectClassCode, IDbTransaction transaction, CancellationToken cancellationToken = default)
        {
            var sql = @"
                SELECT TOP 1 * FROM tblNode WHERE lintClassId=@classId AND IsHidden = 1 ORDER BY intNodeId ASC";

            return new CommandDefinition(
                commandText: sql,
                parameters: new { classId = (int)objectClassCode },
                transaction: transaction,
                flags: CommandFlags.Pipelined,
                cancellationToken: cancellationToken
            );
        }

        /// <summary>
        /// Copies one node row under a new parent and returns the new id, or 0 when the source id
        /// does not exist (the insert then adds nothing and the final select returns no row).
        /// </summary>
        public int Copy(int objectId, int? newParentObjectId, bool template = false, bool isDiscarded = false, DateTime? created = null, bool isSample = false)
        {
            Log.Trace("{ObjectId} {NewParentObjectId} {Template} {IsDiscarded} {Created} {IsSample}", objectId, newParentObjectId, template, isDiscarded, created, isSample);
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QuerySingleOrDefault<int>(CopyCommand(objectId, newParentObjectId, template, isDiscarded, created, scope.Transaction, isSample));
            }
        }

        /// <summary>
        /// Async twin of Copy; it always passes isSample false, so sample copies can only be made
        /// through the sync method.
        /// </summary>
        public async Task<int> CopyAsync(int objectId, int? newParentObjectId, bool template = false, bool isDiscarded = false, DateTime? created = null, CancellationToken cancellationToken = default)
        {
            Log.Trace("{ObjectId} {NewParentObjectId} {Template} {IsDiscarded} {Created}", objectId, newParentObjectId, template, isDiscarded, created);
            using var scope = dbContext.GetScope();
            return await scope.Connection.QuerySingleOrDefaultAsync<int>(CopyCommand(objectId, newParentObjectId, template, isDiscarded, created, scope.Transaction, false, cancellationToken));
        }

        /// <summary>
        /// Builds the copy batch. The copy takes the source's icon, name, class, software profile,
        /// detection profile and bSwAllAllowed, but gets intState 0 and the caller's parent,
        /// template, discarded, created and sample values.
        /// </summary>
        private CommandDefinition CopyCommand(int objectId, int? newParentObjectId, bool template, bool isDiscarded, DateTime? created, IDbTransaction? transaction, bool isSample = false, CancellationToken cancellationToken = default)
        {
            // OUTPUT ... INTO a table variable captures the generated id, which the NodeCust
            // insert and the final select both need; without it the id of the new row would not be
            // known within the batch.
            var sql = @"
                DECLARE @OutputTable TABLE (NewNodeId INT);

                insert into tblNode (lintParentId, lintIconId, intState, txtName, lintClassId, liSwProfileId, bSwAllAllowed, IsTemplate, DetectProfileId, IsDiscarded, Created, IsSample) 
                output INSERTED.intNodeId into @OutputTable
                select @newParentObjectId, lintIconId, 0, txtName, lintClassId, liSwProfileId, bSwAllAllowed, @template, DetectProfileId, @isDiscarded, @created, @isSample
                from tblNode where intNodeId = @objectId

                -- the copy's custom row, which ObjectPropertyRepository.CopyObjectProperties fills from the source's
                insert into NodeCust (NodeId) select NewNodeId from @OutputTable

                select NewNodeId from @OutputTable";

            return new CommandDefinition(
                commandText: sql,
                parameters: new { objectId, newParentObjectId, template, isDiscarded, created, isSample },
                transaction: transaction,
                flags: CommandFlags.Pipelined,
                cancellationToken: cancellationToken
            );
        }

        /// <summary>
        /// Gives a target node the same ancestors as a parent node in tblNodeParent; a null
        /// parentObjectId matches no rows, so nothing is inserted.
        /// </summary>
        public void CopyParents(int? parentObjectId, int targetObjectId)
        {
            Log.Trace("{ParentObjectId} {TargetObjectId}", parentObjectId, targetObjectId);
            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(CopyParentsCommand(parentObjectId, targetObjectId, scope.Transaction));
            }
        }

        public async Task CopyParentsAsync(int? parentObjectId, int targetObjectId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{ParentObjectId} {TargetObjectId}", parentObjectId, targetObjectId);
            using var scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(CopyParentsCommand(parentObjectId, targetObjectId, scope.Transaction, cancellationToken));
        }

        private CommandDefinition CopyParentsCommand(int? parentObjectId, int targetObjectId, IDbTransaction? transaction, CancellationToken cancellationToken = default)
        {
            // Every ancestor row of the parent is copied with the target as lintNodeId. When the
            // parent has its own self row, the parent itself is among them; for example, a parent
            // 20 with rows (20,1), (20,5), (20,20) gives the target rows (t,1), (t,5), (t,20). The
            // target's own self row is not written here.
            var sql = @"INSERT INTO tblNodeParent (lintNodeId, lintParentNodeId)
				    SELECT @targetObjectId,lintParentNodeId
                    FROM tblNodeParent
                    WHERE lintNodeId=@parentObjectId";

            return new CommandDefinition(
                commandText: sql,
                parameters: new { parentObjectId, targetObjectId },
                transaction: transaction,
                flags: CommandFlags.Pipelined,
                cancellationToken: cancellationToken
            );
        }

        /// <summary>
        /// Adds the self row (id, id) to tblNodeParent; many queries here read those self rows or
        /// filter them out with lintNodeId != lintParentNodeId, so a node without one is missing
        /// from the ancestor checks that include the node itself.
        /// </summary>
        public void AddParentToSelf(int objectId)
        {
            Log.Trace("{ObjectId}", objectId);
            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(AddParentToSelfCommand(objectId, scope.Transaction));
            }
        }

        public async Task AddParentToSelfAsync(int objectId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{ObjectId}", objectId);
            using var scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(AddParentToSelfCommand(objectId, scope.Transaction, cancellationToken));
        }

        private CommandDefinition AddParentToSelfCommand(int objectId, IDbTransaction? transaction, CancellationToken cancellationToken = default)
        {
            var sql = @"INSERT INTO tblNodeParent (lintNodeId, lintParentNodeId) VALUES (@objectId, @objectId)";

            return new CommandDefinition(
                commandText: sql,
                parameters: new { objectId },
                transaction: transaction,
                flags: CommandFlags.Pipelined,
                cancellationToken: cancellationToken
            );
        }

        /// <summary>
        /// Removes the nodes in a comma-separated id list, or only their children when childOnly is
        /// true, by calling spRemoveObjects in batches of 100.
        /// </summary>
        public void Delete(string objectIds, bool childOnly)
        {
            Log.Trace("{ObjectIds} {ChildOnly}", objectIds, childOnly);
            var sql = "exec spRemoveObjects @objectIds, @childOnly, 100";
            using (var scope = dbContext.GetScope())
            {
                int ret;
                // The call repeats while Execute reports affected rows, one batch of 100 per round
                // trip; it stops at 0, and also at -1, which ADO.NET returns when the procedure
                // suppresses row counts.
                do
                {
                    ret = scope.Connection.Execute(sql, new { objectIds, childOnly }, scope.Transaction);
                }
                while (ret > 0);
            }
        }

        /// <summary>
        /// True when the recycle bin holds, at any depth and not counting the bin itself, a class-7
        /// node that some other node names as its PersonResponsibleForAsset, while that other node
        /// is not in the bin too.
        /// </summary>
        public bool RecycleBinCheckResponsibility(int recycleBinId)
        {
            Log.Trace("{RecycleBinId}", recycleBinId);
            // The left join to np2 looks for the responsible-for node under the same bin;
            // "np2.lintNodeId is null" keeps only pairs where it is absent. Rows where a node
            // names itself are skipped by the <> test.
            var sql = @"select top 1 1 from tblNodeParent np
								join tblNode n on n.intNodeId=np.lintNodeId
								join NodeCust p on p.PersonResponsibleForAsset=n.intNodeId
									and p.PersonResponsibleForAsset <> p.NodeId
								left join tblNodeParent np2 on np2.lintNodeId=p.NodeId and np2.lintParentNodeId=np.lintParentNodeId
							where np.lintParentNodeId = @recycleBinId
								and np.lintNodeId != np.lintParentNodeId
								and n.lintClassId=7
								and np2.lintNodeId is null";
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QuerySingleOrDefault<int>(sql, new { recycleBinId }, scope.Transaction) > 0;
            }
        }

        /// <summary>
        /// True when the bin holds, below itself, a node whose PersonResponsibleForAsset is set to
        /// some node other than itself.
        /// </summary>
        public bool RecycleBinCheckObjectsWithPersonResponsible(int recycleBinId)
        {
            Log.Trace("{RecycleBinId}", recycleBinId);
            var sql = @"select top 1 1 from tblNodeParent np
								join NodeCust pra on pra.NodeId=np.lintNodeId
									and pra.PersonResponsibleForAsset is not null
									and pra.PersonResponsibleForAsset != pra.NodeId
							where np.lintParentNodeId = @recycleBinId
								and np.lintNodeId != np.lintParentNodeId";
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QuerySingleOrDefault<int>(sql, new { recycleBinId }, scope.Transaction) > 0;
            }
        }

        /// <summary>
        /// Returns the nodes whose PersonResponsibleForAsset is one of the given user nodes,
        /// skipping nodes that name themselves. A null or empty list returns an empty sequence
        /// without opening a scope.
        /// </summary>
        public IEnumerable<int> GetObjectIdsWithDirectPersonResponsibleForAsset(IEnumerable<int> userObjectIds)
        {
            Log.Trace("");
            if (userObjectIds == null || !userObjectIds.Any())
            {
                return Enumerable.Empty<int>();
            }

            var query = @"select distinct nc.NodeId
                                from NodeCust nc
                                where nc.PersonResponsibleForAsset in @userObjectIds
                                    and nc.PersonResponsibleForAsset <> nc.NodeId";

            using (var scope = dbContext.GetScope())
            {
                // Dapper expands "in @userObjectIds" into one parameter per id; ToList reads every
                // row before the scope is disposed.
                return scope.Connection.Query<int>(query, new { userObjectIds }, scope.Transaction, buffered: true).ToList();
            }
        }

        /// <summary>
        /// True when a node in the bin, the bin included through its self row, appears as
        /// OrganizationNodeId in tblLicHist.
        /// </summary>
        public bool RecycleBinCheckLicenses(int recycleBinId)
        {
            Log.Trace("{RecycleBinId}", recycleBinId);
            var sql = @"select TOP 1 1 from tblNodeParent as np
					join tblNode n on n.intNodeId = np.lintNodeId
					join tblLicHist lh on lh.OrganizationNodeId = n.intNodeId
					where np.lintParentNodeId = @recycleBinId";
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QuerySingleOrDefault<int>(sql, new { recycleBinId }, scope.Transaction) > 0;
            }
        }

        /// <summary>
        /// Returns the nodes under the comma-separated ids, the listed nodes included through their
        /// self rows, whose class has bComputer = 1 or whose class is 7. A node under several
        /// listed ids comes back once per matching ancestor.
        /// </summary>
        public IEnumerable<int> GetAllChildrenComputers(string objectIds)
        {
            Log.Trace("{ObjectIds}", objectIds);
            var sql = @"select n.intNodeId 
                from tblNodeParent np
	                join ftCommaListToTableIds(@objectIds) ids on ids.id=np.lintParentNodeId
	                join tblNode n on n.intNodeId = np.lintNodeId 
	                join tblClass c on c.intClassId=n.lintClassId
                where c.bComputer=1
	                or n.lintClassId=7";

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<int>(sql, new { objectIds }, scope.Transaction, buffered: true);
            }
        }

        /// <summary>
        /// Marks as uninstalled, at the given date and by the given person, every still-open
        /// install history row of the computer-class nodes under the listed ids; rows that already
        /// have an uninstall date keep it.
        /// </summary>
        public void UninstallSWFromAllChildrenComputers(string objectIds, int personId, DateTime date)
        {
            Log.Trace("{ObjectIds} {PersonId} {Date}", objectIds, personId, date);
            var sql = @"update ih
                set ih.dteUninstalled=@date,
	                ih.liUninstalledPersonId=@personId
                from tblInstHist ih
	                join tblNodeParent np on np.lintNodeId=ih.lintComputerNodeId
	                join tblNode n on n.intNodeId=np.lintNodeId
	                join tblClass c on c.intClassId=n.lintClassId and c.bComputer=1
	                join ftCommaListToTableIds(@objectIds) ids on ids.id=np.lintParentNodeId
                where ih.dteUninstalled is null";
            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(sql, new { objectIds, personId, date }, scope.Transaction);
            }
        }

        /// <summary>
        /// Closes every detection request still open (dteImported null) for computer-class nodes
        /// under the listed ids by setting dteImported to the given date and lintDetectStatusId to
        /// 4.
        /// </summary>
        public void CancelDetectionRequests(string objectIds, DateTime date)
        {
            Log.Trace("{ObjectIds} {Date}", objectIds, date);
            var sql = @"update d
                set d.dteImported=@date,
	                d.lintDetectStatusId=4
                from tblDetect d
	                join tblNodeParent np on np.lintNodeId=d.lintComputerNodeId
	                join ftCommaListToTableIds(@objectIds) ids on ids.id=np.lintParentNodeId
	                join tblNode n on n.intNodeId= d.lintComputerNodeId
	                join tblClass c on c.intClassId=n.lintClassId and c.bComputer=1
                where d.dteImported is null";
            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(sql, new { objectIds, date }, scope.Transaction);
            }
        }

        /// <summary>
        /// Deletes the detection actions of all detection requests of computer-class nodes under
        /// the listed ids, whatever the request's status.
        /// </summary>
        public void RemoveDetectionActions(string objectIds)
        {
            Log.Trace("{ObjectIds}", objectIds);
            var sql = @"delete da
                from tblDetectAction da
	                join tblDetect d on d.intDetectId=da.lintDetectId
	                join tblNodeParent np on np.lintNodeId=d.lintComputerNodeId
	                join tblNode n on n.intNodeId=np.lintNodeId
	                join tblClass c on c.intClassId=n.lintClassId and c.bComputer=1
	                join ftCommaListToTableIds(@objectIds) ids on ids.id = np.lintParentNodeId";
            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(sql, new { objectIds }, scope.Transaction);
            }
        }

        /// <summary>
        /// True when tblNodeParent has a (childId, parentId) row; since self rows exist, a node
        /// with its self row counts as its own child when both ids are equal.
        /// </summary>
        public bool IsChildOfParent(int childId, int parentId)
        {
            Log.Trace("{ChildId} {ParentId}", childId, parentId);
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QuerySingleOrDefault<int>(IsChildOfParentCommand(childId, parentId, scope.Transaction)) > 0;
            }
        }

        public async Task<bool> IsChildOfParentAsync(int childId, int parentId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{ChildId} {ParentId}", childId, parentId);
            using var scope = dbContext.GetScope();
            return await scope.Connection.QuerySingleOrDefaultAsync<int>(IsChildOfParentCommand(childId, parentId, scope.Transaction, cancellationToken)) > 0;
        }

        /// <summary>
        /// Shared by both IsChildOfParent variants; SELECT TOP 1 1 gives 1 or no row, which the
        /// callers turn into a bool with &gt; 0.
        /// </summary>
        private CommandDefinition IsChildOfParentCommand(int childId, int parentId, IDbTransaction transaction, CancellationToken cancellationToken = default)
        {
            var sql = @"SELECT TOP 1 1 FROM tblNodeParent WHERE lintNodeId = @childId AND lintParentNodeId = @parentId";

            return new CommandDefinition(
                commandText: sql,
                parameters: new { childId, parentId },
                transaction: transaction,
                flags: CommandFlags.Pipelined,
                cancellationToken: cancellationToken
            );
        }

        /// <summary>
        /// True when the child has any of the listed nodes as an ancestor (or is one, through its
        /// self row); Dapper expands the list into one parameter per id.
        /// </summary>
        public bool IsChildOfAnyParent(int childId, IEnumerable<int> possibleParents)
        {
            Log.Trace("{ChildId}", childId);
            var sql = "select top 1 1 from tblNodeParent where lintNodeId = @childId and lintParentNodeId in @possibleParents";
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QuerySingleOrDefault<int>(sql, new { childId, possibleParents }, scope.Transaction) > 0;
            }
        }
        
        /// <summary>
        /// Finds a user node by AdGuid, by login or user name, or by email, and loads its full
        /// tblNode row through GetById. When nothing matches, the id is 0 and GetById(0) then
        /// returns null unless a node 0 exists.
        /// </summary>
        public tblNode GetUserByAdGuidUsernameOrEmail(string guid, string username, string email)
        {
            Log.Trace("{Guid} {Username}", guid, username);
            using (var scope = dbContext.GetScope())
            {
                // AdGuid is compared under the Latin1_General_CI_AI collation, so case and accents
                // are ignored; username matches either the Login or the User column, and the email
                // branch only runs when an email is given. UNION merges ids found by more than one
                // branch.
                var sql = @"
                    select top 1 u.* from 
                        (select intNodeId from vAssetUser where AdGuid = @guid collate Latin1_General_CI_AI
                        union
                        select intNodeId from vAssetUser where Login = @username or User = @username
	                    union
	                    select intNodeId from vAssetUser where @email is not null and Email = @email) u";

                var userObjectId = scope.Connection.QueryFirstOrDefault<int>(sql, new
                {
                    guid,
                    username,
                    email
                }, scope.Transaction);

                // GetById opens its own scope while this one is still open.
                return GetById(userObjectId);
            }
        }
        
        /// <summary>
        /// Same three-way match as GetUserByAdGuidUsernameOrEmail but against tPerson, skipping
        /// persons with a removal date, and it returns the person id rather than a node; 0 comes
        /// back when nothing matches.
        /// </summary>
        public int GetUserIdByAdGuidUsernameorEmail(string guid, string username, string email)
        {
            using (var scope = dbContext.GetScope())
            {
                var sql = @"
                        select top 1 u.* from
                            (select iPersonId from tPerson where sPersonAdGuid = @guid and dPersonRemoved is null
                            union
                            select iPersonId from tPerson where sPersonLogin = @username and dPersonRemoved is null
                            union
                            select iPersonId from tPerson where @email is not null and sPersonEmail = @email and dPersonRemoved is null) u";
                
                return scope.Connection.QueryFirstOrDefault<int>(sql, new
                {
                    guid,
                    username,
                    email
                }, scope.Transaction);
            }
        }

        /// <summary>
        /// Returns the user node for a person through the database function
        /// fnFindAssetUserFromPerson; Dapper maps a NULL result to 0.
        /// </summary>
        public int GetUserNodeIdByPersonId(int personId)
        {
            Log.Trace("{PersonId}", personId);
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.ExecuteScalar<int>(GetUserNodeIdByPersonIdCommand(personId, scope.Transaction));
            }
        }

        public async Task<int> GetUserNodeIdByPersonIdAsync(int personId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{PersonId}", personId);
            using var scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int>(GetUserNodeIdByPersonIdCommand(personId, scope.Transaction, cancellationToken));
        }

        /// <summary>
        /// Public builder shared by both variants; it only wraps the scalar function call with the
        /// person id and the caller's transaction.
        /// </summary>
        public CommandDefinition GetUserNodeIdByPersonIdCommand(int personId, IDbTransaction transaction, CancellationToken cancellationToken = default)
        {
            Log.Trace("{PersonId}", personId);

            return new CommandDefinition(
                    commandText: "select dbo.fnFindAssetUserFromPerson(@personId)",
                    parameters: new { personId },
                    transaction: transaction,
                    flags: CommandFlags.Pipelined,
                    cancellationToken: cancellationToken
                );
        }

        /// <summary>
        /// Writes the AdGuid column of one node's NodeCust row; with no NodeCust row for that id
        /// nothing changes.
        /// </summary>
        public void SetAdGuid(int objectId, string guid)
        {
            Log.Trace("{ObjectId} {Guid}", objectId, guid);
            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute("update NodeCust set AdGuid=@guid where NodeId=@objectId", new { guid, objectId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Walks from a node up through lintParentId and returns the nearest node, the start node
        /// included, whose class equals parentObjectTypeId, or 0 when none is found within 100
        /// levels.
        /// </summary>
        public int ClosestParentOfType(int objectId, int parentObjectTypeId)
        {
            Log.Trace("{ObjectId} {ParentObjectTypeId}", objectId, parentObjectTypeId);
            // The recursive step only continues from a row whose class does not match, so the walk
            // stops at the first match and at most one matching row exists, which makes TOP 1 the
            // nearest. Example: node 50 (class 3) under 40 (class 9) under 30 (class 9), asked for
            // class 9, gives 40. lvl < 100 and maxrecursion 100 bound the walk.
            var sql = @"
                ;WITH cte as 
                (
                    select txtName, intNodeId, lintParentId, lintClassId, lvl = 0 from tblNode where intNodeId=@objectId
                    union all
                    select N.txtName, N.intNodeId, N.lintParentId, N.lintClassId, cte.lvl+1 from cte 
                        inner join tblNode N on cte.lintParentId = N.intNodeId
	                where cte.lintClassId != @classId and lvl < 100
                )

                select top 1 intNodeId from cte where lintClassId = @classId
                OPTION (maxrecursion 100)";

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QuerySingleOrDefault<int>(sql, new { objectId, classId = parentObjectTypeId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Uses the same bounded upward walk as ClosestParentOfType but returns whether any visited
        /// node, the start node included, has the class; a node whose own class matches returns
        /// true.
        /// </summary>
        public bool IsDescendantOf(int objectId, int objectClassId)
        {
            Log.Trace("{ObjectId} {ObjectClassId}", objectId, objectClassId);

            var sql = @"
                ;WITH cte as 
                (
                    select txtName, intNodeId, lintParentId, lintClassId, lvl = 0 from tblNode where intNodeId=@objectId
                    union all
                    select N.txtName, N.intNodeId, N.lintParentId, N.lintClassId, cte.lvl+1 from cte 
                        inner join tblNode N on cte.lintParentId = N.intNodeId
	                where cte.lintClassId != @classId and lvl < 100
                )

                select case when @classId in (select lintClassId from cte) then 1 else 0 end
                OPTION (maxrecursion 100)";

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QuerySingleOrDefault<bool>(sql, new { objectId, classId = objectClassId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Keeps the ids from the list that have an ancestor of the given class in tblNodeParent; a
        /// node of that class qualifies through its self row, and an id with several such ancestors
        /// is returned once per ancestor.
        /// </summary>
        public IEnumerable<int> FilterDescendantsOf(IEnumerable<int> objectIds, int parentClassId)
        {
            Log.Trace("{ParentClassId}", parentClassId);

            var sql = @"select
	                            npt.lintNodeId
                            from tblNodeParent npt
	                            join tblNode t on t.intNodeId=npt.lintParentNodeId and t.lintClassId=@parentClassId and npt.lintNodeId in @objectIds";

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<int>(sql, new { objectIds, parentClassId }, scope.Transaction, buffered: true);
            }
        }

        /// <summary>
        /// Despite its name, the check is only whether the node row has IsTemplate = 1; no row or a
        /// non-template gives false.
        /// </summary>
        public bool IsInTemplatesSamplesOrPropCategories(int objectId)
        {
            Log.Trace("{ObjectId}", objectId);
            var query = @"
                SELECT TOP(1) 1
                FROM tblNode AS n 
		        WHERE n.IsTemplate = 1 and n.intNodeId = @objectId";

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QuerySingleOrDefault<int>(query, new { objectId }, scope.Transaction) > 0;
            }
        }

        /// <summary>
        /// List form of the template check: returns the ids from the list whose node has IsTemplate
        /// = 1, with ids not found simply absent.
        /// </summary>
        public async Task<IEnumerable<int>> IsInTemplatesSamplesOrPropCategoriesAsync(IEnumerable<int> objectsId, CancellationToken cancellationToken = default)
        {
            Log.Trace("");

            var query = @"
                SELECT intNodeId
                FROM tblNode AS n 
		        WHERE n.IsTemplate = 1 and n.intNodeId in @objectsId";

            using var scope = dbContext.GetScope();
            return await scope.Connection.QueryAsync<int>(new CommandDefinition(
                    commandText: query,
                    parameters: new {objectsId},
                    transaction: scope.Transaction,
                    flags: CommandFlags.Pipelined | CommandFlags.Buffered,
                    cancellationToken: cancellationToken
                )
            );
        }
        
        /// <summary>
        /// True when moving would drop an inherited person responsible: some listed object has a
        /// non-empty PersonResponsibleForAsset that it inherited, and the destination has no
        /// non-empty PersonResponsibleForAsset of its own.
        /// </summary>
        public bool LooseResponsibilityWhenMoving(IEnumerable<int> objectIds, int destinationId)
        {
            Log.Trace("{DestinationId}", destinationId);
            // The inheritance row for kind code 145 with InheritedFromNodeId not null marks the
            // object's value as inherited. The left join on 1=1 attaches the destination row, if
            // it qualifies, to every object row, so "dest.NodeId is null" means the destination
            // offers no responsible person. No row gives false.
            var sql = @"
                select
                    1 LoseResp
                from NodeCust nc
                    join tblNode n on n.intNodeId=nc.NodeId
                    join tblKind k on k.intKindCode=145
                    join NodeColumnInheritance nci on nci.NodeId=nc.NodeId and nci.KindId=k.intKindId and nci.InheritedFromNodeId is not null
                    left join
                    (
                        select
                            ncd.NodeId
                        from NodeCust ncd
                            join tblKind kd on kd.intKindCode=145
                            join NodeColumnInheritance ncid on ncid.NodeId=ncd.NodeId and ncid.KindId=kd.intKindId
                        where ncd.NodeId=@destinationId and isnull(ncd.PersonResponsibleForAsset,'')!=''
                    ) dest on 1=1
                where n.intNodeId in @objectIds
                    and isnull(nc.PersonResponsibleForAsset,'')!=''
                    and dest.NodeId is null";
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QueryFirstOrDefault<bool>(sql, new { objectIds, destinationId }, scope.Transaction);
            }
        }

        /// <summary>
        /// For the subtrees of the listed ids, finds a computer-class node that appears on a valid
        /// license history entry whose organisation's OrganizationName differs from the
        /// destination's, and returns that organisation name; null means no such conflict.
        /// isnull(...,'') makes two empty or missing names count as equal.
        /// </summary>
        public string MovingPCWithOrgLicToAnotherOrgName(string objectIds, int destinationId)
        {
            Log.Trace("{ObjectIds} {DestinationId}", objectIds, destinationId);
            var sql = @"
                select top 1 srco.OrganizationName
from tblNodeParent np
	join tblNode pc on pc.intNodeId=np.lintNodeId
	join tblClass c on c.intClassId=pc.lintClassId and c.bComputer=1
	join tblLicHistItem lhi on lhi.NodeId=pc.intNodeId
	join tblLicHist lh on lh.intLicHistId=lhi.lintLicHistId and lh.IsValid=1
	join tblNode nor on nor.intNodeId=lh.OrganizationNodeId
	join NodeCust srco on srco.NodeId=nor.intNodeId
	join NodeCust desto on desto.NodeId=@destinationId
	join dbo.ftCommaListToTableIds(@objectIds) ids on ids.id=np.lintParentNodeId
where isnull(srco.OrganizationName,'')!=isnull(desto.OrganizationName,'')";

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QueryFirstOrDefault<string>(sql, new { objectIds, destinationId, kindCode = KindCode.OrganizationName }, scope.Transaction);
            }
        }

        /// <summary>
        /// Moves the listed nodes under the destination through spMoveNodes and returns the
        /// procedure's output value as ObjectsBulkMoveResult.
        /// </summary>
        public ObjectsBulkMoveResult MoveBulk(string objectIds, int? destinationId, int personId, DateTime date)
        {
            Log.Trace("{ObjectIds} {DestinationId} {PersonId} {Date}", objectIds, destinationId, personId, date);
            // SET NOCOUNT ON around the call keeps the procedure's row counts out of the results,
            // so the only result set Dapper reads is the final SELECT, whose column ret is mapped
            // onto the result model.
            var sql = @"
                set nocount on
                declare @out int
                    exec spMoveNodes @objectIds, @destinationId, @personId, @date, @out output
                set nocount off
            select @out ret";
            using (var scope = dbContext.GetScope())
            {
                // The command timeout is 60 seconds for this call only.
                return scope.Connection.QueryFirstOrDefault<ObjectsBulkMoveResult>(sql, new { objectIds, destinationId, personId, date }, scope.Transaction, commandTimeout: 60);
            }
        }

        /// <summary>
        /// Returns the listed ids that have no other listed id as an ancestor, the topmost nodes of
        /// the selection. Example: ids 5, 6, 9 where 6 lies under 5 give 5 and 9.
        /// </summary>
        public IEnumerable<int> GetIndependentObjectIds(string objectIds)
        {
            Log.Trace("{ObjectIds}", objectIds);
            // The ids go into a temporary table with a primary key so both IN tests read it; it is
            // dropped first if an earlier batch on the connection left it behind. The left join
            // finds a listed ancestor other than the node itself; "np.lintNodeId is null" keeps
            // the nodes without one.
            var sql = @"
                set nocount on
                if object_id('tempdb..#ids') is not null
	                drop table #ids

                create table #ids (id int primary key)

                insert #ids
                select id from ftCommaListToTableIds(@objectIds)

                set nocount off

                select
	                n.intNodeId
                from tblNode n
	                join #ids ids on ids.id = n.intNodeId
	                left join tblNodeParent np on np.lintNodeId=n.intNodeId 
		                and np.lintNodeId in (select id from #ids) and np.lintParentNodeId in (select id from #ids) and np.lintParentNodeId!=np.lintNodeId
                where np.lintNodeId is null
                group by n.intNodeId

                set nocount on
                drop table #ids";

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<int>(sql, new { objectIds }, scope.Transaction, buffered: true);
            }
        }

        /// <summary>
        /// Returns the topmost listed nodes, as in GetIndependentObjectIds, with the flags the
        /// remove flow needs: whether another node names it as PersonResponsibleForAsset, whether
        /// it has a responsible person other than itself, whether it is in the bin (IsRemoved),
        /// whether it is an organisation on a license under the selection, its template flag and
        /// class.
        /// </summary>
        public IEnumerable<ObjectRemoveModel> GetIndependentObjects(string objectIds)
        {
            Log.Trace("{ObjectIds}", objectIds);
            // The left joins can repeat a node once per responsible link or license, so the query
            // groups by node and turns each optional match into 0 or 1 with "min(...) is null".
            // The license subquery matches organisations at or below any listed node, the listed
            // nodes included through self rows.
            var sql = @"
                set nocount on

                if object_id('tempdb..#ids') is not null
	                drop table #ids

                create table #ids (id int primary key)

                insert #ids
                select id from ftCommaListToTableIds(@objectIds)

                set nocount off

				select
					n.intNodeId ObjectId,
					n.txtName Name,
					case when min(p.NodeId) is null then 0 else 1 end IsResponsible,
					case when min(pra.NodeId) is null then 0 else 1 end HasPersonResponsible,
					n.IsRemoved IsInTrash,
					case when min(lic.OrganizationNodeId) is null then 0 else 1 end IsUsedOnLicense,
					n.IsTemplate IsTemplate,
					n.lintClassId ClassId
				from tblNode n
					left join tblNodeParent np on np.lintNodeId=n.intNodeId and np.lintNodeId in (select id from #ids) and np.lintParentNodeId in (select id from #ids) and np.lintNodeId!=np.lintParentNodeId
					left join NodeCust p on p.PersonResponsibleForAsset=n.intNodeId and p.PersonResponsibleForAsset <> p.NodeId
					left join NodeCust pra on pra.NodeId = n.intNodeId and pra.PersonResponsibleForAsset is not null and pra.PersonResponsibleForAsset != pra.NodeId
					left join (
		                select distinct lh.OrganizationNodeId 
		                from tblLicHist lh
			                join tblNodeParent np on np.lintParentNodeId in (select id from #ids) and np.lintNodeId=lh.OrganizationNodeId
	                ) lic on lic.OrganizationNodeId = n.intNodeId
                where n.intNodeId in (select id from #ids)
	                and np.lintNodeId is null
                group by n.intNodeId, n.txtName, n.IsRemoved, n.IsTemplate, n.lintClassId

                set nocount on
                drop table #ids";

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<ObjectRemoveModel>(sql, new { objectIds }, scope.Transaction, buffered: true);
            }
        }

        /// <summary>
        /// Runs spRefreshNodePath for one node; the async twin shares RefreshNodePathCommand.
        /// </summary>
        public void RefreshNodePath(int nodeId)
        {
            Log.Trace("{NodeId}", nodeId);
            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(RefreshNodePathCommand(nodeId, scope.Transaction));
            }
        }

        public async Task RefreshNodePathAsync(int nodeId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{NodeId}", nodeId);
            using var scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(RefreshNodePathCommand(nodeId, scope.Transaction, cancellationToken));
        }

        private CommandDefinition RefreshNodePathCommand(int nodeId, IDbTransaction? transaction, CancellationToken cancellationToken = default)
        {
            return new CommandDefinition(
                commandText: "dbo.spRefreshNodePath",
                parameters: new { nodeId },
                transaction: transaction,
                commandType: CommandType.StoredProcedure,
                flags: CommandFlags.Pipelined,
                cancellationToken: cancellationToken
            );
        }

        /// <summary>
        /// Returns the chain of ids from the root down to the node. Example: root 1, child 4,
        /// grandchild 9 give 1, 4, 9 for node 9, since the walk numbers the node level 0 and
        /// sorting by level descending puts the root first. With no OPTION (maxrecursion), SQL
        /// Server's default limit of 100 recursion levels applies.
        /// </summary>
        public IEnumerable<int> GetNodePath(int nodeId)
        {
            Log.Trace("{NodeId}", nodeId);
            using (var scope = dbContext.GetScope())
            {
                var sql = @"
WITH cte (intNodeId, lintParentId, [Level]) AS
(
    SELECT n.intNodeId, n.lintParentId, 0 AS [Level]
    FROM tblNode AS n
    WHERE n.intNodeId = @nodeId

    UNION ALL

    SELECT n.intNodeId, n.lintParentId, cte.[Level] + 1 AS [Level]
    FROM cte
    INNER JOIN tblNode AS n on n.intNodeId = cte.lintParentId
)
SELECT cte.intNodeId
FROM cte
ORDER BY [Level] DESC";

                return scope.Connection.Query<int>(sql, new { nodeId }, scope.Transaction, buffered: true);
            }
        }

        /// <summary>
        /// Returns one (node, parent) pair per listed node, taking the parent from the
        /// NotNullParentId column; these are direct parents, not the full ancestor rows of
        /// tblNodeParent.
        /// </summary>
        public IEnumerable<tblNodeParent> GetParents(IEnumerable<int> nodeIds)
        {
            Log.Trace("");
            using (var scope = dbContext.GetScope())
            {
                var sql = @"
SELECT intNodeId as lintNodeId,
NotNullParentId as lintParentNodeId
FROM tblNode
WHERE intNodeId IN @nodeIds";

                return scope.Connection.Query<tblNodeParent>(sql, new { nodeIds }, scope.Transaction, buffered: true);
            }
        }

        /// <summary>
        /// True when the node exists and its class has bComputer = 1; the WHERE on bComputer drops
        /// rows with no class match, so the left join acts as an inner join here.
        /// </summary>
        public bool IsComputer(int objectId)
        {
            Log.Trace("{ObjectId}", objectId);
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QueryFirstOrDefault<bool>(@"
select TOP 1 1 from tblNode N
left join tblClass C on N.lintClassId = C.intClassId
where N.intNodeId = @objectId and bComputer = 1", new { objectId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Counts nodes of the class whose IsTemplate equals the template argument, leaving out
        /// nodes that lie under, or are, any id in excludeObjectIds.
        /// </summary>
        public int GetObjectTypeOccurence(int id, int classId, IEnumerable<int> excludeObjectIds, bool template = true)
        {
            Log.Trace("{Id} {ClassId} {Template}", id, classId, template);
            using (var scope = dbContext.GetScope())
            {
                // The not-exists clause is only added when the exclusion list has items; for
                // example, with excludeObjectIds [100] nodes of the class under 100 and node 100
                // itself are not counted.
                return scope.Connection.QueryFirstOrDefault<int>($@"
                    select count(*)
                    from tblNode n
                    where n.lintClassId = @classId 
                      and n.IsTemplate = @template 
                      {(excludeObjectIds.Any() ? @"
                      and not exists (
                          select top 1 1
                          from tblNodeParent np
                          where np.lintNodeId = n.intNodeId
                            and np.lintParentNodeId in @excludeObjectIds
                      )" : "")}", new { classId, excludeObjectIds, template }, scope.Transaction);
            }
        }

        /// <summary>
        /// Deletes a class: first every row in any table that references tblClass.intClassId by
        /// foreign key and holds this class id, then the tblClass row.
        /// </summary>
        public void RemoveObjectType(int id)
        {
            Log.Trace("{Id}", id);
            using (var scope = dbContext.GetScope())
            {
                // The DELETE statements are generated from the foreign-key catalog views and
                // joined with "; " by STRING_AGG, with the int id written into the text, so an id
                // of 5012 gives statements of the form "DELETE schema.table WHERE column = 5012".
                // Only rows that reference tblClass directly are deleted; they must go before the
                // class row or the foreign keys would reject the final DELETE.
                var sql = $@"
declare @command nvarchar(max)

SELECT @command = STRING_AGG(
    'DELETE ' + SCHEMA_NAME(st.schema_id) + '.' + OBJECT_NAME(fkc.parent_object_id) + 
    ' WHERE ' + sc2.name + ' = {id}', 
    '; '  --separator
)
FROM sys.foreign_key_columns fkc
JOIN sys.tables st ON st.object_id = fkc.parent_object_id
JOIN sys.columns sc ON sc.column_id = fkc.referenced_column_id AND sc.object_id = fkc.referenced_object_id
JOIN sys.columns sc2 ON sc2.column_id = fkc.parent_column_id AND sc2.object_id = fkc.parent_object_id
WHERE OBJECT_NAME(referenced_object_id) = 'tblClass' 
    AND sc.name = 'intClassId'

EXEC sp_executesql @command

DELETE c
FROM tblClass c
WHERE c.intClassId = @id";

                scope.Connection.Execute(sql, new { id }, scope.Transaction);
            }
        }

        /// <summary>
        /// Lists the nodes linked to a ticket with their localized class name, name and path, plus
        /// their active relations in both directions. A node with two outgoing and three incoming
        /// relations yields six rows, and one with none yields one row with null relation columns,
        /// so callers must group by NodeId.
        /// </summary>
        public IEnumerable<TicketRelatedObject> GetTicketRelatedObjects(int ticketId)
        {
            var sql = @"
select
    tn.TicketId,
    n.intNodeId as NodeId,
    c.LocalizedText AS NodeType,
    n.txtName as NodeName,
    n.txtPath as NodePath,
    r1t.BeginName as EndRelation,
    n1.txtName as EndNodeName,
    n1.txtPath as EndNodePath,
    r2t.EndName as BeginRelation,
    n2.txtName as BeginNodeName,
    n2.txtPath as BeginNodePath
from TicketNode as tn
inner join tblNode as n on n.intNodeId = tn.NodeId and n.IsRemoved = 0
inner join vClassLoc as c on c.lintClassId = n.lintClassId and c.ClassLocaleId = 1033
left join NodeRelation as r1 on r1.BeginNodeId = n.intNodeId and r1.RemovedDate is null
    left join tblNode as n1 on n1.intNodeId = r1.EndNodeId
    left join NodeRelationType as r1t on r1t.id = r1.NodeRelationTypeId
left join NodeRelation as r2 on r2.EndNodeId = n.intNodeId and r2.RemovedDate is null
    left join tblNode as n2 on n2.intNodeId = r2.BeginNodeId
    left join NodeRelationType as r2t on r2t.id = r2.NodeRelationTypeId
where tn.TicketId = @ticketId and tn.Removed is null
order by n.intNodeId, r1.EndNodeId, r2.BeginNodeId
";

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<TicketRelatedObject>(sql, new { ticketId }, scope.Transaction, buffered: true);
            }
        }

        /// <summary>
        /// Resolves the person's user node and then loads it, in two separate scopes; with no user
        /// node the id is 0 and GetById(0) then returns null unless a node 0 exists.
        /// </summary>
        public tblNode GetUserObjectByPersonId(int personId)
        {
            var userObjectId = GetUserNodeIdByPersonId(personId);

            return GetById(userObjectId);
        }

        /// <summary>
        /// Sets the icon on every node of the class, templates included; a null iconId clears it.
        /// </summary>
        public void UpdateIconByType(int typeId, int? iconId)
        {
            Log.Trace("{TypeId} {IconId}", typeId, iconId);
            var sql = @"update tblNode set lintIconId=@iconId where lintClassId=@typeId";
            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(sql, new { typeId, iconId }, scope.Transaction);
            }
        }

        /// <summary>
        /// True when the person's user node either holds the object below it while no one else is
        /// responsible for it, or is the object's PersonResponsibleForAsset while the object is not
        /// below it.
        /// </summary>
        public bool UserIsResponsibleOrEntrusted(int personId, int objectId)
        {
            Log.Trace("{PersonId} {ObjectId}", personId, objectId);
            // The user node is looked up from vAssetUserPerson first; if the person has none,
            // @nodeId stays null and neither branch matches, giving false. Example: object O under
            // user U with PersonResponsibleForAsset empty is true; the same O with another person
            // responsible fails the first branch and, not naming U, the second.
            var sql = @"declare @nodeId int
select top 1 @nodeId=NodeId from vAssetUserPerson where PersonId=@personId

select top 1 1 from (
	--entrusted asset
	select
		n.intNodeId
	from tblNodeParent np 
		join tblNode n on n.intNodeId=np.lintNodeId and np.lintNodeId!=np.lintParentNodeId and n.intNodeId=@objectId
		join NodeCust nc on nc.NodeId = n.intNodeId
	where np.lintParentNodeId=@nodeId	--parent object is the user
		and (nc.PersonResponsibleForAsset is null or nc.PersonResponsibleForAsset = @nodeId)		--no one else is responsible for the object

	union all

	--responsible
	select 
		n.intNodeId
	from tblNode n
		join NodeCust nc on nc.NodeId = n.intNodeId and n.intNodeId=@objectId
		left join tblNodeParent np on np.lintNodeId=n.intNodeId and np.lintNodeId!=np.lintParentNodeId and np.lintParentNodeId=@nodeId
	where nc.PersonResponsibleForAsset=@nodeId
		and np.lintNodeId is null	--not entrusted to the user
) core";

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QueryFirstOrDefault<bool>(sql, new { personId, objectId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Returns the nodes below the user node (excluding itself) together with the nodes that
        /// name it as PersonResponsibleForAsset; UNION merges an id that is both.
        /// </summary>
        public IEnumerable<int> GetUserResponsibleOrEntrustedObjectIds(int userNodeId)
        {
            Log.Trace("{UserNodeId}", userNodeId);
            var sql = @"
                SELECT np.lintNodeId AS NodeId
                FROM tblNodeParent AS np
                WHERE np.lintParentNodeId = @userNodeId  AND np.lintNodeId != np.lintParentNodeId

                UNION

                SELECT nc.NodeId
                FROM NodeCust AS nc
                WHERE PersonResponsibleForAsset = @userNodeId";

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<int>(sql, new { userNodeId }, scope.Transaction, buffered: true);
            }
        }

        /// <summary>
        /// Returns the node ids the person may read through vPersonNodeRight_Read, limited to
        /// objectIds when the list has items; a null or empty list returns every readable node.
        /// </summary>
        public async Task<IEnumerable<int>> GetIdsByPersonAsync(int personId, IEnumerable<int> objectIds, CancellationToken cancellationToken = default)
        {
            Log.Trace("{PersonId}", personId);
            string? isObjectsInAllowed = string.Empty;
            if (objectIds != null && objectIds.Any())
            {
                // The ids are ints, so joining them gives plain digits and commas: objectIds [4,
                // 9] becomes ftCommaListToTableIds('4,9') in the SQL text.
                isObjectsInAllowed = $@"INNER JOIN dbo.ftCommaListToTableIds('{string.Join(',', objectIds)}') AS ids ON ids.id = nr.liNodeId";
            }
            var sql = @$"
SELECT DISTINCT nr.liNodeId
FROM vPersonNodeRight_Read AS nr
    {isObjectsInAllowed}
WHERE nr.liPersonId = @personId
    ";
            using var scope = dbContext.GetScope();
            return await scope.Connection.QueryAsync<int>(
                new CommandDefinition(
                    commandText: sql,
                    parameters: new { personId },
                    transaction: scope.Transaction,
                    flags: CommandFlags.Pipelined,
                    cancellationToken: cancellationToken
                )
            );
        }

        /// <summary>
        /// Returns nodes whose NodeCust column has the given value. The column name is written into
        /// the SQL text as given, so it must be an existing NodeCust column; only the value is a
        /// parameter.
        /// </summary>
        public IEnumerable<tblNode> GetByPropertyValue(string propertyColumnName, string value)
        {
            Log.Trace("{PropertyColumnName} {Value}", propertyColumnName, value);
            var sql = @$"select n.* 
                        from NodeCust nc
                        join tblNode n on n.intNodeId = nc.NodeId
                        where nc.{propertyColumnName} = @value";

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<tblNode>(sql, new { propertyColumnName, value }, scope.Transaction, buffered: true);
            }
        }

        /// <summary>
        /// Pushes the parent's removed and discarded state down to the listed nodes and everything
        /// below them; the SQL is shared with the async twin.
        /// </summary>
        public void SetAsDiscardedAndRemovedByParent(List<int> nodeIds, int parentNodeId)
        {
            Log.Trace("{ParentNodeId}", parentNodeId);
            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(SetAsDiscardedAndRemovedByParentCommand(nodeIds, parentNodeId, scope.Transaction));
            }
        }

        public async Task SetAsDiscardedAndRemovedByParentAsync(List<int> nodeIds, int parentNodeId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{ParentNodeId}", parentNodeId);
            using var scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(SetAsDiscardedAndRemovedByParentCommand(nodeIds, parentNodeId, scope.Transaction, cancellationToken));
        }

        public CommandDefinition SetAsDiscardedAndRemovedByParentCommand(IEnumerable<int> nodeIds, int parentNodeId, IDbTransaction? transaction, CancellationToken cancellationToken = default)
        {
            // Each block runs only when the parent has the flag set to 1, so the flags are only
            // ever raised here, never cleared. Example: parent P removed, listed node 8 with
            // children 12 and 13: nodes 8, 12 and 13 (8 through its self row) get IsRemoved 1,
            // skipping rows that already have it.
            var sql = @"
                if exists(select 1 from tblNode where intNodeId=@parentNodeId and IsRemoved=1)
                begin
                    update ch
                    set ch.IsRemoved=p.IsRemoved
                    from tblNode p
                        join tblNode o on o.intNodeId in @nodeIds
                        join tblNodeParent np on np.lintParentNodeId=o.intNodeId
                        join tblNode ch on ch.intNodeId=np.lintNodeId
                    where p.intNodeId=@parentNodeId
                        and ch.IsRemoved!=p.IsRemoved
                end
                if exists(select 1 from tblNode where intNodeId=@parentNodeId and IsDiscarded=1)
                begin
                    update ch
                    set ch.IsDiscarded=p.IsDiscarded
                    from tblNode p
                        join tblNode o on o.intNodeId in @nodeIds
                        join tblNodeParent np on np.lintParentNodeId=o.intNodeId
                        join tblNode ch on ch.intNodeId=np.lintNodeId
                    where p.intNodeId=@parentNodeId
                        and ch.IsDiscarded!=p.IsDiscarded
                end";

            return new CommandDefinition(
                commandText: sql,
                parameters: new { nodeIds, parentNodeId },
                transaction: transaction,
                flags: CommandFlags.Pipelined,
                cancellationToken: cancellationToken
            );
        }
        /// <summary>
        /// Writes every mapped property of the node back through Dapper.Contrib's Update, keyed on
        /// the entity's key, so a partially loaded tblNode also overwrites the columns it did not
        /// load.
        /// </summary>
        public void Update(tblNode node)
        {
            Log.Trace("");
            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Update(node, scope.Transaction);
            }
        }

        /// <summary>
        /// Sets the UniqueId column of one node.
        /// </summary>
        public void UpdateUniquedId(int objectId, string uniqueId)
        {
            Log.Trace("{ObjectId} {UniquedId}", objectId, uniqueId);
            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(@"update tblNode
set UniqueId = @uniqueId
where intNodeId = @objectId", new { objectId, uniqueId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Passes the comma-separated ids to spUpdateNodeCachedCols, which recalculates the cached
        /// columns of those nodes.
        /// </summary>
        public void UpdateNodeCachedCols(string nodeIds)
        {
            Log.Trace("{NodeIds}", nodeIds);
            using (var scope = dbContext.GetScope())
            {
                var sql = @"exec spUpdateNodeCachedCols @nodeIds";
                scope.Connection.Execute(sql, new { nodeIds }, scope.Transaction);
            }
        }

        /// <summary>
        /// Returns the listed ids whose node has a detection profile assigned; the Buffered flag
        /// reads all rows before the scope closes.
        /// </summary>
        public async Task<IEnumerable<int>> GetObjectsWithDetectionProfileAsync(IEnumerable<int> objectIds, CancellationToken cancellationToken = default)
        {
            Log.Trace("");
            using var scope = dbContext.GetScope();
            var sql = @"select intNodeId from tblNode where DetectProfileId is not null and intNodeId in @objectIds";
            return await scope.Connection.QueryAsync<int>(
                new CommandDefinition(
                    commandText: sql,
                    parameters: new { objectIds },
                    transaction: scope.Transaction,
                    flags: CommandFlags.Pipelined | CommandFlags.Buffered,
                    cancellationToken: cancellationToken
                )
            );
        }

        /// <summary>
        /// Returns, for a class, each active id sequence (bUse = 1) bound to a property of that
        /// class, paired with the property's id and column.
        /// </summary>
        public IEnumerable<SequenceKindModel> GetGeneratedProperties(int classId)
        {
            using (var scope = dbContext.GetScope())
            {
                // Multi-mapping: splitOn "intKindId" sends the first column (the sequence id) to
                // the int argument and the columns from intKindId on to tblKind, which the lambda
                // combines. The WHERE reduces to true when the sequence has no tIdSeqClass row (0
                // = 0) and otherwise requires that row's class to equal this class.
                return scope.Connection.Query<int,tblKind, SequenceKindModel>(@"
select 
    seq.intIdSeqId, 
    k.intKindId,
    k.ColumnName    
from ClassKind ck
	join tblKind k on ck.KindId = k.intKindId and ck.ClassId = @classId
	join tblIdSeq seq on seq.liKindId = k.intKindId and seq.bUse = 1
	left join tIdSeqClass isc ON isc.liIdSeqId=seq.intIdSeqId
where isnull(isc.liClassId,0)=CASE WHEN isc.liClassId is null THEN 0 ELSE ck.ClassId END
    ", (seqId, kind) =>
                    {
                        return new SequenceKindModel(seqId, kind);
                    },
                    new { classId },
                    scope.Transaction,
                    buffered: true,
                    splitOn: "intKindId"
                );
            }
        }

        /// <summary>
        /// Reads the single settings row, mapping RequireReceptionConfirmation to UserConfirm and
        /// SendNotificationOfReturnedAsset to AutoSend; null comes back when the table is empty.
        /// </summary>
        public AssetAssignmentSettingModel GetAssetAssignmentSettings()
        {
            Log.Trace("");
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QueryFirstOrDefault<AssetAssignmentSettingModel>(@"
SELECT 
    RequireReceptionConfirmation AS UserConfirm,
    SendNotificationOfReturnedAsset AS AutoSend
FROM AssetAssignmentSettings", null, scope.Transaction);
            }
        }

        /// <summary>
        /// For each listed node that is not a personal monitor, returns the responsible person,
        /// whether it sits in a warehouse, and whether its class has the asset-assignment status
        /// property.
        /// </summary>
        public IEnumerable<ResponsibleUserModel> GetResponsibleUsers(IEnumerable<int> nodeIds)
        {
            Log.Trace("");
            using (var scope = dbContext.GetScope())
            {
                var result = new List<ResponsibleUserModel>();
                // Chunk(1000) keeps each query at 1000 expanded parameters, under SQL Server's
                // limit of 2100 per command; 2500 ids run as three queries of 1000, 1000 and 500,
                // with results appended in that order.
                foreach (var nodeIdsGroup in nodeIds.Chunk(1000))
                {
                    // The person is the direct PersonResponsibleForAsset's person (p1) when
                    // present, otherwise p2: the person of the ancestor whose PathLen equals the
                    // largest PathLen among the node's class-7 ancestors, applied only to nodes
                    // not of class 7 themselves. The temp table is dropped first if a previous
                    // chunk left it.
                    var users = scope.Connection.Query<ResponsibleUserModel>($@"
set nocount on

if object_id('tempdb..#ids') is not null
	drop table #ids

create table #ids (NodeId int primary key)

insert #ids
select intNodeId
from tblNode n
left join vPersonalMonitors pm on pm.NodeId = n.intNodeId
where n.intNodeId in @nodeIds
    and pm.NodeId is null

set nocount off

SELECT
    n.intNodeId AS ObjectId,
    ISNULL(p1.PersonId, p2.PersonId) AS PersonId,
    CASE WHEN EXISTS (
        SELECT 1
        FROM tblNodeParent tNP
        WHERE tNP.lintNodeId = n.intNodeId
            AND tNP.lintParentNodeId IN (
                SELECT intNodeId
                FROM tblNode
                WHERE lintClassId = {(int)Code.Warehouse} AND IsTemplate = 0
            )
    ) THEN 1 ELSE 0 END AS IsInWarehouse,
    CASE WHEN EXISTS (
        SELECT 1
        FROM ClassKind ck
        WHERE ck.ClassId = n.lintClassId
            AND ck.KindId = (
                SELECT intKindId FROM tblKind WHERE intKindCode = {(int)KindCode.StatusAssetAssignment}
            )
    ) THEN 1 ELSE 0 END AS HasAssetAssignmentStatus
FROM tblNode n
JOIN #ids ids ON n.intNodeId = ids.NodeId
OUTER APPLY (
    SELECT vAUP.PersonId
    FROM vAssetUserPerson vAUP
    JOIN NodeCust NC ON NC.PersonResponsibleForAsset = vAUP.NodeId
    WHERE NC.NodeId = n.intNodeId
) p1
OUTER APPLY (
    SELECT vAUP.PersonId
    FROM tblNode tN
    INNER JOIN tblNodeParent tNP ON tNP.lintParentNodeId = tN.intNodeId AND tNP.lintNodeId != tNP.lintParentNodeId
    INNER JOIN tblNode tNch ON tNch.intNodeId = tNP.lintNodeId
    JOIN (
        SELECT
            tNP.lintNodeId,
            MAX(tN.PathLen) MaxPath
        FROM tblNodeParent tNP
        JOIN tblNode tN ON tN.intNodeId = tNP.lintParentNodeId
        WHERE tNP.lintNodeId != tNP.lintParentNodeId
            AND tN.lintClassId = 7
        GROUP BY tNP.lintNodeId
    ) t ON t.MaxPath = tN.PathLen AND tNch.intNodeId = t.lintNodeId
    JOIN vAssetUserPerson vAUP ON vAUP.NodeId = tN.intNodeId
    WHERE tNch.intNodeId = n.intNodeId AND tNch.lintClassId != 7
) p2", new
                    {
                        nodeIds = nodeIdsGroup,
                    },
                    scope.Transaction, buffered: true);

                    // Rows from each chunk are collected into one list, so the result is fully
                    // read before the scope is disposed.
                    result.AddRange(users);
                }

                return result;
            }
        }

        /// <summary>
        /// True when the node lies under, or is, an active non-template warehouse node; because
        /// self rows are not filtered out, a warehouse node counts as being in a warehouse. No row
        /// maps to false.
        /// </summary>
        public bool IsInWarehouse(int nodeId)
        {
            Log.Trace("{NodeId}", nodeId);
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.ExecuteScalar<bool>($@"
SELECT 1
FROM tblNodeParent tNP
WHERE tNP.lintNodeId = @nodeId
    AND tNP.lintParentNodeId IN (
        SELECT intNodeId
        FROM tblNode
        WHERE lintClassId = {(int)Code.Warehouse} AND IsTemplate = 0)",
                new { nodeId },
                scope.Transaction);
            }
        }

        /// <summary>
        /// Returns the descendants, excluding themselves, of the listed nodes that are not of class
        /// 7, leaving out descendants that lie under any class-7 node and personal monitors. The
        /// ids are passed as one comma-separated string for ftCommaListToTableIds.
        /// </summary>
        public IEnumerable<int> GetNonUserChildObjectsIds(IEnumerable<int> nodeIds)
        {
            Log.Trace("");
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<int>(
                    @"select
    ch.intNodeId
from tblNode n
    join ftCommaListToTableIds(@nodeIds) ids on ids.id=n.intNodeId
    join tblNodeParent np on np.lintParentNodeId=n.intNodeId and np.lintNodeId!=np.lintParentNodeId
    join tblNode ch on ch.intNodeId=np.lintNodeId
    left join vPersonalMonitors pm ON pm.NodeId = ch.intNodeId
    left join ( --all child objects of the user to the depth
        select
            np2.lintNodeId
        from tblNode u
            join tblNodeParent np2 on np2.lintParentNodeId=u.intNodeId and np2.lintNodeId!=np2.lintParentNodeId
        where u.lintClassId=7
    ) uch on uch.lintNodeId=np.lintNodeId
where uch.lintNodeId is null
    and n.lintClassId!=7
    and pm.NodeId is null", new { nodeIds = string.Join(",",nodeIds) }, scope.Transaction);
            }

        }        
        
        /// <summary>
        /// Records that an asset came back from a person: an existing row for the node and person
        /// gets the new author and time, otherwise a row is inserted, so there is at most one row
        /// per node and person from this method.
        /// </summary>
        public void AddReturnedAsset(int nodeId, int fromPersonId, int authorPersonId)
        {
            Log.Trace("{NodeId} {FromPersonId} {AuthorPersonId}", nodeId, fromPersonId, authorPersonId);
            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(@"
IF EXISTS (SELECT * FROM ReturnedAsset WHERE NodeId = @nodeId AND FromPersonId = @fromPersonId)
	UPDATE ReturnedAsset
    SET AuthorPersonId = @authorPersonId, ChangeDate = GETUTCDATE()
    WHERE NodeId = @nodeId AND FromPersonId = @fromPersonId
ELSE
	INSERT INTO ReturnedAsset (NodeId, FromPersonId, AuthorPersonId, ChangeDate)
    VALUES (@nodeId, @fromPersonId, @authorPersonId, GETUTCDATE())",
                        new {nodeId , fromPersonId , authorPersonId}, scope.Transaction);
            }
        }

        public async Task<IEnumerable<ObjectToMoveModel>> GetNodesToMoveAsync(MoveInfoModel moveInfoModel, CancellationToken cancellationToken)
        {
            Log.Trace("{SrcObj} {SrcType} {SrcAll} {ObjAllTypes} {TargetType} {TargetId} {RuleCond} {ObjCols} {TargetCols} {MoveTime}",
                string.Join(",", moveInfoModel.SrcObjectIds),
                string.Join(",", moveInfoModel.SrcTypeIds),
                moveInfoModel.SrcAllObjects,
                string.Join(",", moveInfoModel.ObjectOfAllTypeIds),
                moveInfoModel.TarObjectType,
                moveInfoModel.TarObjectId,
                moveInfoModel.RuleCondition,
                string.Join(",", moveInfoModel.ObjectConditionColumns),
                string.Join(",", moveInfoModel.TargetConditionColumns),
                moveInfoModel.LastMoveTime);

            using var scope = dbContext.GetScope();
            // An empty SrcObjectIds list gives an empty string, which leaves srcObjFilter empty
            // and so drops the source-parent filter.
            var srcObjectIdsStr = moveInfoModel.SrcObjectIds.Any()
                ? string.Join(",", moveInfoModel.SrcObjectIds)
                : string.Empty;
            // The fragment sits inside the @cmd literal: '+@srcObjectIdsStr+' closes the literal,
            // appends the parameter's text and reopens it, so SrcObjectIds [12, 30] turn into
            // "np.lintParentNodeId in (12,30)" in the executed statement. It selects objects
            // strictly below those nodes.
            var srcObjFilter = !string.IsNullOrEmpty(srcObjectIdsStr)
                ? " join tblNodeParent np on np.lintNodeId = n.intNodeId and np.lintNodeId<>np.lintParentNodeId and np.lintParentNodeId in ('+@srcObjectIdsStr+') "
                : string.Empty;

            var podType = string.Empty;
            var podTypeIn = string.Empty;
            // Type-based sources are only used when no source ids are given; the two filters both
            // use the alias np for different tables, which this condition keeps from appearing
            // together. Objects at or below any node of the listed classes qualify, since self
            // rows are not excluded here.
            if (moveInfoModel.SrcTypeIds.Any() && !moveInfoModel.SrcObjectIds.Any())
            {
                podType = " join tblNodeParent tnp on tnp.lintNodeId = n.intNodeId join tblNode np on np.intNodeId = tnp.lintParentNodeId ";
                podTypeIn = $" and np.lintClassId in ({string.Join(",", moveInfoModel.SrcTypeIds)}) ";
            }

            // Limits the moved objects to the listed classes; unlike the source filters it is kept
            // when SrcAllObjects is set.
            var ooatIn = moveInfoModel.ObjectOfAllTypeIds.Any()
                ? $" and n.lintClassId in ({string.Join(",", moveInfoModel.ObjectOfAllTypeIds)}) "
                : string.Empty;

            // SrcAllObjects clears all three source-parent filters, so every active node can be an
            // object, subject to the class and rule filters.
            if (moveInfoModel.SrcAllObjects)
            {
                podType = string.Empty;
                srcObjFilter = string.Empty;
                podTypeIn = string.Empty;
            }

            // The rule text is inserted into the @cmd literal, so its single quotes are doubled: a
            // rule "[Object].Name = 'A'" becomes "[Object].Name = ''A''", which the literal turns
            // back into the original. An empty rule adds the always-true "1=1".
            var ruleCondition = string.IsNullOrEmpty(moveInfoModel.RuleCondition)
                ? " and 1=1 "
                : " and " + moveInfoModel.RuleCondition.Replace("'", "''") + " ";

            // A fixed target id takes precedence over the target class; both stay parameters of
            // the dynamic statement.
            var targetInfo = moveInfoModel.TarObjectId != null
                ? " and n.intNodeId=@tarObjectId "
                : " and n.lintClassId=@tarObjectType ";

            var ownColumns = string.Empty;
            var ownJoins = string.Empty;
            // Each condition column is selected as nc.[column] so the rule can refer to it as
            // [Object].column; the joins restrict objects to classes having at least one of those
            // properties and may repeat rows, which the final grouping collapses. The doubled
            // quotes around names again account for the @cmd literal.
            if (moveInfoModel.ObjectConditionColumns.Any())
            {
                ownColumns = ", " + string.Join(", ", moveInfoModel.ObjectConditionColumns.Select(c => "nc.[" + c + "]")) + " ";
                ownJoins = "join ClassKind ck on ck.ClassId=n.lintClassId\r\n" +
                    "join tblKind k on k.intKindId=ck.KindId and k.ColumnName in (" + string.Join(", ", moveInfoModel.ObjectConditionColumns.Select(c => "''" + c + "''")) + ")";
            }

            var targetColumns = string.Empty;
            var targetJoins = string.Empty;
            // Same as for object columns, but built into the [Target] subquery; the aliases ck and
            // k do not clash because each set lives in its own subquery.
            if (moveInfoModel.TargetConditionColumns.Any())
            {
                targetColumns = ", " + string.Join(", ", moveInfoModel.TargetConditionColumns.Select(c => "nc.[" + c + "]"));
               
                targetJoins = "join ClassKind ck on ck.ClassId=n.lintClassId\r\n" +
                    "join tblKind k on k.intKindId=ck.KindId and k.ColumnName in (" + string.Join(", ", moveInfoModel.TargetConditionColumns.Select(c => "''" + c + "''")) + ")";
            }

            var modifiedNodes = string.Empty;
            var modifiedNodesJoin = string.Empty;
            // SqlDateTime.MinValue acts as "no previous run"; any other time limits objects to
            // nodes with a tblLog entry after it or a tblHistory entry after it with flags 768 or
            // 1280, collected in a temp table inside the dynamic statement.
            if (moveInfoModel.LastMoveTime != SqlDateTime.MinValue.Value)
            {
                modifiedNodes = @"if object_id(''tempdb..#LastChangedNodes'') is not null drop table #LastChangedNodes
create table #LastChangedNodes (lintNodeId int primary key);
insert into #LastChangedNodes (lintNodeId)
select lintNodeId from tblLog where dteLog > @lastMoveTime
union
select lintNodeId from tblHistory where dteDateTime > @lastMoveTime and (intFlags = 768 or intFlags = 1280)";
                modifiedNodesJoin = " join #LastChangedNodes lcn on lcn.lintNodeId = n.intNodeId ";
            }

            // The localized class join uses the first iDbLocaleId in tDb and exposes the name as
            // LocalizedObjectType.
            var classLoc = " join vClassLoc cl on cl.lintClassId=n.lintClassId and cl.ClassLocaleId=(select top 1 iDbLocaleId from tDb) ";
            var objLoc = " , cl.LocalizedText LocalizedObjectType";
            var objJoinLO = string.Empty;
            var objColLO = string.Empty;
            // The join is added only when the rule text mentions [Object].LocalizedObjectType
            // (case-insensitive), so rules that do not use it avoid the extra join; the same holds
            // for the target below.
            if (ruleCondition.Contains("[Object].LocalizedObjectType", StringComparison.OrdinalIgnoreCase))
            {
                objJoinLO = classLoc;
                objColLO = objLoc;
            }
            var targetJoinLO = string.Empty;
            var targetColLO = string.Empty;
            if (ruleCondition.Contains("[Target].LocalizedObjectType", StringComparison.OrdinalIgnoreCase))
            {
                targetJoinLO = classLoc;
                targetColLO = objLoc;
            }

            // The dynamic statement cross joins every qualifying object with every qualifying
            // target and keeps pairs passing the rule; IsAlreadyInTarget is 1 when the target is
            // the object's direct parent or the object is one of the target's ancestors. The
            // results go into a MovedObject table variable, and the final select keeps only
            // objects with no ancestor also in that set, so 5 and 6 with 6 under 5 give only 5.
            var query = $@"
                declare @cmd nvarchar(max)

                set @cmd=N'
                {modifiedNodes}

                select
	                [Object].NodeId as NodeId,
	                [Target].NodeId as Target,
                    @ruleId as RuleId,
					case
                        when
                            exists(select 1 from tblNode np where np.intNodeId=Object.NodeId and np.lintParentId=Target.NodeId) or -- moved object is already child of target
                            exists(select 1 from tblNodeParent np where np.lintNodeId=Target.NodeId and np.lintParentNodeId=Object.NodeId) -- moved object cant be between parents of target
                            then 1
                        else 0
                    end as IsAlreadyInTarget
                from (
	                select
		                n.intNodeId NodeId,
                        n.txtPath 
		                {ownColumns} 
                        {objColLO}
	                from tblNode n
		                {srcObjFilter}
		                join NodeCust nc on nc.NodeId=n.intNodeId
                        {objJoinLO}
                        {podType}
                        {ownJoins}
                        {modifiedNodesJoin}
	                where n.IsActive=1 -- cant move from bin or discarded assets
                        {podTypeIn}
                        {ooatIn}
	                ) [Object]
	                cross join (
		                select
			                n.intNodeId NodeId,
                            n.txtPath 
			                {targetColumns}
                            {targetColLO}
		                from tblNode n
			                join NodeCust nc on nc.NodeId=n.intNodeId
                            {targetJoinLO}
                            {targetJoins}
		                where n.IsTemplate=0
                            {targetInfo}
	                ) [Target]
                where 1=1 
	                {ruleCondition} '

                declare @objects MovedObject
                insert @objects (NodeId,TargetId,RuleId,IsAlreadyInTarget)
                exec sp_executesql @cmd, N'@ruleId int, @lastMoveTime datetime, @tarObjectType int, @tarObjectId int', @ruleId = @ruleId, @lastMoveTime = @lastMoveTime, @tarObjectType = @tarObjectType, @tarObjectId = @tarObjectId

                -- finally, select only the highest parent nodes to move
                select
                        obj.NodeId, obj.TargetId, obj.RuleId, obj.IsAlreadyInTarget
                from tblNode n
                        join @objects obj on obj.NodeId = n.intNodeId
                        left join tblNodeParent np on np.lintNodeId=n.intNodeId 
                            and np.lintNodeId in (select NodeId from @objects) and np.lintParentNodeId in (select NodeId from @objects) and np.lintParentNodeId!=np.lintNodeId
                where np.lintNodeId is null
                group by obj.NodeId, obj.TargetId, obj.RuleId, obj.IsAlreadyInTarget
                ";

            // The outer parameters are passed again into sp_executesql by name; srcObjectIdsStr is
            // only used to build the dynamic text.
            return await scope.Connection.QueryAsync<ObjectToMoveModel>(
                new CommandDefinition(
                    commandText: query,
                    parameters: new
                    {
                        srcObjectIdsStr,
                        tarObjectType = moveInfoModel.TarObjectType,
                        tarObjectId = moveInfoModel.TarObjectId,
                        ruleId = moveInfoModel.RuleId,
                        lastMoveTime = moveInfoModel.LastMoveTime
                    },
                    transaction: scope.Transaction,
                    flags: CommandFlags.Pipelined | CommandFlags.Buffered,
                    cancellationToken: cancellationToken
                )
            );
        }

        /// <summary>
        /// Hands a list of computed moves to Internal.spMoveAutomaticallyMultipleNodes as one
        /// table-valued parameter of type MovedObject, the same type GetNodesToMoveAsync fills.
        /// </summary>
        public void MoveObjects(IEnumerable<ObjectToMoveModel> objects, CancellationToken cancellationToken)
        {
            Log.Trace("");
            using var scope = dbContext.GetScope();
            // SQL Server maps table-valued parameter columns from a DataTable by position, so
            // these four columns must keep the order and types of MovedObject.
            var tvpObjs = new DataTable();
            tvpObjs.Columns.Add("NodeId", typeof(int));
            tvpObjs.Columns.Add("TargetId", typeof(int));
            tvpObjs.Columns.Add("RuleId", typeof(int));
            tvpObjs.Columns.Add("IsAlreadyInTarget", typeof(bool));
            foreach(var om in objects)
            {
                tvpObjs.Rows.Add(om.NodeId, om.TargetId, om.RuleId, om.IsAlreadyInTarget);
            }

            // SqlDbType.Structured with TypeName marks the table as a table-valued parameter of
            // that user-defined type.
            var tvpParameter = new SqlParameter("@objects", SqlDbType.Structured)
            {
                TypeName = "MovedObject",
                Value = tvpObjs
            };
            // A plain ADO.NET command is used for the SqlParameter; it works only when the scope's
            // connection is a SQL Server connection, and it is enlisted in the scope's transaction
            // explicitly before running.
            using var cmd = scope.Connection.CreateCommand();
            cmd.Transaction = scope.Transaction;
            cmd.CommandText = "Internal.spMoveAutomaticallyMultipleNodes";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add(tvpParameter);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Counts every row in tblNode, templates and removed nodes included.
        /// </summary>
        public async Task<int> GetCountAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");
            using var scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(
@"
                select count(1) cnt from tblNode",
                transaction: scope.Transaction,
                flags: CommandFlags.Pipelined,
                cancellationToken: cancellationToken
                )
            );
        }

        /// <summary>
        /// Counts the rows of the vComputer view.
        /// </summary>
        public async Task<int> GetComputerCountAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");
            using var scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(@"
                select count(1) cnt from vComputer",
                null,
                scope.Transaction,
                flags: CommandFlags.Pipelined,
                cancellationToken: cancellationToken
                )
            );
        }

        /// <summary>
        /// Counts distinct nodes lying strictly below active nodes of class 42; a node under two
        /// such nodes is counted once.
        /// </summary>
        public async Task<int> GetCountInWarehouseAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");
            using var scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(@"
                select count(distinct np.lintNodeId) cnt
                from tblNodeParent np
                join tblNode n on n.intNodeId = np.lintParentNodeId
                where n.lintClassId = 42
	                and np.lintNodeId != np.lintParentNodeId
	                and n.IsActive = 1",
                null,
                scope.Transaction,
                flags: CommandFlags.Pipelined,
                cancellationToken: cancellationToken
                )
            );
        }

        /// <summary>
        /// Counts non-removed class-7 nodes that have at least one node below them, excluding those
        /// whose id shows up among nodes with a kind-145 property and a PersonResponsibleForAsset
        /// other than the user node itself.
        /// </summary>
        public async Task<int> GetUserCountWithEntrustedAssetAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");
            using var scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(@"
                select count(1) cnt from tblNode n
                where n.lintClassId = 7
	                and n.IsRemoved = 0
	                and exists(select top 1 1 from tblNodeParent np where np.lintParentNodeId = n.intNodeId and np.lintNodeId != np.lintParentNodeId)
					and n.intNodeId not in (SELECT np.NodeId FROM vNodeProperty np 
											join tblKind k on np.KindId = k.intKindId and k.intKindCode = 145 
											join NodeCust nc on np.NodeId = nc.NodeId where nc.PersonResponsibleForAsset IS NOT NULL AND nc.PersonResponsibleForAsset <> n.intNodeId)",
                null,
                scope.Transaction,
                flags: CommandFlags.Pipelined,
                cancellationToken: cancellationToken
                )
            );
        }

        /// <summary>
        /// Counts active warehouse nodes; the class id comes from the ClassCode enum and is bound
        /// as a parameter.
        /// </summary>
        public async Task<int> GetObjectsCountTypeWarehouseAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");
            using var scope = dbContext.GetScope();
            int warehouseClassId = (int)tblClass.ClassCode.Warehouse;

            var query = @$"SELECT COUNT(*)
                FROM tblNode
                WHERE lintClassId = @warehouseClassId AND IsActive = 1";

            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(
                commandText: query,
                parameters: new { warehouseClassId },
                transaction: scope.Transaction,
                flags: CommandFlags.Pipelined,
                cancellationToken: cancellationToken
            ));
        }

        /// <summary>
        /// Counts, per document kind, the distinct nodes linked to documents where neither the link
        /// nor the document is removed, and copies the counts into a DocumentTypes model.
        /// </summary>
        public async Task<DocumentTypes> GetObjectsCountLinkedToDocumentsByTypeAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");
            using var scope = dbContext.GetScope();
            var query = @"SELECT d.lintDocumentKindId, COUNT(DISTINCT n.lintNodeId) AS Count
                                 FROM NodeDocument n
                                 JOIN tblDocument d ON d.id = n.AMDocumentId
                                 WHERE n.RemovedDate IS NULL AND d.dteRemoved IS NULL
                                 GROUP BY d.lintDocumentKindId";

            var results = await scope.Connection.QueryAsync<(int DocumentKindId, int Count)>(new CommandDefinition(
                commandText: query,
                parameters: null,
                transaction: scope.Transaction,
                flags: CommandFlags.Pipelined,
                cancellationToken: cancellationToken
            ));

            var documentTypes = new DocumentTypes();

            // Each kind id from 1 to 7 fills one property; other ids are ignored, and kinds with
            // no rows keep the model's defaults. Rows (1, 12) and (6, 3) give Invoice 12 and
            // Contract 3.
            foreach (var result in results)
            {
                switch (result.DocumentKindId)
                {
                    case 1: documentTypes.Invoice = result.Count; break;
                    case 2: documentTypes.TransferProtocol = result.Count; break;
                    case 3: documentTypes.GeneralDocument = result.Count; break;
                    case 4: documentTypes.Certificate = result.Count; break;
                    case 5: documentTypes.LicenseAgreement = result.Count; break;
                    case 6: documentTypes.Contract = result.Count; break;
                    case 7: documentTypes.DeliveryNote = result.Count; break;
                }
            }

            return documentTypes;
        }

        /// <summary>
        /// Counts NodeCust rows with an AssetCheckDate in the last year measured from the server's
        /// current UTC time.
        /// </summary>
        public async Task<int> GetAuditedCountAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");
            using var scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(
@"
                select count(1) cnt
                from NodeCust 
                where AssetCheckDate is not null and AssetCheckDate > dateadd(year, -1, getutcdate())",
                null,
                scope.Transaction,
                flags: CommandFlags.Pipelined,
                cancellationToken: cancellationToken
                )
            );
        }

        /// <summary>
        /// Counts distinct nodes that have a software profile assigned.
        /// </summary>
        public async Task<int> GetAssignedSwProfileCountAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");
            using var scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(
@"
                select count(distinct n.intNodeId) cnt
                from tblNode n 
                where n.liSwProfileId is not null",
                null,
                scope.Transaction,
                flags: CommandFlags.Pipelined,
                cancellationToken: cancellationToken
                )
            );
        }

        /// <summary>
        /// Returns the distinct class ids below 5000 that have a non-removed template node and
        /// whose class carries the PersonResponsibleForAsset property.
        /// </summary>
        public async Task<IEnumerable<int>> GetObjectTypesWithPersonResponsibleForAsset(CancellationToken cancellationToken)
        {
            Log.Trace("");
            using var scope = dbContext.GetScope();
            var query = @$"
                                SELECT DISTINCT tn.lintClassId
                                FROM tblNode as tn
                                JOIN ClassKind AS ck ON ck.ClassId = tn.lintClassId
                                JOIN tblKind  AS tk ON tk.intKindId = ck.KindId
                                WHERE 
                                    tk.intKindCode = {(int)KindCode.PersonResponsibleForAsset}
                                    AND tn.IsTemplate = 1
                                    AND tn.IsRemoved = 0
                                    AND tn.lintClassId < 5000";
            return await scope.Connection.QueryAsync<int>(new CommandDefinition(
                commandText: query,
                transaction: scope.Transaction,
                flags: CommandFlags.Pipelined,
                cancellationToken: cancellationToken
            ));
        }

        /// <summary>
        /// Counts history rows whose flags equal the AI_Confirmed_Replacement value exactly; the
        /// enum value is written into the SQL text.
        /// </summary>
        public async Task<int> GetReplacedObjectsNumberAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");
            using var scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(
$@"
                select count(1) from tblHistory where intFlags = {(int)Mimerex.API.AI.Model.HistoryFlag.AI_Confirmed_Replacement}",
                null,
                scope.Transaction,
                flags: CommandFlags.Pipelined,
                cancellationToken: cancellationToken
                )
            );
        }

        /// <summary>
        /// Returns the node's name, path and class name in the given locale; null comes back when
        /// the node does not exist or its class has no text for that locale, since the join is an
        /// inner join.
        /// </summary>
        public ObjectNameTypeModel GetObjectNameType(int nodeId, int localeId)
        {
            Log.Trace("{NodeId} {LocaleId}", nodeId, localeId);
            using (var scope = dbContext.GetScope())
            {
                var model = scope.Connection.QueryFirstOrDefault<ObjectNameTypeModel>(
                    new CommandDefinition(
                        @"select txtName as [Name], txtPath as [Path], cl.LocalizedText as [ClassName]
from tblNode n 
join vClassLoc cl ON cl.lintClassId = n.lintClassId and cl.ClassLocaleId = @localeId
where intNodeId = @nodeId",
                        new { nodeId, localeId },
                        scope.Transaction,
                        flags: CommandFlags.Pipelined)
                    );

                return model;
            }
        }

        /// <summary>
        /// Keeps the listed ids whose node is of the PersonalMonitors class and whose Ownership
        /// value matches a value of the Ownership property with the PersonalMonitor behavior.
        /// </summary>
        public IEnumerable<int> GetPersonalMonitors(string objectIds)
        {
            Log.Trace("{ObjectIds}", objectIds);
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<int>(
                    new CommandDefinition(
                        @"select tn.intNodeId
from NodeCust p
inner join tblNode tn on p.NodeId = tn.intNodeId
inner join ClassKind ck on tn.lintClassId = ck.ClassId
inner join tblKind tk on tk.intKindCode = @ownershipKindCode and tk.intKindId = ck.KindId and tn.lintClassId = @monitorClassId
inner join tblKindValue tkv on tkv.lintKindId = tk.intKindId and tkv.txtValue = p.[Ownership] and tkv.KindValueBehaviorId = @ownershipBehaviorId
inner join ftCommaListToTableIds(@objectIds) ids on ids.id = tn.intNodeId",
                        new
                        {
                            objectIds = objectIds,
                            ownershipKindCode = (int)KindCode.Ownership,
                            monitorClassId = (int)Code.PersonalMonitors,
                            ownershipBehaviorId = (int)KindValue.Behavior.PersonalMonitor
                        },
                        scope.Transaction,
                        flags: CommandFlags.Pipelined | CommandFlags.Buffered)
                    );
            }
        }
        
        /// <summary>
        /// Returns up to top embedding rows made with prevModelId that have no row yet for
        /// newModelId, in id order, so repeated calls after the new rows are saved move forward
        /// through the remaining ids.
        /// </summary>
        public async Task<IEnumerable<ObjectEmbedding>> GetEmbeddingsToReindexAsync(int prevModelId, int newModelId, int top, CancellationToken cancellationToken = default)        
        {
            Log.Trace("{PrevModelId} {NewModelId} {Top}", prevModelId, newModelId, top);

            // The anti-join keeps ids without a new-model row. Example: ids 10, 11, 12, 13 under
            // model 1, with 11 already under model 2 and top 3, give 10, 12, 13. top is an int
            // written into the text.
            var sql = $@"select top({top}) e1.Id, e1.EmbeddingModelId
from ObjectEmbedding as e1
left join ObjectEmbedding as e2 on e1.Id = e2.Id
    and e2.EmbeddingModelId = @newModelId
where e1.EmbeddingModelId = @prevModelId
    and e2.Id is null
order by e1.Id";

            using var scope = dbContext.GetScope();
            return await scope.Connection.QueryAsync<ObjectEmbedding>(
                new CommandDefinition(
                    commandText: sql,
                    parameters: new
                        {
                            prevModelId,
                            newModelId,
                        },
                    transaction: scope.Transaction,
                    flags: CommandFlags.Pipelined,
                    cancellationToken: cancellationToken
                )
            );

        }

        /// <summary>
        /// Counts tblLog rows whose text equals the fixed unattended-session message exactly; any
        /// other wording is not counted.
        /// </summary>
        public async Task<int> GetSplashtopUnattendedConnectionCountAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");
            using var scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(@"
                select count(1) from tblLog where txtLog = 'Splashtop: Unattended session initiated'",
                    null,
                    scope.Transaction,
                    flags: CommandFlags.Pipelined,
                    cancellationToken: cancellationToken
                )
            );
        }

        /// <summary>
        /// Counts tblLog rows whose text equals the fixed attended-session request message exactly.
        /// </summary>
        public async Task<int> GetSplashtopAttendedConnectionRequestCountAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");
            using var scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(@"
                select count(1) from tblLog where txtLog = 'Splashtop: Attended session requested'",
                    null,
                    scope.Transaction,
                    flags: CommandFlags.Pipelined,
                    cancellationToken: cancellationToken
                )
            );
        }

        /// <summary>
        /// Counts tblLog rows whose text equals the fixed unattended-session message of the other
        /// connector exactly, trailing period included.
        /// </summary>
        public async Task<int> GetTeamViewerUnattendedConnectionCountAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");
            using var scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(@"    select count(1)
    from tblLog
    where txtLog = 'TeamViewer Connector: Unattended session initiated.'",
                null,
                scope.Transaction,
                flags: CommandFlags.Pipelined,
                cancellationToken: cancellationToken
                )
            );
        }

        /// <summary>
        /// Returns active class-7 nodes whose Email matches email or whose UserName matches
        /// userName, both ignoring case through lower(). Each branch also requires the class to
        /// carry the matching property (Email kind code, kind code 54), and UNION drops ids found
        /// by both; a null argument matches nothing in its branch.
        /// </summary>
        public async Task<IEnumerable<int>> GetUserByEmailOrUserNameAsync(string email, string userName, CancellationToken cancellationToken)
        {
            Log.Trace("{Email} {UserName}", email, userName);
            var query = $@"select
	n.intNodeId
from tblNode n
	join ClassKind ck on ck.ClassId=n.lintClassId
	join tblKind k on k.intKindId=ck.KindId and k.intKindCode={(int)KindCode.Email}
	join NodeCust nc on nc.NodeId=n.intNodeId
where n.IsActive=1
	and n.lintClassId=7
	and lower(nc.Email)=lower(@email)

union

select
	n.intNodeId
from tblNode n
	join ClassKind ck on ck.ClassId=n.lintClassId
	join tblKind k on k.intKindId=ck.KindId and k.intKindCode=54
	join NodeCust nc on nc.NodeId=n.intNodeId
where n.IsActive=1
	and n.lintClassId=7
	and lower(nc.UserName)=lower(@userName)";
            using var scope = dbContext.GetScope();
            return await scope.Connection.QueryAsync<int>(
                new CommandDefinition(
                    commandText: query,
                    parameters: new { email, userName },
                    transaction: scope.Transaction,
                    flags: CommandFlags.Pipelined,
                    cancellationToken: cancellationToken
                )
            );
        }

        /// <summary>
        /// Returns every node lying below the recycle bin at any depth, leaving out the bin's own
        /// self row.
        /// </summary>
        public IEnumerable<int> GetRecycleBinObjectIds(int recycleBinId)
        {
            Log.Trace("{RecycleBinId}", recycleBinId);
            var sql = @"
        select np.lintNodeId
        from tblNodeParent np
        where np.lintParentNodeId = @recycleBinId
            and np.lintNodeId != np.lintParentNodeId";

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<int>(sql, new { recycleBinId }, scope.Transaction, buffered: true);
            }
        }
    }
}
