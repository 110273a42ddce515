/*
 * Reads and changes object properties in SQL Server through Dapper. A property's value lives in a
 * NodeCust column whose name is stored in tblKind.ColumnName, so several queries build that column
 * into dynamic SQL. In NodeColumnInheritance, a row with a null InheritedFromNodeId marks a node
 * as the source of a kind, and a row with a parent id marks the node as inheriting that kind from
 * that ancestor. Every method takes a ConnectionScope port in a using declaration and runs on
 * port.Connection with port.Transaction, so all calls share whatever transaction the scope holds.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AM.Property;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Mimerex.WebApp.Repository.AM
{
    /// <summary>
    /// Each method is self-contained and holds no fields; the work happens in SQL text or stored
    /// procedures.
    /// </summary>
    public class PropertyRepository : IPropertyRepository
    {
        /// <summary>
        /// Returns one row for the object and kind, or null when the object has no NodeCust row or
        /// its class does not list the kind in ClassKind, because those joins are inner.
        /// propertiesTable is spliced in as a derived table and must expose PropName and TextValue.
        /// Inherited is 1 when the inheritance row names a source node. Inheritable is 1 when a row
        /// exists with a null source.
        /// </summary>
        public ObjectProperty Get(int objectId, int kindId, string propertyColumnName, string propertiesTable)
        {
            // Doubling ']' is T-SQL's escape inside a bracketed identifier, so a name such as a]b
            // becomes nc.[a]]b] and stays one identifier.
            var safeColumnName = propertyColumnName?.Replace("]", "]]");

            // A scanner lockout applies when any locking kind for the node's class has a non-empty
            // TextValue in propertiesTable. CanModify needs the AD view to allow changes and no
            // such lockout.
            string sql = $@"
            select 
            cast(case when pAD.bCanModify=1 and sl.ClassId is null then 1 else 0 end as bit) as CanModify,
            n.intNodeId as ObjectId, k.intKindId as KindId, nc.[{safeColumnName}] as Value,
                case when nci.InheritedFromNodeId is null then 0 else 1 end as Inherited, 
                case when nci.NodeId is not null and nci.InheritedFromNodeId is null then 1 else 0 end as Inheritable
            from tblNode n
            join NodeCust nc on n.intNodeId = nc.NodeId
            join tblKind k on k.intKindId = @kindId
            join ClassKind ck on ck.KindId = k.intKindId and ck.ClassId = n.lintClassId
            left join NodeColumnInheritance nci on nci.NodeId = n.intNodeId and nci.KindId = k.intKindId
            left join vPropertyFromAD pAD on pAD.intNodeId = n.intNodeId and pAD.KindId = k.intKindId
            left join (
                select
                    spl.ClassId,
                    spl.LockedKindId,
                    p.NodeId
                from ScannerPropertyLockout spl
				    join tblKind splk on splk.intKindId = spl.LockingKindId
                    join ({propertiesTable}
				    ) p on p.PropName=splk.ColumnName and isnull(p.TextValue,'')!=''
            ) sl on sl.ClassId=n.lintClassId and sl.LockedKindId=k.intKindId and sl.NodeId=n.intNodeId
            where n.intNodeId = @objectId";

            // The using declaration disposes the port when the method returns, after the query has
            // been read.
            using var port = ConnectionScope.Get();

            return port.Connection.QueryFirstOrDefault<ObjectProperty>(sql, new { objectId, kindId }, port.Transaction);
        }
        /// <summary>
        /// Like the Date and Nvarchar variants below, it passes the kind id and new kind name to a
        /// stored procedure; only the procedure name differs.
        /// </summary>
        public void spConvertPropertiesToFloat(int kindId, string name)
        {
            using var port = ConnectionScope.Get();

            var parameters = new DynamicParameters();
            parameters.Add("@intKindId", kindId);
            parameters.Add("@newKindName", name);
            
            // CommandType.StoredProcedure makes Dapper send the procedure name with named
            // parameters, so the "@intKindId" and "@newKindName" keys must match the procedure's
            // parameter names.
            port.Connection.Execute("spConvertPropertiesToFloat", parameters, port.Transaction, commandType: CommandType.StoredProcedure);
        }
        public void spConvertPropertiesToDate(int kindId, string name)
        {
            using var port = ConnectionScope.Get();

            var parameters = new DynamicParameters();
            parameters.Add("@intKindId", kindId);
            parameters.Add("@newKindName", name);

            port.Connection.Execute("spConvertPropertiesToDate", parameters, port.Transaction, commandType: CommandType.StoredProcedure);
        }
        public void spConvertPropertiesToNvarchar(int kindId, string name)
        {
            using var port = ConnectionScope.Get();

            var parameters = new DynamicParameters();
            parameters.Add("@intKindId", kindId);
            parameters.Add("@newKindName", name);

            port.Connection.Execute("spConvertPropertiesToNvarchar", parameters, port.Transaction, commandType: CommandType.StoredProcedure);
        }
        public bool IsPropertyFilledOnAnyObject(int kindId, int? classId)
        {
            var sql = $@"declare @sql nvarchar(max)
declare @propColumnName nvarchar(255) = 
(
	select top 1
		ColumnName
	from tblKind k	
	where intKindId = @kindId
)



set @sql = 
'select top 1 1 from NodeCust nc
                    join tblNode n on n.intNodeId = NodeId
					join ClassKind ck on n.lintClassId = ck.ClassId and ck.KindId = @kindId
                    where isnull(nc.[' + @propColumnName + '],'''') != '''' and n.IsActive = 1 and ck.KindId = @kindId {(classId.HasValue ? $" and lintClassId = {classId}" : "")}'

exec sp_executesql @sql, N'@kindId int', @kindId = @kindId";

            using var port = ConnectionScope.Get();

            // "top 1 1" returns 1 when a filled node exists. QuerySingleOrDefault<int> yields 0
            // when there is no row, so the comparison gives false.
            return port.Connection.QuerySingleOrDefault<int>(sql, new { kindId }, port.Transaction) > 0;
        }
        public void spUpdateNodeCust_TemplateProp(int kindId)
        {
            string sql = "exec spUpdateNodeCust_TemplateProp @kindId";

            using var port = ConnectionScope.Get();
            port.Connection.Execute(sql, new { kindId }, port.Transaction);
        }
        /// <summary>
        /// The recalc methods below each pass one value to a name-calculation procedure. Only the
        /// procedure name and argument differ.
        /// </summary>
        public void RecalcNameOrder_Type(int objectId)
        {
            var sql = "exec spCalcNodeNameClass @objectId";

            using var port = ConnectionScope.Get();

            port.Connection.Execute(sql, new { objectId }, port.Transaction);
        }
        public void RecalcObjectName(int objectId)
        {
            var sql = "EXEC spCalcNodeName @objectId";

            using var port = ConnectionScope.Get();

            port.Connection.Execute(sql, new { objectId }, port.Transaction);
        }
        public void RecalcObjectNameSubtree(int objectId)
        {
            var sql = "EXEC spCalcNodeNameSubtree @objectId";

            using var port = ConnectionScope.Get();

            port.Connection.Execute(sql, new { objectId }, port.Transaction);
        }
        /// <summary>
        /// objectIds goes to the procedure as a single string parameter, not as a list.
        /// </summary>
        public void RecalcObjectNameList(string objectIds)
        {
            var sql = "EXEC spCalcNodeNameList @objectIds";

            using var port = ConnectionScope.Get();

            port.Connection.Execute(sql, new { objectIds }, port.Transaction);
        }
        /// <summary>
        /// One batch, in order. It removes the kind from the object's class template, deletes
        /// source markers and then inherited rows for every node of that class, and rebuilds
        /// inherited rows for the kind. The template row is deleted first so the rebuild's
        /// "ck.ClassId is null" test no longer excludes nodes of this class. The deletes come
        /// before the insert so its existence check does not see stale rows.
        /// </summary>
        public void RemoveUnify(int objectId, int kindId)
        {
            // In the rebuild, t finds for each node the largest PathLen among its ancestors that
            // are marked sources of the kind. Example: with marked ancestors A at PathLen 1 and B
            // at PathLen 3, MaxPath is 3 and B becomes InheritedFromNodeId.
            var sql = @"
            --delete from template
            delete ck 
            from ClassKind ck                
            join tblNode n on n.lintClassId=ck.ClassId
            where n.intNodeId = @objectId and ck.KindId = @kindId
            
            --delete inheritable
            delete nci 
            from tblNode n
            join tblNode nc on nc.lintClassId=n.lintClassId
            join NodeColumnInheritance nci on nci.NodeId=nc.intNodeId and nci.KindId = @kindId and nci.InheritedFromNodeId is null
            where n.intNodeId = @objectId
            
            --delete inherited
            delete nci 
            from tblNode n
            join tblNode nc on nc.lintClassId=n.lintClassId
            join NodeColumnInheritance nci on nci.InheritedFromNodeId=nc.intNodeId and nci.KindId = @kindId
            where n.intNodeId = @objectId

            --recalculate property inheritance tree
            insert into NodeColumnInheritance (NodeId, KindId, InheritedFromNodeId)
	        select distinct n.intNodeId, t.KindId, npc.lintParentNodeId
	        from tblNode n
	        join tblNodeParent npc on npc.lintNodeId = n.intNodeId and npc.lintNodeId != npc.lintParentNodeId
	        join tblNode p on p.intNodeId = npc.lintParentNodeId
            join (
	            select
		            np2.lintNodeId,
                    nci2.KindId,
		            max(n2.PathLen) MaxPath
	            from tblNodeParent np2
                    join NodeColumnInheritance nci2 on nci2.NodeId = np2.lintParentNodeId and nci2.InheritedFromNodeId is null and nci2.KindId = @kindId
		            join tblNode n2 on n2.intNodeId=np2.lintParentNodeId
	            where np2.lintNodeId!=np2.lintParentNodeId
	            group by np2.lintNodeId, nci2.KindId
            ) t on t.MaxPath = p.PathLen and t.lintNodeId = n.intNodeId
            left join ClassKind ck on ck.ClassId = n.lintClassId and ck.KindId = t.KindId
            left join NodeColumnInheritance nci on nci.NodeId = npc.lintNodeId and nci.KindId = t.KindId
            where ck.ClassId is null
		        and nci.NodeId is null
            ";

            using var port = ConnectionScope.Get();

            port.Connection.Execute(sql, new { objectId, kindId }, port.Transaction);
        }
        /// <summary>
        /// Writes one tblLog row per node of the object's class that holds its own value for the
        /// kind, meaning InheritedFromNodeId is null. Nodes with an ancestor whose lintClassId is 4
        /// are skipped. The message takes the tblDict text and replaces $1 with the kind name and
        /// $2 with the old value.
        /// </summary>
        public void LogRemove(int objectId, int kindId, int kindDataTypeId, int personId)
        {
            // Picks a SQL fragment by data type id: 2 uses fnFormatDate, 3 uses fnFormatFloat, 4
            // looks up txtName of the node whose id is stored in the column, and any other id uses
            // the raw column. The "' + @columnName + '" pieces close and reopen the enclosing
            // T-SQL literal so the column name is concatenated in.
            var convertedValue = kindDataTypeId == 2 ? "Internal.fnFormatDate(nc.[' + @columnName + '],DEFAULT)"
                : kindDataTypeId == 3 ? "Internal.fnFormatFloat(nc.[' + @columnName + '],DEFAULT)"
                : kindDataTypeId == 4 ? "(select txtName from tblNode where intNodeId = nc.[' + @columnName + '])"
                : "nc.[' + @columnName + ']";

            // The fragment passes through two levels of T-SQL quoting. '''' becomes '' in
            // @convertedOldValue and then an empty-string literal in the executed SQL, so a null
            // old value logs as empty text.
            var convertedOldValue = $"ISNULL({convertedValue}, '''')";

            // Inside @sql, ''$1'' and ''$2'' unquote to '$1' and '$2'. @personId, @objectId and
            // @kindId reach the dynamic statement only through @paramDefinitions and the
            // sp_executesql argument list, which must stay in step.
            var sql = $@"declare @sql nvarchar(max) 
declare @paramDefinitions nvarchar(max)
declare @columnName nvarchar(255), @convertedOldValue nvarchar(255) 

select 
	@columnName = k.ColumnName,
    @convertedOldValue = '{convertedOldValue}'
from tblKind k
where k.intKindId = @kindId

set @sql = 'INSERT INTO tblLog 
                            (
	                            lintNodeId,
	                            dteLog,
	                            liLogPersonId,
	                            lintLogKindId,
	                            txtLog,
	                            KindId
                            )
                            SELECT
	                            p.NodeId,
	                            GETUTCDATE(),
	                            @personId, 
	                            4, 	
	                            (SELECT REPLACE(
		                            (SELECT REPLACE(
			                            (SELECT txtText FROM tblDict WHERE lintPropEditMsgId=0),
			                            ''$1'',
			                            k.txtName)),
		                            ''$2'',
		                            ' + @convertedOldValue + ')
	                            ),
	                            k.intKindId
                            FROM vNodeProperty AS p
	                            join tblKind AS k ON p.KindId=k.intKindId
								join NodeCust nc on p.NodeId = nc.NodeId
                            WHERE p.KindId = @kindId and p.InheritedFromNodeId is null
                                and p.NodeId IN (
		                            SELECT intNodeId
		                            FROM tblNode n
		                            WHERE n.lintClassId IN (SELECT lintClassId FROM tblNode WHERE intNodeId=@objectId)
			                            and not exists (
			                            select 1 
			                            from tblNode n2 
				                            join tblNodeParent np on n2.intNodeId=np.lintParentNodeId and np.lintNodeId=n.intNodeId and n2.lintClassId=4
			                            )
		
	                          )'
set @paramDefinitions = N'@personId int, @objectId int, @kindId int'
exec sp_executesql 
	@sql, 
	@paramDefinitions, 
	@personId = @personId,
	@objectId = @objectId,
	@kindId = @kindId";

            using var port = ConnectionScope.Get();

            port.Connection.Execute(sql, new { objectId, kindId, personId }, port.Transaction);
        }
        /// <summary>
        /// All value slots are passed on every call and unset ones go as null.
        /// spUpdatePropertyValue decides which slot applies, and the positional order of the exec
        /// arguments must match its parameter order.
        /// </summary>
        public void Update(int? personId, int objectId, int kindId, string valueString = null, DateTime? valueDate = null, double? valueFloat = null
            , int? valueInt = null)
        {

            var sql = $@"exec spUpdatePropertyValue @objectId, @kindId, @valueString, @valueDate, @valueFloat, @valueInt, @personId";

            using var port = ConnectionScope.Get();

            port.Connection.Execute(sql, new { personId, objectId, kindId, valueString, valueDate, valueFloat, valueInt }, port.Transaction);
        }
        /// <summary>
        /// Copies scanner lockout rules from the classes of the given objects to targetClassId. A
        /// rule is copied only when the target class's default template node belongs to a class
        /// that lists the locking kind. The left join on splt skips rules the target class already
        /// has, and distinct collapses the same rule coming from several objects.
        /// </summary>
        public void RecalcImportedObjectsPropLocks(IEnumerable<int> objectIds, int targetClassId)
        {
            var sql = @"
insert ScannerPropertyLockout (ScannerId,ClassId,LockingKindId,LockedKindId)
select distinct
	spls.ScannerId,
	@targetClassId,
	spls.LockingKindId,
	spls.LockedKindId
from tblNode n
	join ScannerPropertyLockout spls on spls.ClassId=n.lintClassId
	--dest template contains ""locking"" property?
	join tblClass cd on cd.intClassId=@targetClassId
	join tblNode ndt on ndt.intNodeId=cd.DefaultObjectTemplateNodeId
	join ClassKind ck on ck.KindId=spls.LockingKindId and ck.ClassId=ndt.lintClassId
	--------------------------------------------
	left join ScannerPropertyLockout splt on splt.ClassId=@targetClassId and splt.ScannerId=spls.ScannerId and splt.LockingKindId=spls.LockingKindId and splt.LockedKindId=spls.LockedKindId
where splt.id is null
	and n.intNodeId in @objectIds
";

            using var port = ConnectionScope.Get();

            // Dapper expands the IEnumerable bound to "in @objectIds" into one parameter per id.
            // An empty sequence matches no rows.
            port.Connection.Execute(sql, new { objectIds, targetClassId }, port.Transaction);
        }
        /// <summary>
        /// Rebuilds inheritance for the kind across all nodes that share the object's class. Only
        /// ObjectId and KindId are read from property.
        /// </summary>
        public void ChangeInheritable(ObjectProperty property, bool inheritable)
        {
            string sql;
            // Turning inheritance on first deletes inherited rows on the class's nodes so they can
            // become sources. It then adds a source marker to each class node that has no row for
            // the kind. Finally it gives each descendant a row pointing to a class node, but only
            // where that class node is the descendant's marked ancestor with the largest PathLen.
            // Descendants whose class lists the kind, or that already have a row, are left alone.
            if (inheritable)
                sql = @"
                delete nci
                from tblNode n
                join tblNode nClass on nClass.lintClassId = n.lintClassId
                join NodeColumnInheritance nci on nClass.intNodeId = nci.NodeId and nci.KindId = @kindId and nci.InheritedFromNodeId is not null
                where n.intNodeId = @objectId
                
                insert into NodeColumnInheritance (NodeId, KindId, InheritedFromNodeId)
                select nClass.intNodeId, @kindId, NULL
                from tblNode n
                join tblNode nClass on nClass.lintClassId = n.lintClassId
                left join NodeColumnInheritance nciExist on nciExist.NodeId = nClass.intNodeId and nciExist.KindId = @kindId
                where n.intNodeId = @objectId
	                and nciExist.NodeId is null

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
                left join NodeColumnInheritance nciExist on nciExist.NodeId = np.lintNodeId and nciExist.KindId = @kindId
                where n.intNodeId = @objectId and ck.ClassId is null
	                and nciExist.NodeId is null";
            else
                sql = @"
                --delete inheritable
                delete nci
                from tblNode n
                join tblNode nClass on nClass.lintClassId = n.lintClassId
                join NodeColumnInheritance nci on nClass.intNodeId = nci.NodeId and nci.KindId = @kindId
                where n.intNodeId = @objectId
            
                --delete inherited
                delete nci 
                from tblNode n
                join tblNode nClass on nClass.lintClassId=n.lintClassId
                join NodeColumnInheritance nci on nci.InheritedFromNodeId=nClass.intNodeId and nci.KindId = @kindId
                where n.intNodeId = @objectId

                --recalculate property inheritance tree
                insert into NodeColumnInheritance (NodeId, KindId, InheritedFromNodeId)
	            select distinct n.intNodeId, t.KindId, npc.lintParentNodeId
	            from tblNode n
	            join tblNodeParent npc on npc.lintNodeId = n.intNodeId and npc.lintNodeId != npc.lintParentNodeId
	            join tblNode p on p.intNodeId = npc.lintParentNodeId
                join (
	                select
		                np2.lintNodeId,
                        nci2.KindId,
		                max(n2.PathLen) MaxPath
	                from tblNodeParent np2
                        join NodeColumnInheritance nci2 on nci2.NodeId = np2.lintParentNodeId and nci2.InheritedFromNodeId is null and nci2.KindId = @kindId
		                join tblNode n2 on n2.intNodeId=np2.lintParentNodeId
	                where np2.lintNodeId!=np2.lintParentNodeId
	                group by np2.lintNodeId, nci2.KindId
                ) t on t.MaxPath = p.PathLen and t.lintNodeId = n.intNodeId
                left join ClassKind ck on ck.ClassId = n.lintClassId and ck.KindId = t.KindId
                left join NodeColumnInheritance nci on nci.NodeId = npc.lintNodeId and nci.KindId = t.KindId
                where ck.ClassId is null
		            and nci.NodeId is null";

            using var port = ConnectionScope.Get();

            port.Connection.Execute(sql, new { objectId = property.ObjectId, kindId = property.KindId }, port.Transaction);
        }
        /// <summary>
        /// Returns the distinct kinds that any listed object either inherits or owns through its
        /// class's ClassKind rows. ftCommaListToTableIds turns the comma list into ids. In the
        /// inherited branch, the left join gives a null KindId for nodes without inherited rows,
        /// and the inner join to tblKind drops those. Example: "5,7" where both objects own kind 10
        /// returns kind 10 once.
        /// </summary>
        public IEnumerable<tblKind> GetForObjects(string objectIds)
        {
            using var port = ConnectionScope.Get();

            return port.Connection.Query<tblKind>(@"
select distinct k.*
from (
	-- inherited
	select
		n.intNodeId as NodeId,
		nci.KindId
	from tblNode n
		left join NodeColumnInheritance nci on nci.NodeId = n.intNodeId and nci.InheritedFromNodeId is not null		

	union

	-- owned
	select
		n.intNodeId as NodeId,
		ck.KindId
	from tblNode n
		join ClassKind ck on ck.ClassId = n.lintClassId
) p
join tblKind k on k.intKindId = p.KindId
join ftCommaListToTableIds(@objectIds) ids on ids.id = p.NodeId", new { objectIds }, port.Transaction);
        }
        /// <summary>
        /// Fills a Node table variable with the object id when one is given. Otherwise it passes an
        /// empty set to spUpdateNodeSearch along with classId.
        /// </summary>
        public void UpdateNodeSearch(int? objectId = null, int? classId = null)
        {
            var sql = @"
            declare @nodes Node
            if @objectId is not null
                insert into @nodes select @objectId
            exec spUpdateNodeSearch @nodes, @classId";

            using var port = ConnectionScope.Get();

            port.Connection.Execute(sql, new { objectId, classId }, port.Transaction);
        }

        public IEnumerable<NodeProperty> GetAssetPropertiesList(int id, int personId, int localeId, bool isAmAdmin)
        {
            var sql = $@"
declare @nodes Node
insert into @nodes select @nodeId

declare @props NodeProperty
insert into @props
exec [dbo].[spNodeProperty] @nodes, @localeId = @localeId

SELECT * FROM (
    SELECT DISTINCT
        TP.NodeId, 
        TK.LocalizedName Name, 
        TP.TextValue Value, 
        NC.PersonResponsibleForAsset NodeIdValue,
        cast(case when sl.ClassId is not null then 1 else 0 end as bit) Detected, 
        cast(pad.bFromAD as bit) FromAd, 
        cast(case when pad.bCanModify=1 and sl.ClassId is null then 1 else 0 end as bit) as CanModify, 
        TP.InheritedFromNodeId ParentNodeId, 
        TK.bSelectOnly SelectOnly,
        TK.intOrder iOrder,
        TP.Inheritable Inheritable,
        TP.KindId
    FROM @props AS TP
		INNER JOIN NodeCust NC ON NC.NodeId = TP.NodeId
	    INNER JOIN vKindLoc AS TK ON TK.intKindId=TP.KindId and KindLocaleId = @localeId
		INNER JOIN vNodeProperty NP ON NP.NodeId = TP.NodeId AND NP.KindId = TP.KindId
	    INNER JOIN tblNode n on n.intNodeId=TP.NodeId
        LEFT JOIN vPropertyFromAD pad on pad.intNodeId = TP.NodeId and pad.KindId = NP.KindId       
        LEFT JOIN (
            select
                spl.ClassId,
                spl.LockedKindId,
                p.NodeId
            from ScannerPropertyLockout spl
				join tblKind splk on splk.intKindId = spl.LockingKindId
                join @props p on p.KindId=splk.intKindId and isnull(p.TextValue,'')!=''
        ) sl on sl.ClassId=n.lintClassId and sl.LockedKindId=TK.intKindId and sl.NodeId=n.intNodeId
    {(!isAmAdmin ? @"INNER JOIN (
		    select
			    kr.KindId,
			    kr.ClassId
		    from KindRight kr 
			    join tRolePerson rp on rp.liRolePersonRoleId=kr.RoleId and rp.liRolePersonPersonId=@personId
		    group by kr.KindId,kr.ClassId
	    ) kr on kr.KindId=TK.intKindId and (kr.ClassId is null or kr.ClassId=n.lintClassId)" : "")}
    WHERE TP.NodeId=@nodeId) DIS
ORDER BY CASE WHEN DIS.iOrder IS NULL THEN 1 ELSE 0 END, DIS.iOrder, DIS.Name";

            using var port = ConnectionScope.Get();

            // The method's id is bound as @nodeId. personId is always sent but is only referenced
            // when the rights join is included.
            return port.Connection.Query<NodeProperty>(sql, new { nodeId = id, localeId, personId }, port.Transaction);
        }
        /// <summary>
        /// The Latin1_General_CI_AI collation makes the match ignore case and accents, so "price"
        /// matches an existing "Price". QueryFirstOrDefault&lt;bool&gt; returns false when no row
        /// comes back.
        /// </summary>
        public bool ColumnNameExists(string columnName)
        {
            var sql = $@"select TOP 1 1 from tblKind where ColumnName = @columnName COLLATE Latin1_General_CI_AI";

            using var port = ConnectionScope.Get();

            return port.Connection.QueryFirstOrDefault<bool>(sql, new { columnName }, port.Transaction);
        }
        
    }
}
