/*
 * Stores and changes object types, which are rows of tblClass named through tblDict, and moves
 * nodes in tblNode from one type to another, using Dapper over SQL batches. Each method opens a
 * ConnectionScope, runs its SQL on that scope's Connection and passes the scope's Transaction, so
 * the work runs inside whatever transaction the scope carries. The logging methods read each
 * node's current class and own properties. They therefore record a change only if they run before
 * UpdateProps and UnifyNodesPropertiesToTemplate alter that data. Callers that are not AM admins
 * are limited to computer-class nodes in UpdateProps and GetNodesForUnification, and to nodes they
 * may write in GetNodesToEdit.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Infrastructure.Exceptions;
using Mimerex.WebApp.Models.Objects;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Dapper;

namespace Mimerex.WebApp.Repository.AM;

public class ObjectTypeRepository : IObjectTypeRepository
{
    /// <summary>
    /// Overwrites both the icon and the class of one node in a single statement; a null iconId
    /// writes NULL rather than leaving the old icon in place.
    /// </summary>
    public void UpdateNodeClass(int nodeId, int? iconId, int classId)
    {
        const string sql = @"
                update tblNode
                set lintIconId = @iconId, lintClassId = @classId
                where intNodeId = @nodeId";

        using var scope = ConnectionScope.Get();
        scope.Connection.Execute(sql, new { iconId, classId, nodeId }, scope.Transaction);
    }

    public bool ClassNameExists(string className)
    {
        // The COLLATE clause makes the match case-sensitive, so "Printer" and "printer" count as
        // different names. The query yields either a single 1 or no row, and no row maps to 0,
        // which reads as false.
        const string sql = @"
                select top 1 1
                from vClass c 
                 where c.txtClass = @name COLLATE Latin1_General_CS_AS ";

        using var scope = ConnectionScope.Get();
        int res = scope.Connection.QuerySingleOrDefault<int>(sql, new { name = className }, scope.Transaction);
        return res > 0;
    }

    public int Insert(string name, bool computer, int typeId)
    {
        using var scope = ConnectionScope.Get();
        // The new id is max(intClassId)+1, raised to at least 5000. If the highest id is 12 the
        // new class gets 5000; if it is 6000 the new class gets 6001. ObjectNameTemplate is copied
        // from the class given by typeId. The class row and its tblDict name are inserted in one
        // SQL transaction. The final select returns the id, and QueryFirstOrDefault gives 0 if no
        // row comes back.
        int id = scope.Connection.QueryFirstOrDefault<int>(@"
                    declare @classId int
                    select @classId=max(intClassId)+1 from tblClass

                    declare @firstUserClassId int=5000
                    if @classId<@firstUserClassId
	                    set @classId=@firstUserClassId

                    declare @objectNameTemplate nvarchar(max) = (select ObjectNameTemplate from tblClass where intClassId = @typeId)

                    begin
	                    begin tran

	                    insert tblClass (intClassId,bComputer,ObjectNameTemplate)
	                    values (@classId,@isComputer,@objectNameTemplate)

	                    insert tblDict (lintClassId,txtText)
	                    values (@classId,@className)

	                    set nocount off
	                    select @classId NewClassId

	                    commit tran
                    end", new { className = name, isComputer = computer, typeId = typeId }, scope.Transaction);

        return id;
    }

    public void Delete(int? classId)
    {
        // A null id returns before any connection scope is opened, so nothing is deleted.
        if (classId == null)
            return;

        using var scope = ConnectionScope.Get();
        // Deletes the class row and then its dictionary names; both statements use the scope's
        // transaction.
        scope.Connection.Execute(@"delete from tblClass
                        where intClassId = @classId", new { classId = classId }, scope.Transaction);

        scope.Connection.Execute(@"delete from tblDict
                        where lintClassId = @classId", new { classId = classId }, scope.Transaction);
    }

    public int ObjectTypeOccurence(int id, bool template = true)
    {
        // The id passed in is a node id, not a class id. The batch looks up that node's class and
        // counts the nodes of that class whose IsTemplate equals the flag. An unknown node leaves
        // @classId null, which matches no rows, so the result is 0.
        const string sql = @"
                declare @classId int = (select top 1 lintClassId from tblNode where intNodeId = @nodeId)

                select count(*)
                from tblNode n
                where n.lintClassId = @classId and n.IsTemplate = @isTemplate";

        using var scope = ConnectionScope.Get();
        return scope.Connection.QuerySingleOrDefault<int>(sql, new { nodeId = id, isTemplate = template },
            scope.Transaction);
    }

    public bool IsDefaultTemplate(int id)
    {
        // Counts the classes that name this node as their DefaultObjectTemplateNodeId; any count
        // above zero means the node is a default template.
        const string sql = @"
                select count(*)
                from tblNode n
                join tblClass c on c.DefaultObjectTemplateNodeId = n.intNodeId
                where n.intNodeId = @nodeId";

        using var scope = ConnectionScope.Get();
        return scope.Connection.QuerySingleOrDefault<int>(sql, new { nodeId = id }, scope.Transaction) > 0;
    }

    public ObjectTypeModel GetById(int typeId)
    {
        // Both joins are LEFT joins, so a class with no dictionary row or no default template
        // still comes back, with a null Name or IconId. IconId is taken from the default template
        // node, not from the class. QuerySingleOrDefault throws if more than one row returns, so
        // this needs at most one tblDict row per class. An unknown typeId gives null.
        const string sql = @"
                SELECT D.txtText AS Name, C.intClassId AS TypeId, C.bComputer AS Computer, n.lintIconId AS IconId, C.ObjectNameTemplate 
                FROM tblClass C
                LEFT JOIN tblDict D on C.intClassId = D.lintClassId
                LEFT JOIN tblNode n on n.intNodeId = C.DefaultObjectTemplateNodeId
                WHERE C.intClassId = @typeId";

        using var scope = ConnectionScope.Get();
        return scope.Connection.QuerySingleOrDefault<ObjectTypeModel>(sql, new { typeId = typeId }, scope.Transaction);
    }

    public void UpdateDefaultTemplate(int typeId, int nodeId, bool isDefaultTeplate)
    {
        // The node id is written into the SQL text as an integer literal when the flag is set.
        // When it is clear, the literal NULL is written instead, which detaches the class from any
        // default template.
        string sql = @"
                update tblClass
                set DefaultObjectTemplateNodeId = " + (isDefaultTeplate ? nodeId.ToString() : "NULL") + @"
                where intClassId = @typeId";

        using var scope = ConnectionScope.Get();
        scope.Connection.Execute(sql, new { typeId = typeId }, scope.Transaction);
    }

    public int? GetTemplateNodeId(int typeId)
    {
        // Returns null both when the class does not exist and when it has no default template, so
        // callers cannot tell these cases apart.
        const string sql = @"
                SELECT C.DefaultObjectTemplateNodeId
                FROM tblClass C
                WHERE C.intClassId = @typeId";

        using var scope = ConnectionScope.Get();
        return scope.Connection.QuerySingleOrDefault<int?>(sql, new { typeId = typeId }, scope.Transaction);
    }

    public IEnumerable<dynamic> MissingPropertiesVsTemplate(int nodeId, int templateNodeId)
    {
        // spNodeProperty fills @props with the properties of the single node. The result keeps
        // only the node's non-empty values that vNodeProperty marks as its own (not inherited),
        // and whose kind the template does not hold as its own property. The rows list values the
        // node carries that the template lacks, each with the node name and kind name.
        const string sql = @"
	        declare @nodes Node
		    insert into @nodes select @nodeId

	        declare @props NodeProperty

	        insert into @props
	        exec [dbo].[spNodeProperty] @nodes
 
            SELECT n.txtName as NodeName, k.txtName as KindName, p.TextValue as PropertyValue 
                from @props p
                    join tblKind k ON k.intKindId = p.KindId 
				    join tblNode n ON n.intNodeId = p.NodeId
                    join vNodeProperty np on np.NodeId = n.intNodeId and np.KindId = k.intKindId and np.InheritedFromNodeId is null
                WHERE
                    p.NodeId=@nodeId AND p.TextValue != N'' 
                    AND p.KindId NOT IN (                     
                        select np.KindId
                        from vNodeProperty np
                        where np.InheritedFromNodeId is null
                            and np.NodeId = @templateNodeId
	                    )";

        using var scope = ConnectionScope.Get();
        return scope.Connection.Query(sql, new
        {
            nodeId,
            templateNodeId
        }, scope.Transaction);
    }

    public void UnifyNodesPropertiesToTemplate(IEnumerable<int> nodeIds, int templateNodeId, int personId)
    {
        // The class to unify to is read from the template node itself. The SET list is built as
        // one string from the ClassKind rows of that class. For a kind with ColumnName Serial and
        // intKindId 7 it yields n.[Serial]=case when n.[Serial] is null or exists(... KindId = 7
        // and InheritedFromNodeId is not null) then t.[Serial] else n.[Serial] end. So a template
        // value is copied only over empty or inherited values. STUFF removes the leading comma,
        // and FOR XML with TYPE and value() keeps characters such as & unescaped.
        const string sql = @"
            declare @newClassId int = (select lintClassId from tblNode where intNodeId = @templateNodeId)

            declare @nodes Node
            insert into @nodes 
            select n.intNodeId
            from tblNode n
            where n.intNodeId in @nodeIds

            declare @sql nvarchar(max)
            declare @updatePropsNames nvarchar(max)
            select @updatePropsNames = 
	            STUFF((
		            SELECT ',' + 'n.[' + ColumnName + ']=case when n.[' + ColumnName + '] is null or exists(select top 1 1 from NodeColumnInheritance where NodeId = n.NodeId and KindId = ' + cast(intKindId as varchar) + ' and InheritedFromNodeId is not null)
						then t.[' + ColumnName + '] else n.[' + ColumnName + '] end
						'
		            FROM tblKind k
		            JOIN ClassKind ck ON ck.KindId = k.intKindId AND ck.ClassId = @newClassId
		            FOR XML PATH(''), TYPE
	            ).value('.', 'NVARCHAR(MAX)'), 1, 1, '');

            -- Set new properties according to template if not already set
            set @sql = 'UPDATE n SET ' + @updatePropsNames + ' 
	            FROM NodeCust n 
	            JOIN NodeCust t ON t.NodeId=@templateNodeId 
	            JOIN @nodes ns on ns.NodeId = n.NodeId'

            exec sp_executesql @sql, N'@templateNodeId int, @nodes Node READONLY', @templateNodeId = @templateNodeId, @nodes = @nodes

            -- delete inheritable properties, because they are not on new template
            delete nci
            from NodeColumnInheritance nci
            join @nodes n on n.NodeId = nci.NodeId
            left join ClassKind ck on ck.ClassId = @newClassId and ck.KindId = nci.KindId
            where nci.InheritedFromNodeId is null
	            and ck.KindId is null

            -- delete inherited properties from selected objects, because they are not on new template	
            delete nci
            from NodeColumnInheritance nci
            join @nodes n on n.NodeId = nci.InheritedFromNodeId
            left join ClassKind ck on ck.ClassId = @newClassId and ck.KindId = nci.KindId
            where ck.KindId is null

            -- delete inherited properties from parent objects, because they are on new template
            delete nci
            from NodeColumnInheritance nci
            join @nodes n on n.NodeId = nci.NodeId
            join ClassKind ck on ck.ClassId = @newClassId and ck.KindId = nci.KindId
            where nci.InheritedFromNodeId is not null

            -- insert new inheritable properties for selected objects
            insert into NodeColumnInheritance (NodeId, KindId, InheritedFromNodeId)
            select nc.NodeId, ncit.KindId, NULL
            from NodeColumnInheritance ncit
            cross join @nodes nc
            left join NodeColumnInheritance nci on nci.NodeId = nc.NodeId and nci.KindId = ncit.KindId and nci.InheritedFromNodeId is null
            where ncit.InheritedFromNodeId is null
	            and ncit.NodeId = @templateNodeId
	            and nci.NodeId is null

            exec spUpdateNodeCust_Nodes @nodeIdsString
            ";

        using var scope = ConnectionScope.Get();
        // nodeIds is passed twice. Dapper expands the list for the IN clauses, so an empty list
        // matches no nodes. The same ids, joined as "10,11" for nodes 10 and 11, go as one string
        // to spUpdateNodeCust_Nodes at the end of the batch.
        scope.Connection.Query(sql,
            new
            {
                nodeIds,
                templateNodeId,
                personId,
                nodeIdsString = string.Join(",", nodeIds)
            }, scope.Transaction);
    }

    public void LogDeletedProperties(IEnumerable<int> nodeIds, int newTypeId, int personId)
    {
        // The batch reads the nodes' own properties with @inherited = 0, before any unification
        // removes them. It logs one row for each property whose kind is not in the new type's
        // ClassKind. The message comes from the tblDict text with lintPropEditMsgId 0: $1 becomes
        // the kind name and $2 becomes the value, with a null value written as an empty string.
        // For a text "$1 was $2", kind Serial and value AB1, the log reads "Serial was AB1".
        const string sql = @"
            declare @nodes Node
            insert into @nodes 
            select n.intNodeId
            from tblNode n
            where n.intNodeId in @nodeIds

            -- gather current properties
            declare @props NodeProperty	

            insert into @props 
            exec [dbo].[spNodeProperty] @nodes, @inherited = 0

            --Log deleted properties
            INSERT INTO tblLog 
            (
	            lintNodeId,
	            dteLog,
	            liLogPersonId,
	            lintLogKindId,
	            txtLog,
	            KindId
            )
            SELECT
	            P.NodeId,
	            GETUTCDATE(),
	            @personId, 
	            4, /*logkPropertyChanged*/
                (SELECT REPLACE(
		            (SELECT REPLACE(
			            (SELECT txtText FROM tblDict WHERE lintPropEditMsgId=0),
			            '$1',
			            k.txtName)),
		            '$2',
		            CASE WHEN P.TextValue IS NULL THEN '' ELSE P.TextValue END)
	            ),
	            k.intKindId
            FROM @props AS P
	            JOIN tblKind k ON k.intKindId = P.KindId
	            LEFT JOIN ClassKind ckt ON ckt.ClassId = @newTypeId AND ckt.KindId = k.intKindId
            WHERE ckt.ClassId IS NULL
	            AND P.InheritedFromNodeId IS NULL
            ";

        using var scope = ConnectionScope.Get();
        scope.Connection.Execute(sql, new { nodeIds, newTypeId, personId }, scope.Transaction);
    }

    public bool IsComputer(int typeId)
    {
        // An unknown typeId returns no row, which QuerySingleOrDefault turns into false.
        const string sql = @"
                SELECT bComputer 
                FROM tblClass 
                WHERE intClassId=@typeId";

        using var scope = ConnectionScope.Get();
        return scope.Connection.QuerySingleOrDefault<bool>(sql, new { typeId }, scope.Transaction);
    }

    public void LogTypeChange(int nodeId, int currentTypeId, int newTypeId, int personId)
    {
        // One log row for one node. Text 80 from tString has $1 replaced by the current class name
        // and $2 by the new class name, both read from vClass.
        const string sql = @"
                INSERT INTO tblLog 
                (
	                lintNodeId,
	                dteLog,
	                liLogPersonId,
	                lintLogKindId,
	                txtLog
                )
                SELECT
	                @nodeId,
	                GETUTCDATE(),
	                @personId, 
	                4,
	                (SELECT REPLACE(
		                (SELECT REPLACE(
			                (SELECT mString FROM tString WHERE iStringId = 80),
			                '$1',
			                (SELECT txtClass from vClass WHERE intClassId = @currentTypeId))),
		                '$2',
		                (SELECT txtClass from vClass WHERE intClassId = @newTypeId))
	                )";

        using var scope = ConnectionScope.Get();
        scope.Connection.Execute(sql, new { nodeId, currentTypeId, newTypeId, personId }, scope.Transaction);
    }

    public void LogTypeChangeOnNodes(IEnumerable<int> nodeIds, int newTypeId, int personId)
    {
        // Unlike LogTypeChange, the old class name comes from each node's own lintClassId. Nodes
        // already of the new type are skipped. If this runs after UpdateProps, every changed node
        // already holds newTypeId and nothing is logged.
        const string sql = @"
                INSERT INTO tblLog 
                (
	                lintNodeId,
	                dteLog,
	                liLogPersonId,
	                lintLogKindId,
	                txtLog
                )
                SELECT
	                intNodeId,
	                GETUTCDATE(),
	                @personId, 
	                4,
	                (SELECT REPLACE(
		                (SELECT REPLACE(
			                (SELECT mString FROM tString WHERE iStringId = 80),
			                '$1',
			                (SELECT txtClass from vClass WHERE intClassId = lintClassId))),
		                '$2',
		                (SELECT txtClass from vClass WHERE intClassId = @newTypeId))
	                ) as txtLog
                FROM tblNode 
                WHERE intNodeId IN @nodeIds
                    AND lintClassId <> @newTypeId";

        using var scope = ConnectionScope.Get();
        scope.Connection.Execute(sql, new { nodeIds, newTypeId, personId }, scope.Transaction);
    }

    public void RemoveLicAndDetForComputers(IEnumerable<int> nodeIds)
    {
        // The outer cursor visits each listed node. For each node, every license history item is
        // passed to spTakeLicence one at a time, installation history rows for that computer are
        // deleted, and its detection ids are joined into one comma list for spRemoveDetects. The
        // inner cursor is closed and deallocated every round so it can be declared again for the
        // next node. With no detections, STUFF over a null list leaves @DetectIds null, and that
        // null is what spRemoveDetects receives.
        const string sql = @"
                DECLARE @NodeId int
				DECLARE NodeCursor CURSOR FOR 
                    SELECT N.intNodeId 
                    FROM tblNode N
                    WHERE N.intNodeId IN @nodeIds
				OPEN NodeCursor
				FETCH NEXT FROM NodeCursor INTO @NodeId
				WHILE @@FETCH_STATUS = 0
				BEGIN
					--licenses
					DECLARE @LicHistId int
					DECLARE LicHistCursor CURSOR FOR SELECT intLicHistItemId FROM tblLicHistItem WHERE NodeId=@NodeId
 
					OPEN LicHistCursor
					FETCH NEXT FROM LicHistCursor INTO @LicHistId
 
					WHILE @@FETCH_STATUS = 0
					BEGIN
						exec spTakeLicence @LicHistId

						FETCH NEXT FROM LicHistCursor INTO @LicHistId
					END

					CLOSE LicHistCursor
					DEALLOCATE LicHistCursor

					--installations
					DELETE FROM tblInstHist WHERE lintComputerNodeId = @NodeId

					--detections
					DECLARE @DetectIds NVARCHAR(MAX) = (
					SELECT STUFF(
						(
							SELECT ',' + CAST(intDetectId AS NVARCHAR)
							FROM tblDetect 
							WHERE lintComputerNodeId=@NodeId
							FOR XML PATH('')
						), 1, 1, '')
					)
					EXEC dbo.spRemoveDetects @DetectIds

					FETCH NEXT FROM NodeCursor INTO @NodeId
				END

				CLOSE NodeCursor
				DEALLOCATE NodeCursor
                ";

        using var scope = ConnectionScope.Get();
        scope.Connection.Execute(sql, new { nodeIds }, scope.Transaction);
    }

    public IEnumerable<dynamic> GetNodesToEdit(string nodeIds)
    {
        // The ids arrive as one comma-separated string, which is handed to ftCommaListToTableIds;
        // ids with no matching node or class drop out through the inner joins. For a person
        // without the global AMAdmin role, the extra join keeps only nodes listed for them in
        // vPersonNodeRight_Write. personId is always sent, even when that join is left out.
        string sql = $@"
                select 
	                n.intNodeId as NodeId,
	                n.lintClassId as TypeId,
	                c.bComputer as Computer
                from dbo.ftCommaListToTableIds(@nodeIds) ids
	                join tblNode n on n.intNodeId=ids.id
	                join tblClass c on c.intClassId=n.lintClassId
	                {(!PersonPrincipal.CurrentPerson.HaveGlobalRole(RoleBehavior.BehaviorId.AMAdmin)
                    ? "join vPersonNodeRight_Write w on w.liNodeId=n.intNodeId and w.liPersonId=@personId"
                    : "")}";

        using var scope = ConnectionScope.Get();
        return scope.Connection.Query(sql, new { nodeIds, personId = PersonPrincipal.CurrentPersonId },
            scope.Transaction);
    }

    public bool AnyNonComputerNodes(IEnumerable<int> nodeIds)
    {
        // Classes whose bComputer is 0 count as non-computer. The LEFT JOIN acts as an inner join
        // here because the WHERE clause tests C.bComputer. A found node id above zero reads as
        // true, and no row gives 0, which reads as false.
        const string sql = @"
                SELECT TOP 1 
	                N.intNodeId 
                from tblNode N 
	                LEFT JOIN tblClass C ON C.intClassId = N.lintClassId
                WHERE C.bComputer = 0
	                AND N.intNodeId in @nodeIds";

        using var scope = ConnectionScope.Get();
        int res = scope.Connection.QuerySingleOrDefault<int>(sql, new { nodeIds }, scope.Transaction);
        return res > 0;
    }

    public void UpdateProps(int typeId, IEnumerable<int> nodesToEdit, bool isAMAdmin)
    {
        // For non-admins, only nodes whose current class has bComputer = 1 are moved. Both forms
        // skip any node that NodeCust names as a PersonResponsibleForAsset. For nodes 1, 2 and 3,
        // where 2 has a non-computer class and 3 is someone's responsible person, a non-admin
        // moves only node 1 and an admin moves 1 and 2.
        string sql = @"
                update tblNode 
                set lintClassId=@typeId
                where intNodeId in (
	                select intNodeId 
	                from tblNode n
		                join tblClass c on c.intClassId=n.lintClassId and c.bComputer=1
	                where n.intNodeId in @nodesToEdit
		                and n.intNodeId not in (select PersonResponsibleForAsset from NodeCust where PersonResponsibleForAsset is not null)
                )";

        if (isAMAdmin)
            sql = @"
                update tblNode 
                set lintClassId=@typeId
                where intNodeId in @nodesToEdit
	                and intNodeId not in (select PersonResponsibleForAsset from NodeCust where PersonResponsibleForAsset is not null)";

        using var scope = ConnectionScope.Get();
        scope.Connection.Execute(sql, new { typeId, nodesToEdit }, scope.Transaction);
    }

    public IEnumerable<dynamic> GetNodesForUnification(IEnumerable<int> nodesToEdit, bool isAMAdmin)
    {
        // Uses the same filters as UpdateProps. For non-admins the join already keeps only
        // computer classes, so Computer is written as the constant 1. TypeId is whatever class
        // each node holds at the time of the call.
        string sql = $@"
                select 
	                n.intNodeId as NodeId,
	                n.lintClassId as TypeId,
	                {(isAMAdmin
                    ? "c.bComputer as Computer "
                    : "1 as Computer ")
                }from tblNode n 
	            join tblClass c on c.intClassId=n.lintClassId {(isAMAdmin ? "" : "and c.bComputer=1")}where n.intNodeId in @nodesToEdit
	                and n.intNodeId not in (select PersonResponsibleForAsset from NodeCust where PersonResponsibleForAsset is not null)";

        using var scope = ConnectionScope.Get();
        return scope.Connection.Query(sql, new { nodesToEdit, personId = PersonPrincipal.CurrentPersonId },
            scope.Transaction);
    }

    public void SetNodesIcon(IEnumerable<int> nodeIds, int? templateIcon)
    {
        // isnull treats a null icon as 0, so only nodes whose icon differs are written. Null on
        // both sides is skipped, and so is a node icon of 0 when templateIcon is null.
        const string sql = @"
                update tblNode
                set lintIconId = @templateIcon
                where intNodeId in @nodeIds
                    and isnull(lintIconId, 0) <> isnull(@templateIcon, 0)";

        using var scope = ConnectionScope.Get();
        scope.Connection.Execute(sql, new { nodeIds, templateIcon }, scope.Transaction);
    }

    public void CopyTypeProperties(int typeId, int newTypeId)
    {
        // Gives the new type every property kind of the source type by inserting a ClassKind row
        // for each; the source type's rows are left unchanged.
        const string sql = @"
                INSERT INTO ClassKind (ClassId, KindId)
                SELECT @newTypeId, ck.KindId
                FROM ClassKind ck
                WHERE ck.ClassId = @typeId;";

        using var scope = ConnectionScope.Get();
        scope.Connection.Execute(sql, new { typeId, newTypeId }, scope.Transaction);
    }

    public async Task<IEnumerable<dynamic>> GetSpecificClassSuggestionsAsync(IEnumerable<int> classIds,
        CancellationToken cancellationToken = default)
    {
        // A dictionary row matches when either its class id or its lintAllClassObjId is in the
        // list. Id falls back to lintAllClassObjId when the row has no class id. IconId is the
        // lowest icon among that class's template nodes, with class 3 left out of that lookup, and
        // it is null when the class has no template node.
        const string query = @"
			select ISNULL(td.lintClassId,lintAllClassObjId) [Id], txtText [Name], t.IconId [IconId] 
			from tblDict td
			left join (
				select
					o.lintClassId,
					min(o.lintIconId) IconId
				from tblNode o
				where o.IsTemplate = 1 and o.lintClassId != 3
				group by o.lintClassId
			) t on t.lintClassId = td.lintClassId
			where td.lintAllClassObjId in @classIds or td.lintClassId in @classIds";

        using var scope = ConnectionScope.Get();
        // The cancellation token travels inside the CommandDefinition, so cancelling it can stop
        // the query while it runs.
        return await scope.Connection.QueryAsync(new CommandDefinition(query, new { classIds }, scope.Transaction,
            cancellationToken: cancellationToken));
    }
}
