/*
 * Reads and writes class records with Dapper: the class row in tblClass, its name in tblDict, its
 * template nodes in tblNode and its kind links in ClassKind. Every method opens a scope from the
 * shared dbContext, runs one SQL statement or batch on that scope's connection and passes the
 * scope's transaction, so each call joins whatever transaction the scope carries. The sync and
 * async variants share their SQL. GetDefaultTemplateId and its async twin use one constant, and
 * the two AddMissingProps methods fetch one batch through a lookup keyed by method name.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;
using Dapper;
using System.Threading;

namespace Mimerex.API.AM.Repository
{
    internal class ObjectClassRepository : RepositoryBase, IObjectClassRepository
    {
        /// <summary>
        /// Shared by GetDefaultTemplateId and GetDefaultTemplateIdAsync. The result is null both
        /// when the class row is missing and when its default template column is null.
        /// </summary>
        private const string GetDefaultTemplateIdSql = @"SELECT TOP 1 DefaultObjectTemplateNodeId FROM tblClass WHERE intClassId = @objectTypeId";

        public ObjectClassRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        /// <summary>
        /// Maps a calling method's name to its SQL batch. Both the sync and async AddMissingProps
        /// names map to the same text, and any other name gets string.Empty.
        /// </summary>
        private string GetDbSqlQueryByMethodName(string methodName)
        {
            var result = string.Empty;
            if (methodName == nameof(AddMissingPropsToAmTemplateAndUnify) || methodName == nameof(AddMissingPropsToAmTemplateAndUnifyAsync))
            {
                // The batch drops any leftover #kinds first, so running it twice on one connection
                // does not fail at create table. Kind codes with no matching tblKind row are
                // dropped by the inner join, and the left join with the null check skips kinds
                // already linked to the class. For example, with kindCodes "10,20" where the kind
                // coded 10 is already linked, only the kind coded 20 gets a new ClassKind row. A
                // second run then inserts nothing.
                result = @"
                    if object_id('tempdb..#kinds') is not null
	                    drop table #kinds

                    create table #kinds (id int primary key)
                    insert #kinds (id)
                    select id from dbo.ftCommaListToTableIds(@kindCodes)

                    --insert new to template
                    insert into ClassKind (KindId, ClassId)
                    select
	                    k.intKindId,
	                    @classId classId
                    from #kinds ids
	                    join tblKind k on k.intKindCode = ids.id
	                    left join ClassKind ck on ck.ClassId = @classId and k.intKindId = ck.KindId
                    where ck.KindId is null";
            }

            return result;
        }

        public IEnumerable<vClass> GetByNames(IEnumerable<string> classNames)
        {
            // The local's name must match the @classes placeholder, because Dapper binds the
            // anonymous object's properties by name.
            var classes = classNames;
            const string sql = @"select distinct
	lower(d.txtText) txtClass,
	d.lintClassId intClassId,
    c.bComputer bComputer
from tblNode n
	join tblDict d on d.lintClassId=n.lintClassId
    join tblClass c on d.lintClassId = c.intClassId
where n.IsTemplate = 1 and n.lintClassId != 3 and lower(d.txtText) in @classes";

            // Dapper's Query buffers rows by default, so the sequence is fully read before the
            // scope is disposed at the end of the method.
            using var connectionScope = dbContext.GetScope();
            return connectionScope.Connection.Query<vClass>(sql, new { classes }, connectionScope.Transaction);
        }

        /// <summary>
        /// Lowercases both sides, so the lookup ignores case. If several dictionary entries match,
        /// the first row wins, and the method returns null when none match.
        /// </summary>
        public tblClass GetByName(string className)
        {
            Log.Trace(@"{ClassName}", className);
            const string sql = @"
            select distinct	            
                c.*
            from tblDict d
                join tblClass c on d.lintClassId = c.intClassId
            where lower(d.txtText) = lower(@className)";

            using var connectionScope = dbContext.GetScope();
            return connectionScope.Connection.QueryFirstOrDefault<tblClass>(sql, new { className }, connectionScope.Transaction);
        }

        public IEnumerable<tblClass> GetAll()
        {
            // Only intClassId and bComputer are selected, so every other tblClass property keeps
            // its default value.
            Log.Trace("");
            using (var connectionScope = dbContext.GetScope())
            {
                return connectionScope.Connection.Query<tblClass>("select intClassId, bComputer from tblClass", transaction: connectionScope.Transaction);
            }
        }

        public vClass GetById(int classId)
        {
            // Returns null when no class has this id.
            Log.Trace(@"{ClassId}", classId);
            using (var connectionScope = dbContext.GetScope())
            {
                return connectionScope.Connection.QueryFirstOrDefault<vClass>("select * from vClass where intClassId = @classId", new {classId}, connectionScope.Transaction);
            }
        }

        public IEnumerable<vClass> GetByIds(IEnumerable<int> classIds)
        {
            // Count() enumerates classIds here for the log entry, and Dapper enumerates it again
            // to build the in-list.
            Log.Trace(@"{Count}", classIds.Count());
            using (var connectionScope = dbContext.GetScope())
            {
                return connectionScope.Connection.Query<vClass>("select * from vClass where intClassId in @classIds", new {classIds}, connectionScope.Transaction);
            }
        }

        public GetObjectTypeModel GetTypeData(int id)
        {
            Log.Trace(@"{Id}", id);
            // IconId comes from the class's default template node. When the class has no default
            // template, or that node's icon is null, it falls back to the icon of an arbitrary
            // node of the class. A class with no tblDict row yields null, and QuerySingleOrDefault
            // throws if the class has more than one tblDict row.
            const string sql =
                @"
            select
                c.intClassId Id,
                c.ObjectNameTemplate,
                c.DefaultObjectTemplateNodeId DefaultTemplateId,
                isnull(n.lintIconId, (select top 1 lintIconId from tblNode where lintClassId = c.intClassId)) IconId,
                d.txtText Name
            from tblClass c
            join tblDict d on d.lintClassId = c.intClassId
            left join tblNode n on n.intNodeId = c.DefaultObjectTemplateNodeId
            where c.intClassId = @id";

            using (var connectionScope = dbContext.GetScope())
            {
                return connectionScope.Connection.QuerySingleOrDefault<GetObjectTypeModel>(sql, new { id }, connectionScope.Transaction);
            }
        }

        public int? GetLowestClassObjectId(int classId)
        {
            // Returns the smallest node id of the class, or null when the class has no nodes.
            Log.Trace(@"{ClassId}", classId);
            using (var connectionScope = dbContext.GetScope())
            {
                return connectionScope.Connection.QueryFirstOrDefault<int?>(@"SELECT TOP 1 intNodeId FROM tblNode WHERE lintClassId=@classId ORDER BY intNodeId ASC", new { classId }, connectionScope.Transaction);
            }
        }

        public int GetByObjectId(int objectId)
        {
            // The result type is a non-nullable int, so an unknown node id returns 0 instead of
            // null.
            Log.Trace(@"{ObjectId}", objectId);
            using (var connectionScope = dbContext.GetScope())
            {
                return connectionScope.Connection.QueryFirstOrDefault<int>(@"SELECT TOP 1 lintClassId FROM tblNode WHERE intNodeId = @objectId", new { objectId }, connectionScope.Transaction);
            }
        }

        public int? GetDefaultTemplateId(int objectTypeId)
        {
            Log.Trace(@"{ObjectTypeId}", objectTypeId);
            using (var connectionScope = dbContext.GetScope())
            {
                return connectionScope.Connection.QueryFirstOrDefault<int?>(GetDefaultTemplateIdSql, new { objectTypeId }, connectionScope.Transaction);
            }
        }

        public async Task<int?> GetDefaultTemplateIdAsync(int objectTypeId, CancellationToken cancellationToken)
        {
            Log.Trace(@"{ObjectTypeId}", objectTypeId);
            using var connectionScope = dbContext.GetScope();
            return await connectionScope.Connection.QueryFirstOrDefaultAsync<int?>(new CommandDefinition(
                GetDefaultTemplateIdSql,
                new { objectTypeId },
                connectionScope.Transaction,
                cancellationToken: cancellationToken));
        }

        public int? GetNextDefaultTemplateIdForClass(int classId)
        {
            // Picks the lowest-id template node of the class other than the current default,
            // leaving out nodes whose parent in tblNodeParent is the current default. For example,
            // with default 100, and templates 100, 105 (a child of 100) and 110, it returns 110.
            // It returns null when the class has no default set or no other candidate.
            Log.Trace(@"{ClassId}", classId);
            using (var connectionScope = dbContext.GetScope())
            {
                var sql = @"select top 1 n.intNodeId
                    from tblNode n 
                    join tblClass c on n.lintClassId = c.intClassId
                    left join tblNodeParent np on np.lintParentNodeId = c.DefaultObjectTemplateNodeId and np.lintNodeId = n.intNodeId
                    where 
	                    n.IsTemplate = 1 
	                    and c.intClassId = @classId
	                    and c.DefaultObjectTemplateNodeId is not null 
	                    and c.DefaultObjectTemplateNodeId != n.intNodeId
	                    and np.lintNodeId is null
                    order by n.intNodeId asc";
                return connectionScope.Connection.QueryFirstOrDefault<int?>(sql, new { classId }, connectionScope.Transaction);
            }
        }

        public void SetDefaultTemplateId(int objectTypeId, int? objectId)
        {
            // Passing null for objectId clears the class's default template.
            Log.Trace(@"{ObjectTypeId} {ObjectId}", objectTypeId, objectId);
            using (var connectionScope = dbContext.GetScope())
            {
                connectionScope.Connection.Execute(@"UPDATE tblClass SET DefaultObjectTemplateNodeId = @objectId WHERE intClassId = @objectTypeId", new {objectId, objectTypeId},
                    connectionScope.Transaction);
            }
        }

        public void UpdateObjectNameTemplate(int id, string objectNameTemplate)
        {
            Log.Trace(@"{Id} {ObjectNameTemplate}", id, objectNameTemplate);
            const string updateQuery = "update tblClass set ObjectNameTemplate = @objectNameTemplate where intClassId = @id";
            using (var connectionScope = dbContext.GetScope())
            {
                connectionScope.Connection.Execute(updateQuery, new {id, objectNameTemplate}, connectionScope.Transaction);
            }
        }

        public void RecalcObjectName_Type(int objectTemplateId)
        {
            // Runs the stored procedure spCalcNodeNameClass with the given id. Unlike the other
            // methods, this one writes no trace entry.
            const string updateQuery = @"exec spCalcNodeNameClass @objectTemplateId";
            using (var connectionScope = dbContext.GetScope())
            {
                connectionScope.Connection.Execute(updateQuery, new { objectTemplateId }, connectionScope.Transaction);
            }
        }

        public async Task AddMissingPropsToAmTemplateAndUnifyAsync(int classId, string kindCodes, CancellationToken cancellationToken)
        {
            Log.Trace(@"{ClassId} {KindCodes}", classId, kindCodes);
            using var connectionScope = dbContext.GetScope();
            // Passes its own method name to the lookup, which returns the same batch as the sync
            // variant. The cancellation token travels in the CommandDefinition.
            await connectionScope.Connection.ExecuteAsync(new CommandDefinition(GetDbSqlQueryByMethodName(nameof(AddMissingPropsToAmTemplateAndUnifyAsync)), new { classId, kindCodes },
                    connectionScope.Transaction, cancellationToken: cancellationToken));
        }

        public void AddMissingPropsToAmTemplateAndUnify(int classId, string kindCodes)
        {
            Log.Trace(@"{ClassId} {KindCodes}", classId, kindCodes);
            using (var connectionScope = dbContext.GetScope())
            {
                connectionScope.Connection.Execute(GetDbSqlQueryByMethodName(nameof(AddMissingPropsToAmTemplateAndUnify)), new { classId, kindCodes },
                    connectionScope.Transaction);
            }
        }

        /// <summary>
        /// Yields one row per class and dictionary pair. A class with several names appears once
        /// per name, and classes without a tblDict row are absent.
        /// </summary>
        public IEnumerable<ObjectClass> GetTypes()
        {
            Log.Trace("");
            const string sql = @"
            select
                c.intClassId ClassCode,
                d.txtText [Name]
            from tblClass c
                join tblDict d on d.lintClassId=c.intClassId";

            using (var connectionScope = dbContext.GetScope())
            {
                return connectionScope.Connection.Query<ObjectClass>(sql, new { }, connectionScope.Transaction);
            }
        }

        public int GetDefaultTemplateNodeId(tblClass.ClassCode classId)
        {
            Log.Trace(@"{ClassId}", classId);
            const string sql = @"select DefaultObjectTemplateNodeId from tblClass where intClassId=@classId";
            using (var connectionScope = dbContext.GetScope())
            {
                // The enum is cast to int for the parameter. A missing class and a null default
                // both come back as 0.
                return connectionScope.Connection.QueryFirstOrDefault<int?>(sql, new {classId = (int) classId}, connectionScope.Transaction) ?? 0;
            }
        }

        public int Create(string name, tblClass cls)
        {
            Log.Trace(@"{Name}", name);
            using (var connectionScope = dbContext.GetScope())
            {
                // The new id is one more than the current maximum, raised to at least 5000. For
                // example, a maximum of 4200 gives 5000, and a maximum of 5003 gives 5004. The
                // batch inserts the class row and its name row, then returns the id from the final
                // select, which QueryFirstOrDefault reads.
                var sql = @"
                    declare @classId int
                    select @classId=max(intClassId)+1 from tblClass

                    declare @firstUserClassId int=5000
                    if @classId<@firstUserClassId
	                    set @classId=@firstUserClassId

	                insert tblClass (intClassId,bComputer,ObjectNameTemplate,DefaultObjectTemplateNodeId)
	                values (@classId,@isComputer,@objectNameTemplate,@defaultTemplateNodeId)

	                insert tblDict (lintClassId,txtText)
	                values (@classId,@className)

	                set nocount off
	                select @classId NewClassId";

                // The anonymous object's property names must match the batch's @ placeholders. The
                // name parameter becomes @className, and the other three values come from cls.
                return connectionScope.Connection.QueryFirstOrDefault<int>(sql, new
                {
                    className = name, isComputer = cls.bComputer, objectNameTemplate = cls.ObjectNameTemplate, defaultTemplateNodeId = cls.DefaultObjectTemplateNodeId
                }, connectionScope.Transaction);
            }
        }
    }
}
