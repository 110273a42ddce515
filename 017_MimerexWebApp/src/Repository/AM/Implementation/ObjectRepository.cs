/*
 * Reads and updates the object tree and its related data in SQL Server through Dapper. Every query
 * runs on a ScopeInfo taken from ConnectionScope.Get(), on its Connection and inside its
 * Transaction, and the using declaration releases the scope when the method returns. Access
 * control is built into the SQL text. Role flags are passed in or read from
 * PersonPrincipal.CurrentPerson, and they decide whether joins against the vPersonNodeRight_*
 * views or KindRight rows are spliced in. As a result, the same method can run different SQL for
 * different callers. Tree queries return flat rows. GetObjectSubtree links them into a
 * parent/child forest in memory, and the counting methods each return a single integer.
 */
using Mimerex.API.AM.Model.Detection;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AM.AMDocuments;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.AM.Property;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Objects;
using static Mimerex.WebApp.Models.tblNode;
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Repository.AM.Implementation
{
    /// <summary>
    /// Holds no state, so each call stands alone. The caller's ambient connection scope decides
    /// which connection and transaction the statements join, which lets several repository calls
    /// share one transaction.
    /// </summary>
    public class ObjectRepository : IObjectRepository
    {
        /// <summary>
        /// Runs Internal.spObjectTree and turns its flat rows into a forest. A row becomes a child
        /// of the returned row whose id equals its pId. Otherwise it becomes a root, either because
        /// it has no pId or because its parent was not returned (for example, filtered out by
        /// rights or search). Example: rows {1, pId null}, {2, pId 1}, {3, pId 9} with no row 9
        /// give the roots 1 and 3, and 1.children = [2]. If the procedure returns the same id
        /// twice, ToDictionary throws an ArgumentException.
        /// </summary>
        public IEnumerable<ObjectsTreeModel> GetObjectSubtree(
            int personId,
            bool isAMAdmin,
            bool usingObjectsRights,
            bool haveAnyAmRole,
            string searchText,
            bool searchInNames,
            bool searchInProperties,
            IEnumerable<int> selectedObjectIds,
            bool showHidden,
            IEnumerable<int> rootClassIds = null,
            string treeRootName = null,
            bool showDiscardedAssets = true,
            bool showTemplates = false,
            bool showAllObjects = false,
            bool includeTemplatesRoot = false,
            bool checkWritePermission = false
        )
        {
            // Null and empty text are treated the same. Both search flags are cleared so the
            // procedure never gets a search flag without search text.
            if (string.IsNullOrEmpty(searchText))
            {
                searchText = null;
                searchInNames = false;
                searchInProperties = false;
            }

            // The arguments are passed by position, so their order must match the procedure's
            // parameter list. Adding or reordering a parameter here needs the same change on the
            // procedure side.
            string sql = @"exec Internal.spObjectTree
            @personId,@isAMAdmin,@usingObjectsRights,@haveAnyAmRole,@searchText,@searchInNames,@searchInProperties,@objectIds,@showHidden,
            @rootClassIds, @treeRootName, @showDiscardedAssets, @showTemplates, @includeTemplatesRoot, @checkRightsType";

            // Flattens the class ids to a comma list: [5, 8] becomes "5,8". A null or empty input
            // gives "", which the parameter object below turns into SQL NULL.
            var rootClassIdsFilterParam = string.Join(",", rootClassIds ?? new List<int>());
            using ScopeInfo scope = ConnectionScope.Get();
            // Duplicates are removed before joining: [4, 4, 7] becomes "4,7". A null list becomes
            // an empty string, not NULL, unlike rootClassIds.
            var objectIdsFilterParam = selectedObjectIds == null ? string.Empty : string.Join(',', selectedObjectIds.Distinct() ?? Array.Empty<int>());

            // Dapper binds each property to the @ placeholder of the same name. Renaming a
            // property without renaming its placeholder breaks the call.
            var param = new
            {
                personId,
                isAMAdmin,
                usingObjectsRights,
                haveAnyAmRole,
                searchText,
                searchInNames,
                searchInProperties,
                objectIds = objectIdsFilterParam,
                showHidden,
                rootClassIds = rootClassIdsFilterParam == string.Empty ? null : rootClassIdsFilterParam,
                treeRootName,
                showDiscardedAssets,
                showTemplates,
                includeTemplatesRoot,
                checkRightsType = checkWritePermission ? 2 : 1,
            };

            // Buffered, so the rows are read once into memory. The dictionary and the loop below
            // can then both enumerate the same objects without running the procedure twice.
            IEnumerable<ObjectsTreeModel> query = scope.Connection.Query<ObjectsTreeModel>(sql, param, scope.Transaction, buffered: true);
            // Parent lookup is by id. The children are attached to these same instances, so a
            // node's children show up no matter whether the node itself sits in treeList or
            // deeper.
            Dictionary<int, ObjectsTreeModel> queryDictionary = query.ToDictionary(x => x.id);
            List<ObjectsTreeModel> treeList = new();

            // Runs as a single pass in procedure row order, which also sets the order of each
            // children list. A parent may come before or after its child in the rows, because
            // linking works on references.
            foreach (ObjectsTreeModel ch in query)
            {
                // The parent must both be named and be present in the result. A dangling pId makes
                // the row a root, not a lost row.
                if (ch.pId.HasValue && queryDictionary.TryGetValue(ch.pId.Value, out ObjectsTreeModel p))
                {
                    // The list is created only when the first child arrives, so leaf nodes keep
                    // children as null rather than an empty list.
                    if (p.children == null)
                        p.children = new List<ObjectsTreeModel>();

                    // Setup runs only for rows that get attached to a parent. Rows added to
                    // treeList as roots are returned without it.
                    ch.Setup(showTemplates);
                    p.children.Add(ch);
                    continue;
                }
                treeList.Add(ch);
            }
            return treeList;
        }

        /// <summary>
        /// Calls spRemoveObjects over and over for the same single id, with childOnly false, until
        /// a call reports no affected rows. A reported count of 0, or -1 when the server returns no
        /// count, ends the loop.
        /// </summary>
        public void Delete(int id)
        {
            using ScopeInfo scope = ConnectionScope.Get();
            // The object list is passed as a string, so the single id is sent as its decimal text,
            // for example 42 becomes "42".
            var sql = "exec spRemoveObjects @objectIds, @childOnly, 10";

            int rowsAffected;
            do
            {
                rowsAffected = scope.Connection.Execute(sql, new { objectIds = id.ToString(), childOnly = false }, scope.Transaction);
            } while (rowsAffected > 0);
        }

        /// <summary>
        /// Returns the direct children of objectId with the columns the tree view uses. Three
        /// variants of the SQL are built from the role flags. A caller without any AM role gets an
        /// empty list before any SQL runs.
        /// </summary>
        public IEnumerable<ObjectsTreeModel> ExpandTree(int personId, bool isAMAdmin, bool usingObjectsRights, bool haveAnyAmRole, int objectId, bool isAssetManager, bool checkWritePermission)
        {
            using ScopeInfo scope = ConnectionScope.Get();
            
            if (!haveAnyAmRole)
            {
                return new List<ObjectsTreeModel>();
            }

	        // The condition !isAMAdmin && usingObjectsRights is tested in four places below. Those
	        // fragments depend on each other: the temp table, the drag column, the rights join and
	        // the left join to #m must all be present or all absent.
	        string sql = "";

            if (!isAMAdmin && usingObjectsRights)
            {
                // Fills #m with the children of objectId for which every right row of this person
                // has bMove = 1, using min over the values 0 and 1. Example: rows with bMove 1 and
                // 0 give min 0, so the node is left out. Only 1s give 1, so it is kept. The table
                // is dropped first so the batch can run again in the same session.
                sql += @"if object_id('tempdb..#m') is not null drop table #m
create table #m (id int primary key)
insert #m
select r.liNodeId
from vPersonNodeRight r
	join tblNode n on n.intNodeId=r.liNodeId and n.lintParentId=@objectId
where r.bMove in (0,1)
	and r.liPersonId=@personId 
group by r.liNodeId
having min(r.bMove)=1

";
            }

            // isParent is 1 when at least one row in tblNode has this node as parent. target is
            // always 0, and hideRequiredPropertyAlert is the inverse of IsActive. The column list
            // ends with a comma, so one of the drag fragments below must always follow.
            sql += @"select
    n.intNodeId id,
    n.lintParentId pId,
    n.txtName name,
	n.lintClassId classId,
    n.lintIconId icon,
    case when (
		select top 1 1 
		from tblNode ch
	    where ch.lintParentId=n.intNodeId
	) is null then 0 else 1 end isParent,
	0 target,
	n.IsHidden,
	d.txtText className,
	n.RequiredPropertyAlert requiredPropertyAlert,
    n.ImportDuplicateAlert importDuplicateAlert,
    CASE 
      WHEN EXISTS (
        SELECT 1 FROM NodeRelation nr
        WHERE (nr.BeginNodeId = n.intNodeId OR nr.EndNodeId = n.intNodeId)
          AND nr.RequiredRelationFieldAlert = 1
      ) THEN 1 ELSE 0 
    END AS requiredRelationFieldAlert,
	case when n.IsActive = 1 then 0 else 1 end as hideRequiredPropertyAlert,
    case when cl.DefaultObjectTemplateNodeId is not null then 1 else 0 end as isDefaultTemplate,";

            // drag comes from #m for users with per-object rights. It is 1 for AM admins and asset
            // managers, and 0 for everyone else.
            if (!isAMAdmin && usingObjectsRights)
            {
                sql += @"
    case when m.id is null then 0 else 1 end drag";
            }
            else if (isAMAdmin || isAssetManager)
            {
                sql += @"
    1 drag";
            }
            else
            {
                sql += @"
    0 drag";
            }

            sql += @"
from tblNode n
	join tblDict d on d.lintClassId=n.lintClassId";

            // This is an inner join, so children without the required read or write right for
            // personId are dropped from the result, not just marked.
            if (!isAMAdmin && usingObjectsRights)
            {
                if (checkWritePermission)
                {
                    sql += @"
    join vPersonNodeRight_Write r on r.liNodeId=n.intNodeId and r.liPersonId=@personId";
                }
                else
                {
                    sql += @"
    join vPersonNodeRight_Read r on r.liNodeId=n.intNodeId and r.liPersonId=@personId";
                }
            }

            sql += @"
    left join tblClass cl on cl.DefaultObjectTemplateNodeId=n.intNodeId";

            // This is a left join, so children missing from #m stay in the result. Only their drag
            // value becomes 0.
            if (!isAMAdmin && usingObjectsRights)
            {
                sql += @"
    left join #m m on m.id=n.intNodeId";
            }

            // Sorts by IsHidden first, then by class name and by node name.
            sql += @"
where n.lintParentId = @objectId
order by IsHidden, className, name";

            // Only personId and objectId are bound. Every role flag is already built into the SQL
            // text.
            return scope.Connection.Query<ObjectsTreeModel>(sql, new { personId, objectId }, scope.Transaction, true);
        }

        /// <summary>
        /// A recursive CTE starts at objectId and follows lintParentId upward until a node has no
        /// parent. It returns the id and name of the node and of each ancestor. The statement has
        /// no ORDER BY, so row order is up to the server. An unknown id gives an empty sequence.
        /// </summary>
        public IEnumerable<ObjectDetailsModel.ObjectNavigation> GetBreadCrumbObjects(int objectId)
        {
            string sql = @"with Nodes as
                        (
                          select intNodeId, lintParentId
                          from tblNode
                          where intNodeId = @objectId
                          union all
                          select node.intNodeId, node.lintParentId
                          from tblNode node
                            inner join Nodes nodes on node.intNodeId= nodes.lintParentId
                        )
                        select e.intNodeId as NodeId, e.txtName as NodeName
                        from Nodes ch
                          inner join tblNode e on ch.intNodeId = e.intNodeId";

            using ScopeInfo scope = ConnectionScope.Get();
            return scope.Connection.Query<ObjectDetailsModel.ObjectNavigation>(sql, new { objectId }, scope.Transaction, buffered: true);
        }

        public Node GetById(int objectId)
        {
            using ScopeInfo scope = ConnectionScope.Get();

            // The class name comes through an inner join to vClassLoc for the current person's
            // locale, so a class without text in that locale yields no row.
            // RequiredRelationFieldAlert is 1 when any NodeRelation that starts or ends at this
            // node has its alert flag set.
            Node result = scope.Connection.QueryFirstOrDefault<Node>(@"
						select n.*,
                            cl.LocalizedText as LocalizedClassName,
                            CASE 
                                WHEN EXISTS (
                                    SELECT 1 
                                    FROM NodeRelation nr 
                                    WHERE (nr.BeginNodeId = n.intNodeId OR nr.EndNodeId = n.intNodeId)
                                        AND nr.RequiredRelationFieldAlert = 1
                                ) THEN 1
                                ELSE 0
                            END AS RequiredRelationFieldAlert
						from tblNode n 
						join vClassLoc cl ON cl.lintClassId = n.lintClassId and cl.ClassLocaleId = @localeId
						where intNodeId = @objectId",
                        new
                        {
                            objectId,
                            localeId = PersonPrincipal.CurrentPerson.LocaleId()
                        },
                        transaction: scope.Transaction
                    );

            // A missing row never becomes null for the caller. Instead the caller gets an empty
            // Node whose txtName is the localized "record does not exist" text, and all other
            // fields keep their defaults.
            if (result == null)
            {
                result = new Node();
                result.txtName = Resources.Localization.RecordDoesNotExist;
            }

            return result;
        }

        /// <summary>
        /// Loads tblNode rows for a list of ids. Ids that are not found are simply missing from the
        /// result, and no order between ids is set.
        /// </summary>
        public IEnumerable<Node> GetByIds(IEnumerable<int> objectIds)
        {
            using ScopeInfo scope = ConnectionScope.Get();

            // Only negative ids are rejected, so zero passes the check. The input is enumerated
            // here and again by Chunk, so a lazy sequence is evaluated twice.
            if (objectIds.Where(id => id < 0).Any())
            {
                throw new ArgumentOutOfRangeException("Parameters objectIds must be greater than 0");
            }

            string sql = "select * from tblNode where intNodeId in @objectIds";
            var result = new List<Node>();

            // Dapper expands "in @objectIds" into one SQL parameter per element, and SQL Server
            // allows about 2100 parameters per command. Chunks of 2000 stay under that limit.
            // Example: 4500 ids run as three queries of 2000, 2000 and 500.
            foreach (var chunk in objectIds.Chunk(2000))
            {
                var chunkResult = scope.Connection.Query<Node>(sql, new { objectIds = chunk }, scope.Transaction,
                    buffered: true).ToList();
                
                // Results are appended chunk by chunk. An id that appears in two different chunks
                // is therefore returned twice.
                result.AddRange(chunkResult);
            }

            return result;
        }

        /// <summary>
        /// Returns the first node of the given class with its localized class name. The query has
        /// no ORDER BY, so which node is returned when several match is up to the server. It uses
        /// the same placeholder Node as GetById when nothing matches.
        /// </summary>
        public Node GetByClassId(int classId)
        {
            using ScopeInfo scope = ConnectionScope.Get();

            Node result = scope.Connection.QueryFirstOrDefault<Node>(@"
						select n.*, cl.LocalizedText as LocalizedClassName 
						from tblNode n 
						join vClassLoc cl ON cl.lintClassId = n.lintClassId and cl.ClassLocaleId = @localeId
						where n.lintClassId = @classId",
                        new
                        {
                            classId,
                            localeId = PersonPrincipal.CurrentPerson.LocaleId()
                        },
                        transaction: scope.Transaction
                    );

            if (result == null)
            {
                result = new Node();
                result.txtName = Resources.Localization.RecordDoesNotExist;
            }

            return result;
        }

        /// <summary>
        /// Looks up class suggestions whose dictionary text contains the search string. The
        /// comparison uses an accent- and case-insensitive collation, and a null string matches all
        /// classes. Which query runs depends only on the caller's roles. A caller with neither role
        /// gets an empty result without a query.
        /// </summary>
        public async Task<IEnumerable<SuggestNodeModel>> SuggestObjectClasses(string suggest, int? typeId, CancellationToken cancellationToken)
        {
            var isAMAdmin = PersonPrincipal.CurrentPerson.IsAMAdmin();
            var isAssetManager = PersonPrincipal.CurrentPerson.IsAssetManager();
            // Runs even when typeId is null, in which case it checks class 0. The check opens its
            // own scope before this method opens its own.
            var isComputer = IsComputer(typeId ?? 0);

            using ScopeInfo scope = ConnectionScope.Get();

            string sql = "";
            // Asset managers see only classes with bComputer = 1, and their query has no ORDER BY.
            if (isAssetManager)
            {
                sql = @"
                    SELECT C.intClassId Id, D.txtText Name, '' Info, '' AS Path, n.lintIconId IconId
                    FROM tblClass C
                    LEFT JOIN tblDict D on C.intClassId = D.lintClassId
                    LEFT JOIN tblNode n on n.intNodeId = C.DefaultObjectTemplateNodeId
                    WHERE (@query IS NULL OR D.txtText LIKE '%' + @query + '%' COLLATE Latin1_General_CI_AI) 
                    And C.bComputer = 1";
            }

            // This check comes second, so for a person with both roles the admin query replaces
            // the asset-manager one. The admin query excludes four fixed class ids. It sorts
            // computer classes first when typeId is a computer class, and otherwise sorts by name.
            if (isAMAdmin)
            {
                sql = @"
                    SELECT C.intClassId Id, D.txtText Name, '' Info, '' AS Path, n.lintIconId IconId
                    FROM tblClass C
                    LEFT JOIN tblDict D on C.intClassId = D.lintClassId
                    LEFT JOIN tblNode n on n.intNodeId = C.DefaultObjectTemplateNodeId
                    WHERE (@query IS NULL OR D.txtText LIKE '%' + @query + '%' COLLATE Latin1_General_CI_AI) 
                    AND C.intClassId not in (2,3,4,43)
                    order by " + (isComputer ? "C.bComputer desc" : "Name");
            }

            if (string.IsNullOrEmpty(sql))
            {
                // The collection expression gives an empty sequence.
                return [];
            }

            return await scope.Connection
                .QueryAsync<SuggestNodeModel>(
                    new CommandDefinition(
                        sql,
                        new { query = suggest, personId = PersonPrincipal.CurrentPersonId },
                        scope.Transaction,
                        flags: CommandFlags.Buffered,
                        cancellationToken: cancellationToken
                    )
                );
        }

        /// <summary>
        /// Returns one dynamic row for classId, or null when the class does not exist. IconId is
        /// the smallest icon among nodes of that class that are descendants, through tblNodeParent
        /// without self-links, of some node of class 3. It stays null when there is no such node.
        /// The local isAMAdmin is true for any of four roles. Only callers without those roles have
        /// the read-rights join added.
        /// </summary>
        public async Task<dynamic> SuggestSpecificObjectClassValue(int classId, CancellationToken cancellationToken)
        {
            var isAMAdmin = PersonPrincipal.CurrentPerson.IsAMAdmin() || PersonPrincipal.CurrentPerson.IsAssetManager() || PersonPrincipal.CurrentPerson.IsAdmin() || PersonPrincipal.CurrentPerson.IsSettingsManager();
            using ScopeInfo scope = ConnectionScope.Get();

            string sql = @"
                    SELECT C.intClassId Id, D.txtText Name, '' Info, '' AS Path, T.IconId IconId
                    FROM tblClass C
                    LEFT JOIN tblDict D on C.intClassId = D.lintClassId
                    LEFT JOIN (
	                    select o.lintClassId, min(o.lintIconId) IconId
	                    from tblNode t
	                    join tblNodeParent np on np.lintParentNodeId = t.intNodeId and np.lintNodeId!=np.lintParentNodeId
	                    join tblNode o on o.intNodeId = np.lintNodeId " + (isAMAdmin ? "" : "join vPersonNodeRight_Read r on r.liNodeId=o.intNodeId and r.liPersonId = @personId ") + @"
	                    where t.lintClassId = 3
	                    group by o.lintClassId
                    ) T on T.lintClassId = C.intClassId
                    WHERE C.intClassId = @classId";

            return await scope.Connection
                .QueryFirstOrDefaultAsync(
                    new CommandDefinition(
                        sql,
                        new { classId, personId = PersonPrincipal.CurrentPersonId },
                        scope.Transaction,
                        flags: CommandFlags.Buffered,
                        cancellationToken: cancellationToken
                    )
                );
        }

        /// <summary>
        /// Returns identity and status flags for one object, renamed for the model: IsHidden
        /// becomes IsSystem, IsRemoved becomes IsInTrash, and so on. The inner join to tblDict
        /// means a node whose class has no dictionary row comes back as null, as does an unknown
        /// id.
        /// </summary>
        public ObjectInfo GetObjectDetailInfo(int objectId)
        {
            string sql = @"
                SELECT 
					n.intNodeId ObjectId, 
                    n.txtName ObjectName, 
                    d.txtText ClassName,
					n.lintClassId ClassId,
					n.lintParentId ParentObjectId,
                    n.IsHidden IsSystem,
                    n.IsRemoved IsInTrash,
                    n.IsTemplate IsTemplate,
                    n.IsDiscarded IsInDiscardedAssets
                FROM tblNode n
				JOIN tblDict d ON d.lintClassId = n.lintClassId
                WHERE intNodeId = @objectId";

            using ScopeInfo scope = ConnectionScope.Get();
            return scope.Connection.QueryFirstOrDefault<ObjectInfo>(sql, new { objectId }, scope.Transaction);
        }

        /// <summary>
        /// Returns parentless nodes whose class is in rootClass, with an isParent flag.
        /// </summary>
        public IEnumerable<ObjectsTreeModel> GetTreeRootByClass(int personId, List<int> rootClass, bool isAMAdmin, bool usingObjectsRights, bool haveAnyAmRole)
        {
            // The interpolated fragment takes one of four forms. Object rights with AM admin gives
            // a plain WHERE. Object rights without admin joins the read view. No object rights but
            // some AM role gives a plain WHERE. No object rights and no role gives "WHERE 0=1
            // AND", which returns no rows. The same fragment is used in the isParent subquery, so
            // a node counts as a parent only if the caller can see at least one of its children.
            var query = $@"
				select distinct
					o.intNodeId id,
					o.lintParentId pId,
					o.txtName name,
					dc.txtText className,
					o.lintIconId icon,
					o.IsHidden system,
					o.lintClassId classId,
					case when (
						select top 1 1 
						from tblNode ch
							------ prava ve stromu --------- 
							{(usingObjectsRights ? (isAMAdmin ? "WHERE " : "JOIN vPersonNodeRight_Read r ON r.liNodeId=ch.intNodeId and r.liPersonId = @personId WHERE ") : (haveAnyAmRole ? "WHERE " : "WHERE 0=1 AND "))} ---------------------------------
							ch.lintParentId=o.intNodeId
						) is null then 0 else 1 end isParent
					
					from tblNode o 
						
					join tblDict dc on dc.lintClassId=o.lintClassId
					------ prava ve stromu --------- 
					{(usingObjectsRights ? (isAMAdmin ? "WHERE " : "JOIN vPersonNodeRight_Read r ON r.liNodeId=o.intNodeId and r.liPersonId = @personId WHERE ") : (haveAnyAmRole ? "WHERE " : "WHERE 0=1 AND "))} ---------------------------------	
					o.lintParentId is null  and o.lintClassId in @rootClass
					order by o.IsHidden, dc.txtText, o.txtName";

            using ScopeInfo scope = ConnectionScope.Get();
            // Dapper expands the rootClass list into the IN clause. distinct collapses duplicate
            // rows that the rights join could produce.
            return scope.Connection.Query<ObjectsTreeModel>(query, new { personId, rootClass }, scope.Transaction, true);
        }

        /// <summary>
        /// Returns the node's name. A null id gives "" without touching the database, while an id
        /// with no row gives null.
        /// </summary>
        public string GetNodeName(int? nodeId)
        {
            if(!nodeId.HasValue)
            {
                return "";
            }

            string sql = "select txtName from tblNode where intNodeId=@nodeId";

            using ScopeInfo scope = ConnectionScope.Get();
            return scope.Connection.QueryFirstOrDefault<string>(sql, new { nodeId }, scope.Transaction);
        }
        public string GetAmOrganizationName(int nodeId)
        {
            // Returns OrganizationName only when the node's class has the kind with code 48 and
            // that value is the node's own, meaning no inheritance row names a source node. In
            // every other case the result is null.
            string sql = @"select
	nc.OrganizationName
from vNodeClass ncl
	join NodeCust nc on nc.NodeId=ncl.intNodeId
    join ClassKind ck on ncl.lintClassId = ck.ClassId
    join tblKind k on k.intKindId = ck.KindId and k.intKindCode = 48
    left outer join NodeColumnInheritance nci on nci.NodeId = ncl.intNodeId and ck.KindId = nci.KindId
where nci.InheritedFromNodeId is null and ncl.intNodeId=@nodeId";

            using ScopeInfo scope = ConnectionScope.Get();
            return scope.Connection.QueryFirstOrDefault<string>(sql, new { nodeId }, scope.Transaction);
        }

        public DateTime? GetLastMovedDateTime(int nodeId)
        {
            // The CTE starts at nodeId with lvl 0 and climbs the parents, adding 1 per step. It
            // stops before any ancestor of class 7, while the starting node is kept whatever its
            // class is. History rows with flags 768 anywhere on that chain are then ranked by the
            // highest lvl first, then by the latest time. Example: for a chain A (lvl 0) and B
            // (lvl 1), B's newest entry wins even if A has a newer one.
            var query = @"with Nodes as (
	select
		n.intNodeId,
		n.lintParentId,
		n.lintClassId,
		0 lvl
	from tblNode n
	where n.intNodeId=@nodeId

	union all

	select
		n.intNodeId,
		n.lintParentId,
		n.lintClassId,
		nd.lvl+1
	from Nodes nd
		join tblNode n on n.intNodeId=nd.lintParentId
	where n.lintClassId!=7
)
select top 1 
	h.dteDateTime
from Nodes nd
	join tblHistory h on h.lintNodeId=nd.intNodeId
where h.intFlags in (768)
order by nd.lvl desc, h.dteDateTime desc";

            using ScopeInfo scope = ConnectionScope.Get();
            // No matching history row gives null.
            return scope.Connection.QueryFirstOrDefault<DateTime?>(query, new { nodeId }, scope.Transaction);
        }

        public SuggestNodeModel GetObjectSuggestModel(int objectId, bool showHealth)
        {
            // The health columns and the two health joins are added only when both activation
            // flags and showHealth are true. The column list refers to the vnh and nhsl aliases,
            // so both interpolations must stay on the same condition. localeId is bound in every
            // case, even when no fragment uses it.
            var sql = $@"
				select n.intNodeId Id, n.txtName Name, n.txtPath Path, n.lintIconId IconId
				{(ActivationHelper.IsSdActivated && ActivationHelper.IsConfigurationManagementActivated && showHealth ? @",
					vnh.NodeHealthStatusId HealthId,
					nhsl.Description HealthTooltip" : "")}
				from tblNode n
				{(ActivationHelper.IsSdActivated && ActivationHelper.IsConfigurationManagementActivated && showHealth ? @"
					left join vNodeHealth vnh on vnh.NodeId = n.intNodeId
					left join NodeHealthStatusLoc nhsl on nhsl.NodeHealthStatusId = vnh.NodeHealthStatusId and nhsl.LocaleId = @localeId" : "")}
				where n.intNodeId = @objectId
			";

            using ScopeInfo scope = ConnectionScope.Get();
            return scope.Connection.QueryFirstOrDefault<SuggestNodeModel>(sql,
                new
                {
                    objectId,
                    localeId = PersonPrincipal.CurrentPerson.LocaleId()
                },
                transaction: scope.Transaction);
        }
        public IEnumerable<string> GetObjectTreeTooltipData(int objectId, int personId, int localeId, bool isAdmin)
        {
            // spNodeProperty fills @props for the single node. The result is one row for the
            // class, labelled with the localized NodeKind text, followed by up to 100 "property:
            // value" rows, where a null value shows as empty after the colon. orderKey puts the
            // class row first, and the property rows follow in alphabetical order. For non-admins,
            // the cross apply returns no row for kinds where none of the person's roles has
            // CanRead = 1, which drops those properties.
            var sql = @"
	            declare @nodes Node
		        insert into @nodes select @objectId

	            declare @props NodeProperty
	            insert into @props
	            exec [dbo].[spNodeProperty] @nodes, @localeId = @localeId
				
                select sub.tooltipRow from (
					select @nodeClassText + ': ' +  LocalizedText as tooltipRow, 1 as orderKey    
					from vClassLoc 
					where lintClassId = (select lintClassId from tblNode where intNodeId = @objectId) and ClassLocaleId = @localeId

					union all

					select top 100 k.LocalizedName + ': ' + ISNULL(props.TextValue collate database_default,'') as tooltipRow, 2 as orderKey
					from tblNode n
                    join ClassKind ck on n.lintClassId = ck.ClassId
					join vKindLoc k on k.intKindId = ck.KindId and k.KindLocaleId = @localeId
                    join @props props on props.NodeId = n.intNodeId and props.KindId = ck.KindId
					" + (isAdmin ? "" : @"cross apply (
						select
							[Read] = MAX(r.CanRead)
						from KindRight r 
							join tRolePerson rp on rp.liRolePersonRoleId=r.RoleId and rp.liRolePersonPersonId=@personId
						where r.KindId=k.intKindId and (r.ClassId is null or r.ClassId=n.lintClassId) and r.CanRead=1
						having max(r.CanRead)=1
					) kr
							") + @"
					where intNodeId = @objectId
				) sub
				order by sub.orderKey, sub.tooltipRow";

            using ScopeInfo scope = ConnectionScope.Get();
            return scope.Connection.Query<string>(sql, new { objectId, localeId, personId, nodeClassText = Resources.Localization.NodeKind }, scope.Transaction, buffered: true);
        }

        public void LinkAttachments(int objectId, IEnumerable<int> attachmentIds)
        {
            // Points each listed tDocument row at the object. Ids with no row are skipped. An
            // empty list matches nothing, because Dapper expands it to an IN clause that selects
            // no rows.
            const string sql = "update tDocument set NodeId = @objectId where iDocumentId in @attachmentIds";
            using ScopeInfo scope = ConnectionScope.Get();
            scope.Connection.Execute(sql, new { objectId, attachmentIds }, scope.Transaction);
        }

        public IEnumerable<tDocument> GetAttachmentInfo(IEnumerable<int> attachmentIds)
        {
            const string sql = "select * from tDocument where iDocumentId in @attachmentIds";
            using ScopeInfo scope = ConnectionScope.Get();
            return scope.Connection.Query<tDocument>(sql, new { attachmentIds }, scope.Transaction, buffered: true);
        }

        /// <summary>
        /// True only when a node with this id exists and has IsActive = 0. A missing node reads as
        /// the default 0, so the result is false.
        /// </summary>
        public bool IsDiscardedOrHidden(int objectId)
        {
            // top 1 keeps the result to at most one row, which is what QuerySingleOrDefault
            // requires in order not to throw.
            string sql = @"select top 1 1 from tblNode n
                                where n.intNodeId = @objectId and n.IsActive = 0";

            using ScopeInfo scope = ConnectionScope.Get();
            return scope.Connection.QuerySingleOrDefault<int>(sql, new { objectId }, scope.Transaction) > 0;
        }

        /// <summary>
        /// True when the class exists with bComputer = 1. An unknown id, including 0, gives false.
        /// </summary>
        private bool IsComputer(int classId)
        {
            string sql = @"select top 1 1 from tblClass c
                                where c.intClassId = @classId and c.bComputer = 1";

            using ScopeInfo scope = ConnectionScope.Get();
            return scope.Connection.QuerySingleOrDefault<int>(sql, new { classId }, scope.Transaction) > 0;
        }

        public int GetComputerId(int objectId)
        {
            // The first part returns objectId itself when its class is a computer class. The
            // second part applies only when objectId is of class 6, and returns one computer-class
            // node linked below it in tblNodeParent. The union has no ORDER BY, and the method
            // takes the first row it gets, or 0 when there are none.
            var query =
	            @"select n.intNodeId from tblNode n
	                join tblClass c on c.intClassId = n.lintClassId
	                where n.intNodeId = @objectId and c.bComputer = 1

                union 

                select top 1 np.lintNodeId from tblNodeParent np
	                join tblNode n on n.intNodeId = np.lintParentNodeId
	                join tblNode n2 on n2.intNodeId = np.lintNodeId
	                join tblClass c on c.intClassId = n2.lintClassId
	                where c.bComputer = 1 and np.lintParentNodeId = @objectId and n.lintClassId = 6";

            using ScopeInfo scope = ConnectionScope.Get();
            return scope.Connection.QueryFirstOrDefault<int>(query, new { objectId }, scope.Transaction);
        }

        public int GetFirstOverLicComputerNodeId(int maxLicenseComputerCount)
        {
            // Numbers the active computer-class nodes by ascending id and returns the id at
            // position cnt + 1. Example: cnt 50 with 60 such nodes gives the 51st smallest id.
            // With 50 or fewer nodes there is no row, and ExecuteScalar<int> turns the missing
            // value into 0. A cnt of 0 gives the first computer. The temp table is dropped first
            // so the batch can run again in the same session.
            const string query = "if object_id('tempdb..#tmp') is not null\r\n\tdrop table #tmp\r\n\r\ncreate table #tmp (id int primary key, rn int)\r\n\r\ninsert #tmp\r\nselect \r\n\tintNodeId, \r\n\trow_number() over(order by intNodeId) rn\r\nfrom tblNode n\r\n\tjoin tblClass c on c.intClassId=n.lintClassId and c.bComputer=1\r\nwhere n.IsActive = 1\r\n\r\nselect id from #tmp where rn=@cnt+1";

            using ScopeInfo scope = ConnectionScope.Get();
            return scope.Connection.ExecuteScalar<int>(query, new { cnt = maxLicenseComputerCount }, scope.Transaction);
        }

        public void SetTemplate(int newObjectId)
        {
            // Only sets IsTemplate = 1. An unknown id updates nothing and raises no error.
            string sql = @"update tblNode
                            set IsTemplate = 1
                            where intNodeId = @nodeId";

            using ScopeInfo scope = ConnectionScope.Get();
            scope.Connection.Execute(sql, new
            {
                nodeId = newObjectId
            }, scope.Transaction);
        }

        /// <summary>
        /// Despite returning a sequence, this reports which nodes have nodeId stored as their
        /// PersonResponsibleForAsset. Each item is a dynamic row with NodeId and NodeName, and an
        /// empty sequence means none do.
        /// </summary>
        public IEnumerable<dynamic> IsPersonResponsibleForAsset(int nodeId)
        {
            string sql = @"select n.intNodeId as NodeId, n.txtName as NodeName
							    from NodeCust nc 
                                join tblNode n on nc.NodeId = n.intNodeId
							    where nc.PersonResponsibleForAsset = @nodeId";

            using ScopeInfo scope = ConnectionScope.Get();
            return scope.Connection.Query<dynamic>(sql, new { nodeId }, scope.Transaction, buffered: true);
        }

        public bool IsChildOfParent(int childId, int parentId)
        {
            // True when tblNodeParent has a row pairing the two ids. No hierarchy is walked here,
            // so the answer depends only on which pairs that table holds.
            string sql = @"SELECT TOP 1 1 FROM tblNodeParent WHERE lintNodeId = @childId AND lintParentNodeId = @parentId";

            using ScopeInfo scope = ConnectionScope.Get();
            return scope.Connection.QuerySingleOrDefault<int>(sql, new { childId, parentId }, scope.Transaction) > 0;
        }

        public IEnumerable<ComputerInfo> GetComputerInfos(IEnumerable<string> computerNames)
        {
            // Finds computer-class nodes by hostname and flags those that are discarded or
            // removed. Only the stored hostname is lowercased, so callers should pass lowercase
            // names. One name can match several nodes.
            const string sql = @"select
	n.intNodeId PcNodeId,
	nc.Hostname,
    case when n.IsDiscarded=1 or n.IsRemoved=1 then 1 else 0 end IsRecycledOrDiscarded
from tblNode n
	join NodeCust nc on nc.NodeId=n.intNodeId
	join tblClass c on c.intClassId=n.lintClassId and c.bComputer=1
where lower(nc.Hostname) in @computerNames";

            using ScopeInfo scope = ConnectionScope.Get();
            return scope.Connection.Query<ComputerInfo>(sql, new { computerNames }, scope.Transaction, buffered: true);
        }

        public int GetObjectIdByCode(int code)
        {
            // The code is used as a class id. Dapper converts the first column of the first
            // matching non-template row to int, and the query has no ORDER BY. With no row the
            // result is 0.
            var query = $@"SELECT * FROM tblNode WHERE lintClassId = @classId AND IsTemplate = 0";

            using ScopeInfo scope = ConnectionScope.Get();
            return scope.Connection.QueryFirstOrDefault<int>(query, new { classId = code }, scope.Transaction);
        }

        public async Task<IEnumerable<ObjectPropertyValueModel>> GetObjectPropertiesWithValuesAsync(int templateId, int? parentId, int personId, int localeId, bool isAmAdmin, CancellationToken cancellationToken)
        {
            using ScopeInfo scope = ConnectionScope.Get();
            // Loads the properties of every node linked under templateId in tblNodeParent, plus
            // the properties of parentId, and pairs them by KindId. Value prefers the
            // numeric-sequence marker when the class has an active id sequence for that kind. Next
            // come the inherited markers, for example a parent value "X" gives "X (Inherited)".
            // Otherwise Value is the node's own text. InheritedFromObjectId becomes parentId when
            // the parent has a non-null value that differs from the node's own. Localized texts
            // are placed into the SQL at build time.
            var query = $@"
        declare @nodes Node
        insert into @nodes select lintNodeId from tblNodeParent where lintParentNodeId = @templateId

        declare @props NodeProperty
        insert into @props
        exec [dbo].[spNodeProperty] @nodes, @localeId = @localeId

        declare @parentNodes Node
        insert into @parentNodes select @parentId

        declare @parentProps NodeProperty
        insert into @parentProps
        exec [dbo].[spNodeProperty] @parentNodes, @localeId = @localeId

           select 
            CASE 
                WHEN TS.sName is not null THEN N'<{Mimerex.WebApp.Resources.Localization.NumericSequence}>'
                WHEN np.InheritedFromNodeId is not null and pp.TextValue is null THEN N'({Mimerex.WebApp.Resources.Localization.Inherited})'
                WHEN np.InheritedFromNodeId is not null and pp.TextValue is not null THEN pp.TextValue + N' ({Mimerex.WebApp.Resources.Localization.Inherited})'
                ELSE np.TextValue 
            END as Value,
            pp.TextValue as InValue,
            k.LocalizedName as Name, 
            kv.KindValueBehaviorId as KindValueBehaviorId,
            k.intKindCode as KindCode,
            k.intKindId as KindId,
            np.NodeId as ObjectId,
            d.txtText ObjectType,
            kdt.KindDataTypeId as DataTypeId,
            kdt.DataTypeName as DataType,
            k.[Precision],
            CASE 
                WHEN pp.TextValue IS NOT NULL AND pp.TextValue <> np.TextValue THEN @parentId
                ELSE np.InheritedFromNodeId 
            END as InheritedFromObjectId,
            [Modify] as [CanModify]
        from @props np
        join tblNode n on np.NodeId=n.intNodeId
        left join @parentProps pp on pp.KindId = np.KindId
        left join tblDict d on n.lintClassId = d.lintClassId               
        {(isAmAdmin ? "cross join (select 1 AS [Modify]) kr" : @"
        cross apply (
            select
                [Modify] = MAX(r.CanModify)
            from KindRight r 
                join tRolePerson rp on rp.liRolePersonRoleId=r.RoleId and rp.liRolePersonPersonId=@personId
            where r.KindId=np.KindId and (r.ClassId is null or r.ClassId=n.lintClassId) and r.CanRead=1
            having max(r.CanRead)=1
        ) kr
        ")}
        join vKindLoc k on np.KindId = k.intKindId and k.KindLocaleId = @localeId 
        join KindDataType kdt on k.KindDataTypeId = kdt.KindDataTypeId
        left join tblKindValue kv on k.intKindId = kv.lintKindId and np.TextValue = kv.txtValue
        left join tIdSeqClass SC on SC.liClassId = n.lintClassId
        left join tblIdSeq TS on TS.intIdSeqId = SC.liIdSeqId and TS.liKindId = k.intKindId and TS.bUse = 1
        where np.NodeId in (select * from @nodes)
        order by ObjectId
        ";

            return await scope.Connection
                .QueryAsync<ObjectPropertyValueModel>(
                    new CommandDefinition(
                        query,
                        new { templateId, parentId, personId, localeId, isAmAdmin },
                        scope.Transaction,
                        flags: CommandFlags.Buffered,
                        cancellationToken: cancellationToken
                    )
                );
        }

        public async Task<int> GetNewObjectParentIdAsync(int personId, bool isAmAdmin, CancellationToken cancellationToken)
        {
            using ScopeInfo scope = ConnectionScope.Get();

            // Picks an active node of class 42. Non-admins only consider nodes where the
            // create-rights view lists them. Dapper converts the first column of the first row to
            // int, and the result is 0 when there is no such node.
            var sql = $@"select * from tblNode N 
                {(isAmAdmin ? "" : "join vPersonNodeRight_Create PNR on PNR.liNodeId = N.intNodeId and PNR.liPersonId = @personId")}
                where lintClassId = 42 and IsActive = 1
                ";

            return await scope.Connection
                .QueryFirstOrDefaultAsync<int>(
                    new CommandDefinition(
                        sql,
                        new { personId },
                        scope.Transaction,
                        flags: CommandFlags.Buffered,
                        cancellationToken: cancellationToken
                    )
                );
        }

        public int GetPersonResponsibleForAssetId(int nodeId)
        {
            // Resolves the person responsible for an asset. First the stored node id is read, then
            // it is mapped to a person account.
            string sql = @"select PersonResponsibleForAsset from NodeCust where NodeCust.NodeId=@nodeId";

            using ScopeInfo scope = ConnectionScope.Get();
            // QueryFirst throws when the node has no NodeCust row. A stored null becomes 0, and
            // the lookups below then find nothing and return 0.
            var id = scope.Connection.QueryFirst<int?>(sql, new { nodeId }, scope.Transaction);
            return GetPersonIdByNodeId(id ?? 0);
        }

        private int GetPersonIdByNodeId(int nodeId)
        {
            // Tries four matching rules in this order and stops at the first that returns an id:
            // AD guid, personal number, login, then e-mail. Each rule is a separate query, so a
            // match on the guid skips the other three. If no rule matches, the result is 0.
            return GetPersonIdByNodeADGuid(nodeId) ??
                GetPersonIdByNodePersonalNumber(nodeId) ??
                GetPersonIdByNodeLogin(nodeId) ??
                GetPersonIdByNodeMail(nodeId) ??
                0;
        }

        private int? GetPersonIdByNodeADGuid(int nodeId)
        {
            // Matches the node's AdGuid against either the person's AzureAdObjectId or
            // sPersonAdGuid, using an accent- and case-insensitive collation. Only class 7 nodes
            // and persons not marked removed count. When several persons match, the first row
            // returned wins.
            string sql = @"
                select p.iPersonId
                from tPerson as p
	                join NodeCust as nc on nc.AdGuid = p.AzureAdObjectId collate Latin1_General_CI_AI
		                or nc.AdGuid = p.sPersonAdGuid collate Latin1_General_CI_AI
	                join tblNode as n on n.intNodeId = nc.NodeId and n.lintClassId = 7
                where p.dPersonRemoved is null
	            and nc.NodeId = @nodeId";

            using ScopeInfo scope = ConnectionScope.Get();
            return scope.Connection.QueryFirstOrDefault<int?>(sql, new { nodeId }, scope.Transaction);
        }

        private int? GetPersonIdByNodePersonalNumber(int nodeId)
        {
            // Compares personal numbers without regard to case. The kind with code 74 must exist,
            // and its value on the node must not be inherited. A node that takes the value from
            // another node does not match.
            string sql = @"
                select p.iPersonId
                from tPerson p
	                join tblNode n on n.lintClassId=7
	                join NodeCust nc on nc.NodeId = n.intNodeId
	                join tblKind k on k.intKindCode=74
	                left join NodeColumnInheritance nci on nci.NodeId = n.intNodeId and nci.KindId = k.intKindId
                where p.dPersonRemoved is null
	                and n.intNodeId=@nodeId
	                and lower(nc.PersonalNumber)=lower(p.sPersonPersonalNumber)
	                and nci.InheritedFromNodeId is null";

            using ScopeInfo scope = ConnectionScope.Get();
            return scope.Connection.QueryFirstOrDefault<int?>(sql, new { nodeId }, scope.Transaction);
        }

        private int? GetPersonIdByNodeLogin(int nodeId)
        {
            // Compares the node's user name, without regard to case, against either the person's
            // login or SamAccountName. The same existence and non-inheritance rule applies, here
            // for the kind with code 54.
            string sql = @"
                select p.iPersonId
                from tPerson p
	                join tblNode n on n.lintClassId=7
	                join NodeCust nc on nc.NodeId = n.intNodeId
	                join tblKind k on k.intKindCode=54
	                left join NodeColumnInheritance nci on nci.NodeId = n.intNodeId and nci.KindId = k.intKindId
                where p.dPersonRemoved is null
	                and n.intNodeId=@nodeId
	                and lower(nc.UserName) in (lower(p.sPersonLogin), lower(p.SamAccountName))
	                and nci.InheritedFromNodeId is null";

            using ScopeInfo scope = ConnectionScope.Get();
            return scope.Connection.QueryFirstOrDefault<int?>(sql, new { nodeId }, scope.Transaction);
        }

        private int? GetPersonIdByNodeMail(int nodeId)
        {
            // Compares e-mail addresses without regard to case. The same rule applies, for the
            // kind with code 46.
            string sql = @"
                select p.iPersonId
                from tPerson p
	                join tblNode n on n.lintClassId=7
	                join NodeCust nc on nc.NodeId = n.intNodeId
	                join tblKind k on k.intKindCode=46
	                left join NodeColumnInheritance nci on nci.NodeId = n.intNodeId and nci.KindId = k.intKindId
                where p.dPersonRemoved is null
	                and n.intNodeId=@nodeId
	                and lower(nc.Email)=lower(p.sPersonEmail)
	                and nci.InheritedFromNodeId is null";

            using ScopeInfo scope = ConnectionScope.Get();
            return scope.Connection.QueryFirstOrDefault<int?>(sql, new { nodeId }, scope.Transaction);
        }

        /// <summary>
        /// True when the object's class has both asset-check properties and the object has a
        /// responsible user. That user is either a set PersonResponsibleForAsset on a class that
        /// has the responsible kind, or a user-class node above the object in tblNodeParent.
        /// </summary>
        public bool HasRightToAddToAssetCheck(int objectId, bool add)
        {
            using ScopeInfo scope = ConnectionScope.Get();
            string sql = @"
                select top 1 1
                from tblNode n
                join NodeCust nc on nc.NodeId = n.intNodeId
                join tblKind kStat on kStat.intKindCode = @statusKindCode
                join ClassKind ckStat on ckStat.ClassId = n.lintClassId and ckStat.KindId = kStat.intKindId	--has property Status (Asset check)
                join tblKind kLaFo on kLaFo.intKindCode = @lastFoundKindCode
                join ClassKind ckLaFo on ckLaFo.ClassId = n.lintClassId and ckLaFo.KindId = kLaFo.intKindId	--has property Last found (Asset check)
                join tblKind kResp on kResp.intKindCode = @responsibleKindCode
                join tblKindValue kvStat on kvStat.lintKindId = kStat.intKindId and kvStat.KindValueBehaviorId = @statusPendingId
                left join ClassKind ckResp on ckResp.ClassId = n.lintClassId and ckResp.KindId = kResp.intKindId
                left join tblNodeParent np on np.lintNodeId = n.intNodeId
                left join tblNode nPar on nPar.intNodeId = np.lintParentNodeId and nPar.lintClassId = @userClassId
                where n.intNodeId = @objectId
	                and isnull(nc.StatusAssetCheck, '') " + (add ? "!=" : "=") +
                                     @" kvStat.txtValue		--Status (Asset check) is not set to Pending, Confirm asset check -> Status is Pending
	                and ((nc.PersonResponsibleForAsset is not null and ckResp.ClassId is not null) or nPar.intNodeId is not null)	--has responsible user";

            return scope.Connection.QueryFirstOrDefault<int?>(sql, new
            {
                objectId,
                statusKindCode = 178,
                lastFoundKindCode = 103,
                responsibleKindCode = 145,
                userClassId = 7,
                statusPendingId = 1
            }, scope.Transaction).HasValue;
        }

        public bool ObjectNeedsConfirmationByUser(int objectId, int userNodeId)
        {
            using ScopeInfo scope = ConnectionScope.Get();
            // Combines two checks with a union. Both require an AssetAssignmentSettings row with
            // RequireReceptionConfirmation = 1, and both require userNodeId to be the responsible
            // person or a node above the object. The first check also needs the asset-check status
            // to be pending and the AssetConfirmationByResponsibleUsers setting to be 1. If that
            // settings table has no row, the variable is null and the first check fails. The
            // second check needs the asset-assignment status to be pending.
            const string sql = @"
            declare @assetConfirmationByResponsibleUsers bit = (select top 1 AssetConfirmationByResponsibleUsers from AssetCheckSettings)
           
            select top 1 1
            from tblNode n
            join NodeCust nc on nc.NodeId = n.intNodeId
            join tblKind kStat on kStat.intKindCode = @statusKindCode
            join ClassKind ckStat on ckStat.ClassId = n.lintClassId and ckStat.KindId = kStat.intKindId	--has property Status (Asset check)
            join tblKind kLaFo on kLaFo.intKindCode = @lastFoundKindCode
            join ClassKind ckLaFo on ckLaFo.ClassId = n.lintClassId and ckLaFo.KindId = kLaFo.intKindId	--has property Last found (Asset check)
            join tblKind kResp on kResp.intKindCode = @responsibleKindCode
            join tblKindValue kvStat on kvStat.lintKindId = kStat.intKindId and kvStat.KindValueBehaviorId = @statusPendingId
            join AssetAssignmentSettings AAS on AAS.RequireReceptionConfirmation = 1
            left join ClassKind ckResp on ckResp.ClassId = n.lintClassId and ckResp.KindId = kResp.intKindId
            left join tblNodeParent np on np.lintNodeId = n.intNodeId
            left join tblNode nPar on nPar.intNodeId = np.lintParentNodeId and nPar.lintClassId = @userClassId
            where n.intNodeId = @objectId
                and isnull(nc.StatusAssetCheck, '') = kvStat.txtValue
                and (@assetConfirmationByResponsibleUsers = 1 and ((nc.PersonResponsibleForAsset = @userNodeId and ckResp.ClassId is not null) or nPar.intNodeId = @userNodeId))

            union

            select top 1 1
            from tblNode n
            join NodeCust nc on nc.NodeId = n.intNodeId
            join tblKind kStat on kStat.intKindCode = @statusAssigmentKindCode
                           join ClassKind ckStat on ckStat.ClassId = n.lintClassId and ckStat.KindId = kStat.intKindId	--has property Status (Asset assignment)
            join tblKind kResp on kResp.intKindCode = @responsibleKindCode
            join tblKindValue kvStat on kvStat.lintKindId = kStat.intKindId and kvStat.KindValueBehaviorId = @statusPendingAssignmentId
            join AssetAssignmentSettings AAS on AAS.RequireReceptionConfirmation = 1
            left join ClassKind ckResp on ckResp.ClassId = n.lintClassId and ckResp.KindId = kResp.intKindId
            left join tblNodeParent np on np.lintNodeId = n.intNodeId
            left join tblNode nPar on nPar.intNodeId = np.lintParentNodeId and nPar.lintClassId = @userClassId
            where n.intNodeId = @objectId
                and isnull(nc.StatusAssetAssignment, '') = kvStat.txtValue
                and ((nc.PersonResponsibleForAsset = @userNodeId and ckResp.ClassId is not null) or nPar.intNodeId = @userNodeId)";

            // HasValue turns "some row returned" into true and "no row" into false.
            return scope.Connection.QueryFirstOrDefault<int?>(sql, new
            {
                objectId,
                statusKindCode = 178,
                lastFoundKindCode = 103,
                responsibleKindCode = 145,
                statusAssigmentKindCode = 191,
                userClassId = 7,
                statusPendingId = 1,
                statusPendingAssignmentId = 1,
                userNodeId
            }, scope.Transaction).HasValue;
        }

        public IEnumerable<int> GetObjectIdsOfTemplate(int? classId)
        {
            // Returns the ids of non-template nodes of the class. A null classId makes "=
            // @classId" compare with NULL, which matches nothing, so the result is empty.
            const string query = @"
            SELECT intNodeId
            FROM tblNode
            WHERE lintClassId = @classId
            AND IsTemplate = 0";

            using ScopeInfo scope = ConnectionScope.Get();
            return scope.Connection.Query<int>(query, new { classId }, scope.Transaction);
        }

        public IEnumerable<int> GetUniqueClasses(string objectIds)
        {
            // objectIds is a comma-separated list that ftCommaListToTableIds splits into rows. The
            // result is each distinct class among the nodes found.
            const string query = @"
            SELECT DISTINCT lintClassId
            FROM tblNode
            JOIN ftCommaListToTableIds(@objectIds) ids on ids.id = intNodeId";

            using ScopeInfo scope = ConnectionScope.Get();
            return scope.Connection.Query<int>(query, new { objectIds }, scope.Transaction);
        }

        #region counting
        public async Task<int> GetAttachmentsCountAsync(int id, int personId, CancellationToken cancellationToken = default)
        {
            // Adds three counts. The first covers AM documents linked through NodeDocument, with
            // the rights fragment from AMDocumentsPermissionHelper spliced in and removed
            // documents or links left out. The second covers files of notices on the node that are
            // not removed. The third covers files whose NodeId points at the node directly.
            // personId is bound so the spliced fragment can use it.
            string query = @"select
                (select count(*) from NodeDocument nd
                    join tblDocument amdoc on amdoc.id = nd.AMDocumentId
                    join tDocument doc on doc.AMDocumentId = amdoc.id
                    " + new AMDocumentsPermissionHelper().RightsJoin(false) + @"
                    where nd.lintNodeId = @id
                        and amdoc.dteRemoved is null
                        and nd.RemovedDate is null)
                +
                (select count(*) from tblNotice note
                    join tDocument doc on doc.AMNoticeId = note.intNoticeId
                    where note.lintNodeId = @id
                        and note.RemovedDate is null)
                +
                (select count(*) from tDocument
                    where NodeId = @id)";

            using ScopeInfo scope = ConnectionScope.Get();
            return await scope.Connection.QueryFirstOrDefaultAsync<int>(new CommandDefinition(query, new { id, personId }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
        }

        public async Task<int> GetChildrenCountAsync(int id, int personId, bool isAMAdmin, bool usingObjectsRights, bool haveAnyAmRole, CancellationToken cancellationToken = default)
        {
            // The read-rights join applies only to non-admins under per-object rights. Hidden
            // nodes are filtered out only when neither object rights nor admin applies. Example:
            // an admin counts every non-template descendant, hidden ones included.
            var rightJoin = !isAMAdmin && usingObjectsRights ? " join vPersonNodeRight_Read r on r.liNodeId = np.lintNodeId and r.liPersonId = @personId" : "";
            var isHidden = !usingObjectsRights && !isAMAdmin ? " and n.IsHidden = 0" : "";

            using ScopeInfo scope = ConnectionScope.Get();

            // Counts tblNodeParent rows under id, leaving out the node's own self-row and template
            // nodes.
            var query = @"select count(*)
                from tblNodeParent np
                join tblNode n on n.intNodeId = np.lintNodeId
                " + rightJoin + @"
                where np.lintParentNodeId = @id
                    and np.lintNodeId != np.lintParentNodeId
                    and n.IsTemplate = 0
                    " + isHidden;

            return await scope.Connection.QueryFirstOrDefaultAsync<int>(new CommandDefinition(query, new { id, personId }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
        }

        public async Task<int> GetRelationsCountAsync(int id, CancellationToken cancellationToken = default)
        {
            using ScopeInfo scope = ConnectionScope.Get();

            // Creates #NodeRelation with the shared helper definition and fills it through
            // spNodeRelations. The statement then adds three counts. The first is the relation
            // rows. The second is nodes linked above the node whose own parent is also linked
            // above it. The third is nodes linked below it whose parent is also linked below it.
            string query = Mimerex.API.Utils.SqlHelpers.CreateNodeRelationTempTableDef() + @"

            exec Internal.spNodeRelations @nodeId, 0, 0

            select
                (select count(*) from #NodeRelation)
                +
                (select count(*)
                from tblNode n
                    join tblNodeParent np on np.lintNodeId = @nodeId and n.intNodeId = np.lintParentNodeId
                    join tblNodeParent np2 on np2.lintNodeId = @nodeId and n.lintParentId = np2.lintParentNodeId)
                +
                (select count(*)
                from tblNode n
                    join tblNodeParent nc on nc.lintParentNodeId = @nodeId and n.intNodeId = nc.lintNodeId
                    join tblNodeParent nc2 on nc2.lintParentNodeId = @nodeId and n.lintParentId = nc2.lintNodeId)";

            return await scope.Connection.QueryFirstOrDefaultAsync<int>(new CommandDefinition(query, new { nodeId = id }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
        }

        public async Task<int> GetSoftwareCountAsync(int id, bool showUnrecognizedRegs, CancellationToken cancellationToken = default)
        {
            // When unrecognized entries are hidden, the registry branch keeps only uninstall
            // entries whose FullName is empty. Otherwise every entry with a display name and no
            // registry image is counted.
            string strUnrecognized = showUnrecognizedRegs ? string.Empty : "and (ru.FullName = '')";

            using ScopeInfo scope = ConnectionScope.Get();

            // Counts rows, not distinct products, for the single computer @id. The recognized part
            // unions installations with license coverage, unneeded device licenses, unneeded user
            // licenses and mandatory profile products that are missing. It is limited to active
            // computer-class nodes. The registry part adds entries from the node's last evaluated
            // detection.
            string query = @"select count(*) from (
                -- recognized software (installations, licenses, profile)
                select 1 x
                from (
                    -- installations and license coverage on PC/USR
                    select n.intNodeId ComputerId
                    from tblNode n
                        join vSwInst_ProductComputer ih on ih.lintComputerNodeId=n.intNodeId
                        join tblProduct ip on ip.intProductId=ih.lintProductId
                        left join (
                            select l.ProductId, l.ComputerId
                            from vSwLic_UserComputer l
                                join tblLicHistItem lhi on lhi.NodeId=l.UserId and lhi.lintLicHistId=l.LicHistId
                            union all
                            select lpc.ProductId, lhi.NodeId
                            from tblLicHist lh
                                join tblLicHistItem lhi on lhi.lintLicHistId=lh.intLicHistId
                                join LicProductCoverage lpc on lpc.LicHistId=lh.intLicHistId
                                left join tblInstHist pih on pih.lintProductId=lpc.ProductPackId and pih.lintComputerNodeId=lhi.NodeId and pih.Uninstalled is null
                            where lh.IsValid=1
                                and lh.LicKindId!=2
                                and (lpc.ProductPackId is null or lh.CoverPackPartsWithoutPackageInstalled=1 or pih.intInstHistId is not null)
                        ) lpc on lpc.ComputerId=ih.lintComputerNodeId and lpc.ProductId=ih.lintProductId
                        left join vInstTrial it on it.lintProductId=ih.lintProductId and it.lintComputerNodeId=ih.lintComputerNodeId
                        left join vLicTrans lt on lt.NodeId=ih.lintComputerNodeId and lt.lintProductId=ih.lintProductId
                        left join vSwProfileProduct_Node pn on pn.liNodeId=ih.lintComputerNodeId and pn.liProductId=ih.lintProductId

                    union all

                    -- unnecessary assigned licenses on PC
                    select lhi.NodeId
                    from tblLicHist lh
                        join tblLicHistItem lhi on lhi.lintLicHistId=lh.intLicHistId and lhi.NodeId is not null
                        join LicProductCoverage lpc on lpc.LicHistId=lh.intLicHistId
                        left join tblInstHist pih on pih.lintProductId=lpc.ProductPackId and pih.lintComputerNodeId=lhi.NodeId and pih.Uninstalled is null
                        left join tblInstHist ih on ih.lintProductId=lpc.ProductId and ih.lintComputerNodeId=lhi.NodeId and ih.Uninstalled is null
                            and (lpc.ProductPackId is null or lh.CoverPackPartsWithoutPackageInstalled=1 or pih.intInstHistId is not null)
                    where lh.IsValid=1
                        and lh.LicKindId!=2
                        and lh.NoProductInstallation=0
                    group by lhi.NodeId, lh.intLicHistId, lh.lintProductId, lhi.intLicHistItemId, lh.LicTypeId, lh.txtMemo
                    having count(ih.intInstHistId)=0

                    union all

                    -- unnecessary licenses on USR
                    select ComputerId from (
                        select distinct
                            lh.lintProductId,
                            luc.ComputerId,
                            lhi.intLicHistItemId,
                            cast(lhi.txtMemo as nvarchar(255)) txtMemo
                        from tblLicHist lh
                            join tblLicHistItem lhi on lhi.lintLicHistId=lh.intLicHistId
                            left join (
                                select luc.LicHistId, luc.UserId
                                from vSwLic_UserComputer luc
                                    left join (
                                        select luc.LicHistId, luc.UserId
                                        from vSwLic_UserComputer luc
                                            join vSwInst_ProductComputer ipc on ipc.lintComputerNodeId=luc.ComputerId and ipc.lintProductId=luc.ProductId
                                        group by luc.LicHistId, luc.UserId
                                    ) usl on usl.LicHistId=luc.LicHistId and usl.UserId=luc.UserId
                                where usl.LicHistId is null
                                group by luc.LicHistId, luc.UserId
                            ) wlic on wlic.UserId=lhi.NodeId and wlic.LicHistId=lh.intLicHistId
                            left join vSwLic_UserComputer luc on luc.UserId=lhi.NodeId and luc.ProductId=lh.lintProductId
                        where lh.IsValid = 1
                            and lh.LicKindId=2
                            and lh.LicTypeId!=5
                            and lh.NoProductInstallation=0
                            and wlic.LicHistId is not null
                    ) t3

                    union all

                    -- mandatory in profile, missing
                    select n.intNodeId
                    from tblNode n
                        join vSwProfileProduct_Node pn on pn.liNodeId=n.intNodeId
                        left join tblInstHist ih on ih.lintComputerNodeId=n.intNodeId and ih.lintProductId=pn.liProductId and ih.Uninstalled is null
                    where n.bSwAllAllowed=0
                        and ih.lintProductId is null
                        and pn.liSwPresenceId=2
                ) aux
                join (select intNodeId from vNodeClass where lintClassId IN (SELECT intClassId FROM tblClass WHERE bComputer = 1) and IsActive = 1) pc on pc.intNodeId=aux.ComputerId
                where aux.ComputerId=@id

                UNION ALL

                -- registry/unrecognized software
                select 1
                from tblNode n
                    join vLastEvaluatedSwDetect lsd on lsd.lintComputerNodeId=n.intNodeId
                    join DetRegUninstall dru on dru.DetectId=lsd.intDetectId
                    join tblRegUninstall ru on ru.intRegUninstallId=dru.RegUninstallId and ru.lintRegImageId is null and ISNULL(ru.txtDisplayName,'') != ''
                where n.IsActive = 1
                    and n.intNodeId=@id
                    " + strUnrecognized + @"
            ) t";

            return await scope.Connection.QueryFirstOrDefaultAsync<int>(new CommandDefinition(query, new { id }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
        }

        public async Task<int> GetSoftwareOverviewCountAsync(int id, int personId, bool isAMAdmin, bool usingObjectsRights, bool showUnrecognizedRegs, CancellationToken cancellationToken = default)
        {
            // The fragment starts with its own "union all", so it can be inserted between branches
            // below or left out as an empty string without breaking the union.
            string unrecSql = showUnrecognizedRegs ? @"
                        union all
                        -- unrecognized registry
                        select
                            null ProdId,
                            lsd.lintComputerNodeId NodeId,
                            ru.FullName Product
                        from vLastEvaluatedSwDetect lsd
                            join DetRegUninstall dru on dru.DetectId=lsd.intDetectId
                            join tblRegUninstall ru on ru.intRegUninstallId=dru.RegUninstallId
                        where ru.lintRegImageId is null
                            and ru.FullName!=''
                        " : string.Empty;

            string rightJoin = !isAMAdmin && usingObjectsRights ? " join vPersonNodeRight_Read r on r.liNodeId=t.NodeId and r.liPersonId=@personId " : "";

            using ScopeInfo scope = ConnectionScope.Get();

            // Gathers product rows from installations, unneeded, OEM and CAL licenses, and
            // software-profile mismatches for active nodes linked under @id. It then groups them
            // by ProdId and Product and counts the groups. Example: product 5 installed on two
            // computers under id forms one group, so it adds 1. Unrecognized registry rows have a
            // null ProdId, so each distinct FullName is its own group.
            var query = $@"select count(*) from (
                select t.ProdId, t.Product
                from (
                    -- installations
                    select
                        ipc.lintProductId ProdId,
                        ipc.lintComputerNodeId NodeId,
                        null Product
                    from tblInstHist ipc
                        join tblProduct p on p.intProductId=ipc.lintProductId
                        join tblNode cn on cn.intNodeId=ipc.lintComputerNodeId
                        join tblClass cl on cl.intClassId=cn.lintClassId and cl.bComputer=1
                    where ipc.Uninstalled is null

                    {unrecSql}

                    union all

                    -- useless lic per device
                    select
                        lh.lintProductId ProdId,
                        lhi.NodeId,
                        null Product
                    from tblLicHist lh
                        join tblLicHistItem lhi on lhi.lintLicHistId=lh.intLicHistId and lhi.NodeId is not null
                        join LicProductCoverage lpc on lpc.LicHistId=lh.intLicHistId
                        left join tblInstHist pih on pih.lintProductId=lpc.ProductPackId and pih.lintComputerNodeId=lhi.NodeId and pih.Uninstalled is null
                        left join tblInstHist ih on ih.lintProductId=lpc.ProductId and ih.lintComputerNodeId=lhi.NodeId and ih.Uninstalled is null
                            and (lpc.ProductPackId is null or lh.CoverPackPartsWithoutPackageInstalled=1 or pih.intInstHistId is not null)
                    where lh.IsValid=1
                        and lh.LicKindId!=2
                        and lh.LicTypeId not in (4,5)
                    group by lhi.NodeId, lh.intLicHistId, lh.lintProductId
                    having count(ih.intInstHistId)=0

                    union all

                    -- OEM licence on device
                    select
                        lh.lintProductId ProdId,
                        lhi.NodeId,
                        null Product
                    from tblLicHist lh
                        join tblLicHistItem lhi on lhi.lintLicHistId=lh.intLicHistId and lhi.NodeId is not null
                        join LicProductCoverage lpc on lpc.LicHistId=lh.intLicHistId
                        left join tblInstHist pih on pih.lintProductId=lpc.ProductPackId and pih.lintComputerNodeId=lhi.NodeId and pih.Uninstalled is null
                        left join tblInstHist ih on ih.lintProductId=lpc.ProductId and ih.lintComputerNodeId=lhi.NodeId and ih.Uninstalled is null
                            and (lpc.ProductPackId is null or lh.CoverPackPartsWithoutPackageInstalled=1 or pih.intInstHistId is not null)
                    where lh.IsValid=1
                        and lh.LicTypeId=4
                    group by lhi.NodeId, lh.intLicHistId, lh.lintProductId
                    having count(ih.intInstHistId)=0

                    union all

                    -- CAL licence on device
                    select
                        lh.lintProductId ProdId,
                        lhi.NodeId,
                        null Product
                    from tblLicHist lh
                        join tblLicHistItem lhi on lhi.lintLicHistId=lh.intLicHistId and lhi.NodeId is not null
                        join LicProductCoverage lpc on lpc.LicHistId=lh.intLicHistId
                        left join tblInstHist pih on pih.lintProductId=lpc.ProductPackId and pih.lintComputerNodeId=lhi.NodeId and pih.Uninstalled is null
                        left join tblInstHist ih on ih.lintProductId=lpc.ProductId and ih.lintComputerNodeId=lhi.NodeId and ih.Uninstalled is null
                            and (lpc.ProductPackId is null or lh.CoverPackPartsWithoutPackageInstalled=1 or pih.intInstHistId is not null)
                    where lh.IsValid=1
                        and lh.LicKindId!=2
                        and lh.LicTypeId=5
                    group by lhi.NodeId, lh.intLicHistId, lh.lintProductId
                    having count(ih.intInstHistId)=0

                    union all

                    -- CAL licence on user
                    select
                        lh.lintProductId,
                        pcc.UserId,
                        null Product
                    from vLicProductCoveredOnComputer pcc
                        join tblLicHist lh on lh.intLicHistId=pcc.LicHistId and lh.LicTypeId=5
                        left join tblInstHist ih on ih.lintProductId=pcc.ProductId and ih.lintComputerNodeId=pcc.ComputerId and ih.Uninstalled is null
                    group by lh.lintProductId, pcc.UserId
                    having count(ih.intInstHistId)=0

                    union all

                    -- useless lic per user
                    select
                        lh.lintProductId,
                        pcc.UserId,
                        null Product
                    from vLicProductCoveredOnComputer pcc
                        join tblLicHist lh on lh.intLicHistId=pcc.LicHistId and lh.LicTypeId not in (4,5)
                        left join tblInstHist ih on ih.lintProductId=pcc.ProductId and ih.lintComputerNodeId=pcc.ComputerId and ih.Uninstalled is null
                    group by lh.lintProductId, pcc.UserId
                    having count(ih.intInstHistId)=0

                    union all

                    -- sw profiles
                    select
                        swp.liProductId ProdId,
                        swp.intNodeId NodeId,
                        null Product
                    from (
                        select pr.liProductId, n.intNodeId
                        from tblNode n
                            join vSwProfileProduct_Node pr on pr.liNodeId=n.intNodeId
                            left join tblInstHist ih on ih.lintComputerNodeId=n.intNodeId and ih.lintProductId=pr.liProductId and ih.Uninstalled is null
                        where pr.liSwPresenceId=2
                            and ih.lintProductId is null

                        union all

                        select pr.liProductId, n.intNodeId
                        from tblNode n
                            join vSwProfileProduct_Node pr on pr.liNodeId=n.intNodeId
                            left join tblInstHist ih on ih.lintComputerNodeId=n.intNodeId and ih.lintProductId=pr.liProductId and ih.Uninstalled is null
                        where pr.liSwPresenceId=3
                            and ih.lintProductId is not null

                        union all

                        select ipc.lintProductId, n.intNodeId
                        from vSwInst_ProductComputer ipc
                            join tblNode n on n.intNodeId=ipc.lintComputerNodeId
                            left join vSwProfileProduct_Node pr on pr.liNodeId=n.intNodeId and ipc.lintProductId=pr.liProductId
                        where n.bSwAllAllowed=0 and n.liSwProfileId is not null
                            and pr.liProductId is null
                    ) swp
                ) t
                join tblNode n on n.intNodeId=t.NodeId and n.IsActive=1
                join tblNodeParent np on np.lintNodeId=t.NodeId and np.lintParentNodeId=@id
                {rightJoin}
                group by t.ProdId, t.Product
            ) tt";

            return await scope.Connection.QueryFirstOrDefaultAsync<int>(new CommandDefinition(query, new { id, personId }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Counts distinct tickets linked to the node where neither the link nor the ticket is
        /// removed. Only tickets that the read view lists for personId count. NOLOCK makes the view
        /// read without taking shared locks.
        /// </summary>
        public async Task<int> GetTicketsCountAsync(int id, int personId, CancellationToken cancellationToken = default)
        {
            const string query = @"select count(distinct t.iHdTicketId)
                from TicketNode tn
                join tHdTicket t on t.iHdTicketId = tn.TicketId
                join vHdTicketPersonRead r WITH (NOLOCK) on r.liHdTicketId = t.iHdTicketId and r.liPersonId = @personId
                where tn.NodeId = @id
                    and tn.Removed is null
                    and t.dHdTicketRemoved is null";

            using ScopeInfo scope = ConnectionScope.Get();
            return await scope.Connection.QueryFirstOrDefaultAsync<int>(new CommandDefinition(query, new { id, personId }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
        }
        #endregion
        public bool IsPersonalMonitor(int nodeId)
        {
            // Returns 1 when vPersonalMonitors lists the node. When there is no row,
            // ExecuteScalar<bool> gets no value and Dapper returns false.
            var query = $"""
                select 1
                from vPersonalMonitors
                where NodeId = @nodeId
                """;

            using ScopeInfo scope = ConnectionScope.Get();
            return scope.Connection.ExecuteScalar<bool>(new CommandDefinition(query, new { nodeId }, scope.Transaction, flags: CommandFlags.Buffered));
        }
    }
}
