/*
 * Reads and writes class records spread over tblClass, tblDict and tblNode with Dapper, so callers
 * can look up classes by name, id or object, manage each class's default template node and name
 * template, and create new classes. Every method opens its own scope from the injected database
 * context and passes that scope's transaction to Dapper, so each query runs inside whatever
 * transaction the scope carries. Most SQL is written inline. The kind-linking script is fetched by
 * method name from a private switch that the synchronous and asynchronous variants share.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Implementation;
using Mimerex.Context.DB;
using Dapper;
using System.Diagnostics;
using static Mimerex.API.Common.Model.Database.tblClass;

namespace Mimerex.API.AM.Repository.Implementation
{
    internal class ObjectClassRepository : RepositoryBase, IObjectClassRepository
	{
		public ObjectClassRepository(IDbContext dbContext) : base(dbContext) { }

		#region "SQL Queries"

		/// <summary>
		/// Maps a caller's method name to its SQL text. Both AddMissingProps variants resolve to
		/// the same script. Any other name matches no case, so the initial value is returned
		/// unchanged.
		/// </summary>
		private string GetDbSqlQueryByMethodName(string methodName)
		{
			var sqlQuery = string.Empty;
			switch (methodName)
			{
                case nameof(AddMissingPropsToAmTemplateAndUnify):
                case nameof(AddMissingPropsToAmTemplateAndUnifyAsync):
                    // Splits @kindCodes into ids in a temp table, which is dropped first in case
                    // it already exists in the session. Each code is resolved to a tblKind row by
                    // intKindCode. Only links missing from ClassKind are inserted, because the
                    // left join keeps just rows with no existing link, so running the script again
                    // adds nothing new.
                    sqlQuery = @"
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
                    break;
			}
			return sqlQuery;
		}

		#endregion

		/// <summary>
		/// Returns only classes that have a template node, excluding class id 3. Distinct collapses
		/// a class with several template nodes into one row.
		/// </summary>
		public IEnumerable<vClass> GetByNames(IEnumerable<string> classNames)
		{
			// Debug.Assert is checked only in debug builds. In release builds a null argument
			// reaches ToList, which throws ArgumentNullException.
			Debug.Assert(classNames != null);

			// The names are copied into a list so Dapper can expand the in @classes clause. They
			// are compared with lower(d.txtText) without being lowercased here, so a mixed-case
			// name finds no match.
			var classes = classNames.ToList();

			using (var scope = dbContext.GetScope())
				return scope.Connection.Query<vClass>(@"select distinct
	lower(d.txtText) txtClass,
	d.lintClassId intClassId,
    c.bComputer bComputer
from tblNode n
	join tblDict d on d.lintClassId=n.lintClassId
    join tblClass c on d.lintClassId = c.intClassId
where n.IsTemplate = 1 and n.lintClassId != 3 and lower(d.txtText) in @classes",

					new { classes }, scope.Transaction);
		}

		/// <summary>
		/// Both sides are lowercased, so the match ignores case. Returns null when no dictionary
		/// text matches, and only the first row when several do.
		/// </summary>
		public tblClass GetByName(string className)
		{
			Log.Trace("{ClassName}", className);

            using (var scope = dbContext.GetScope())
			{
				const string query = @"
            select distinct	            
                c.*
            from tblDict d
                join tblClass c on d.lintClassId = c.intClassId
            where lower(d.txtText) = lower(@className)";

				return scope.Connection.QueryFirstOrDefault<tblClass>(query, new { className }, scope.Transaction);
            }
        }

		/// <summary>
		/// Selects only intClassId and bComputer, so every other tblClass property keeps its
		/// default value.
		/// </summary>
		public IEnumerable<tblClass> GetAll()
		{
            Log.Trace("");

            using (var scope = dbContext.GetScope())
				return scope.Connection.Query<tblClass>("select intClassId, bComputer from tblClass", null, scope.Transaction);
        }

		/// <summary>
		/// Returns null when no vClass row has the id.
		/// </summary>
		public vClass GetById(int classId)
		{
			Log.Trace("{ClassId}", classId);

			using (var scope = dbContext.GetScope())
            return scope.Connection.QueryFirstOrDefault<vClass>("select * from vClass where intClassId = @classId",
                new { classId }, scope.Transaction);
        }

		/// <summary>
		/// classIds is enumerated twice, once for the logged count and once by Dapper to expand the
		/// in list, so it should be a repeatable sequence.
		/// </summary>
		public IEnumerable<vClass> GetByIds(IEnumerable<int> classIds)
		{
			Log.Trace("{Count}", classIds.Count());

			using (var scope = dbContext.GetScope())
            return scope.Connection.Query<vClass>("select * from vClass where intClassId in @classIds",
                new { classIds }, scope.Transaction);
        }

		/// <summary>
		/// When the default template node is missing or has no icon, IconId falls back to an icon
		/// from any node of the class, since top 1 has no order by. Because tblDict is joined, a
		/// class with several dictionary rows returns several rows, and QuerySingleOrDefault then
		/// throws.
		/// </summary>
		public GetObjectTypeModel GetTypeData(int id)
		{
			Log.Trace("{Id}", id);

			const string query = @"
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

			using (var scope = dbContext.GetScope())
            return scope.Connection.QuerySingleOrDefault<GetObjectTypeModel>(query, new { id },
                scope.Transaction);
        }

        /// <summary>
        /// Returns the smallest node id of the class, or null when the class has no nodes.
        /// </summary>
        public int? GetLowestClassObjectId(int classId)
        {
            Log.Trace("{ClassId}", classId);

            int? nodeId;
            using (var scope = dbContext.GetScope())
            {
                const string sql = "SELECT TOP 1 intNodeId FROM tblNode WHERE lintClassId=@classId ORDER BY intNodeId ASC";
                nodeId = scope.Connection.QueryFirstOrDefault<int?>(sql, new { classId }, scope.Transaction);
            }
            return nodeId;
        }


        /// <summary>
        /// Reads into a non-nullable int, so an unknown object id yields 0 rather than null.
        /// </summary>
        public int GetByObjectId(int objectId)
		{
			Log.Trace("{ObjectId}", objectId);

			const string sql = "SELECT TOP 1 lintClassId FROM tblNode WHERE intNodeId = @objectId";

			using (var scope = dbContext.GetScope())
				return scope.Connection.QueryFirstOrDefault<int>(sql, new { objectId }, scope.Transaction);
		}

		/// <summary>
		/// Null covers two cases: no tblClass row exists, or the row has no default template set.
		/// </summary>
		public int? GetDefaultTemplateId(int objectTypeId)
		{
			Log.Trace("{ObjectTypeId}", objectTypeId);

			int? nodeId;
			using (var scope = dbContext.GetScope())
			{
				const string sql = "SELECT TOP 1 DefaultObjectTemplateNodeId FROM tblClass WHERE intClassId = @objectTypeId";
				nodeId = scope.Connection.QueryFirstOrDefault<int?>(sql, new { objectTypeId }, scope.Transaction);
			}
			return nodeId;
		}

		/// <summary>
		/// Finds the lowest template node of the class that is neither the current default nor a
		/// child of it. Example: the default is 10 and the templates are 10, 11 (child of 10) and
		/// 12, so 12 is returned. When the class has no default, the not-null filter removes every
		/// row and the result is null.
		/// </summary>
		public int? GetNextDefaultTemplateIdForClass(int classId)
		{
			Log.Trace("{ClassId}", classId);

			int? nodeId;
			using (var scope = dbContext.GetScope())
			{
				const string sql = @"select top 1 n.intNodeId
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

				nodeId = scope.Connection.QueryFirstOrDefault<int?>(sql, new { classId }, scope.Transaction);
			}
			return nodeId;
		}

		/// <summary>
		/// Passing null for objectId clears the class's default template.
		/// </summary>
		public void SetDefaultTemplateId(int objectTypeId, int? objectId)
		{
			Log.Trace("{ObjectTypeId} {ObjectId}", objectTypeId, objectId);

			using (var scope = dbContext.GetScope())
			{
				const string sql = "UPDATE tblClass SET DefaultObjectTemplateNodeId = @objectId WHERE intClassId = @objectTypeId";
				scope.Connection.Execute(sql, new { objectId, objectTypeId }, scope.Transaction);
			}
		}

        public void UpdateObjectNameTemplate(int id, string objectNameTemplate)
        {
            Log.Trace("{Id} {ObjectNameTemplate}", id, objectNameTemplate);

			const string sql = "update tblClass set ObjectNameTemplate = @objectNameTemplate where intClassId = @id";

			using (var scope = dbContext.GetScope())
            scope.Connection.Execute(sql, new { id, objectNameTemplate }, scope.Transaction);
        }

        /// <summary>
        /// Name recalculation is done entirely by the stored procedure spCalcNodeNameClass. Unlike
        /// the other methods, this one writes no trace entry.
        /// </summary>
        public void RecalcObjectName_Type(int objectTemplateId)
        {
			const string sql = "exec spCalcNodeNameClass @objectTemplateId";

			using (var scope = dbContext.GetScope())
				scope.Connection.Execute(sql, new { objectTemplateId }, scope.Transaction);
        }

        /// <summary>
        /// Runs the same script as the synchronous overload, but the CommandDefinition lets the
        /// cancellation token abort the call. The using declaration keeps the scope open until
        /// after the await completes.
        /// </summary>
        public async Task AddMissingPropsToAmTemplateAndUnifyAsync(int classId, string kindCodes, CancellationToken cancellationToken)
        {
            Log.Trace("{ClassId} {KindCodes}", classId, kindCodes);

            using var scope = dbContext.GetScope();

            var sql = GetDbSqlQueryByMethodName(nameof(AddMissingPropsToAmTemplateAndUnifyAsync));
            var command = new CommandDefinition(sql, new { classId, kindCodes }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken);

            await scope.Connection.ExecuteAsync(command);
        }

		public void AddMissingPropsToAmTemplateAndUnify(int classId, string kindCodes)
		{
            Log.Trace("{ClassId} {KindCodes}", classId, kindCodes);

			using (var scope = dbContext.GetScope())
				scope.Connection.Execute(GetDbSqlQueryByMethodName(nameof(AddMissingPropsToAmTemplateAndUnify)), new { classId, kindCodes }, scope.Transaction);
		}

        public IEnumerable<ObjectClass> GetTypes()
        {
            Log.Trace("");

			const string sql = @"
            select
                c.intClassId ClassCode,
                d.txtText [Name]
            from tblClass c
                join tblDict d on d.lintClassId=c.intClassId";

			using (var scope = dbContext.GetScope())
            return scope.Connection.Query<ObjectClass>(sql, new { }, scope.Transaction);
        }

        /// <summary>
        /// Returns 0 both when the class is missing and when its default is null. The enum is cast
        /// to int so it binds as an integer parameter.
        /// </summary>
        public int GetDefaultTemplateNodeId(ClassCode classId)
		{
            Log.Trace("{ClassId}", classId);

            var sql = "select DefaultObjectTemplateNodeId from tblClass where intClassId=@classId";

			using (var scope = dbContext.GetScope())
            return scope.Connection.QueryFirstOrDefault<int?>(sql, new { classId = (int)classId }, scope.Transaction) ?? 0;
        }

		/// <summary>
		/// The new id is one above the current maximum, raised to at least 5000. For example, a
		/// maximum of 120 gives 5000, and a maximum of 5003 gives 5004. The class row and its
		/// tblDict name row are inserted in one batch, then the id is selected as the result. The
		/// name comes from the name argument, not from cls.
		/// </summary>
		public int Create(string name, tblClass cls)
		{
            Log.Trace("{Name}", name);

            using (var scope = dbContext.GetScope())
			{
				const string sql = @"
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

				return scope.Connection.QueryFirstOrDefault<int>(sql,
                    new { className = name, isComputer = cls.bComputer, objectNameTemplate = cls.ObjectNameTemplate, defaultTemplateNodeId = cls.DefaultObjectTemplateNodeId }, scope.Transaction);
            }

		}
	}
}
