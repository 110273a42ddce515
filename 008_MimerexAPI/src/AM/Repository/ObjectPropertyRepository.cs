/*
 * Reads and writes per-object property values stored in SQL Server through Dapper. A value lives
 * in a NodeCust column named by tblKind.ColumnName, so most queries splice that column name into
 * the SQL text. The methods also check uniqueness and required rules, write change entries to
 * tblLog, copy values between objects, keep NodeColumnInheritance rows (which record which
 * ancestor a value is inherited from) in step, and run stored procedures that refresh names,
 * cached columns and search data. Every public method opens its own scope from
 * dbContext.GetScope() and passes scope.Transaction, so a call joins whatever transaction that
 * scope carries. Sync and async pairs share one private builder returning a CommandDefinition, so
 * both run the same batch.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Model.CsvImport;
using static Mimerex.API.AM.Model.Kind;
using Mimerex.API.AM.Model.XmlExport;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static Mimerex.API.Common.Model.Database.tblKind;
using KindCode = Mimerex.API.Common.Model.Database.tblKind.KindCode;

namespace Mimerex.API.AM.Repository
{
    /// <summary>
    /// Repository for node property data; apart from the injected dictRepository it holds no state,
    /// so instances can be reused across calls.
    /// </summary>
    internal class ObjectPropertyRepository : RepositoryBase, IObjectPropertyRepository
    {
        private readonly IDictRepository dictRepository;

        /// <summary>
        /// The base class keeps dbContext, which every method uses to open a scope that supplies
        /// the connection and the current transaction.
        /// </summary>
        public ObjectPropertyRepository(IDbContext dbContext, IDictRepository dictRepository) : base(dbContext)
        {
            this.dictRepository = dictRepository;
        }

        /// <summary>
        /// Returns the raw NodeCust value of the property whose tblKind.intKindCode matches
        /// kindCode, or null when the object has no NodeCust row.
        /// </summary>
        public object GetByKindCode(int objectId, KindCode kindCode)
        {
            Log.Trace("{ObjectId} {KindCode}", objectId, kindCode);

            using (var scope = dbContext.GetScope())
            {
                // The column name is looked up in tblKind and concatenated into a second statement
                // run by sp_executesql. Only objectId is passed as a parameter there, since a
                // column name cannot be a parameter. Dapper's dynamic row implements
                // IDictionary<string, object>, which allows the cast.
                var result = scope.Connection.QueryFirstOrDefault(@"
declare @columnName nvarchar(255)
set @columnName = (select k.ColumnName from tblKind k where k.intKindCode = @kindCode)

declare @sql nvarchar(max) = 
'select
	nc.[' + @columnName + ']
from NodeCust nc
where nc.NodeId = @objectId'

exec sp_executesql @sql, N'@objectId int', @objectId", new { objectId, kindCode }, scope.Transaction) as IDictionary<string, object>;
                // The dynamic statement selects one column, so the first dictionary value is that
                // column; a missing row gives null through the null-conditional.
                return result?.Values.FirstOrDefault();
            }
        }

        /// <summary>
        /// Same lookup as GetByKindCode, except the column is resolved through tblKind.intKindId
        /// instead of the kind code.
        /// </summary>
        public object GetByKindId(int objectId, int kindId)
        {
            Log.Trace("{ObjectId} {KindId}", objectId, kindId);

            using (var scope = dbContext.GetScope())
            {
                var result = scope.Connection.QueryFirstOrDefault(@"
declare @columnName nvarchar(255)
set @columnName = (select k.ColumnName from tblKind k where k.intKindId = @kindId)

declare @sql nvarchar(max) = 
'select
	nc.[' + @columnName + ']
from NodeCust nc
where nc.NodeId = @objectId'

exec sp_executesql @sql, N'@objectId int', @objectId", new { objectId, kindId }, scope.Transaction) as IDictionary<string, object>;
                return result?.Values.FirstOrDefault();
            }
        }

        /// <summary>
        /// props and classes are inserted verbatim into SQL IN lists, so callers pass ready-made
        /// SQL list text such as 'printer','monitor'. The result has one row per matching class and
        /// template property. The left join keeps a matched class with null PropName and KindId
        /// when none of its ClassKind kinds is in props, and a class with several matching
        /// properties yields several rows. Class is returned lowercased.
        /// </summary>
        public IEnumerable<object> GetFromTemplates(string props, string classes)
        {
            Log.Trace("{Props} {Classes}", props, classes);

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query($@"
select
	lower(d.txtText) Class,
	c.intClassId ClassId,
	k1.txtName PropName,
	k1.intKindId KindId
from tblClass c
	join tblDict d on d.lintClassId=c.intClassId and lower(d.txtText) in ({classes})
	left join (
        select ck.ClassId, k.intKindId, k.txtName
        from ClassKind ck
        join tblKind k on k.intKindId = ck.KindId
        where lower(k.txtName) in ({props})
    ) k1 on k1.ClassId = c.intClassId", transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// Used during CSV import. For each unique field, it converts the row's cell to the field's
        /// type and collects the other active objects that already hold that value as their own.
        /// Results from all fields are returned in one list; an empty list means no conflict was
        /// found.
        /// </summary>
        public IEnumerable<object> ViolatesUniqueness(int objectId, DataRow row, string sClassName, Dictionary<string, UniqueField> uniqueFieldsDict, ImportCsvSettingsInternal settings)
        {
            Log.Trace("{ObjectId} {SClassName}", objectId, sClassName);

            var objects = new List<object>();

            foreach (var field in uniqueFieldsDict.Values)
            {
                // The query text is built per field because each field has its own NodeCust
                // column. The left join on NodeColumnInheritance with InheritedFromNodeId not
                // null, plus the where clause "nci.NodeId is null", drops nodes whose value is
                // inherited. Only a node's own value counts as a duplicate, and the object being
                // imported is excluded through @nodeId.
                var queryString = $@"
select 
	n.txtPath + '/' + n.txtName Obj,
    k.txtName PropertyName,
	nc.{field.ColumnName} PropertyValue
from tblNode n
	join tblDict d on d.lintClassId = n.lintClassId
	join ClassKind ck on ck.ClassId = n.lintClassId and ck.KindId = @kindId
	join tblKind k on ck.KindId = k.intKindId
	join NodeCust nc on nc.NodeId = n.intNodeId
	left join NodeColumnInheritance nci on nci.NodeId = n.intNodeId and nci.KindId = k.intKindId and nci.InheritedFromNodeId is not null
where n.IsActive = 1
    and nci.NodeId is null
	and n.intNodeId != @nodeId	
    and nc.{field.ColumnName} = @value
";

                object value = null;
                // A cell that fails conversion skips the field instead of aborting the check. That
                // includes a DBNull cell, whose cast to string throws InvalidCastException. Such a
                // field therefore reports no conflict.
                try
                {
                    value = CsvHelpers.ConvertFromCsv((string)row[field.ColPos], field.KindDataType, settings, out _);
                }
                catch (Exception)
                {
                    continue;
                }

                var param = new DynamicParameters();
                param.Add("@nodeId", objectId, dbType: DbType.Int32, direction: ParameterDirection.Input);
                param.Add("@kindId", field.Id, dbType: DbType.Int32, direction: ParameterDirection.Input);
                // The parameter's DbType is derived from the field's kind data type, so SQL Server
                // compares @value against the column as a date, number or string rather than as
                // text.
                param.Add("@value", value, CsvHelpers.DbTypeFromKindType(field.KindDataType), direction: ParameterDirection.Input);

                // A global field must be unique across all classes; any other field only within
                // the object's class. In that case the class-name filter is appended to the end of
                // the where clause, and the class name is compared lowercased against
                // lower(d.txtText).
                if (!field.Global)
                {
                    queryString += " and (lower(d.txtText)) = @class";
                    param.Add("@class", sClassName.ToLower(), dbType: DbType.String, direction: ParameterDirection.Input);
                }

                // Each field runs in its own scope; all scopes share whatever transaction
                // dbContext currently supplies.
                using (var scope = dbContext.GetScope())
                {
                    objects.AddRange(scope.Connection.Query(queryString, param, scope.Transaction));
                }
            }

            return objects;
        }

        /// <summary>
        /// Runs spCalcNodeName for one object.
        /// </summary>
        public void RecalcObjectName(int objectId)
        {
            Log.Trace("{ObjectId}", objectId);

            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute("EXEC spCalcNodeName @objectId", new { objectId }, scope.Transaction);
            }
        }

        /// <summary>
        /// objectIds is passed as one string parameter to spCalcNodeNameList, so its format is
        /// whatever that procedure parses.
        /// </summary>
        public void RecalcObjectsName(string objectIds)
        {
            Log.Trace("{ObjectIds}", objectIds);

            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute("EXEC spCalcNodeNameList @objectIds", new { objectIds }, scope.Transaction);
            }
        }

        /// <summary>
        /// Runs spCalcNodeNameSubtree with the subtree's root object id.
        /// </summary>
        public void RecalcObjectNameSubtree(int objectId)
        {
            Log.Trace("{ObjectId}", objectId);

            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute("EXEC spCalcNodeNameSubtree @objectId", new { objectId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Refreshes cached data for a newly created object; UpdateCacheAfterObjectCreatedAsync
        /// does the same without blocking.
        /// </summary>
        public void UpdateCacheAfterObjectCreated(int objectId)
        {
            Log.Trace("{ObjectId}", objectId);

            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(
                    UpdateCacheAfterObjectCreatedCommand(objectId, scope.Transaction));
            }
        }

        public async Task UpdateCacheAfterObjectCreatedAsync(int objectId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{ObjectId}", objectId);

            using var scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(
                UpdateCacheAfterObjectCreatedCommand(objectId, scope.Transaction, cancellationToken));
        }

        /// <summary>
        /// One batch runs spUpdateNodeCust_ObjNew for the object, then fills a Node table-valued
        /// variable with just that id and passes it to spUpdateNodeSearch. Because both steps run
        /// in one batch on the scope's transaction, the search refresh always follows the NodeCust
        /// refresh.
        /// </summary>
        private CommandDefinition UpdateCacheAfterObjectCreatedCommand(int objectId, IDbTransaction transaction, CancellationToken cancellationToken = default)
        {
            return new CommandDefinition(
                commandText: @"exec spUpdateNodeCust_ObjNew @objectId
                declare @nodes Node
                insert into @nodes select @objectId
                exec spUpdateNodeSearch @nodes",
                parameters: new { objectId },
                transaction: transaction,
                flags: CommandFlags.Buffered,
                cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Refreshes cached data for an object's subtree; the async variant shares the same command
        /// builder.
        /// </summary>
        public void UpdateCacheForSubtree(int objectId)
        {
            Log.Trace("{ObjectId}", objectId);

            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(
                    UpdateCacheForSubtreeCommand(objectId, scope.Transaction));
            }
        }

        public async Task UpdateCacheForSubtreeAsync(int objectId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{ObjectId}", objectId);

            using var scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(
                UpdateCacheForSubtreeCommand(objectId, scope.Transaction, cancellationToken));
        }

        /// <summary>
        /// spUpdateNodeCust_Subtree runs first. The node set for spUpdateNodeSearch is then every
        /// node that tblNodeParent lists under objectId as a parent, so search data is rebuilt for
        /// the whole subtree in one call.
        /// </summary>
        private CommandDefinition UpdateCacheForSubtreeCommand(int objectId, IDbTransaction transaction, CancellationToken cancellationToken = default)
        {
            return new CommandDefinition(
                commandText: @"exec spUpdateNodeCust_Subtree @objectId
                declare @nodes Node
                insert into @nodes select lintNodeId from tblNodeParent where lintParentNodeId = @objectId
                exec spUpdateNodeSearch @nodes",
                parameters: new { objectId },
                transaction: transaction,
                flags: CommandFlags.Buffered,
                cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Same two-step refresh as after creation, but spUpdateNodeCust_PropValChanged receives
        /// the changed kind as well. Only the changed object is passed to spUpdateNodeSearch.
        /// </summary>
        public void UpdateCacheAfterValChanged(int objectId, int propertyKindId)
        {
            Log.Trace("{ObjectId} {PropertyKindId}", objectId, propertyKindId);

            var sqlCommand = @"exec spUpdateNodeCust_PropValChanged @objectId, @propertyKindId
                        
                declare @nodes Node
                insert into @nodes select @objectId
                exec spUpdateNodeSearch @nodes";

            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(sqlCommand, new { objectId, propertyKindId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Copies the property values of one object onto another existing object; the async variant
        /// runs the same batch.
        /// </summary>
        public void CopyObjectProperties(int sourceObjectId, int targetObjectId)
        {
            Log.Trace("{SourceObjectId} {TargetObjectId}", sourceObjectId, targetObjectId);

            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(
                    CopyObjectPropertiesCommand(sourceObjectId, targetObjectId, scope.Transaction));
            }
        }

        public async Task CopyObjectPropertiesAsync(int sourceObjectId, int targetObjectId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{SourceObjectId} {TargetObjectId}", sourceObjectId, targetObjectId);

            using var scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(
                CopyObjectPropertiesCommand(sourceObjectId, targetObjectId, scope.Transaction, cancellationToken));
        }
        private CommandDefinition CopyObjectPropertiesCommand(int sourceObjectId, int targetObjectId, IDbTransaction transaction, CancellationToken cancellationToken = default)
        {
                return new CommandDefinition(
                commandText:@"DECLARE @cols AS NVARCHAR(MAX), @sql AS NVARCHAR(MAX), @paramDefinitions NVARCHAR(MAX)

                    select @cols 
	                    = stuff((SELECT ', [' + K.ColumnName + '] = ' + 
                            CASE 
								WHEN K.bolUnique = 1 THEN 'NULL'
								WHEN K.CleanValueByCopying = 1 AND N.IsTemplate = 0 THEN 'NULL'
								ELSE 'ncSource.[' + K.ColumnName + ']' 
							END
			                    FROM tblNode N
			                    JOIN ClassKind CK ON CK.ClassId = N.lintClassId
			                    JOIN tblKind K ON K.intKindId = CK.KindId
			                    WHERE N.intNodeId = @sourceObjectId
			                    for xml path('')), 1, 1, '')

                    set @sql = N'
	                    update ncTarget set ' + @cols + '
	                    from NodeCust ncSource
	                    join NodeCust ncTarget on ncTarget.NodeId = @targetObjectId
	                    where ncSource.NodeId = @sourceObjectId'

					set @paramDefinitions = N'@targetObjectId int, @sourceObjectId int'
                    exec sp_executesql @sql, @paramDefinitions, @targetObjectId = @targetObjectId, @sourceObjectId = @sourceObjectId

                    insert into NodeColumnInheritance
                    select @targetObjectId, KindId, NULL 
                    from NodeColumnInheritance
                    where NodeId = @sourceObjectId and InheritedFromNodeId is null

                    -- the values kept in tblProperty (vNodeProperty's own values), on the same terms as the columns above
                    insert into tblProperty (lintNodeId, lintKindId, txtValue, ParentNodeId, intNameOrder)
                    select @targetObjectId, P.lintKindId, P.txtValue, P.ParentNodeId, P.intNameOrder
                    from tblProperty P
                    join tblNode N on N.intNodeId = P.lintNodeId
                    join tblKind K on K.intKindId = P.lintKindId
                    where P.lintNodeId = @sourceObjectId and K.bolUnique = 0 and (K.CleanValueByCopying = 0 or N.IsTemplate = 1)",
                parameters: new { sourceObjectId, targetObjectId },
                transaction: transaction,
                    flags: CommandFlags.Buffered,
                cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Writes one tblLog entry for a property edit. It reads the old value from NodeCust at
        /// call time, so it has to run before the new value is written; otherwise the old and new
        /// texts would both show the new value. Nothing is logged when the object's value for this
        /// kind is inherited from an ancestor.
        /// </summary>
        public void LogChange(Property prop, int personId)
        {
            Log.Trace("{ObjectId} {Name} {KindId} {Value} {PersonId}", prop.ObjectId, prop.Name, prop.KindId, prop.Value, personId);

            // The two SQL fragments convert the current column value and @newValue to display text
            // according to the kind's data type.
            FormatPropertyValues(prop, out var formatOldValue, out var formatNewValue);

            // Both rendered values are stored in nvarchar(255) variables, so longer texts are cut
            // to 255 characters. The old-value fragment uses the alias P, which is why NodeCust is
            // aliased P here.
            var sql = $@"
                declare @convertedOldValue nvarchar(255) = (
		            select ISNULL({formatOldValue}, '')
                    FROM NodeCust AS P 
                    WHERE P.NodeId = @objectId
                )
                declare @convertedNewValue nvarchar(255) = (
		            select ISNULL({formatNewValue}, '')
                )
                INSERT INTO tblLog 
                (
	                lintNodeId,
	                dteLog,
	                liLogPersonId,
	                lintLogKindId,
                    KindId,
	                txtLog
                )
                SELECT
	                @objectId,
	                GETUTCDATE(),
	                @personId, 
	                4,
                    K.intKindId,	
	                (REPLACE(
		                (REPLACE(
			                (REPLACE(
				                (SELECT txtText FROM tblDict WHERE lintPropEditMsgId=1),
				                '$1',
				                K.txtName)),
			                '$2',
			                @convertedOldValue)),
		                '$3',
		                @convertedNewValue)
	                ) 
                FROM tblKind AS K
                LEFT JOIN NodeColumnInheritance NCI ON NCI.NodeId = @objectId AND NCI.KindId = K.intKindId
                WHERE NCI.InheritedFromNodeId IS NULL
	                 AND K.intKindId=@kindId";

            // newValue is bound to @newValue, which only the formatted new-value fragment reads;
            // the UPDATE itself happens elsewhere.
            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(sql, new { objectId = prop.ObjectId, kindId = prop.KindId, newValue = prop.Value, personId }, scope.Transaction);
            }
        }

        private static void FormatPropertyValues(Property prop, out string formatOldValue, out string formatNewValue)
        {
            switch (prop.KindDataType)
            {
                // Dates and floats go through the Internal formatting functions with their DEFAULT
                // format argument, so the log shows the same formatting for the old and new value.
                case DataType.KindDate:
                    formatOldValue = $"Internal.fnFormatDate(P.[{prop.ColumnName}],DEFAULT)";
                    formatNewValue = $"Internal.fnFormatDate(@newValue,DEFAULT)";
                    break;

                case DataType.KindFloat:
                    formatOldValue = $"Internal.fnFormatFloat(P.[{prop.ColumnName}],DEFAULT)";
                    formatNewValue = $"Internal.fnFormatFloat(@newValue,DEFAULT)";
                    break;

                // A user-type column stores a node id, so the old value is shown as that node's
                // txtName. The new value is looked up the same way only when prop.Value is an int;
                // any other value, such as a name string, is logged as given.
                case DataType.KindUser:
                    formatOldValue = $"(select txtName from tblNode where intNodeId = P.[{prop.ColumnName}])";
                    formatNewValue = prop.Value is int ? $"(select txtName from tblNode where intNodeId = @newValue)" : $"@newValue";
                    break;

                // Every other data type is logged as the raw column value and the raw parameter,
                // converted implicitly when assigned to the nvarchar variables.
                default:
                    formatOldValue = $"P.[{prop.ColumnName}]";
                    formatNewValue = $"@newValue";
                    break;
            }
        }

        /// <summary>
        /// Writes prop.Value straight into the kind's NodeCust column for prop.ObjectId. It does
        /// not log the change or refresh caches; LogChange and UpdateCacheAfterValChanged are
        /// separate calls. An object without a NodeCust row is left unchanged.
        /// </summary>
        public void Update(Property prop)
        {
            Log.Trace("{Name} {ColumnName} {Value} {KindDataType}", prop.Name, prop.ColumnName, prop.Value, prop.KindDataType);

            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute($@"
                    update NodeCust set [{prop.ColumnName}] = @value
                    where NodeId=@objectId", new { objectId = prop.ObjectId, value = prop.Value }, scope.Transaction);
            }
        }

        /// <summary>
        /// Returns 1 when prop.Value is the id of a node whose class is User; otherwise the empty
        /// result makes ExecuteScalar&lt;int?&gt; return null.
        /// </summary>
        public int? CheckUserValue(Property prop)
        {
            Log.Trace("{Name} {Value} {KindId}", prop.Name, prop.Value, prop.KindId);

            int? existsUserNumber = null;
            using (var scope = dbContext.GetScope())
            {
                // The enum value tblClass.ClassCode.User is passed as the @userClassId parameter,
                // so the comparison is with its underlying integer.
                existsUserNumber = scope.Connection.ExecuteScalar<int?>(
                    @"select 1 from tblNode where lintClassId = @userClassId and intNodeId = @userNodeId",
                    new { userClassId = tblClass.ClassCode.User, userNodeId = prop.Value },
                    scope.Transaction);
            }

            return existsUserNumber;
        }

        /// <summary>
        /// Loads one object's value and editing flags for a kind as a Property. It returns null
        /// when the kind is neither attached to the object's class nor reachable through
        /// NodeColumnInheritance. The async variant runs the same query.
        /// </summary>
        public Property LoadByName(tblKind kind, int objectId, string propertiesTable)
        {
            Log.Trace("{Kind} {ObjectId}", kind, objectId);

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QueryFirstOrDefault<Property>(
                    LoadByNameCommand(kind, objectId, propertiesTable, scope.Transaction));
            }
        }

        public async Task<Property> LoadByNameAsync(tblKind kind, int objectId, string propertiesTable, CancellationToken cancellationToken = default)
        {
            Log.Trace("{Kind} {ObjectId}", kind, objectId);

            using var scope = dbContext.GetScope();
            return await scope.Connection.QueryFirstOrDefaultAsync<Property>(
                    LoadByNameCommand(kind, objectId, propertiesTable, scope.Transaction, cancellationToken));
        }

        /// <summary>
        /// propertiesTable is spliced in as a derived table and must expose NodeId, PropName
        /// (compared with the locking kind's ColumnName) and TextValue. A scanner lockout applies
        /// when a ScannerPropertyLockout row for the object's class names this kind as locked and
        /// the locking kind has a non-empty value for the object. IsDetected is then 1 and
        /// CanModify 0. CanModify also needs vPropertyFromAD to report bCanModify=1, so an object
        /// missing from that view gets 0. For user-type kinds, Value is the txtName of the node
        /// referenced by PersonResponsibleForAsset, not a raw id.
        /// </summary>
        private CommandDefinition LoadByNameCommand(tblKind kind, int objectId, string propertiesTable, IDbTransaction transaction, CancellationToken cancellationToken = default)
        {
            var sqlCommand = $@"select 
                        {(kind.KindDataTypeId == (int)DataType.KindUser
                            ? "resp.txtName"
                            : $"nc.[{kind.ColumnName}]")} as Value,
                        nci.InheritedFromNodeId as ParentNodeId,
                        k.KindDataTypeId as KindDataType, 
                        k.intKindId as KindId,
                        k.lintValueKindId as ValueKindId,
                        n.intNodeId as ObjectId,
                        k.txtName as Name, 
                        cast(case when pAD.bCanModify=1 and sl.ClassId is null then 1 else 0 end as bit) as CanModify,
                        isnull(pAD.bFromAD,0) as IsFromAd, 
                        cast(case when sl.ClassId is not null then 1 else 0 end as bit) as IsDetected, 
                        k.bSelectOnly as ValueIsSelectionOnly,
                        k.bolUnique as IsUnique, 
                        k.bolGlobalScope as HasGlobalScope,
                        k.intKindCode as KindCode,
                        k.ColumnName as ColumnName,
                        case when nci.NodeId is not null and nci.InheritedFromNodeId is null then 1 else 0 end as IsInheritable
                    from tblNode n
                        join NodeCust nc on nc.NodeId = n.intNodeId
                        join tblKind k on k.intKindId = @kindId
                        left join ClassKind ck on ck.ClassId = n.lintClassId and ck.KindId = k.intKindId 
                        left join NodeColumnInheritance nci on nci.NodeId = n.intNodeId and nci.KindId = k.intKindId
                        left join vPropertyFromAD pAD on pAD.intNodeId = n.intNodeId and pAD.KindId = k.intKindId
	                    left join (
                            select
                                spl.ClassId,
                                spl.LockedKindId,
                                p.NodeId
                            from ScannerPropertyLockout spl
				                join tblKind splk on splk.intKindId = spl.LockingKindId
                                join ({propertiesTable}) p on p.PropName=splk.ColumnName and isnull(p.TextValue,'')!=''
                        ) sl on sl.ClassId=n.lintClassId and sl.LockedKindId=k.intKindId and sl.NodeId=n.intNodeId
                        left join tblNode resp on resp.intNodeId = nc.PersonResponsibleForAsset
                    where n.intNodeId = @objectId 
                        and (ck.ClassId is not null or nci.NodeId is not null)";

            // Only objectId and the kind id are parameters; column names and propertiesTable are
            // already part of the text.
            return new CommandDefinition(
                    commandText: sqlCommand,
                    parameters: new { objectId, kindId = kind.intKindId },
                    transaction: transaction,
                    cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Returns the kind's name for the locale from vKindLoc, or null when no localized row
        /// exists.
        /// </summary>
        public string GetLocalizedName(int kindId, int localeId)
        {
            Log.Trace("{KindId} {LocaleId}", kindId, localeId);

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QueryFirstOrDefault<string>(@"
                    SELECT LocalizedName FROM vKindLoc WHERE intKindId = @kindId AND KindLocaleId = @localeId", new { kindId, localeId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Returns 1 when another active object already holds prop.Value as its own (not inherited)
        /// value in the kind's column, otherwise null. For a kind without bolGlobalScope, only
        /// objects of the same class as objectId are compared; with bolGlobalScope=1 objects of
        /// every class are compared.
        /// </summary>
        public int? CheckUniqueness(Property prop, int objectId)
        {
            Log.Trace("{Name} {Value} {ObjectId}", prop.Name, prop.Value, objectId);

            int? exists = null;
            using (var scope = dbContext.GetScope())
            {
                exists = scope.Connection.ExecuteScalar<int?>($@"
                    select 1
                    from NodeCust nc 
	                    join vNodeClass n on n.intNodeId = nc.NodeId
	                    join tblKind k on k.intKindId = @kindId
					    left join NodeColumnInheritance nci on nci.NodeId = n.intNodeId and nci.KindId = k.intKindId
                    where nci.InheritedFromNodeId is null
	                    and n.IsActive = 1
	                    and (
		                    (n.lintClassId=(select lintClassId from tblNode where intNodeId=@objectId) and k.bolGlobalScope=0) 
		                    or k.bolGlobalScope=1
	                    )
	                    and n.intNodeId!=@objectId
	                    and nc.[{prop.ColumnName}] = @value",
                    new { objectId, value = prop.Value, kindId = prop.KindId }, scope.Transaction);
            }

            return exists;
        }

        /// <summary>
        /// Returns, for each node under objectId and each of its class's kinds that has an active
        /// ID sequence, the sequence to use; the async variant shares the command.
        /// </summary>
        public IEnumerable<ObjectPropertySeqModel> GetPropertyAndSeqIdForUpdate(int objectId)
        {
            Log.Trace("{ObjectId}", objectId);

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<ObjectPropertySeqModel>(
                    GetPropertyAndSeqIdForUpdateCommand(objectId, scope.Transaction));
            }
        }

        public async Task<IEnumerable<ObjectPropertySeqModel>> GetPropertyAndSeqIdForUpdateAsync(int objectId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{ObjectId}", objectId);

            using var scope = dbContext.GetScope();

            return await scope.Connection.QueryAsync<ObjectPropertySeqModel>(
                    GetPropertyAndSeqIdForUpdateCommand(objectId, scope.Transaction, cancellationToken));
        }

        /// <summary>
        /// The inner query matches tIdSeqClass rows bound to the node's class or with a null class,
        /// then keeps the largest class id, so a class-specific sequence wins over a generic one.
        /// Example: generic sequence A (null class) and sequence B for class 12. A node of class 12
        /// gets MaxClassId 12, which selects B. A node of class 7 matches only A; max gives null,
        /// isnull turns it into 0, and the outer join on isnull(liClassId,0)=0 selects A.
        /// </summary>
        public CommandDefinition GetPropertyAndSeqIdForUpdateCommand(int objectId, IDbTransaction transaction, CancellationToken cancellationToken = default)
        {
            var sqlCommand = @"
                select
	                ids.intIdSeqId SeqId,
                    cls.intKindId KindId,
                    cls.intNodeId NodeId
                from (
		            select
			            isnull(max(isc.liClassId),0) MaxClassId,
			            k.intKindId,
                        n.intNodeId
		            from tblNode n
			            join tblNodeParent np on np.lintParentNodeId=@objectId and np.lintNodeId=n.intNodeId
			            join ClassKind ck on ck.ClassId = n.lintClassId
			            join tblKind k on k.intKindId = ck.KindId 
			            join tblIdSeq isq on isq.liKindId = k.intKindId and isq.bUse=1
			            join tIdSeqClass isc on isc.liIdSeqId=isq.intIdSeqId and isnull(isc.liClassId,n.lintClassId)=n.lintClassId
		            group by k.intKindId, n.intNodeId
	            ) cls
	            join tIdSeqClass isc on isnull(isc.liClassId,0)=cls.MaxClassId
	            join tblIdSeq ids on ids.intIdSeqId=isc.liIdSeqId and ids.liKindId=cls.intKindId and ids.bUse=1";

            return new CommandDefinition(
                commandText: sqlCommand,
                parameters: new { objectId },
                transaction: transaction,
                    flags: CommandFlags.Buffered,
                cancellationToken: cancellationToken);
        }

        public string GetNextSeqValue(int seqId)
        {
            Log.Trace("{SeqId}", seqId);

            var parameters = new DynamicParameters();
            parameters.Add("@IdSeqId", seqId, DbType.Int32, ParameterDirection.Input);
            parameters.Add("@actualNum", dbType: DbType.String, direction: ParameterDirection.Output, size: 50);

            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(
                    "dbo.spGetNextNumFromIdSeq",
                    parameters,
                    scope.Transaction,
                    commandType: CommandType.StoredProcedure);
            }

            return parameters.Get<string>("@actualNum");
        }

        /// <summary>
        /// Same as GetNextSeqValue, but awaits the procedure; the output parameter is read after
        /// the await, once the command has finished.
        /// </summary>
        public async Task<string> GetNextSeqValueAsync(int seqId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{SeqId}", seqId);

            var parameters = new DynamicParameters();
            parameters.Add("@IdSeqId", seqId, DbType.Int32, ParameterDirection.Input);
            parameters.Add("@actualNum", dbType: DbType.String, direction: ParameterDirection.Output, size: 50);

            using (var scope = dbContext.GetScope())
            {
                await scope.Connection.ExecuteAsync(
                    new CommandDefinition(
                        commandText: "dbo.spGetNextNumFromIdSeq",
                        parameters: parameters,
                        transaction: scope.Transaction,
                        commandType: CommandType.StoredProcedure,
                        flags: CommandFlags.Buffered,
                        cancellationToken: cancellationToken));
            }

            return parameters.Get<string>("@actualNum");
        }

        /// <summary>
        /// Passes every typed slot to spUpdatePropertyValue; the typed wrappers below fill exactly
        /// one slot and leave the rest null. personId and shouldLog are passed through for the
        /// procedure's own logging.
        /// </summary>
        public bool Update(int? personId, int objectId, int kindId, string valueString = null, DateTime? valueDate = default, double? valueDouble = default, int? valueInt = default, bool shouldLog = true)
        {
            Log.Trace("{PersonId} {ObjectId} {KindId} {ValueString} {ValueDate} {ValueDouble} {ValueInt}",
                personId, objectId, kindId, valueString, valueDate, valueDouble, valueInt);

            int? success;
            // The declaration with using ends at the method's end, so the braced block that
            // follows is only a nested scope and the connection scope covers the Get call.
            using var scope = dbContext.GetScope();
            {
                var paramsDynamic = new DynamicParameters();
                paramsDynamic.AddDynamicParams(new { objectId, kindId, valueString, valueDate, valueDouble, valueInt, personId, shouldLog });
                // The procedure's RETURN code is captured through a ReturnValue parameter; only a
                // return of 1 counts as success.
                paramsDynamic.Add("@updated", dbType: DbType.Int32, direction: ParameterDirection.ReturnValue);

                scope.Connection.Execute("spUpdatePropertyValue", paramsDynamic, scope.Transaction, commandType: CommandType.StoredProcedure);
                success = paramsDynamic.Get<int>("@updated");
            }

            return success == 1;
        }

        /// <summary>
        /// Async twin of Update with the same parameters and return-code rule; the return code is
        /// read after the awaited call completes.
        /// </summary>
        public async Task<bool> UpdateAsync(int? personId, int objectId, int kindId, string valueString = null, DateTime? valueDate = default, double? valueDouble = default, int? valueInt = default, bool shouldLog = true, CancellationToken cancellationToken = default)
        {
            Log.Trace("{PersonId} {ObjectId} {KindId} {ValueString} {ValueDate} {ValueDouble} {ValueInt}",
                personId, objectId, kindId, valueString, valueDate, valueDouble, valueInt);

            using var scope = dbContext.GetScope();
            {
                var paramsDynamic = new DynamicParameters();
                paramsDynamic.AddDynamicParams(new { objectId, kindId, valueString, valueDate, valueDouble, valueInt, personId, shouldLog });
                paramsDynamic.Add("@updated", dbType: DbType.Int32, direction: ParameterDirection.ReturnValue);

                await scope.Connection.ExecuteAsync(
                    new CommandDefinition(
                        commandText: "spUpdatePropertyValue",
                        parameters: paramsDynamic,
                        transaction: scope.Transaction,
                        commandType: CommandType.StoredProcedure,
                        flags: CommandFlags.Buffered,
                        cancellationToken: cancellationToken));

                return paramsDynamic.Get<int>("@updated") == 1;
            }
        }

        /// <summary>
        /// Writes a string value; the boolean result of Update is discarded, so a failed update is
        /// not reported to the caller.
        /// </summary>
        public void UpdateString(int? personId, int objectId, int kindId, string value, bool shouldLog = true)
        {
            Update(personId, objectId, kindId, value, null, null, null, shouldLog);
        }

        /// <summary>
        /// Writes a date value; the success flag from Update is not returned.
        /// </summary>
        public void UpdateDate(int? personId, int objectId, int kindId, DateTime? value, bool shouldLog = true)
        {
            Update(personId, objectId, kindId, null, value, null, null, shouldLog);
        }

        /// <summary>
        /// Writes a floating-point value through the valueDouble slot.
        /// </summary>
        public void UpdateDouble(int? personId, int objectId, int kindId, double? value, bool shouldLog = true)
        {
            Update(personId, objectId, kindId, null, null, value, null, shouldLog);
        }

        /// <summary>
        /// Writes an integer value through the valueInt slot.
        /// </summary>
        public void UpdateInt(int? personId, int objectId, int kindId, int? value, bool shouldLog = true)
        {
            Update(personId, objectId, kindId, null, null, null, value, shouldLog);
        }

        /// <summary>
        /// Async string write; the awaited boolean result is dropped.
        /// </summary>
        public async Task UpdateStringAsync(int? personId, int objectId, int kindId, string value, bool shouldLog = true, CancellationToken cancellationToken = default)
        {
            await UpdateAsync(personId, objectId, kindId, value, null, null, null, shouldLog, cancellationToken);
        }

        /// <summary>
        /// Async date write through the valueDate slot.
        /// </summary>
        public async Task UpdateDateAsync(int? personId, int objectId, int kindId, DateTime? value, bool shouldLog = true, CancellationToken cancellationToken = default)
        {
            await UpdateAsync(personId, objectId, kindId, null, value, null, null, shouldLog, cancellationToken);
        }

        /// <summary>
        /// Async floating-point write through the valueDouble slot.
        /// </summary>
        public async Task UpdateDoubleAsync(int? personId, int objectId, int kindId, double? value, bool shouldLog = true, CancellationToken cancellationToken = default)
        {
            await UpdateAsync(personId, objectId, kindId, null, null, value, null, shouldLog, cancellationToken);
        }

        /// <summary>
        /// Async integer write through the valueInt slot.
        /// </summary>
        public async Task UpdateIntAsync(int? personId, int objectId, int kindId, int? value, bool shouldLog = true, CancellationToken cancellationToken = default)
        {
            await UpdateAsync(personId, objectId, kindId, null, null, null, value, shouldLog, cancellationToken);
        }

        /// <summary>
        /// Runs spRequiredPropertyValuesCheck for the nodes in the nodeIds string; recalculateAll
        /// is passed to the procedure unchanged. The async variant shares the command.
        /// </summary>
        public void CalculateRequiredPropertyAlert(string nodeIds, bool recalculateAll = false)
        {
            Log.Trace("{NodeIds} {RecalculateAll}", nodeIds, recalculateAll);

            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(
                    CalculateRequiredPropertyAlertCommand(nodeIds, recalculateAll, scope.Transaction));
            }
        }

        public async Task CalculateRequiredPropertyAlertAsync(string nodeIds, bool recalculateAll = false, CancellationToken cancellationToken = default)
        {
            Log.Trace("{NodeIds} {RecalculateAll}", nodeIds, recalculateAll);

            using var scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(
                CalculateRequiredPropertyAlertCommand(nodeIds, recalculateAll, scope.Transaction, cancellationToken));
        }

        private CommandDefinition CalculateRequiredPropertyAlertCommand(string nodeIds, bool recalculateAll, IDbTransaction transaction, CancellationToken cancellationToken = default)
        {
            return new CommandDefinition(
                commandText: @"exec spRequiredPropertyValuesCheck @nodeIds, @recalculateAll",
                parameters: new { nodeIds, recalculateAll },
                transaction: transaction,
                    flags: CommandFlags.Buffered,
                cancellationToken: cancellationToken);
        }

        /// <summary>
        /// True when the kind is required for all classes or listed in RequiredClassKind for the
        /// object's class. An unknown object or kind yields no row, and ExecuteScalar&lt;bool&gt;
        /// then returns false.
        /// </summary>
        public bool IsRequired(Property prop)
        {
            Log.Trace("{Name}", prop.Name);

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.ExecuteScalar<bool>(@"
                    select 
				    case when
					    (k.RequiredForAllClasses=1 or rck.ClassId is not null)	--povinna pro vsechny druhy nebo na konkretnim
					    then 1 else 0
				    end
                    from tblNode n
                    join tblKind k on k.intKindId=@kindId
                    left join RequiredClassKind rck on rck.KindId=k.intKindId and rck.ClassId=n.lintClassId
                    where n.intNodeId = @objectId", new { objectId = prop.ObjectId, kindId = prop.KindId }, scope.Transaction);
            }
        }

        /// <summary>
        /// True when the kind is required for all classes or for at least one class. The left join
        /// can return several rows, but with no global flag every row shares the same outcome, so
        /// the first row decides. An unknown kind returns false.
        /// </summary>
        public bool IsSomewhereRequired(int kindId)
        {
            Log.Trace("{KindId}", kindId);

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.ExecuteScalar<bool>(@"
                select 
	                case when
		                (k.RequiredForAllClasses=1 or rck.ClassId is not null)
		                then 1 else 0
	                end
                from tblKind k
                left join RequiredClassKind rck on rck.KindId=k.intKindId
                where k.intKindId=@kindId", new { kindId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Marks a kind as required for one class. Repeated calls are harmless: nothing is inserted
        /// when the kind is already required for all classes or the pair already exists.
        /// </summary>
        public void SetRequired(int kindId, int classId)
        {
            Log.Trace("{KindId} {ClassId}", kindId, classId);

            using var scope = dbContext.GetScope();

            scope.Connection.Execute(@"
                if not exists(select top 1 1 from tblKind where intKindId = @kindId and RequiredForAllClasses = 1)
	                and not exists(select top 1 1 from RequiredClassKind where KindId = @kindId and ClassId = @classId)
                begin 
	                insert RequiredClassKind (KindId, ClassId)
	                values (@kindId, @classId)
                end
                ", new { kindId, classId }, scope.Transaction);
        }

        /// <summary>
        /// Returns every kind attached to the class through ClassKind, in no guaranteed order.
        /// </summary>
        public IEnumerable<tblKind> GetTemplatePropertiesKinds(int classId)
        {
            Log.Trace("{ClassId}", classId);

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<tblKind>(@"
                    select k.*
                    from ClassKind ck
                    join tblKind k on k.intKindId = ck.KindId
                    where ck.ClassId = @classId", new { classId }, scope.Transaction);
            }
        }

        public IEnumerable<tblKind> GetTemplatePropertiesKinds(IEnumerable<int> classIds)
        {
            Log.Trace("{ClassIdsCount}", classIds?.Count() ?? 0);

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<tblKind>(@"select
    distinct k.*
from ClassKind ck
join tblKind k on k.intKindId = ck.KindId
where ck.ClassId in @classIds
order by k.txtName", new { classIds }, scope.Transaction);
            }
        }

        /// <summary>
        /// Returns each kind attached to at least one class, without duplicates.
        /// </summary>
        public IEnumerable<tblKind> GetAllTemplatePropertiesKinds()
        {
            Log.Trace("");

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<tblKind>(@"select distinct
    k.*
from ClassKind ck
join tblKind k on k.intKindId = ck.KindId", transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// Returns the kinds that lock other properties (ScannerPropertyLockout.LockingKindId) for
        /// the classes of the listed objects.
        /// </summary>
        public IEnumerable<tblKind> GetLockingPropertiesKindsFromObjects(string objectIds)
        {
            Log.Trace("{ObjectIds}", objectIds);

            using (var scope = dbContext.GetScope())
            {
                // The ids are parsed by ftCommaListToTableIds into #ids. It is dropped first if it
                // already exists on this connection, because CREATE TABLE would otherwise fail.
                // nocount stays on while #ids is filled, so the only result set Dapper reads is
                // the final select.
                return scope.Connection.Query<tblKind>(@"
                    set nocount on
                    if object_id('tempdb..#ids') is not null
	                    drop table #ids

                    create table #ids (id int primary key)

                    insert #ids
                    select id from ftCommaListToTableIds(@objectIds)

                    set nocount off

                    select distinct k.*
                    from ClassKind ck 
                    join tblNode n on ck.ClassId = n.lintClassId
                    join #ids i on i.id = n.intNodeId
                    join tblKind k on ck.KindId = k.intKindId
                    join ScannerPropertyLockout spl on spl.LockingKindId = k.intKindId and spl.ClassId = n.lintClassId", new { objectIds }, scope.Transaction);
            }
        }

        /// <summary>
        /// Returns the kinds attached to the object's class; an unknown object gives an empty list.
        /// </summary>
        public IEnumerable<tblKind> GetTemplatePropertiesKindsFromObject(int objectId)
        {
            Log.Trace("{ObjectId}", objectId);

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<tblKind>(@"
                    select k.*
                    from ClassKind ck 
                    join tblNode n on ck.ClassId = n.lintClassId
                    join tblKind k on ck.KindId = k.intKindId
                    where n.intNodeId = @objectId", new { objectId }, scope.Transaction);
            }
        }

        public IEnumerable<tblKindValue> GetPossibleValues(string query, Property prop)
        {
            Log.Trace("{KindId} {ValueKindId} {ClassId} {SampleString} {Value}", prop.KindId, prop.ValueKindId, prop.ClassId, prop.SampleString, prop.Value);

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<tblKindValue>(query, new { kindId = prop.KindId, valueKindId = prop.ValueKindId, classIds = prop.ClassIds, sampleString = prop.SampleString, value = prop.Value }, scope.Transaction);
            }
        }

        /// <summary>
        /// Writes value into the named column for one object and returns the affected row count, so
        /// 0 means no NodeCust row for objectId. It does not log the change or refresh caches.
        /// </summary>
        public int UpdateValue(int objectId, string propertyColumnName, object value)
        {
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Execute($@"
                update NodeCust set [{propertyColumnName}] = @value
                where NodeId=@objectId", new { objectId, value }, scope.Transaction);
            }
        }

        /// <summary>
        /// Attaches the kind to the object's class, so every node of that class gains the property,
        /// then brings NodeColumnInheritance in line. All statements run as one batch in the
        /// scope's transaction.
        /// </summary>
        public void AddUnify(int objectId, int kindId, bool inheritable)
        {
            var insertProp = @"
                INSERT INTO ClassKind (ClassId, KindId)
                select n.lintClassId, @kindId
                from tblNode n
                where n.intNodeId = @objectId
                ";

            // Inheritable case. First, inherited rows are removed in the subtrees of all
            // same-class nodes when they came from the same source as that class node's own row.
            // Next, every same-class node is marked as a source (InheritedFromNodeId NULL). Then
            // each descendant whose class lacks the kind gets a row pointing to its deepest source
            // ancestor, and only when that ancestor is one of these same-class nodes. The subquery
            // t finds the deepest source by max PathLen. Example: sources at PathLen 2 and 4 above
            // a node mean it inherits from the one at 4.
            if (inheritable)
            {
                insertProp += @"		
                    --remove inherited property from all objects with the same type and their children who inherit the property from the same source
                    delete nci
                    from tblNode n  
                    join tblNode nClass on nClass.lintClassId = n.lintClassId
                    join tblNodeParent np on np.lintParentNodeId = nClass.intNodeId
					join NodeColumnInheritance nciClass on nciClass.NodeId = nClass.intNodeId and nciClass.KindId = @kindId
					join NodeColumnInheritance nci on nci.NodeId = np.lintNodeId and nci.KindId = @kindId and nci.InheritedFromNodeId = nciClass.InheritedFromNodeId
                    where n.intNodeId = @objectId                  

                    --insert inhertied property for all objects with the same type    
                    insert into NodeColumnInheritance (NodeId, KindId, InheritedFromNodeId)
                    select nClass.intNodeId, @kindId, NULL
                    from tblNode n
                    join tblNode nClass on nClass.lintClassId = n.lintClassId
                    where n.intNodeId = @objectId

                    insert into NodeColumnInheritance (NodeId, KindId, InheritedFromNodeId)
                    select np.lintNodeId, @kindId, np.lintParentNodeId
                    from tblNode n
                    join tblNode nClass on nClass.lintClassId = n.lintClassId
                    join tblNodeParent np on np.lintParentNodeId = nClass.intNodeId and np.lintNodeId != np.lintParentNodeId
                    join (
			            select
				            np.lintNodeId,
				            max(n.PathLen) MaxPath
			            from tblNodeParent np 
                            join NodeColumnInheritance nci on nci.NodeId = np.lintParentNodeId and nci.KindId = @kindId and nci.InheritedFromNodeId is null
				            join tblNode n on n.intNodeId=np.lintParentNodeId
			            where np.lintNodeId!=np.lintParentNodeId
			            group by np.lintNodeId
		            ) t on t.MaxPath = nClass.PathLen and np.lintNodeId = t.lintNodeId
                    join tblNode nChild on nChild.intNodeId = np.lintNodeId
                    left join ClassKind ck on ck.ClassId = nChild.lintClassId and ck.KindId = @kindId
                    where n.intNodeId = @objectId and ck.ClassId is null";
            }
            else
            {
                // Non-inheritable case: the class now carries the kind itself, so inherited rows
                // for it on every node of that class are deleted. The ClassKind join sees the row
                // inserted at the top of the same batch.
                insertProp += @"
                    --delete inherited property when node has its own property
	                delete nci 
	                from tblNode n
                    join tblNode nClass on nClass.lintClassId = n.lintClassId
	                join ClassKind ck on ck.ClassId = n.lintClassId and ck.KindId = @kindId
	                join NodeColumnInheritance nci on nci.NodeId = nClass.intNodeId and nci.KindId = ck.KindId and nci.InheritedFromNodeId is not null
                    where n.intNodeId = @objectId";
            }

            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(insertProp, new { objectId, kindId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Sets PersonResponsibleForAsset to the active User-class node whose txtName equals
        /// personResponsible. When several nodes share the name, the lowest intNodeId wins. Name
        /// matching is done by the database collation.
        /// </summary>
        public void ImportUpdatePersonResponsibleForAsset(int objectId, string personResponsible)
        {
            using (var scope = dbContext.GetScope())
            {
                var updateSql = @$"
                update nc
                set nc.PersonResponsibleForAsset = minNode.minIntNodeId
                from NodeCust nc 
                    join tblNode n on nc.NodeId = n.intNodeId and n.intNodeId = @objectId
                    left join (
						select txtName, min(intNodeId) as minIntNodeId
						from tblNode n
						where n.lintClassId = {(int)tblClass.ClassCode.User} 
                            and n.IsActive = 1
						group by txtName		
					) as minNode on minNode.txtName = @personResponsible
                ";
                //in case there is more nodes with the same name we take one of them
                //if there is no node named like personResponsible we set null in the current node as personResponsible

                scope.Connection.Execute(updateSql, new { objectId, personResponsible }, scope.Transaction);
            }
        }

        /// <summary>
        /// Returns every tblKindValue row of the kind, in no guaranteed order.
        /// </summary>
        public IEnumerable<tblKindValue> GetValueList(int kindId)
        {
            Log.Trace("{KindId}", kindId);

            const string sql = "select * from tblKindValue where lintKindId = @kindId";
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<tblKindValue>(sql, new { kindId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Same as GetValueList, but the kind is found through tblKind.intKindCode.
        /// </summary>
        public IEnumerable<tblKindValue> GetValueListByKindCode(int kindCode)
        {
            Log.Trace("{KindCode}", kindCode);

            const string sql = "select kv.* from tblKindValue kv join tblKind k on k.intKindId = kv.lintKindId where k.intKindCode = @kindCode";
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<tblKindValue>(sql, new { kindCode }, scope.Transaction);
            }
        }

        /// <summary>
        /// Returns the text values of the requested kind codes for one node, as produced by
        /// spNodeProperty. Codes the node has no value row for are absent from the dictionary. A
        /// code that appears twice in the result makes ToDictionary throw ArgumentException.
        /// </summary>
        public IDictionary<KindCode, string> GetValuesByKindCodes(int nodeId, IEnumerable<KindCode> codes)
        {
            Log.Trace("{NodeId} {Codes}", nodeId, codes);

            // spNodeProperty fills a NodeProperty table variable for the single-node Node set, and
            // that variable is then filtered by the code list. Dapper expands "in @codes" into one
            // parameter per code.
            const string sql = @"
                declare @nodes Node
                insert into @nodes values (@nodeId)

                declare @props NodeProperty
                insert into @props
                exec [dbo].[spNodeProperty] @nodes

                select p.TextValue as value, k.intKindCode as kindCode from @props p
                join tblKind k on k.intKindId=p.KindId
                where intKindCode in @codes";

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<PropVal>(sql, new { nodeId, codes = codes.Select(c => (int)c) }, scope.Transaction).ToDictionary(p => p.kindCode, p => p.value); //using just IEnumerable<KindCode> fetches only 'PropKindCode' value for each row
            }
        }

        /// <summary>
        /// Positional record used as Dapper's mapping target; its constructor parameter names match
        /// the value and kindCode column aliases.
        /// </summary>
        private record PropVal(string value, KindCode kindCode);

        /// <summary>
        /// Runs spUpdateNodeCust_TemplateProp for the kind.
        /// </summary>
        public void UpdateNodeCust_TemplateProp(int kindId)
        {
            Log.Trace("{KindId}", kindId);

            const string sql = "exec spUpdateNodeCust_TemplateProp @kindId";
            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(sql, new { kindId }, scope.Transaction);
            }
        }

        public IEnumerable<ValuatedPropertyXmlModel> GetStringifiedProperties(int nodeId, int localeId)
        {
            Log.Trace("{NodeId} {LocaleId}", nodeId, localeId);

            var sql = @"
                declare @nodes Node
                insert into @nodes values (@nodeId)

                declare @props NodeProperty
                insert into @props
                exec [dbo].[spNodeProperty] @nodes, @inherited = 0

                select p.PropName as [Name], p.Inheritable as [IsInheritable], p.KindId, p.TextValue as [Value]
                from @props p";

            using (var scope = dbContext.GetScope())
            {
                // Multi-mapping splits each row at the Value column. Name, IsInheritable and
                // KindId fill the model, and the Value text comes in as a separate string that is
                // wrapped in a PropertyValueXmlModel with the requested locale.
                return scope.Connection.Query<ValuatedPropertyXmlModel, string, ValuatedPropertyXmlModel>(
                    sql: sql,
                    map: (model, value) =>
                {
                    model.Value = new PropertyValueXmlModel { StringValue = value, LocaleId = localeId };
                    return model;
                }, new { nodeId }, scope.Transaction, splitOn: "Value");
            }
        }

        /// <summary>
        /// Adds all kinds to the class in one multi-row INSERT; an empty list changes nothing. A
        /// null list fails at Any() with ArgumentNullException. SQL Server accepts at most 1000
        /// rows in one VALUES list.
        /// </summary>
        public void AddPropertiesToClass(int classId, IEnumerable<int> kindIds)
        {
            Log.Trace("{ClassId} {KindIdsCount}", classId, kindIds?.Count() ?? 0);

            if (kindIds.Any())
            {
                var paramVals = new DynamicParameters();
                var insertCommand = new StringBuilder();

                insertCommand.Append("insert into ClassKind(ClassId, KindId) values ");
                var counter = 0;
                // Each kind gets its own numbered parameter. Example: kindIds [5, 9] builds
                // "values (@classId, @kindId0),(@classId, @kindId1)," with @kindId0=5 and
                // @kindId1=9.
                foreach (var kindId in kindIds)
                {
                    var param = "@kindId" + counter;
                    insertCommand.Append($"(@classId, {param}),");
                    paramVals.Add(param, kindId, DbType.Int32, null, null, null, null);
                    counter++;
                }

                paramVals.Add("classId", classId, DbType.Int32, null, null, null, null);
                // Drops the trailing comma left by the last appended row.
                insertCommand.Length = insertCommand.Length - 1;

                using (var scope = dbContext.GetScope())
                {
                    scope.Connection.Execute(insertCommand.ToString(), paramVals, scope.Transaction);
                }
            }
        }

        /// <summary>
        /// Marks the node as the inheritance source of the kind (InheritedFromNodeId NULL). It does
        /// so only when the kind is attached to the node's class and the node is not already a
        /// source; otherwise nothing is inserted.
        /// </summary>
        public void InsertInheritableProperties(int nodeId, int kindId)
        {
            Log.Trace("{NodeId} {KindId}", nodeId, kindId);

            const string sql = @"
                insert into NodeColumnInheritance (NodeId, KindId)
                select @nodeId, k.intKindId  
                from tblKind k
                join tblNode n on n.intNodeId = @nodeId
                join ClassKind ck on ck.KindId = k.intKindId and ck.ClassId = n.lintClassId
                left join NodeColumnInheritance nci on nci.NodeId = @nodeId and nci.KindId = k.intKindId and nci.InheritedFromNodeId is null
                where k.intKindId = @kindId and nci.NodeId is null
                ";

            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(sql, new { nodeId, kindId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Creates the inherited-property rows for a node from its ancestors; the async variant
        /// shares the command.
        /// </summary>
        public void InsertInheritedProperties(int nodeId)
        {
            Log.Trace("{NodeId}", nodeId);

            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(
                    InsertInheritedPropertiesCommand(nodeId, scope.Transaction));
            }
        }
        public async Task InsertInheritedPropertiesAsync(int nodeId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{NodeId}", nodeId);

            using var scope = dbContext.GetScope();
                await scope.Connection.ExecuteAsync(
                    InsertInheritedPropertiesCommand(nodeId, scope.Transaction, cancellationToken));
        }
        /// <summary>
        /// For each kind that some proper ancestor marks as a source, the node gets a row pointing
        /// to the deepest such ancestor, found through max PathLen per kind. Kinds the node's own
        /// class carries are skipped, as are kinds it already inherits. Example: ancestors A
        /// (PathLen 1) and B (PathLen 3) both source kind 7, so the row is (nodeId, 7, B). A
        /// repeated call inserts nothing new.
        /// </summary>
        private CommandDefinition InsertInheritedPropertiesCommand(int nodeId, IDbTransaction transaction, CancellationToken cancellationToken = default)
        {
            var sqlCommand = @"
                -- insert new inherited properties from parent objects
                insert into NodeColumnInheritance (NodeId, KindId, InheritedFromNodeId)
                select np.lintNodeId, t.KindId, np.lintParentNodeId
                from tblNode nChild
                join tblNodeParent np on np.lintNodeId = nChild.intNodeId and np.lintNodeId != np.lintParentNodeId
                join tblNode n on n.intNodeId = np.lintParentNodeId
                join (
	                select
		                np2.lintNodeId,
                        nci2.KindId,
		                max(n2.PathLen) MaxPath
	                from tblNodeParent np2
                        join NodeColumnInheritance nci2 on nci2.NodeId = np2.lintParentNodeId and nci2.InheritedFromNodeId is null
		                join tblNode n2 on n2.intNodeId=np2.lintParentNodeId
	                where np2.lintNodeId!=np2.lintParentNodeId
	                group by np2.lintNodeId, nci2.KindId
                ) t on t.MaxPath = n.PathLen and np.lintNodeId = t.lintNodeId
                left join ClassKind ck on ck.ClassId = nChild.lintClassId and ck.KindId = t.KindId
                left join NodeColumnInheritance nci on nci.NodeId = np.lintNodeId and nci.KindId = t.KindId and nci.InheritedFromNodeId is not null
                where nChild.intNodeId = @nodeId
                    and ck.ClassId is null
				    and nci.NodeId is null
                ";

            return new CommandDefinition(
                commandText: sqlCommand,
                parameters: new { nodeId },
                transaction: transaction,
                    flags: CommandFlags.Buffered,
                cancellationToken: cancellationToken);
        }

        /// <summary>
        /// True when a node already holds value as its own (not inherited) value in the column,
        /// within classId unless the kind has global scope. The query has no IsActive filter and
        /// excludes no node, so every matching node counts.
        /// </summary>
        public bool UniqueValueExists(int kindId, string columnName, int classId, object value)
        {
            Log.Trace("{KindId} {ColumnName} {ClassId} {Value}", kindId, columnName, classId, value);

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.ExecuteScalar<int?>(@"
                select 1
                from NodeCust nc 
	                join tblNode n on n.intNodeId = nc.NodeId
	                join tblKind k on k.intKindId = @kindId
					left join NodeColumnInheritance nci on nci.NodeId = n.intNodeId and nci.KindId = k.intKindId
                where nci.InheritedFromNodeId is null
	                and (
		                (n.lintClassId = @classId and k.bolGlobalScope = 0) 
		                or k.bolGlobalScope = 1
	                )
	                and nc.[" + columnName + "] = @value", new { kindId, value, classId }, scope.Transaction) == 1;
            }
        }

        /// <summary>
        /// Makes a User-class node its own person responsible for asset; the async variant shares
        /// the command.
        /// </summary>
        public void SetPersonResponsibleForAssetOnUserToSelf(int nodeId)
        {
            Log.Trace("{NodeId}", nodeId);

            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(
                    GetPersonResponsibleForAssetOnUserToSelfCommand(nodeId, scope.Transaction));
            }
        }

        public async Task SetPersonResponsibleForAssetOnUserToSelfAsync(int nodeId, CancellationToken cancellationToken)
        {
            Log.Trace("{NodeId}", nodeId);

            using var scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(
                GetPersonResponsibleForAssetOnUserToSelfCommand(nodeId, scope.Transaction, cancellationToken));
        }

        /// <summary>
        /// The class and kind codes are inlined as integer literals. Rows change only when the node
        /// is of User class and its class carries the PersonResponsibleForAsset kind; otherwise the
        /// update affects nothing.
        /// </summary>
        private CommandDefinition GetPersonResponsibleForAssetOnUserToSelfCommand(int nodeId, IDbTransaction transaction, CancellationToken cancellationToken = default)
        {
            var sqlCommand = $@"update nc
set nc.PersonResponsibleForAsset=@nodeId
from tblNode n
	join ClassKind ck on ck.ClassId=n.lintClassId
	join tblKind k on k.intKindId=ck.KindId and k.intKindCode={(int)KindCode.PersonResponsibleForAsset}
	join NodeCust nc on nc.NodeId=n.intNodeId
where n.intNodeId=@nodeId
	and n.lintClassId={(int)tblClass.ClassCode.User}";

            return new CommandDefinition(
                commandText: sqlCommand,
                parameters: new { nodeId },
                transaction: transaction,
                    flags: CommandFlags.Buffered,
                cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Returns (label, value) pairs for a node's properties in the given locale, skipping blank
        /// values.
        /// </summary>
        public IEnumerable<(string LabelName, string Value)> GetObjectPropertiesValues(int nodeId, int localeId)
        {
            Log.Trace("{NodeId} {LocaleId}", nodeId, localeId);

            var sql = @"declare @nodes Node
insert into @nodes select @nodeId

declare @props NodeProperty
insert into @props
exec [dbo].[spNodeProperty] @nodes, @localeId = @localeId

select * from @props";

            using (var scope = dbContext.GetScope())
            {
                // Dapper maps the first three columns of "select *" to the tuple by position, so
                // the result depends on the NodeProperty column order. The query is buffered by
                // default, so the Where and Select run over rows already read even after the scope
                // is disposed.
                return scope.Connection.Query<(int kindId, string value, string kindName)>(sql, new { nodeId, localeId }, scope.Transaction)
                                       .Where(r => !string.IsNullOrWhiteSpace(r.value))
                                       .Select(r => (r.kindName, r.value));
            }
        }

        /// <summary>
        /// Multi-object form of LoadByName: it returns one Property per listed object that has the
        /// kind through its class or through inheritance. Objects without the kind are left out of
        /// the result. The lockout subquery uses distinct so an object is not repeated.
        /// </summary>
        public IEnumerable<Property> LoadByNameForObjects(tblKind kind, string objectIds, string propertiesTable)
        {
            Log.Trace("{Kind}", kind);

            var sql = $@"
                    set nocount on
                    if object_id('tempdb..#objects') is not null
	                    drop table #objects

                    create table #objects (id int primary key)

                    insert #objects
                    select id from ftCommaListToTableIds(@objectIds)

                    set nocount off
                    
                    select 
                        {(kind.KindDataTypeId == (int)DataType.KindUser
                            ? "resp.txtName"
                            : $"nc.[{kind.ColumnName}]")} as Value,
                        nci.InheritedFromNodeId as ParentNodeId,
                        k.KindDataTypeId as KindDataType, 
                        k.intKindId as KindId,
                        k.lintValueKindId as ValueKindId,
                        n.intNodeId as ObjectId,
                        k.txtName as Name, 
                        cast(case when pAD.bCanModify=1 and sl.ClassId is null then 1 else 0 end as bit) as CanModify,
                        isnull(pAD.bFromAD,0) as IsFromAd, 
                        cast(case when sl.ClassId is not null then 1 else 0 end as bit) as IsDetected, 
                        k.bSelectOnly as ValueIsSelectionOnly,
                        k.bolUnique as IsUnique, 
                        k.bolGlobalScope as HasGlobalScope,
                        k.intKindCode as KindCode,
                        k.ColumnName as ColumnName,
                        case when nci.NodeId is not null and nci.InheritedFromNodeId is null then 1 else 0 end as IsInheritable
                    from tblNode n
                        join #objects i on i.id = n.intNodeId
                        join NodeCust nc on nc.NodeId = n.intNodeId
                        join tblKind k on k.intKindId = @kindId
                        left join ClassKind ck on ck.ClassId = n.lintClassId and ck.KindId = k.intKindId 
                        left join NodeColumnInheritance nci on nci.NodeId = n.intNodeId and nci.KindId = k.intKindId
                        left join vPropertyFromAD pAD on pAD.intNodeId = n.intNodeId and pAD.KindId = k.intKindId
                        left join (
                            select distinct
                                spl.ClassId,
                                spl.LockedKindId,
                                p.NodeId
                            from ScannerPropertyLockout spl
                                join tblKind splk on splk.intKindId = spl.LockingKindId
                                join ({propertiesTable}) p on p.PropName=splk.ColumnName and isnull(p.TextValue,'')!=''
                        ) sl on sl.ClassId=n.lintClassId and sl.LockedKindId=k.intKindId and sl.NodeId=n.intNodeId
                        left join tblNode resp on resp.intNodeId = nc.PersonResponsibleForAsset
                    where (ck.ClassId is not null or nci.NodeId is not null)";

            using var scope = dbContext.GetScope();
            return scope.Connection.Query<Property>(sql, new { objectIds, kindId = kind.intKindId }, scope.Transaction);
        }

        /// <summary>
        /// Writes one value to a kind for many objects, optionally logging each change, then
        /// refreshes inheritance data and search data for those objects.
        /// </summary>
        public void BulkUpdateProperty(Property templateProp, string objectIds, int personId, bool shouldLog)
        {
            Log.Trace("{Name} {KindId} {PersonId} {ShouldLog}", templateProp.Name, templateProp.KindId, personId, shouldLog);

            // The old-value fragment refers to P.[column], which is why the log query aliases
            // NodeCust as P.
            FormatPropertyValues(templateProp, out var formatOldValue, out var formatNewValue);

            // The log rows are inserted before the UPDATE in the same batch, so the old value read
            // through P is still the value before the change. The new value is rendered once into
            // @convertedNewValue. Objects whose value is inherited get no log row, although the
            // update still writes to them.
            var sqlLogChanges = shouldLog ? $@"
                -- Log changes
                declare @convertedNewValue nvarchar(255) = (
                    select ISNULL({formatNewValue}, '')
                )
                INSERT INTO tblLog 
                (
                    lintNodeId,
                    dteLog,
                    liLogPersonId,
                    lintLogKindId,
                    KindId,
                    txtLog
                )
                SELECT
                    P.NodeId,
                    GETUTCDATE(),
                    @personId, 
                    4,
                    K.intKindId,
                    (REPLACE(
                        (REPLACE(
                            (REPLACE(
                                (SELECT txtText FROM tblDict WHERE lintPropEditMsgId=1),
                                '$1',
                                K.txtName)),
                            '$2',
                            ISNULL({formatOldValue}, ''))),
                        '$3',
                        @convertedNewValue)
                    ) 
                FROM NodeCust P
                JOIN #ids i ON i.id = P.NodeId
                JOIN tblKind AS K ON K.intKindId = @kindId
                LEFT JOIN NodeColumnInheritance NCI ON NCI.NodeId = P.NodeId AND NCI.KindId = K.intKindId
                WHERE NCI.InheritedFromNodeId IS NULL
                " : "";

            // #ids is built first because both the log block and the update join it.
            // spUpdateNodeCust_Nodes then receives the original comma list, and spUpdateNodeSearch
            // receives the same ids as a Node table variable.
            var sql = $@"
                set nocount on
                if object_id('tempdb..#ids') is not null
                    drop table #ids

                create table #ids (id int primary key)
                insert #ids select id from ftCommaListToTableIds(@objectIds)
                set nocount off

                {sqlLogChanges}

                -- Update property value
                update nc set [{templateProp.ColumnName}] = @newValue
                from NodeCust nc
                join #ids i on i.id = nc.NodeId

                -- Update inheritance
                exec spUpdateNodeCust_Nodes @objectIds
                
                -- Update search cache
                declare @nodes Node
                insert into @nodes select id from #ids
                exec spUpdateNodeSearch @nodes
                ";

            using var scope = dbContext.GetScope();
            scope.Connection
                 .Execute(sql, new { objectIds = objectIds, kindId = templateProp.KindId, newValue = templateProp.Value, personId }, scope.Transaction);
        }
    }
}
