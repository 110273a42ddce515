/*
 * Reads and updates the object tree kept in tblNode and its related tables through Dapper, and
 * answers the lookups, counts and permission checks an object's pages need. Every method opens its
 * own ConnectionScope and passes scope.Transaction with each command; the class keeps no state of
 * its own beyond two SQL constants. Many queries change their SQL text with the caller's role
 * flags. Restricted users get a join to a per-person rights view, or to a #objectsRights temp
 * table that Internal.spPersonNodeRights fills in the same batch; admins get no such join. Person
 * lookups run as a chain of private queries, and each stops at the first match.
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
using static Mimerex.WebApp.Models.ObjectDetailsModel;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.WebApp.Resources;
using RightType = Mimerex.API.AM.Model.ObjectRight.Right;

namespace Mimerex.WebApp.Repository.AM;

public class ObjectRepository : IObjectRepository
{
	#region sql
	private const string GetByIdSql = $@"select n.*,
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
where intNodeId = @objectId";

	/// <summary>
	/// Yields the single value 1 when a node with this id has IsActive = 0, and no row otherwise.
	/// No row reads as 0 through QuerySingleOrDefault&lt;int&gt;, and top 1 keeps that call from
	/// throwing on more than one row.
	/// </summary>
	private const string IsDiscardedOrHiddenSql = @"select
    top 1 1
from tblNode n
where n.intNodeId = @objectId and n.IsActive = 0";
    #endregion

    /// <summary>
    /// Loads a flat list of tree rows from Internal.spObjectTree and then links them in memory into
    /// a forest. Rows whose parent is also in the result become children; all other rows are
    /// returned as roots. Filtering, rights and search are done inside the procedure. This method
    /// only shapes the parameters and the result.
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
		IEnumerable<int> rootIds = null,
		string treeRootName = null,
		bool showDiscardedAssets = true,
		bool showTemplates = false,
		bool showAllObjects = false,
		bool includeTemplatesRoot = false,
        bool checkWritePermission = false
    )
	{
		// With no search text, null is sent and both search switches are cleared, so the procedure
		// gets no half-set search request.
		if (string.IsNullOrEmpty(searchText))
		{
			searchText = null;
			searchInNames = false;
			searchInProperties = false;
		}

		// rootIds [5, 9] becomes "5,9". A null or empty list becomes "", which is sent below as
		// null rather than as an empty string.
		var rootIdsString = string.Join(",", rootIds ?? new List<int>());

		using var scope = ConnectionScope.Get();
		// selectedObjectIds [3, 3, 7] is sent as "3,7" after Distinct, and null is sent as "".
		// This differs from rootIds, where empty becomes null. rightType switches the procedure to
		// modify rights when the caller asks for write permission.
		var objects = scope.Connection.Query<ObjectsTreeModel>(
			"Internal.spObjectTree",
			new {
				personId,
				isAMAdmin,
				usingObjectsRights,
				haveAnyAmRole,
				searchText,
				searchInNames,
				searchInProperties,
				selectedObjectIds = selectedObjectIds == null ? string.Empty : string.Join(',', selectedObjectIds.Distinct() ?? []),
				showHidden,
				rootIds = rootIdsString == string.Empty ? null : rootIdsString,
				treeRootName,
				showDiscardedAssets,
				showTemplates,
				includeTemplatesRoot,
                rightType = checkWritePermission ? RightType.Modify : RightType.Read
            },
			transaction: scope.Transaction,
			commandType: CommandType.StoredProcedure
		);

        // ToDictionary throws on a repeated id, so the procedure must return each node once.
        // Dapper's Query is buffered by default, so walking objects twice does not run the
        // procedure again.
        var objectById = objects.ToDictionary(x => x.id);

		var result = new List<ObjectsTreeModel>();
        // The dictionary is built first, so a child may come before its parent in the rows.
        // Example: rows {1, pId null}, {2, pId 1}, {3, pId 99 not returned} give roots 1 and 3,
        // with 2 under 1. Setup runs only on rows that are attached as children; roots keep their
        // values as loaded.
        foreach (var obj in objects)
		{
            if (obj.pId != null && objectById.TryGetValue(obj.pId.Value, out var parent))
			{
				// The list is created on the first child only, so leaves keep a null children
				// list.
				parent.children ??= [];
				obj.Setup(showTemplates);
				parent.children.Add(obj);
            }
            else
            {
                result.Add(obj);
            }
        }

		return result;
	}

	/// <summary>
	/// Calls spRemoveObjects again and again for the one id until a call reports no affected rows.
	/// The loop ends on the first result of zero or less. The values 10 and childOnly false are
	/// passed through unchanged on every call.
	/// </summary>
	public void Delete(int id)
	{
		using var scope = ConnectionScope.Get();
		const string sql = "exec spRemoveObjects @objectIds, @childOnly, 10";
		
		int x;
		do
		{
			x = scope.Connection.Execute(
				sql,
				new
				{
					objectIds = id.ToString(),
					childOnly = false,
				},
				scope.Transaction
			);
		}
		while (x > 0);
	}

    /// <summary>
    /// Returns the direct children of one node, built as one SQL batch whose parts depend on the
    /// caller's role. A caller without any AM role gets an empty list and no query runs. Restricted
    /// users, who use object rights but are not admin, get a temp-table rights join and per-node
    /// drag rights.
    /// </summary>
    public IEnumerable<ObjectsTreeModel> ExpandTree(int personId, bool isAMAdmin, bool usingObjectsRights, bool haveAnyAmRole, int objectId, bool isAssetManager, bool checkWritePermission)
    {
        if (!haveAnyAmRole)
        {
            return [];
        }

        var sql = new StringBuilder(1000);
        // Non-short-circuit & on bools gives the same result as && here. #objects holds the ids of
        // the direct children, and #objectsRights is created with the columns that
        // Internal.spPersonNodeRights fills. Both are dropped first so a repeated call on the same
        // connection can recreate them.
        if (!isAMAdmin & usingObjectsRights)
        {
            sql.AppendLine(@"if object_id('tempdb..#objects') is not null drop table #objects
create table #objects (id int primary key)
insert #objects (id)
select intNodeId from tblNode where lintParentId=@objectId

if object_id('tempdb..#objectsRights') is not null drop table #objectsRights
create table #objectsRights (id int primary key, canWrite int, canMove int, canDelete int, canCreate int)
exec Internal.spPersonNodeRights @personId");
        }

        // The column list ends with a comma on purpose. Exactly one drag column is appended by
        // whichever branch below runs, and that completes the select list. isParent is 1 when any
        // child row exists, found with a top 1 probe.
        sql.AppendLine(@"select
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
	case when cl.DefaultObjectTemplateNodeId is not null then 1 else 0 end as isDefaultTemplate,");

        // Restricted users get the per-node canMove value. Because of the else-if, an AM admin
        // always takes the constant-1 branch, as does an asset manager. Everyone else gets 0.
        if (!isAMAdmin & usingObjectsRights)
        {
            sql.AppendLine(@"    r.canMove drag");
        }
        else if (isAMAdmin | isAssetManager)
        {
            sql.AppendLine(@"    1 drag");
        }
        else
        {
            sql.AppendLine(@"    0 drag");
        }

        sql.AppendLine(@"from tblNode n");

        // The inner join limits restricted users to children that have a row in #objectsRights.
        if (!isAMAdmin & usingObjectsRights)
        {
            sql.AppendLine(@"    join #objectsRights r on r.id=n.intNodeId");
        }

        // The inner join on tblDict drops children whose class has no dictionary text. The left
        // join to tblClass marks a child as the default template of a class, which feeds
        // isDefaultTemplate.
        sql.AppendLine(@"    join tblDict d on d.lintClassId=n.lintClassId
    left join tblClass cl on cl.DefaultObjectTemplateNodeId=n.intNodeId
where n.lintParentId=@objectId");

        // The write filter applies only to restricted users. For admins and for users without
        // object rights, checkWritePermission has no effect here.
        if (!isAMAdmin & usingObjectsRights & checkWritePermission)
        {
            sql.AppendLine(@"    and r.canWrite=1");
        }

        sql.AppendLine(@"order by IsHidden, className, name");

        using var scope = ConnectionScope.Get();
        // personId is bound even when the SQL text has no rights part. An unused parameter does no
        // harm here.
        return scope.Connection.Query<ObjectsTreeModel>(sql.ToString(), new { personId, objectId }, scope.Transaction);
    }

    /// <summary>
    /// A recursive CTE climbs from the node through lintParentId until a node has no parent. The
    /// result is the node itself plus every ancestor, each with its name. An unknown id gives an
    /// empty list. The query has no ORDER BY, so the row order is whatever the server returns.
    /// </summary>
    public IEnumerable<ObjectNavigation> GetBreadCrumbObjects(int objectId)
    {
        using var scope = ConnectionScope.Get();

        var sql = @"with Nodes as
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

        return scope.Connection.Query<ObjectNavigation>(sql, new { objectId }, scope.Transaction);
    }

    /// <summary>
    /// Returns null when the id does not exist or when its class has no localized name for
    /// localeId.
    /// </summary>
    public Node GetById(int objectId, int localeId)
    {
        using var scope = ConnectionScope.Get();

        return scope.Connection.QueryFirstOrDefault<Node>(GetByIdSql, new { objectId, localeId }, scope.Transaction);
    }
	/// <summary>
	/// The same query as GetById, run asynchronously. The token cancels the database command.
	/// </summary>
	public async Task<Node> GetByIdAsync(int objectId, int localeId, CancellationToken cancellationToken)
	{
		using var scope = ConnectionScope.Get();
		return await scope.Connection.QueryFirstOrDefaultAsync<Node>(new CommandDefinition(GetByIdSql, new { objectId, localeId }, scope.Transaction, cancellationToken: cancellationToken));
	}

	/// <summary>
	/// Loads full node rows for a list of ids, querying in batches. Negative ids throw before any
	/// query runs. An empty list runs no query and returns an empty list.
	/// </summary>
	public IEnumerable<Node> GetByIds(IEnumerable<int> objectIds)
	{
		using var scope = ConnectionScope.Get();
		if (objectIds.Where(id => id < 0).Any())
		{
			throw new ArgumentOutOfRangeException("Parameters objectIds must be greater than 0");
		}

		var sql = "select * from tblNode where intNodeId in @objectIds";

		var result = new List<Node>();
		// Dapper expands "in @objectIds" into one parameter per element, and SQL Server allows
		// about 2100 parameters per request. Batches of 2000 stay under that limit. Example: 4500
		// ids run three queries of 2000, 2000 and 500, and the results are joined in that order.
		foreach (var currentBatch in objectIds.Chunk(2000))
		{
			var batchResult = scope.Connection.Query<Node>(sql, new { objectIds = currentBatch }, scope.Transaction).ToList();
			result.AddRange(batchResult);
		}
		return result;
	}

    /// <summary>
    /// Suggests object classes whose dictionary name contains the typed text, comparing without
    /// regard to case or accent. A null suggest matches every class, and an empty string matches
    /// every class that has a name. The class list depends on the role: asset managers see only
    /// computer classes, while AM admins see all classes except the listed ids.
    /// </summary>
    public async Task<IEnumerable<SuggestNodeModel>> SuggestObjectClasses(
        string suggest,
        int? typeId,
        CancellationToken cancellationToken)
    {
        // Both role flags come from the current principal, not from parameters. isComputer runs a
        // separate query, in its own scope, before this method's scope is opened. A null typeId is
        // looked up as class 0.
        var isAdmin = PersonPrincipal.CurrentPerson.IsAMAdmin();
        var isAssetManager = PersonPrincipal.CurrentPerson.IsAssetManager();
        var isComputer = IsComputer(typeId ?? 0);
        using var scope = ConnectionScope.Get();
        var sql = "";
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

        // This assignment comes after the asset-manager one, so a person with both roles gets the
        // admin list. Ordering by bComputer desc puts computer classes first when typeId names a
        // computer class; otherwise names are sorted alphabetically.
        if (isAdmin)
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

        // A person with neither role gets an empty result and no query runs.
        if (string.IsNullOrEmpty(sql))
        {
            return [];
        }

        var promise = await scope.Connection.QueryAsync<SuggestNodeModel>(
            new CommandDefinition(
                sql,
                new
                {
                    query = suggest,
                    personId = PersonPrincipal.CurrentPersonId
                },
                scope.Transaction,
                flags: CommandFlags.Buffered,
                cancellationToken: cancellationToken));

        return promise;
    }
    /// <summary>
    /// Returns one dynamic row for a class id, with its name and an icon id. The icon is the
    /// smallest lintIconId among objects of that class that sit below a node of class 3. Anyone in
    /// any of the four listed roles counts as admin here and skips the read-rights join. Other
    /// users only see icons of objects they can read.
    /// </summary>
    public async Task<dynamic> SuggestSpecificObjectClassValue(
        int classId,
        CancellationToken cancellationToken)
    {
        bool isAdmin = PersonPrincipal.CurrentPerson.IsAMAdmin() || PersonPrincipal.CurrentPerson.IsAssetManager() || PersonPrincipal.CurrentPerson.IsAdmin() || PersonPrincipal.CurrentPerson.IsSettingsManager();
        using var scope = ConnectionScope.Get();
        // The condition np.lintNodeId != np.lintParentNodeId leaves out rows that pair a node with
        // itself. Because of the left join, a class with no matching objects still returns a row,
        // with a null IconId. An unknown classId returns null.
        var sql = @"
                    SELECT C.intClassId Id, D.txtText Name, '' Info, '' AS Path, T.IconId IconId
                    FROM tblClass C
                    LEFT JOIN tblDict D on C.intClassId = D.lintClassId
                    LEFT JOIN (
	                    select o.lintClassId, min(o.lintIconId) IconId
	                    from tblNode t
	                    join tblNodeParent np on np.lintParentNodeId = t.intNodeId and np.lintNodeId!=np.lintParentNodeId
	                    join tblNode o on o.intNodeId = np.lintNodeId " + (isAdmin ? "" : "join vPersonNodeRight_Read r on r.liNodeId=o.intNodeId and r.liPersonId = @personId ") + @"
	                    where t.lintClassId = 3
	                    group by o.lintClassId
                    ) T on T.lintClassId = C.intClassId
                    WHERE C.intClassId = @classId";
        var promise = await scope.Connection.QueryFirstOrDefaultAsync(
            new CommandDefinition(
                sql,
                new
                {
                    classId = classId,
                    personId = PersonPrincipal.CurrentPersonId,
                },
                scope.Transaction,
                flags: CommandFlags.Buffered,
                cancellationToken: cancellationToken));

        return promise;
    }

    /// <summary>
    /// Maps node flags to friendlier names: IsHidden becomes IsSystem, IsRemoved becomes IsInTrash
    /// and IsDiscarded becomes IsInDiscardedAssets. It returns null when the id is unknown or the
    /// class has no tblDict row.
    /// </summary>
    public ObjectInfo GetObjectDetailInfo(int objectId)
    {
        var sql = @"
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

        using var scope = ConnectionScope.Get();
        return scope.Connection.QueryFirstOrDefault<ObjectInfo>(sql, new { objectId }, scope.Transaction);
    }

    /// <summary>
    /// Returns parentless nodes whose class is in rootClass, each with an isParent flag. The same
    /// rights fragment is inserted twice: once for the roots and once for the child probe, so
    /// isParent only counts children the person may see. Under Dapper's list expansion, an empty
    /// rootClass list matches no rows.
    /// </summary>
    public IEnumerable<ObjectsTreeModel> GetTreeRootByClass(int personId, List<int> rootClass, bool isAMAdmin, bool usingObjectsRights, bool haveAnyAmRole)
    {
        var sql = @"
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
							" +
							(usingObjectsRights
								? isAMAdmin
									? "WHERE "
									: "JOIN vPersonNodeRight_Read r ON r.liNodeId=ch.intNodeId and r.liPersonId = @personId WHERE "
								: haveAnyAmRole
									? "WHERE "
									: "WHERE 0=1 AND "
							)
							+ @" ---------------------------------
							ch.lintParentId=o.intNodeId
						) is null then 0 else 1 end isParent
					
					from tblNode o 
						
					join tblDict dc on dc.lintClassId=o.lintClassId
					------ prava ve stromu --------- 
					" +
					(usingObjectsRights
						? isAMAdmin
							? "WHERE "
							: "JOIN vPersonNodeRight_Read r ON r.liNodeId=o.intNodeId and r.liPersonId = @personId WHERE "
						: haveAnyAmRole
							? "WHERE "
							: "WHERE 0=1 AND "
					)
					+ @" ---------------------------------	
					o.lintParentId is null  and o.lintClassId in @rootClass
					order by o.IsHidden, dc.txtText, o.txtName";

        using var scope = ConnectionScope.Get();
        return scope.Connection.Query<ObjectsTreeModel>(sql, new { personId, rootClass }, scope.Transaction);
    }

    /// <summary>
    /// A null id returns "" without a query. An unknown id returns null, so callers see two
    /// different empty values.
    /// </summary>
    public string GetNodeName(int? nodeId)
    {
        if (nodeId == null)
            return "";

        var sql = "select txtName from tblNode where intNodeId=@nodeId";

        using var scope = ConnectionScope.Get();
        return scope.Connection.QueryFirstOrDefault<string>(sql, new { nodeId }, scope.Transaction);
    }

    /// <summary>
    /// Returns the node's own OrganizationName only when its class has the kind with code 48 and
    /// that column is not inherited. It returns null when there is no such row, or when
    /// NodeColumnInheritance records an InheritedFromNodeId for that kind.
    /// </summary>
    public string GetAmOrganizationName(int nodeId)
    {
        var sql = @"select
	nc.OrganizationName
from vNodeClass ncl
	join NodeCust nc on nc.NodeId=ncl.intNodeId
    join ClassKind ck on ncl.lintClassId = ck.ClassId
    join tblKind k on k.intKindId = ck.KindId and k.intKindCode = 48
    left outer join NodeColumnInheritance nci on nci.NodeId = ncl.intNodeId and ck.KindId = nci.KindId
where nci.InheritedFromNodeId is null and ncl.intNodeId=@nodeId";

        using var scope = ConnectionScope.Get();
        return scope.Connection.QueryFirstOrDefault<string>(sql, new { nodeId }, scope.Transaction);
    }
    /// <summary>
    /// Climbs from the node through its parents, numbering each step in lvl. The climb stops before
    /// the first ancestor of class 7, because that row fails the where clause and no further rows
    /// recurse from it. From history rows with flag value 768 on the nodes reached, it takes the
    /// one on the farthest ancestor, and the latest date within that node. Example: node at level 0
    /// and parent at level 1 both have entries, so the parent's newest entry wins. It returns null
    /// when no entry exists.
    /// </summary>
    public DateTime? GetLastMovedDateTime(int nodeId)
    {
        var sql = $@"with Nodes as (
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

        using var scope = ConnectionScope.Get();
        return scope.Connection.QueryFirstOrDefault<DateTime?>(sql, new { nodeId }, scope.Transaction);
    }

    /// <summary>
    /// Both interpolated parts use the same condition. The health columns refer to aliases that
    /// only the second part joins in, so the two conditions must stay identical. localeId is always
    /// bound but is only used when the health join is present.
    /// </summary>
    public SuggestNodeModel GetObjectSuggestModel(int objectId, bool showHealth)
    {
        var sql = $@"
				select n.intNodeId Id, n.txtName Name, n.txtPath Path, n.lintIconId IconId
				{((ActivationHelper.IsSdActivated && ActivationHelper.IsConfigurationManagementActivated) & showHealth
                    ? @",
					vnh.NodeHealthStatusId HealthId,
					nhsl.Description HealthTooltip"
                    : "")}
				from tblNode n
				{((ActivationHelper.IsSdActivated && ActivationHelper.IsConfigurationManagementActivated) & showHealth
                    ? @"
					left join vNodeHealth vnh on vnh.NodeId = n.intNodeId
					left join NodeHealthStatusLoc nhsl on nhsl.NodeHealthStatusId = vnh.NodeHealthStatusId and nhsl.LocaleId = @localeId"
                    : "")}
				where n.intNodeId = @objectId
			";

        using var scope = ConnectionScope.Get();
        return scope.Connection.QueryFirstOrDefault<SuggestNodeModel>(
            sql,
            new
            {
                objectId,
                localeId = PersonPrincipal.CurrentPerson.LocaleId()
            },
            scope.Transaction
        );
    }

    /// <summary>
    /// Builds tooltip lines for one node. The first line is the Localization.NodeKind label plus
    /// the localized class name (orderKey 1). It is followed by up to 100 lines of "kind name:
    /// value" from spNodeProperty (orderKey 2), sorted by text. A null value gives a line ending in
    /// ": ". For non-admins, the cross apply with HAVING drops every kind the person has no read
    /// right for, through any of their roles.
    /// </summary>
    public IEnumerable<string> GetObjectTreeTooltipData(int objectId, int personId, int localeId, bool isAdmin)
    {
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

        using var scope = ConnectionScope.Get();
        return scope.Connection.Query<string>(sql, new { objectId, localeId, personId, nodeClassText = Localization.NodeKind }, scope.Transaction);
    }

    /// <summary>
    /// Sets the owning node on each listed tDocument row. Ids with no row are skipped quietly, and
    /// an empty list updates nothing.
    /// </summary>
    public void LinkAttachments(int objectId, IEnumerable<int> attachmentIds)
    {
        var sql = @"update tDocument set NodeId = @objectId where iDocumentId in @attachmentIds";

        using var scope = ConnectionScope.Get();
        scope.Connection.Execute(sql, new { objectId, attachmentIds }, scope.Transaction);
    }

    /// <summary>
    /// Returns the full tDocument rows for the ids. Missing ids simply produce no row.
    /// </summary>
    public IEnumerable<tDocument> GetAttachmentInfo(IEnumerable<int> attachmentIds)
    {
        var sql = @"select * from tDocument where iDocumentId in @attachmentIds";

        using var scope = ConnectionScope.Get();
        return scope.Connection.Query<tDocument>(sql, new { attachmentIds }, scope.Transaction);
    }

    /// <summary>
    /// Returns true when the constant query finds its row, because 1 &gt; 0. No row reads as 0,
    /// which gives false.
    /// </summary>
    public bool IsDiscardedOrHidden(int objectId)
    {
        using var scope = ConnectionScope.Get();
        return scope.Connection.QuerySingleOrDefault<int>(IsDiscardedOrHiddenSql, new { objectId }, scope.Transaction) > 0;
    }

    /// <summary>
    /// The async form of IsDiscardedOrHidden with the same SQL. The token cancels the command.
    /// </summary>
    public async Task<bool> IsDiscardedOrHiddenAsync(int objectId, CancellationToken cancellationToken)
    {
        using var scope = ConnectionScope.Get();
        return await scope.Connection.QuerySingleOrDefaultAsync<int>(new CommandDefinition(IsDiscardedOrHiddenSql, new { objectId }, scope.Transaction, cancellationToken: cancellationToken)) > 0;
    }

    /// <summary>
    /// Returns false for an unknown classId, such as the 0 used when SuggestObjectClasses gets no
    /// typeId.
    /// </summary>
    private bool IsComputer(int classId)
    {
        var sql = @"select top 1 1 from tblClass c
                                where c.intClassId = @classId and c.bComputer = 1";

        using var scope = ConnectionScope.Get();
        return scope.Connection.QuerySingleOrDefault<int>(sql, new { classId }, scope.Transaction) > 0;
    }

    /// <summary>
    /// Returns the object's own id when its class is a computer class. Otherwise it returns one
    /// computer-class node listed under it in tblNodeParent, but only when the object itself is of
    /// class 6. The top 1 applies to the second branch only. It returns 0 when neither branch finds
    /// a row.
    /// </summary>
    public async Task<int> GetComputerIdAsync(int objectId, CancellationToken cancellationToken)
    {
        var sql = $@"select n.intNodeId from tblNode n
	                            join tblClass c on c.intClassId = n.lintClassId
	                            where n.intNodeId = @objectId and c.bComputer = 1

                            union 

                            select top 1 np.lintNodeId from tblNodeParent np
	                            join tblNode n on n.intNodeId = np.lintParentNodeId
	                            join tblNode n2 on n2.intNodeId = np.lintNodeId
	                            join tblClass c on c.intClassId = n2.lintClassId
	                            where c.bComputer = 1 and np.lintParentNodeId = @objectId and n.lintClassId = 6";

        using var scope = ConnectionScope.Get();
        return await scope.Connection.QueryFirstOrDefaultAsync<int>(new CommandDefinition(sql, new { objectId }, scope.Transaction, cancellationToken: cancellationToken));
    }

    /// <summary>
    /// Numbers active computer-class nodes by ascending id and returns the node at position cnt +
    /// 1, the first one beyond the count. Example: cnt 100 returns the node with the 101st lowest
    /// id. With 100 or fewer active computers, ExecuteScalar gets no value and Dapper returns 0.
    /// </summary>
    public int GetFirstOverLicComputerNodeId(int maxLicenseComputerCount)
    {
        using var scope = ConnectionScope.Get();

        // #tmp is dropped first so the batch can run again on the same connection session. The
        // primary key on id keeps node ids unique in the numbering.
        var sql = @"if object_id('tempdb..#tmp') is not null
	drop table #tmp

create table #tmp (id int primary key, rn int)

insert #tmp
select 
	intNodeId, 
	row_number() over(order by intNodeId) rn
from tblNode n
	join tblClass c on c.intClassId=n.lintClassId and c.bComputer=1
where n.IsActive = 1

select id from #tmp where rn=@cnt+1";

        return scope.Connection.ExecuteScalar<int>(sql, new { cnt = maxLicenseComputerCount }, scope.Transaction);
    }
    /// <summary>
    /// Marks one node as a template. An unknown id updates no row and raises no error.
    /// </summary>
    public void SetTemplate(int newObjectId)
    {
        var sql = @"update tblNode
                            set IsTemplate = 1
                            where intNodeId = @nodeId";

        using var scope = ConnectionScope.Get();
        scope.Connection.Execute(sql, new { nodeId = newObjectId }, scope.Transaction);
    }

    /// <summary>
    /// Despite returning data rather than a flag, this lists every node whose
    /// NodeCust.PersonResponsibleForAsset equals nodeId. Dapper treats Query&lt;object&gt; as
    /// dynamic, so each item is a row with NodeId and NodeName members.
    /// </summary>
    public IEnumerable<object> IsPersonResponsibleForAsset(int nodeId)
    {
        var sql = @"select n.intNodeId as NodeId, n.txtName as NodeName
							    from NodeCust nc 
                                join tblNode n on nc.NodeId = n.intNodeId
							    where nc.PersonResponsibleForAsset = @nodeId";

        using var scope = ConnectionScope.Get();
        return scope.Connection.Query<object>(sql, new { nodeId }, scope.Transaction);
    }

    /// <summary>
    /// The answer comes from tblNodeParent pairs, not from lintParentId, so it reflects whatever
    /// node pairs that table holds.
    /// </summary>
    public bool IsChildOfParent(int childId, int parentId)
    {
        var sql = @"SELECT TOP 1 1 FROM tblNodeParent WHERE lintNodeId = @childId AND lintParentNodeId = @parentId";
        using var scope = ConnectionScope.Get();
        return scope.Connection.QuerySingleOrDefault<int>(sql, new { childId, parentId }, scope.Transaction) > 0;
    }

    /// <summary>
    /// Looks up computer-class nodes by host name. lower(Hostname) is compared with the names
    /// exactly as passed, so under a case-sensitive collation only lowercase input matches.
    /// IsRecycledOrDiscarded is 1 when the node is discarded or removed.
    /// </summary>
    public IEnumerable<ComputerInfo> GetComputerInfos(IEnumerable<string> computerNames)
    {
        using var scope = ConnectionScope.Get();

        var sql = @"select
	n.intNodeId PcNodeId,
	nc.Hostname,
    case when n.IsDiscarded=1 or n.IsRemoved=1 then 1 else 0 end IsRecycledOrDiscarded
from tblNode n
	join NodeCust nc on nc.NodeId=n.intNodeId
	join tblClass c on c.intClassId=n.lintClassId and c.bComputer=1
where lower(nc.Hostname) in @computerNames";

        return scope.Connection.Query<ComputerInfo>(sql, new { computerNames }, scope.Transaction);
    }

    /// <summary>
    /// The code is used as a class id. Dapper maps the first column of the first row of select * to
    /// int. With no non-template node of that class, the result is 0.
    /// </summary>
    public int GetObjectIdByCode(int code)
    {
        var sql = "SELECT * FROM tblNode WHERE lintClassId = @classId AND IsTemplate = 0";

        using var scope = ConnectionScope.Get();
        return scope.Connection.QueryFirstOrDefault<int>(sql, new { classId = code }, scope.Transaction);
    }
	
    /// <summary>
    /// Returns property rows for the nodes listed under the template in tblNodeParent. Each row is
    /// compared with the same kind's value on the prospective parent. The Localization texts are
    /// inserted into the SQL as N'' literals at the moment the string is built. Admins get
    /// CanModify 1 on every row. Others keep only kinds they can read through some role, with
    /// CanModify as the highest CanModify among those rights.
    /// </summary>
    public async Task<IEnumerable<ObjectPropertyValueModel>> GetObjectPropertiesWithValuesAsync(int templateId, int? parentId, int personId, int localeId, bool isAmAdmin, CancellationToken cancellationToken)
	{
		using var scope = ConnectionScope.Get();
		var sql = $@"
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
                WHEN TS.sName is not null THEN N'<{Localization.NumericSequence}>'
                WHEN np.InheritedFromNodeId is not null and pp.TextValue is null THEN N'({Localization.Inherited})'
                WHEN np.InheritedFromNodeId is not null and pp.TextValue is not null THEN pp.TextValue + N' ({Localization.Inherited})'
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
        {(isAmAdmin ? @"cross join (select 1 AS [Modify]) kr" : @"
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

        return await scope.Connection.QueryAsync<ObjectPropertyValueModel>(new CommandDefinition(sql, new { templateId, parentId, personId, localeId, isAmAdmin }, scope.Transaction, cancellationToken: cancellationToken));
	}
	
	/// <summary>
	/// Returns the first active node of class 42, limited for non-admins to nodes they have create
	/// rights on. select * is mapped to int from its first column, and 0 means no such node exists.
	/// </summary>
	public async Task<int> GetNewObjectParentIdAsync(int personId, bool isAmAdmin, CancellationToken cancellationToken)
	{
		using var scope = ConnectionScope.Get();
		var sql = $@"select * from tblNode N 
                {(isAmAdmin ? "" : "join vPersonNodeRight_Create PNR on PNR.liNodeId = N.intNodeId and PNR.liPersonId = @personId")}
                where lintClassId = 42 and IsActive = 1
                ";

		return await scope.Connection.QueryFirstOrDefaultAsync<int>(new CommandDefinition(sql, new { personId }, scope.Transaction, cancellationToken: cancellationToken));
	}

    /// <summary>
    /// Reads the node id stored as the responsible person, then resolves it to a person id.
    /// </summary>
    public int GetPersonResponsibleForAssetId(int nodeId)
    {
        var sql = "select PersonResponsibleForAsset from NodeCust where NodeCust.NodeId=@nodeId";

        using var scope = ConnectionScope.Get();
        // QueryFirst throws InvalidOperationException when nodeId has no NodeCust row. A row with
        // a null responsible person passes 0 into the lookup chain.
        var responsibleNodeId = scope.Connection.QueryFirst<int?>(sql, new { nodeId }, scope.Transaction);
        return GetPersonIdByNodeId(responsibleNodeId ?? 0);
    }

    /// <summary>
    /// Tries four ways to match a person to a node, in a fixed order: directory GUID, personal
    /// number, login, then e-mail. The first non-null id wins and later queries do not run. It
    /// returns 0 when none matches. Each attempt opens its own scope.
    /// </summary>
    private int GetPersonIdByNodeId(int nodeId)
    {
        return GetPersonIdByNodeADGuid(nodeId)
            ?? GetPersonIdByNodePersonalNumber(nodeId)
            ?? GetPersonIdByNodeLogin(nodeId)
            ?? GetPersonIdByNodeMail(nodeId)
            ?? 0;
    }

    /// <summary>
    /// Matches the node's AdGuid against either of the person's two GUID columns, ignoring case and
    /// accent. Only nodes of class 7 and persons not marked removed take part. When several persons
    /// match, the first row wins.
    /// </summary>
    private int? GetPersonIdByNodeADGuid(int nodeId)
    {
        var sql = @"
                select p.iPersonId
                from tPerson as p
	                join NodeCust as nc on nc.AdGuid = p.AzureAdObjectId collate Latin1_General_CI_AI
		                or nc.AdGuid = p.sPersonAdGuid collate Latin1_General_CI_AI
	                join tblNode as n on n.intNodeId = nc.NodeId and n.lintClassId = 7
                where p.dPersonRemoved is null
	            and nc.NodeId = @nodeId";

        using var scope = ConnectionScope.Get();
        return scope.Connection.QueryFirstOrDefault<int?>(sql, new { nodeId }, scope.Transaction);
    }

    /// <summary>
    /// Compares personal numbers without regard to case. A value inherited from another node, shown
    /// by an InheritedFromNodeId for the kind with code 74, does not count.
    /// </summary>
    private int? GetPersonIdByNodePersonalNumber(int nodeId)
    {
        var sql = @"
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

        using var scope = ConnectionScope.Get();
        return scope.Connection.QueryFirstOrDefault<int?>(sql, new { nodeId }, scope.Transaction);
    }

    /// <summary>
    /// Matches the node's UserName against either the person's login or SamAccountName, ignoring
    /// case. A value inherited for the kind with code 54 does not count.
    /// </summary>
    private int? GetPersonIdByNodeLogin(int nodeId)
    {
        var sql = @"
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

        using var scope = ConnectionScope.Get();
        return scope.Connection.QueryFirstOrDefault<int?>(sql, new { nodeId }, scope.Transaction);
    }

    /// <summary>
    /// Matches e-mail addresses without regard to case. A value inherited for the kind with code 46
    /// does not count.
    /// </summary>
    private int? GetPersonIdByNodeMail(int nodeId)
    {
        var sql = @"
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

        using var scope = ConnectionScope.Get();
        return scope.Connection.QueryFirstOrDefault<int?>(sql, new { nodeId }, scope.Transaction);
    }

    /// <summary>
    /// Adds three counts into one number. The first counts documents linked through NodeDocument,
    /// filtered by the join text that AMDocumentsPermissionHelper.RightsJoin(false) supplies. The
    /// second counts documents attached to the node's notices. The third counts documents pointing
    /// at the node directly, which is what LinkAttachments sets. Removed documents, links and
    /// notices are left out; only the first part carries the rights join.
    /// </summary>
    public async Task<int> GetAttachmentsCountAsync(int id, int personId, CancellationToken cancellationToken = default)
	{
		var data = new AMDocumentsPermissionHelper();
		using var scope = ConnectionScope.Get();
		var sql = $@"select
                (select count(*) from NodeDocument nd
                    join tblDocument amdoc on amdoc.id = nd.AMDocumentId
                    join tDocument doc on doc.AMDocumentId = amdoc.id
                    {data.RightsJoin(false)}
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
		return await scope.Connection.QueryFirstOrDefaultAsync<int>(new CommandDefinition(sql, new { id, personId }, scope.Transaction, cancellationToken: cancellationToken));
	}
	/// <summary>
	/// Counts the tblNodeParent rows under the node, leaving out the row that pairs the node with
	/// itself. A template node counts 0. Restricted users count only nodes they can read. A user
	/// who is neither admin nor under object rights counts 0 when the node itself is hidden.
	/// </summary>
	public async Task<int> GetChildrenCountAsync(int id, int personId, bool isAMAdmin, bool usingObjectsRights, bool haveAnyAmRole, CancellationToken cancellationToken = default)
	{
		using var scope = ConnectionScope.Get();

		var innerJoin = !isAMAdmin & usingObjectsRights
			? " join vPersonNodeRight_Read r on r.liNodeId = np.lintNodeId and r.liPersonId = @personId"
			: "";

		var usingObjectsRightsEval = !usingObjectsRights && !isAMAdmin ? " and p.IsHidden = 0" : "";

		var sql = $@"select count(*)
from tblNode p
    join tblNodeParent np on np.lintParentNodeId=p.intNodeId and np.lintParentNodeId!=np.lintNodeId
    {innerJoin}
where p.intNodeId=@id
    and p.IsTemplate=0
    {usingObjectsRightsEval}";

		var count  = await scope.Connection.QueryFirstOrDefaultAsync<int>(new CommandDefinition(sql, new { id, personId }, scope.Transaction, cancellationToken: cancellationToken));
		return count;
	}
	/// <summary>
	/// Adds three counts. The first is the relation rows that Internal.spNodeRelations writes into
	/// the temp table that SqlHelpers declares. The second counts nodes listed as parents of the
	/// node in tblNodeParent whose own lintParentId is also listed there. The third counts nodes
	/// listed under the node whose lintParentId is also listed under it. The temp table definition
	/// must come before the exec, because the procedure writes into it.
	/// </summary>
	public async Task<int> GetRelationsCountAsync(int id, CancellationToken cancellationToken = default)
	{
		using var scope = ConnectionScope.Get();
		var sql = 
$@"{Mimerex.API.Utils.SqlHelpers.CreateNodeRelationTempTableDef()}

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

		return await scope.Connection.QueryFirstOrDefaultAsync<int>(new CommandDefinition(sql, new { nodeId = id }, scope.Transaction, cancellationToken: cancellationToken));
	}
	/// <summary>
	/// Counts rows, not distinct products, for one active computer-class node. The rows come from
	/// installations with their license coverage, licenses assigned without a matching
	/// installation, and profile products marked with presence 2 that are not installed, plus
	/// registry uninstall entries with a display name and no image.
	/// </summary>
	public async Task<int> GetSoftwareCountAsync(int id, bool showUnrecognizedRegs, CancellationToken cancellationToken = default)
	{
		// When unrecognized entries are hidden, only registry rows whose FullName is empty are
		// counted. When they are shown, no FullName filter is added. Example: entries with
		// FullName '' and 'X' count 1 or 2.
		var showUnrecognizedRegsFilter = showUnrecognizedRegs ? string.Empty : "and (ru.FullName = '')";

		using var scope = ConnectionScope.Get();
		var sql = $@"select count(*) from (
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
                    {showUnrecognizedRegsFilter}
            ) t";

			return await scope.Connection.QueryFirstOrDefaultAsync<int>(new CommandDefinition(sql, new { id }, scope.Transaction, cancellationToken: cancellationToken));
	}
	/// <summary>
	/// Counts distinct (ProdId, Product) groups across all sources. A product found on several
	/// nodes therefore counts once, and each unrecognized registry name counts once, under a null
	/// ProdId. Example: two products on three PCs plus one unrecognized name gives 3.
	/// </summary>
	public async Task<int> GetSoftwareOverviewCountAsync(int id, int personId, bool isAMAdmin, bool usingObjectsRights, bool showUnrecognizedRegs, bool swProfileUsed, CancellationToken cancellationToken = default)	
	{
		using var scope = ConnectionScope.Get();

		// The profile sources add three kinds of rows. The first is presence-2 products that are
		// not installed. The second is presence-3 products that are installed. The third is
		// installed products missing from the node's profile when the node does not allow all
		// software.
		var swProfileJoin = swProfileUsed
        ? @"union all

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
) swp"
        : string.Empty;

        string tempTableDef;
        string pcJoin;

        // Restricted users keep rows for nodes present in #objectsRights, filled by
        // spPersonNodeRights. Everyone else keeps rows for active computer-class nodes listed
        // under @id in tblNodeParent. pcJoin must name the table that tempTableDef creates.
        if (!isAMAdmin & usingObjectsRights)
        {
            tempTableDef = @"if object_id('tempdb..#objectsRights') is not null drop table #objectsRights
create table #objectsRights (id int primary key, canWrite int, canMove int, canDelete int, canCreate int)
exec Internal.spPersonNodeRights @personId";
            pcJoin = "join #objectsRights ids on ids.id=t.NodeId";
        }
        else
        {
            tempTableDef = @"if object_id('tempdb..#objects') is not null drop table #objects
create table #objects (id int primary key)

insert #objects
select
	np.lintNodeId
from tblNodeParent np
	join tblNode n on n.intNodeId=np.lintNodeId and n.IsActive=1
	join tblClass c on c.intClassId=n.lintClassId and c.bComputer=1
where np.lintParentNodeId=@id
option (recompile)";
            pcJoin = "join #objects ids on ids.id=t.NodeId";
        }

        var registryUnrecognizedJoin = showUnrecognizedRegs
            ? @"union all
-- unrecognized registry
select
    null ProdId,
    lsd.lintComputerNodeId NodeId,
    ru.FullName Product
from vLastEvaluatedSwDetect lsd
    join DetRegUninstall dru on dru.DetectId=lsd.intDetectId
    join tblRegUninstall ru on ru.intRegUninstallId=dru.RegUninstallId
where ru.lintRegImageId is null
    and ru.FullName!=''"
            : string.Empty;

        // The temp-table setup runs in the same batch as the count so that the #objects or
        // #objectsRights join can see it. The pieces are placed in the inner union and must each
        // start with "union all" when present.
        var sql = $@"{tempTableDef}
select count(*) 
from (
    select t.ProdId
    from (
        -- installations
        select
            ih.lintProductId ProdId,
            ih.lintComputerNodeId NodeId,
            null Product
        from tblInstHist ih
            join tblProduct p on p.intProductId=ih.lintProductId
            join tblNode n on n.intNodeId=ih.lintComputerNodeId
            join tblClass cl on cl.intClassId=n.lintClassId and cl.bComputer=1
        where ih.Uninstalled is null

        {registryUnrecognizedJoin}

        union all

        -- useless lic per device
        select
            lh.lintProductId ProdId,
            lhi.NodeId,
            null Product
        from tblLicHist lh
            join tblLicHistItem lhi on lhi.lintLicHistId=lh.intLicHistId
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
        {swProfileJoin}
    ) t
    {pcJoin}
    group by t.ProdId, t.Product
) tt";

        return await scope.Connection.QueryFirstOrDefaultAsync<int>(new CommandDefinition(sql, new { id, personId }, scope.Transaction, cancellationToken: cancellationToken));
	}

	/// <summary>
	/// Counts tickets linked to the node that the person can read, leaving out removed links and
	/// removed tickets. count(distinct) keeps a ticket from counting twice when several link or
	/// read rows match it. NOLOCK on the rights view lets the read skip locks, at the cost of
	/// possibly reading uncommitted rows.
	/// </summary>
	public async Task<int> GetTicketsCountAsync(int id, int personId, CancellationToken cancellationToken = default)
	{
		using var scope = ConnectionScope.Get();
		var sql = @"select count(distinct t.iHdTicketId)
                from TicketNode tn
                join tHdTicket t on t.iHdTicketId = tn.TicketId
                join vHdTicketPersonRead r WITH (NOLOCK) on r.liHdTicketId = t.iHdTicketId and r.liPersonId = @personId
                where tn.NodeId = @id
                    and tn.Removed is null
                    and t.dHdTicketRemoved is null";

		return await scope.Connection.QueryFirstOrDefaultAsync<int>(new CommandDefinition(sql, new { id, personId }, scope.Transaction, cancellationToken: cancellationToken));
	}

    /// <summary>
    /// A row exists only when all of the following hold. The node's class has both status and
    /// last-found kinds. A status value with behavior id 1 is defined. The node has a responsible
    /// person, either through PersonResponsibleForAsset on a class that has the responsible kind,
    /// or through a node of class 7 above it in tblNodeParent.
    /// </summary>
    public bool HasRightToAddToAssetCheck(int objectId, bool add)
    {
        using var scope = ConnectionScope.Get();
        var sql = $@"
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
	                and isnull(nc.StatusAssetCheck, '') {(add ? "!=" : "=")} kvStat.txtValue		--Status (Asset check) is not set to Pending, Confirm asset check -> Status is Pending
	                and ((nc.PersonResponsibleForAsset is not null and ckResp.ClassId is not null) or nPar.intNodeId is not null)	--has responsible user";

        // The kind codes, class id and behavior id are bound as parameters rather than written
        // into the SQL. HasValue turns "row found" into true.
        return scope.Connection.QueryFirstOrDefault<int?>(sql, new
        {
            objectId,
            statusKindCode = 178,
            lastFoundKindCode = 103,
            responsibleKindCode = 145,
            userClassId = 7,
            statusPendingId = 1
        },
        scope.Transaction).HasValue;
    }

    /// <summary>
    /// Returns true when either check finds a row, and both checks require an
    /// AssetAssignmentSettings row with RequireReceptionConfirmation = 1. The first branch needs
    /// the check status to equal the behavior-1 value, the settings flag to be 1, and the user to
    /// be the responsible person or a class-7 node above the object. If AssetCheckSettings has no
    /// row, the flag is null and that branch fails. The second branch uses the assignment status
    /// with the same user test, without the settings flag.
    /// </summary>
    public bool ObjectNeedsConfirmationByUser(int objectId, int userNodeId)
    {
        using var scope = ConnectionScope.Get();
        var sql = $@"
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

        // statusPendingId and statusPendingAssignmentId are bound separately, so each status can
        // use its own behavior id.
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
        },
        scope.Transaction).HasValue;
    }

    /// <summary>
    /// Lists the non-template node ids of a class. Under default ANSI_NULLS, a null classId
    /// compares as unknown and returns an empty list.
    /// </summary>
    public IEnumerable<int> GetObjectIdsOfTemplate(int? classId)
    {
        using var scope = ConnectionScope.Get();
        var sql = @"
            SELECT intNodeId
            FROM tblNode
            WHERE lintClassId = @classId
            AND IsTemplate = 0";
        return scope.Connection.Query<int>(sql, new { classId }, transaction: scope.Transaction);
    }

    /// <summary>
    /// The comma-separated id string is split by the database function ftCommaListToTableIds. Each
    /// class id among those nodes is returned once, and ids that match no node add nothing.
    /// </summary>
    public IEnumerable<int> GetUniqueClasses(string objectIds)
    {
        using var scope = ConnectionScope.Get();
        var sql = @"
            SELECT DISTINCT lintClassId
            FROM tblNode
            JOIN ftCommaListToTableIds(@objectIds) ids on ids.id = intNodeId";
        return scope.Connection.Query<int>(sql, new { objectIds }, transaction: scope.Transaction);
    }

    /// <summary>
    /// ExecuteScalar reads the first column of the first row. No row gives Dapper's default of
    /// false, and a matching row's 1 becomes true.
    /// </summary>
    public bool IsPersonalMonitor(int nodeId)
    {
        using var scope = ConnectionScope.Get();
        return scope.Connection.ExecuteScalar<bool>(new CommandDefinition("""
                                                                           select 1
                                                                           from vPersonalMonitors
                                                                           where NodeId = @nodeId
                                                                           """, new {nodeId}, scope.Transaction));
    }
}
