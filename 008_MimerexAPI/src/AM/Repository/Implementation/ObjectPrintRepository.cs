/*
 * Collects data for printing asset objects by running Dapper queries through scopes from the
 * injected context. It returns node trees as XML (properties, notices, history, children), a user
 * node built from plain values, lists of entrusted, responsible and sub-object IDs, flat property
 * rows, relationship flags between two persons, and barcode text. Several methods assemble their
 * SQL from C# flags and values before running it. The row methods first query which property kinds
 * exist, then build a matching column list. Label saving writes HTML onto nodes and PDF documents
 * in one batch, and two async counters read label and template state.
 */
using Mimerex.API.AM.Model.Print;
using Mimerex.API.AM.Repository.Interface;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Implementation;
using Mimerex.Context.DB;
using Mimerex.Global;
using Dapper;
using System.Data;
using System.Xml;
using static Mimerex.API.Common.Model.Database.tblClass;
using static Mimerex.API.Common.Model.Database.tblHistory;

namespace Mimerex.API.AM.Repository.Implementation
{
    /// <summary>
    /// Object print repository
    /// </summary>
    internal class ObjectPrintRepository : RepositoryBase, IObjectPrintRepository
    {
        /// <summary>
        /// Hands the context to RepositoryBase; every method opens its own scope from the inherited
        /// dbContext and disposes it before returning.
        /// </summary>
        public ObjectPrintRepository(IDbContext dbContext) : base(dbContext)
        {

        }
        /// <summary>
        /// Gets  XML node tree data
        /// </summary>
        /// <param name="nodeIds">Comma separated list of functional node IDs</param>
        /// <param name="flags">What data to return</param>
        /// <param name="rootNode">Should we add root node to XML</param>
        /// <param name="usingRights">Restrict data to the user's available objects</param>
        /// <param name="isAmAdmin">The flag if the user is under role 'AM:admin'</param>
        /// <param name="haveAnyAmRole">If the user have any role in asset managment</param>
        /// <param name="personId">User id</param>
        /// <returns>XmlDocument</returns>
        public XmlDocument GetXmlNodeTreeData(string nodeIds, int flags, string rootNode, bool usingRights, bool isAmAdmin, bool haveAnyAmRole, int personId)
        {
            Log.Trace("{NodeIds} {Flags} {RootNode} {UsingRights} {IsAmAdmin} {HaveAnyAmRole} {PersonId}", nodeIds, flags, rootNode, usingRights, isAmAdmin, haveAnyAmRole, personId);

            // When rights are not applied and the user has no asset-management role, nothing is
            // queried. The result is an XmlDocument with no root element, so callers get a null
            // DocumentElement.
            if (!usingRights && !haveAnyAmRole)
            {
                return new XmlDocument();
            }

            // For a non-admin with rights applied, #r first collects readable nodes. Grouping per
            // node with min(bRead)=1 keeps a node only if every right row has bRead 1, so one 0
            // hides it. @nodes then gets the tree descendants of the requested IDs, plus nodes
            // whose responsible person is one of those IDs that are not already present. Both sets
            // are filtered by #r. Non-admins also lose properties of kinds they cannot read; a
            // KindRight row with a null ClassId grants a kind for every class.
            var sql = $@"{(usingRights && !isAmAdmin ?@"
create table
#r(id int primary key)
insert
#r
select r.liNodeId
from vPersonNodeRight r
where r.bRead in(0, 1) and r.liPersonId = @personId
group by r.liPersonId, r.liNodeId
having min(r.bRead) = 1" : "")}

declare @nodes Node
insert into @nodes 
select distinct np.lintNodeId
from ftCommaListToTableIds(@nodeIds) p
join tblNodeParent np on np.lintParentNodeId = p.id
{(usingRights && !isAmAdmin ? "join #r r on r.id = np.lintNodeId" : string.Empty)}

insert into @nodes
select distinct nc.NodeId
from ftCommaListToTableIds(@nodeIds) p
join NodeCust nc on nc.PersonResponsibleForAsset = p.id
{(usingRights && !isAmAdmin ? "join #r r on r.id = nc.NodeId" : string.Empty)}
left join @nodes n on n.NodeId = nc.NodeId
where n.NodeId is null

declare @props NodeProperty	

insert into @props 
exec [dbo].[spNodeProperty] @nodes

-- remove properties that user can't read
{(isAmAdmin ? string.Empty : @"delete p from 
@props p
join tblNode n on p.NodeId=n.intNodeId
left join (
        select
            kr.KindId,
            kr.ClassId
        from KindRight kr 
            join tRolePerson rp on rp.liRolePersonRoleId=kr.RoleId and rp.liRolePersonPersonId=@personId
        group by kr.KindId,kr.ClassId, kr.CanRead
        having max(kr.CanRead)=1
    ) kr on kr.KindId=p.KindId and (kr.ClassId is null or kr.ClassId=n.lintClassId)
where kr.KindId is null")}

--mapa stejna jako v sharp kodu
declare 
	@notice int		= 0x01,
    @history int	= 0x02,
    @ownProp int	= 0x04,
    @inheritedProp int	= 0x08,
    @children int		= 0x10,
    @ownInfo int	= 0x20,
    @inheritedInfo int	= 0x40,
    @specialInfo int	= 0x80,
    @objectNameInfo int	= 0x100,
    @responsibility int	= 0x200

select
	n.intNodeId [nodeId],
    n.txtName [name],
	n.txtPath [path],
	i.txtDesc [icon],
	n.lintClassId [classid],
	c.bComputer [computer],
	n.IsHidden [hidden],
	n.intState [state],
	d.txtText [class],
	case when @flags&@ownProp=@ownProp or @flags&@inheritedProp=@inheritedProp then
		Internal.fnXmlPropList(@props,n.intNodeId,
			case when @flags&@ownProp=@ownProp then 1 else 0 end,
			case when @flags&@inheritedProp=@inheritedProp then 1 else 0 end,
			case when @flags&@inheritedInfo=@inheritedInfo then 1 else 0 end,
			case when @flags&@ownInfo=@ownInfo then 1 else 0 end,
			case when @flags&@specialInfo=@specialInfo then 1 else 0 end)
		else null end [proplist],
	case when @flags&@responsibility=@responsibility then 
		Internal.fnXmlResponsibleList(@props,n.intNodeId,
			case when @flags&@ownProp=@ownProp then 1 else 0 end,
			case when @flags&@inheritedProp=@inheritedProp then 1 else 0 end,
			case when @flags&@inheritedInfo=@inheritedInfo then 1 else 0 end,
			case when @flags&@ownInfo=@ownInfo then 1 else 0 end,
			case when @flags&@specialInfo=@specialInfo then 1 else 0 end,
			case when @flags&@notice=@notice then 1 else 0 end,
			case when @flags&@history=@history then 1 else 0 end) else null end [responsiblefor],
	case when @flags&@notice=@notice then Internal.fnXmlNoticeList(n.intNodeId) else null end [noticelist],
	case when @flags&@history=@history then Internal.fnXmlHistoryList(n.intNodeId) else null end [historylist],
    Internal.fnXmlSwList(n.intNodeId) [swlist],
	case when @flags&@children=@children then Internal.fnXmlNodeList(@props, @nodes, n.intNodeId,
		case when @flags&@ownProp=@ownProp then 1 else 0 end,
			case when @flags&@inheritedProp=@inheritedProp then 1 else 0 end,
			case when @flags&@inheritedInfo=@inheritedInfo then 1 else 0 end,
			case when @flags&@ownInfo=@ownInfo then 1 else 0 end,
			case when @flags&@specialInfo=@specialInfo then 1 else 0 end,
			case when @flags&@notice=@notice then 1 else 0 end,
			case when @flags&@history=@history then 1 else 0 end) else null end [nodelist]
from tblNode n
	join tblClass c on c.intClassId=n.lintClassId
	join tblDict d on d.lintClassId=n.lintClassId
	left join tblIcon i on i.intIconId=n.lintIconId
where n.intNodeId in (select id from ftCommaListToTableIds(@nodeIds))
for xml path('node'), type{rootNode}
{(usingRights && !isAmAdmin ? @"
if object_id('tempdb..#r') is not null drop table #r
" : "")}";

            using var scope = dbContext.GetScope();

            // The flags bits in the SQL must match the C# flag map. For example, flags 0x14
            // (children plus own properties) fills proplist and nodelist and leaves noticelist and
            // historylist null. swlist is built for every node. Only the requested IDs become
            // top-level node elements, while @nodes feeds the nested lists. rootNode is pasted raw
            // right after the FOR XML options, so it must be empty or a valid continuation of
            // them. The timeout is 90 seconds.
            var xmlString = scope.Connection.QueryFirst<string>(sql, new
            {
                flags,
                nodeIds,
                personId
            }, scope.Transaction, 90);

            // LoadXml accepts a single top-level element. When several node elements come back,
            // rootNode has to supply the wrapping root.
            var xml = new XmlDocument();
            xml.LoadXml(xmlString);
            return xml;
        }

        /// <summary>
        /// Gets  XML user data (as node item)
        /// </summary>
        /// <param name="name">User name</param>
        /// <param name="personalNumber">Personal number</param>
        /// <param name="location">Location</param>
        /// <returns>XmlDocument</returns>
        public XmlDocument GetXmlNonDbUserData(string name, string personalNumber, string location)
        {
            Log.Trace("{Name} {PersonalNumber} {Location}", name, personalNumber, location);

            // Builds one user node that does not exist in the database. Each prop row pairs one
            // given value with the tblKind row of a fixed code (5, 74 or 7) and marks it as own.
            // If a code has no kind row, that prop is simply absent. Class data comes from vClass
            // for ClassCode.User. Path, icon, computer, hidden and state get constant values and
            // there is no nodeId element, but the element names match the node tree query.
            var sql = $@"with props as
(
	select
		@name [value],
		k.txtName [kind],
		k.intKindCode [kindcode],
		1 [own]
	from tblKind k
	where k.intKindCode=5
	union all
	select
		@personalNumber,
		k.txtName [kind],
		k.intKindCode [kindcode],
		1 [own]
	from tblKind k
	where k.intKindCode=74
	union all
	select
		@location,
		k.txtName [kind],
		k.intKindCode [kindcode],
		1 [own]
	from tblKind k
	where k.intKindCode=7
)
select
	@name [name],
	'' [path],
	'' [icon],
	c.intClassId [classid],
	0 [computer],
	0 [hidden],
	0 [state],
	c.txtClass [class],
	(select * from props for xml path('prop'), type ) [proplist]
from vClass c
where c.intClassId={(int)ClassCode.User}
for xml path('node')";

            using var scope = dbContext.GetScope();
            // The result is always one node element, so LoadXml gets its single root without any
            // wrapper.
            var xmlString = scope.Connection.QueryFirst<string>(sql, new
            {
                name,
                personalNumber,
                location
            }, scope.Transaction);

            var xml = new XmlDocument();
            xml.LoadXml(xmlString);
            return xml;
        }

        /// <summary>
        /// Gets entrusted ids by node
        /// </summary>
        /// <param name="nodeId"></param>
        /// <returns>list of IDs</returns>
        public IEnumerable<int> GetEntrustedIds(int nodeId)
        {
            Log.Trace("{NodeId}", nodeId);

            // @userNodeId is the user-class ancestor of nodeId with the greatest PathLen. The main
            // select returns active descendants whose class carries an inventory or asset number
            // kind. It keeps a descendant only if it has no responsible person or that person is
            // this user. With no user ancestor, @userNodeId is null, the equality never holds, and
            // only objects with no responsible person are returned.
            var sql = $@"declare @userNodeId int = (
	select top(1) n.intNodeId
	from tblNodeParent as np
	    inner join tblNode as n on n.intNodeId = np.lintParentNodeId and n.lintClassId = {(int)ClassCode.User} -- user
	where np.lintNodeId = @nodeId
	order by n.PathLen desc
)

-- svereny majetek uzivatele
select distinct n.intNodeId
from tblNodeParent as np
	join tblNode n on n.intNodeId = np.lintNodeId
	join tblKind as k on k.intKindCode in (11, 102) -- Inventory number, Asset number
    join ClassKind ck on ck.ClassId=n.lintClassId and ck.KindId=k.intKindId
	join NodeCust nc on nc.NodeId = n.intNodeId
where np.lintParentNodeId = @nodeId -- nadrazeny objekt majetku v libovolne vysce
	and (nc.PersonResponsibleForAsset is null or nc.PersonResponsibleForAsset=@userNodeId)  --responsible for asset is the user itself or nobody
	and n.IsActive = 1
";

            using var scope = dbContext.GetScope();
            // Dapper's Query buffers by default, so the IDs are read before the scope is disposed
            // at return.
            return scope.Connection.Query<int>(sql, new
            {
                nodeId
            }, scope.Transaction);
        }

        /// <summary>
        /// Gets nodeIds of responsible objects of certain user
        /// </summary>
        /// <param name="nodeId">User's node Id</param>
        /// <returns>Node Ids</returns>
        public IEnumerable<int> GetReponsibleIds(int nodeId)
        {
            Log.Trace("{NodeId}", nodeId);

            // Returns active objects whose responsible person is nodeId and that have an inventory
            // or asset number property. The left join with "np.lintNodeId is null" removes objects
            // lying below nodeId in the tree, which leaves responsibility without entrustment, the
            // counterpart of GetEntrustedIds. DISTINCT collapses the duplicate rows produced when
            // an object has both kinds.
            string sql = @"
declare @responsibleForPropertyId int = (select intKindId from tblKind where intKindCode = 145)

-- za co zodpovida
select distinct n.intNodeId
from NodeCust nc
	join tblNode n on n.intNodeId = nc.NodeId
	join tblKind as k on k.intKindCode in (11, 102) -- Inventory number, Asset number
    join vNodeProperty rp on rp.NodeId = n.intNodeId and rp.KindId = k.intKindId 
	left join tblNodeParent np on np.lintNodeId = n.intNodeId and np.lintNodeId != np.lintParentNodeId and np.lintParentNodeId = @nodeId
where nc.PersonResponsibleForAsset = @nodeId
	and np.lintNodeId is null -- neni to svereny majetek uzivatele
	and n.IsActive = 1
";

            using var scope = dbContext.GetScope();
            return scope.Connection.Query<int>(sql, new
            {
                nodeId
            }, scope.Transaction);
        }

        /// <summary>
        /// Gets  sub node ids by id list
        /// </summary>
        /// <param name="idList">Node id list</param>
        /// <returns>IEnumerable of node ids</returns>
        public IEnumerable<int> GetSubNodeIds(IEnumerable<int> idList)
        {
            Log.Trace("{Count}", idList?.Count());

            // Dapper expands "in @idList" into one parameter per element, and an empty list
            // matches no rows. The vNodeProperty and tblKind joins keep only descendants that have
            // an inventory or asset number property.
            string sql = @"
select distinct n.intNodeId
from tblNodeParent as np
	join tblNode as n on n.intNodeId = np.lintNodeId and n.IsActive = 1
	join vNodeProperty as rp on rp.NodeId = np.lintNodeId
	join tblKind as k on k.intKindId = rp.KindId and k.intKindCode in (11, 102) -- Inventory number, Asset number
where np.lintParentNodeId in @idList
";
            using var scope = dbContext.GetScope();
            return scope.Connection.Query<int>(sql, new
            {
                idList
            }, scope.Transaction);
        }

        /// <summary>
        /// Gets  row of printed object data
        /// </summary>
        /// <param name="idList">List Of NodeIds</param>
        /// <param name="propertyPrefix">Property prefix</param>
        /// <returns>IEnumerable of properties</returns>
        public IList<IDictionary<string, object>> GetObjectRows(IEnumerable<int> idList, string propertyPrefix)
        {
            Log.Trace("{Count} {PropertyPrefix}", idList?.Count(), propertyPrefix);

            // Takes two round trips: GetNodeSql queries the property kinds, then the returned SQL
            // is executed here.
            var sql = GetNodeSql(idList, propertyPrefix);

            using var scope = dbContext.GetScope();
            // Each Dapper dynamic row is cast to a dictionary keyed by column alias. Property
            // columns appear under the prefixed kind names.
            return scope.Connection.Query(sql, transaction: scope.Transaction).Select(x => (IDictionary<string, object>)x).ToList();            
        }
        /// <summary>
        /// Gets all dynamic properties and make sql query for properties
        /// </summary>
        /// <param name="idList">List Of NodeIds</param>
        /// <param name="propertyPrefix">Property prefix</param>
        /// <returns>sql query</returns>
        private string GetNodeSql(IEnumerable<int> idList, string propertyPrefix)
        {
            Log.Trace("{Count} {PropertyPrefix}", idList?.Count(), propertyPrefix);

            // The resulting text is placed inside the parentheses of two IN clauses, so it must be
            // a list of integers.
            var idListString = StringLib.ArrayToString(idList);
            // Lists the property kinds found on any tree descendant of the given nodes, not on the
            // nodes alone. Each kind contributes one column to the final select.
            var propertySql = @"
select distinct
	k.intKindId as Id,
	k.txtName as Name,
	k.ColumnName
from tblNode n
	join tblNodeParent np on np.lintParentNodeId = n.intNodeId
	join vNodeProperty p on p.NodeId = np.lintNodeId
	join tblKind k on k.intKindId = p.KindId
where n.intNodeId in (" + idListString + @")
";

            var propertyColumns = string.Empty;
            var separator = string.Empty;

            using var scope = dbContext.GetScope();
                // For each kind, the NodeCust column is read under the alias prefix plus kind
                // name, with "]" doubled to escape it inside brackets. For example, prefix "P_",
                // name "Cost [EUR]" and column Cost become "nc.[Cost] as [P_Cost [EUR]]]". The
                // separator is empty for the first column and ", " after that.
                foreach (var row in scope.Connection.Query(propertySql, transaction: scope.Transaction))
                {
                    string columnName = row.ColumnName;
                    string alias = $"{propertyPrefix}{row.Name}".Replace("]", "]]");
                    var property = $"nc.[{columnName}] as [{alias}]";
                    propertyColumns += $"{separator}{property}";
                    separator = ", ";
                }
            
            // Rows come only from the listed nodes that have an inventory or asset number
            // property. DISTINCT removes the duplicates created by the vNodeProperty join. Sorting
            // by class, then name, then ID gives a stable print order.
            return $@"
select distinct
	n.intNodeId [NodeId],
	n.txtName [Name],
	nd.txtText [Class],
	n.txtPath [Path],
    n.AssetLabelHtml [AssetLabelHtml],
    {propertyColumns}
from tblNode n
	join tblDict nd on nd.lintClassId=n.lintClassId
	join vNodeProperty rp on rp.NodeId = n.intNodeId
	join tblKind as k on k.intKindId = rp.KindId and k.intKindCode in (11, 102) -- Inventory number, Asset number
    join NodeCust nc on nc.NodeId = n.intNodeId
where n.intNodeId in ({idListString})
order by [Class], [Name], [NodeId]
";
        }

        /// <summary>
        /// Returns the property row of one object. First throws when the query yields no row.
        /// </summary>
        public IDictionary<string, object> GetUserRow(int objectId, string propertyPrefix)
        {
            Log.Trace("{ObjectId} {PropertyPrefix}", objectId, propertyPrefix);

            var sql = GetUserSql(objectId, propertyPrefix);

            using var scope = dbContext.GetScope();
            return scope.Connection.Query(sql, transaction: scope.Transaction)
                .Select(x => (IDictionary<string, object>)x).First();
        }

        /// <summary>
        /// Unlike GetNodeSql, the kinds here come from the object itself. The integer objectId is
        /// formatted directly into both statements rather than passed as a parameter.
        /// </summary>
        private string GetUserSql(int objectId, string propertyPrefix)
        {
            Log.Trace("{ObjectId} {PropertyPrefix}", objectId, propertyPrefix);

            var propertySql = @$"
select distinct
	k.intKindId as Id,
	k.txtName as Name,
	k.ColumnName
from tblNode n
	join vNodeProperty p on p.NodeId = n.intNodeId
	join tblKind k on k.intKindId = p.KindId
where n.intNodeId = {objectId}
";

            var propertyColumns = string.Empty;
            var separator = string.Empty;

            using var scope = dbContext.GetScope();
            foreach (var row in scope.Connection.Query(propertySql, transaction: scope.Transaction))
            {
                string columnName = row.ColumnName;
                string alias = $"{propertyPrefix}{row.Name}".Replace("]", "]]");
                var property = $"nc.[{columnName}] as [{alias}]";
                propertyColumns += $"{separator}{property}";
                separator = ", ";
            }
            return $@"
select distinct
    {propertyColumns}
from NodeCust nc
where nc.NodeId = {objectId}";
        }

        /// <summary>
        /// Gets is Visible flags for AR
        /// </summary>
        /// <param name="originatorId"></param>
        /// <param name="receiverId"></param>
        /// <param name="objectIds">Comma list of ids</param>
        public (bool receiverEntrusted, bool receiverResponsible, bool originatorEntrusted, bool originatorResponsible) GetAssetsRelationships(int originatorId, int receiverId, string objectIds)
        {
            Log.Trace("{OriginatorId} {ReceiverId} {ObjectIds}", originatorId, receiverId, objectIds);

            // Each descendant of each listed object gets four 0/1 values, and max over all rows
            // turns each into "true if any object qualifies". ReceiverEntrusted means the object
            // lies under the receiver. ReceiverResponsible means the receiver is responsible
            // through an own or inherited property, and the object is active and not under any
            // user node. The originator flags look at the node named in the object's latest move
            // history entry.
            var sql = $@"select
	max(ReceiverEntrusted) ReceiverEntrusted,
	max(ReceiverResponsible) ReceiverResponsible,
	max(OriginatorEntrusted) OriginatorEntrusted,
	max(OriginatorResponsible) OriginatorResponsible
from (
select
	case when rnp.lintNodeId is not null then 1 else 0 end ReceiverEntrusted,
	case when r2.intNodeId is not null then 1 else 0 end ReceiverResponsible,
	case when onp.lintNodeId is not null then 1 else 0 end OriginatorEntrusted,
	case when (r4.lintNodeId is not null --inherited
			and r5.intNodeId is null)	--not masked by own prop
		or (r5.PersonResponsibleForAsset=@originatorId) --own prop set to originator
		then 1 else 0 end OriginatorResponsible
from ftCommaListToTableIds(@objectIds) ids
	join tblNodeParent cho on cho.lintParentNodeId=ids.id
	--at now as receiver entrusted
	left join tblNodeParent rnp on rnp.lintNodeId=cho.lintNodeId and rnp.lintParentNodeId=@receiverId

	--at now, receiver is responsible for
	left join (
		select
			n.intNodeId
		from NodeCust nc
			join tblNode n on n.intNodeId=nc.NodeId
			join tblKind k on k.intKindCode=@kindCode
			left join ClassKind ck on ck.ClassId=n.lintClassId and ck.KindId=k.intKindId
			left join NodeColumnInheritance nci on nci.NodeId=n.intNodeId and nci.InheritedFromNodeId is not null
		where nc.PersonResponsibleForAsset=@receiverId
			and (ck.KindId is not null or nci.NodeId is not null)	--own property or inherited
			--not a child object of the 'user'
			and not exists(
				select 1 
				from tblNodeParent np
					join tblNode u on u.intNodeId=np.lintParentNodeId and u.lintClassId=@userClassId
				where np.lintNodeId=n.intNodeId
			)
			and n.IsActive=1
	) r2 on r2.intNodeId=cho.lintNodeId

	--move history - last entry
	outer apply (
		select top 1
			h.lintOp2NodeId	MovedFromNodeId
		from tblHistory h
		where h.lintNodeId=cho.lintNodeId
			and h.intFlags=@historyFlag
		order by h.dteDateTime desc
	) lastMovedHist

	--before last move, it was entrusted by originator
	left join tblNodeParent onp on onp.lintParentNodeId=@originatorId and onp.lintNodeId=lastMovedHist.MovedFromNodeId

	--exists any parent object with inherited 'Person responsible for asset' property on template
	left join (
		select
			np.lintNodeId
		from tblNodeParent np
			join tblNode n on n.intNodeId=np.lintParentNodeId
			join tblKind k on k.intKindCode=@kindCode
			join ClassKind ck on ck.ClassId=n.lintClassId and ck.KindId=k.intKindId
			join NodeColumnInheritance nci on nci.NodeId=n.intNodeId and nci.InheritedFromNodeId is null
			join NodeCust nc on nc.NodeId=np.lintParentNodeId
		where nc.PersonResponsibleForAsset=@originatorId
			--not a child object of the 'user'
			and not exists(
				select 1 
				from tblNodeParent npu
					join tblNode u on u.intNodeId=npu.lintParentNodeId and u.lintClassId=@userClassId
				where npu.lintNodeId=np.lintNodeId
			)
	) r4 on r4.lintNodeId=lastMovedHist.MovedFromNodeId

	--the object have 'Person responsible for asset' property on itself
	left join (
		select
			n.intNodeId,
			nc.PersonResponsibleForAsset
		from NodeCust nc
			join tblNode n on n.intNodeId=nc.NodeId
			join tblKind k on k.intKindCode=@kindCode
			join ClassKind ck on ck.ClassId=n.lintClassId and ck.KindId=k.intKindId
	) r5 on r5.intNodeId=cho.lintNodeId
) t";

            using var scope = dbContext.GetScope();
            // OriginatorEntrusted holds when that moved-from node was under the originator.
            // OriginatorResponsible holds when that node inherited the originator's responsibility
            // from a template parent that has no own property on the object, or when the object's
            // own property names the originator. The property kind is passed as code 145, and
            // Dapper sends the enum values as their integers. FirstOrDefault yields an all-false
            // tuple when no row returns.
            return scope.Connection.Query<(bool receiverEntrusted, bool receiverResponsible, bool originatorEntrusted, bool originatorResponsible)>(sql, new
            {
                originatorId,
                receiverId,
                objectIds,
                kindCode = 145,
                historyFlag = HistoryFlags.MoveTo,
                userClassId = ClassCode.User
            }, scope.Transaction, commandTimeout: 90).FirstOrDefault();
        }

        /// <summary>
        /// Gets asset code data (inventory, serial or asset number) for given nodes
        /// </summary>
        /// <param name="nodeIds">Ids of nodes for which asset code data should be taken</param>
        /// <param name="barcodeSourcePropertyKindId">If not null, there won't be taken asset code data of node, but value of node property with given kindId</param>
        /// <returns></returns>
        public IEnumerable<AssetCodeData> GetAssetCodeData(IEnumerable<int> nodeIds, int? barcodeSourcePropertyKindId)
        {
            // Despite its name, this holds the kind ID or the literal "null", spliced into
            // "declare @kindId int=...". For example, 42 gives "@kindId int=42". Being an int?, it
            // can only produce digits or null.
            var idListString = $"{barcodeSourcePropertyKindId ?? (object)"null"}";

            using var scope = dbContext.GetScope();
            // #ids is dropped first so a temp table left in the same session cannot break the
            // create. With a kind ID, the dynamic command reads the NodeCust column named by that
            // kind's ColumnName and turns empty strings into null. Without one, it joins the
            // non-empty inventory, serial and asset numbers with ";" and STUFF strips the leading
            // one. For example, "INV1", "" and "A7" give ";INV1;A7", then "INV1;A7". Quotes are
            // doubled because the command is itself a string literal.
            return scope.Connection.Query<AssetCodeData>(@"if object_id('tempdb..#ids') is not null drop table #ids
create table #ids (id int primary key)
insert #ids select id from ftCommaListToTableIds(@nodeIds)

declare @kindId int=" + idListString + @"
declare @cmd nvarchar(max)
if @kindId is not null
	select @cmd=N'select NodeId,nullif('+ColumnName+','''') Data from NodeCust nc join #ids ids on ids.id=nc.NodeId'
	from tblKind 
	where intKindId=@kindId
else
	select @cmd=N'select 
    nc.NodeId,
    stuff((
    case when isnull(nc.InventoryNumber,'''')!='''' then '';''+nc.InventoryNumber else '''' end+
        case when isnull(nc.SerialNumber,'''')!='''' then '';''+nc.SerialNumber else '''' end+
        case when isnull(nc.AssetNumber,'''')!='''' then '';''+nc.AssetNumber else '''' end),1,1,'''') Data
from NodeCust nc
	join #ids ids on ids.id=nc.NodeId'


exec sp_executesql @cmd", new
            {
                nodeIds = string.Join(',', nodeIds)
            }, scope.Transaction);
        }

        /// <summary>
        /// Saves label objects to target objects
        /// </summary>
        /// <param name="labels">Asset label objects</param>
        /// <param name="overwriteLabels">Should be asset labels saved to target objects even if they already have a label</param>
        /// <param name="personId">User id</param>
        public void SaveLabels(IEnumerable<AssetLabelModel> labels, bool overwriteLabels, int personId)
        {
            // The columns are added in the order and types the dbo.AssetLabel table type expects;
            // table-valued parameters match columns by position.
            using var dataTable = new DataTable();
            dataTable.Columns.Add("NodeId", typeof(int));
            dataTable.Columns.Add("PrintTemplateId", typeof(int));
            dataTable.Columns.Add("Html", typeof(string));
            dataTable.Columns.Add("AssetLabelName", typeof(string));
            dataTable.Columns.Add("PdfFile", typeof(byte[]));
            foreach (var label in labels)
            {
                dataTable.Rows.Add(label.NodeId, label.PrintTemplateId, label.Html, label.AssetLabelName, label.PdfFile);
            }
            // The update sets the label HTML on every labelled node, or only on nodes without HTML
            // when overwriting is off. The merge keeps at most one asset-label document per node:
            // an existing one is replaced only when overwriting is on, and a missing one is always
            // inserted. With overwriting off, a node keeps its old HTML but still gets a PDF
            // document if it had none. Timestamps are UTC.
            var sql = $"update n\r\n" +
                "set n.AssetLabelHtml=l.Html\r\n" +
                "from tblNode n\r\n" +
                "    join @labels l on l.NodeId=n.intNodeId\r\n" +
                $"    {(overwriteLabels ? "" : "where n.AssetLabelHtml is null")}\r\n" +
                @"
merge into tDocument as t
using @labels as s
on t.NodeId = s.NodeId and t.IsAssetLabel = 1
when matched and @overwriteLabels=1 then
    update set t.oDocument=s.PdfFile, t.Created=getutcdate(), t.CreatedByPersonId=@personId
when not matched then
    insert (sDocument, sDocumentContentType, oDocument, NodeId, Created, CreatedByPersonId, IsAssetLabel)
    values (s.AssetLabelName, 'application/pdf', s.PdfFile, s.NodeId, getutcdate(), @personId, 1);";

            using var scope = dbContext.GetScope();
            // Both statements run as one batch in the scope's transaction, with the labels sent as
            // a table-valued parameter.
            scope.Connection.Execute(sql, new {
                labels = dataTable.AsTableValuedParameter("dbo.AssetLabel"),
                overwriteLabels,
                personId
            }, scope.Transaction);
        }

        /// <summary>
        /// Determines whether custom asset label exists (that exists template that doesn't belong to built-in administrator)
        /// </summary>
        /// <param name="cancellationToken">CancellationToken</param>
        /// <returns>Boolean value</returns>
        public async Task<bool> CustomAssetLabelExists(CancellationToken cancellationToken)
        {
            Log.Trace("");

            // Counts print templates of type 6 whose last modifier is not a system person. Any
            // count above zero yields true.
            var sql = @"select count(*)
from PrintReportTemplate prt
join tPerson p on p.iPersonId = prt.LastModifiedByPersonId
where prt.PrintReportTemplateTypeId = 6
	and p.bPersonSystem = 0";


            using var scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int>(
                new CommandDefinition(sql, transaction: scope.Transaction, cancellationToken: cancellationToken)) > 0;
        }

        /// <summary>
        /// Gets number of objects with asset label generated
        /// </summary>
        /// <param name="cancellationToken">CancellationToken</param>
        /// <returns>Number of objects with asset label generated</returns>
        public async Task<int> GetNumberOfObjectsWithAssetLabelGenerated(CancellationToken cancellationToken)
        {
            Log.Trace("");

            // Counts nodes whose AssetLabelHtml is set, the column that SaveLabels fills.
            var sql = "select count(*) from tblNode where AssetLabelHtml is not null";

            using var scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int>(
                new CommandDefinition(sql, transaction: scope.Transaction, cancellationToken: cancellationToken));
        }
    }
}
