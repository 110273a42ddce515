/*
 * Reads and writes the data behind asset printing. It turns object trees into XML with one large
 * SQL batch, finds the objects a person is entrusted with or responsible for, builds property rows
 * whose columns are found at run time, relates assets to an originator and a receiver, collects
 * barcode text and stores generated labels. Every method opens its own scope from the database
 * context and runs on that scope's connection and transaction, so no state lasts between calls.
 * The row builders work in two passes: one query lists the property kinds present, and their
 * column names are then spliced into a second query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Mimerex.API.AM.Model.Print;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.AM.Repository;

/// <summary>
/// The dbContext that every method scopes from comes in through the base constructor.
/// </summary>
internal class ObjectPrintRepository : RepositoryBase, IObjectPrintRepository
{
	public ObjectPrintRepository(IDbContext dbContext)
		: base(dbContext)
	{
	}

	/// <summary>
	/// nodeIds is a comma-separated id list and flags is a bitmask using the values declared at the
	/// top of the batch. rootNode is appended verbatim after the FOR XML PATH('node'), TYPE clause,
	/// so it can only add further FOR XML options.
	/// </summary>
	public XmlDocument GetXmlNodeTreeData(string nodeIds, int flags, string rootNode,
		bool usingRights, bool isAmAdmin, bool haveAnyAmRole, int personId)
	{
		Log.Trace("{NodeIds} {Flags} {RootNode} {UsingRights} {IsAmAdmin} {HaveAnyAmRole} {PersonId}",
			nodeIds, flags, rootNode,
			usingRights, isAmAdmin, haveAnyAmRole, personId);

		// When rights are not checked, the caller must hold some AM role. Without one, a document
		// with no root element is returned and no query runs.
		if (!usingRights && !haveAnyAmRole)
			return new XmlDocument();		// empty.

		// Example: flags 0x1C (ownProp, inheritedProp and children) collects the descendants of
		// the given nodes, adds objects whose responsible person is one of the ids (skipping those
		// already in #objects, which keeps the primary key intact), and nests child node lists.
		// Without the children bit, only the given ids found in tblNode are used. Non-admins lose
		// every property whose kind none of their roles may read, either for any class or for the
		// node's class. The outer select still yields one element per given id, and children
		// appear only inside nodelist.
		string cmdSql = $@"--same map as c# code
declare 
	@notice int			= 0x01,
    @history int		= 0x02,
    @ownProp int		= 0x04,
    @inheritedProp int	= 0x08,
    @children int		= 0x10,
    @ownInfo int		= 0x20,
    @inheritedInfo int	= 0x40,
    @specialInfo int	= 0x80,
    @objectNameInfo int	= 0x100,
    @responsibility int	= 0x200

if object_id('tempdb..#objects') is not null drop table #objects
create table #objects (id int primary key)

if @flags&@children=@children
begin
	--entrusted asset (child objects)
	insert #objects
	select distinct lintNodeId 
	from tblNodeParent np
		join ftCommaListToTableIds(@nodeIds) p on p.id=np.lintParentNodeId

	--objects where user is responsible to
	insert #objects
	select distinct nc.NodeId
	from ftCommaListToTableIds(@nodeIds) p
		join NodeCust nc on nc.PersonResponsibleForAsset=p.id
		left join #objects n on n.id=nc.NodeId
	where n.id is null

	if @usingRights=1 and @isAmAdmin=0
	begin
		if object_id('tempdb..#objectsRights') is not null drop table #objectsRights
		create table #objectsRights (id int primary key, canWrite int, canMove int, canDelete int, canCreate int)
		exec Internal.spPersonNodeRights @personId
	end
end
else
begin
	insert #objects
	select intNodeId 
	from tblNode n 
		join ftCommaListToTableIds(@nodeIds) ids on ids.id=n.intNodeId
end

declare @nodes Node

if @flags&@children=@children and @usingRights=1 and @isAmAdmin=0
	insert @nodes select id from #objectsRights
else
	insert @nodes select id from #objects

declare @props NodeProperty	

insert into @props 
exec spNodeProperty @nodes

-- remove properties that user can't read
if @isAmAdmin=0
	delete p 
	from @props p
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
	where kr.KindId is null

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
    join ftCommaListToTableIds(@nodeIds) ids on ids.id=n.intNodeId
	join tblClass c on c.intClassId=n.lintClassId
	join tblDict d on d.lintClassId=n.lintClassId
	left join tblIcon i on i.intIconId=n.lintIconId
for xml path('node'), type" + rootNode;

		using (var scope = dbContext.GetScope())
		{
			// The batch's @ variables are filled by name from the anonymous object, and the
			// timeout is 90 seconds. QueryFirst reads the single XML column of the first row as
			// text.
			string resultXml = scope.Connection.QueryFirst<string>(cmdSql, new { usingRights, nodeIds, personId, isAmAdmin, flags }, transaction: scope.Transaction, commandTimeout: 90);

			XmlDocument xmlResult = new XmlDocument();
			xmlResult.LoadXml(resultXml);

			return xmlResult;
		}
	}

	/// <summary>
	/// Builds one node element, shaped like GetXmlNodeTreeData's output, for class 7 without
	/// reading any stored object. Its property list holds the three given values, each paired with
	/// the name and code of a kind found by a fixed kind code and marked as own. When a kind code
	/// has no tblKind row, that property is left out.
	/// </summary>
	public XmlDocument GetXmlNonDbUserData(string name, string personalNumber, string location)
	{
		Log.Trace("{Name} {PersonalNumber} {Location}", name, personalNumber, location);

		string cmdSql = @"with props as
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
where c.intClassId=7
for xml path('node')";

		using (var scope = dbContext.GetScope())
		{
			string resultXml = scope.Connection.QueryFirst<string>(cmdSql, new { name, personalNumber, location }, transaction: scope.Transaction);

			XmlDocument xmlResult = new XmlDocument();
			xmlResult.LoadXml(resultXml);

			return xmlResult;
		}
	}

	public IEnumerable<int> GetEntrustedIds(int nodeId)
	{
		Log.Trace("{NodeId}", nodeId);

		string cmdSql = @"declare @userNodeId int = (
	select top(1) n.intNodeId
	from tblNodeParent as np
	    inner join tblNode as n on n.intNodeId = np.lintParentNodeId and n.lintClassId = 7 -- user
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
	left join vPersonalMonitors pm on pm.NodeId = n.intNodeId
where np.lintParentNodeId = @nodeId -- nadrazeny objekt majetku v libovolne vysce
	and (nc.PersonResponsibleForAsset is null or nc.PersonResponsibleForAsset=@userNodeId)  --responsible for asset is the user itself or nobody
	and n.IsActive = 1
	and pm.NodeId is null
";

		using (var scope = dbContext.GetScope())
		{
			// buffered: true reads all rows before the scope is disposed, so the returned sequence
			// can still be enumerated after the method returns.
			var result = scope.Connection.Query<int>(cmdSql, new { nodeId }, transaction: scope.Transaction, buffered: true);
			return result;
		}
	}

	/// <summary>
	/// Returns the active, non-monitor objects that have an inventory or asset number value and
	/// name nodeId as the responsible person, but are not below nodeId in tblNodeParent. The
	/// inequality in the left join keeps an object's row for itself from excluding it.
	/// </summary>
	public IEnumerable<int> GetReponsibleIds(int nodeId)
	{
		Log.Trace("{NodeId}", nodeId);
		
		string cmdSql = @"
declare @responsibleForPropertyId int = (select intKindId from tblKind where intKindCode = 145)

-- za co zodpovida
select distinct n.intNodeId
from NodeCust nc
	join tblNode n on n.intNodeId = nc.NodeId
	join tblKind as k on k.intKindCode in (11, 102) -- Inventory number, Asset number
    join vNodeProperty rp on rp.NodeId = n.intNodeId and rp.KindId = k.intKindId 
	left join tblNodeParent np on np.lintNodeId = n.intNodeId and np.lintNodeId != np.lintParentNodeId and np.lintParentNodeId = @nodeId
	left join vPersonalMonitors pm on pm.NodeId = n.intNodeId
where nc.PersonResponsibleForAsset = @nodeId
	and np.lintNodeId is null -- neni to svereny majetek uzivatele
	and n.IsActive = 1
	and pm.NodeId is null
";

		using (var scope = dbContext.GetScope())
		{
			var result = scope.Connection.Query<int>(cmdSql, new { nodeId }, transaction: scope.Transaction, buffered: true);
			return result;
		}
	}

	/// <summary>
	/// Returns the distinct descendants of any listed id that have an inventory or asset number
	/// property and are not personal monitors.
	/// </summary>
	public IEnumerable<int> GetSubNodeIds(IEnumerable<int> idList)
	{
		Log.Trace("{Count}", idList?.Count());

		string cmdSql = @"select distinct n.intNodeId
from tblNodeParent as np
    join ftCommaListToTableIds(@nodeIds) ids on ids.id=np.lintParentNodeId
    join tblNode as n on n.intNodeId = np.lintNodeId
    join vNodeProperty as rp on rp.NodeId = np.lintNodeId
    join tblKind as k on k.intKindId = rp.KindId and k.intKindCode in (11, 102) -- Inventory number, Asset number
	left join vPersonalMonitors pm on pm.NodeId = n.intNodeId
where 
    pm.NodeId is null";

		using (var scope = dbContext.GetScope())
		{
			// The ids are joined with commas to match the list form that ftCommaListToTableIds is
			// given throughout this class.
			var result = scope.Connection.Query<int>(cmdSql, new { nodeIds = string.Join(',', idList) }, transaction: scope.Transaction, buffered: true);
			return result;
		}
	}

	/// <summary>
	/// Each Dapper row is cast to a dictionary keyed by column name: NodeId, Name, Class, Path,
	/// AssetLabelHtml, plus one key per property kind named by the prefix and the kind name.
	/// </summary>
	public IList<IDictionary<string, object>> GetObjectRows(IEnumerable<int> idList, string propertyPrefix)
	{
		Log.Trace("{Count} {PropertyPrefix}", idList?.Count(), propertyPrefix);

		string cmdSql = GetNodeSql(idList, propertyPrefix);

		using (var scope = dbContext.GetScope())
		{
			var result = scope.Connection.Query(cmdSql, transaction: scope.Transaction);
			return result.Select(x => (IDictionary<string, object>)x).ToList();
		}
	}

	/// <summary>
	/// The first query lists the distinct kinds that have property values on objects below the
	/// given ids. ColumnName names the NodeCust column holding each kind, and it becomes a select
	/// item in the returned query.
	/// </summary>
	private string GetNodeSql(IEnumerable<int> idList, string propertyPrefix)
	{
		Log.Trace("{Count} {PropertyPrefix}", idList?.Count(), propertyPrefix);

		string idsJoined = Mimerex.Global.StringLib.ArrayToString(idList);

		string cmd = $@"
select distinct
	k.intKindId as Id,
	k.txtName as Name,
	k.ColumnName
from tblNode n
	join tblNodeParent np on np.lintParentNodeId = n.intNodeId
	join vNodeProperty p on p.NodeId = np.lintNodeId
	join tblKind k on k.intKindId = p.KindId
where n.intNodeId in ({idsJoined})
";

		string kindProperties = string.Empty;
		// The separator starts empty so the first item gets no leading comma; after that each item
		// is preceded by ", ".
		string separator = string.Empty;

		using (var scope = dbContext.GetScope())
		{
			var properties = scope.Connection.Query(cmd, transaction: scope.Transaction);

			foreach (var property in properties)
			{
				string kindId = property.ColumnName;
				string kindName = property.Name;

				// Closing brackets in the alias are doubled so the alias stays one bracketed name.
				// Example: prefix "p_" and kind "Size [cm]" give [p_Size [cm]]].
				kindProperties += $"{separator}nc.[{kindId}] as [{(propertyPrefix + kindName).Replace("]", "]]")}]";
				separator = ", ";
			}
		}

		// Only listed objects that have an inventory or asset number property are returned.
		// distinct folds the extra rows that the vNodeProperty join produces per object, and rows
		// are sorted by class, name and id.
		return $@"
select distinct
	n.intNodeId [NodeId],
	n.txtName [Name],
	nd.txtText [Class],
	n.txtPath [Path],
    n.AssetLabelHtml [AssetLabelHtml],
    {kindProperties}
from tblNode n
	join tblDict nd on nd.lintClassId=n.lintClassId
	join vNodeProperty rp on rp.NodeId = n.intNodeId
	join tblKind as k on k.intKindId = rp.KindId and k.intKindCode in (11, 102) -- Inventory number, Asset number
    join NodeCust nc on nc.NodeId = n.intNodeId
where n.intNodeId in ({idsJoined})
order by [Class], [Name], [NodeId]
";
	}

	/// <summary>
	/// First throws InvalidOperationException when NodeCust has no row for objectId.
	/// </summary>
	public IDictionary<string, object> GetUserRow(int objectId, string propertyPrefix)
	{
		Log.Trace("{ObjectId} {PropertyPrefix}", objectId, propertyPrefix);

		string cmdSql = GetUserSql(objectId, propertyPrefix);

		using (var scope = dbContext.GetScope())
		{
			var result = scope.Connection.Query(cmdSql, transaction: scope.Transaction);
			return result.Select(x => (IDictionary<string, object>)x).First();
		}
	}

	/// <summary>
	/// Follows the same two passes as GetNodeSql, but the kinds are those present on the object
	/// itself, and the result holds only property columns.
	/// </summary>
	private string GetUserSql(int objectId, string propertyPrefix)
	{
		Log.Trace("{ObjectId} {PropertyPrefix}", objectId, propertyPrefix);

		string cmd = $@"
select distinct
	k.intKindId as Id,
	k.txtName as Name,
	k.ColumnName
from tblNode n
	join vNodeProperty p on p.NodeId = n.intNodeId
	join tblKind k on k.intKindId = p.KindId
where n.intNodeId = {objectId}
";

		string kindProperties = string.Empty;
		string separator = string.Empty;

		using (var scope = dbContext.GetScope())
		{
			var properties = scope.Connection.Query(cmd, transaction: scope.Transaction);

			foreach (var property in properties)
			{
				string kindId = property.ColumnName;
				string kindName = property.Name;

				kindProperties += $"{separator}nc.[{kindId}] as [{(propertyPrefix + kindName).Replace("]", "]]")}]";
				separator = ", ";
			}
		}

		return $@"
select distinct
    {kindProperties}
from NodeCust nc
where nc.NodeId = {objectId}";
	}

	/// <summary>
	/// Each result flag is the max over every object below the listed ids. Example: of two objects,
	/// one below the receiver and one not, ReceiverEntrusted is max(1,0)=1, true. The originator
	/// flags look at the node an object was last moved from, taken from its newest MoveTo history
	/// entry. OriginatorResponsible holds when that former node is below an ancestor assigned to
	/// the originator through kind 145 and the object has no own kind-145 value, or when the
	/// object's own value is the originator.
	/// </summary>
	public (bool ReceiverEntrusted, bool ReceiverResponsible, bool OriginatorEntrusted, bool OriginatorResponsible) GetAssetsRelationships(int originatorId, int receiverId, string objectIds)
	{
		Log.Trace("{OriginatorId} {ReceiverId} {ObjectIds}", originatorId, receiverId, objectIds);
		string sql = $@"select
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

		using (var scope = dbContext.GetScope())
		{
			// The enum values are passed as the flag and class parameters. FirstOrDefault takes
			// the one row that the outer aggregate produces.
			return scope.Connection.Query<(bool ReceiverEntrusted, bool ReceiverResponsible, bool OriginatorEntrusted, bool OriginatorResponsible)>(sql, new
			{
				originatorId,
				receiverId,
				objectIds,
				kindCode = 145,
				historyFlag = tblHistory.HistoryFlags.MoveTo,
				userClassId = tblClass.ClassCode.User,
			}, transaction: scope.Transaction, commandTimeout: 90).FirstOrDefault();
		}
	}

	/// <summary>
	/// idColumn renders either "null" or the kind id as a number into the batch's declare, which
	/// selects one of the two dynamic queries.
	/// </summary>
	public IEnumerable<AssetCodeData> GetAssetCodeData(IEnumerable<int> nodeIds, int? barcodeSourcePropertyKindId)
	{
		var idColumn = !barcodeSourcePropertyKindId.HasValue ? "null" : $"{barcodeSourcePropertyKindId}";
		// The ids are copied into #ids because the dynamic SQL run by sp_executesql sees temp
		// tables created earlier in the same session. With a kind, Data is that kind's NodeCust
		// column, with empty text turned into null. Otherwise the non-empty inventory, serial and
		// asset numbers are joined with ';' and stuff drops the leading one: "A1", "", "B2" gives
		// "A1;B2". When all three are empty, stuff returns null.
		string cmdSql = @"if object_id('tempdb..#ids') is not null drop table #ids
create table #ids (id int primary key)
insert #ids select id from ftCommaListToTableIds(@nodeIds)

declare @kindId int=" + idColumn + @"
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


exec sp_executesql @cmd";

		using (var scope = dbContext.GetScope())
		{
			var result = scope.Connection.Query<AssetCodeData>(cmdSql, new { nodeIds = string.Join(',', nodeIds)}, transaction: scope.Transaction, buffered: true);
			return result;
		}
	}

	/// <summary>
	/// Stores each label's HTML on its object and, where the label was written, its PDF as the
	/// object's asset-label document (tDocument.IsAssetLabel), replacing the previous one.
	/// </summary>
	public void SaveLabels(IEnumerable<AssetLabelModel> labels, bool overwriteLabels, int personId)
	{
		// Table-valued parameter columns are matched by position, so their order and types must
		// line up with the dbo.AssetLabel table type.
		using var type = new DataTable();
		type.Columns.Add("NodeId", typeof(int));
		type.Columns.Add("PrintTemplateId", typeof(int));
		type.Columns.Add("Html", typeof(string));
		type.Columns.Add("AssetLabelName", typeof(string));
		type.Columns.Add("PdfFile", typeof(byte[]));
		foreach (var label in labels)
		{
			type.Rows.Add(label.NodeId, label.PrintTemplateId, label.Html, label.AssetLabelName, label.PdfFile);
		}

		string cmdSql = $@"update n
set n.AssetLabelHtml=l.Html, n.AssetLabelCreatedDate=getutcdate()
from tblNode n
    join @labels l on l.NodeId=n.intNodeId
    {(overwriteLabels ? "" : "where n.AssetLabelHtml is null")}";
		// The PDFs go first: the labels written below are those of objects without a label yet,
		// unless labels are overwritten.
		const string documentSql = @"
delete d from tDocument d
    join @labels l on l.NodeId = d.NodeId
    join tblNode n on n.intNodeId = l.NodeId
where d.IsAssetLabel = 1 and (@overwriteLabels = 1 or n.AssetLabelHtml is null)
insert tDocument (NodeId, IsAssetLabel, PrintReportTemplateId, sDocument, sDocumentContentType, oDocument, Created, CreatedByPersonId)
select l.NodeId, 1, l.PrintTemplateId, l.AssetLabelName, 'application/pdf', l.PdfFile, getutcdate(), @personId
from @labels l
    join tblNode n on n.intNodeId = l.NodeId
where l.PdfFile is not null and (@overwriteLabels = 1 or n.AssetLabelHtml is null)";

		using (var scope = dbContext.GetScope())
		{
			// Both statements run in the scope's transaction, each with its own table-valued
			// parameter built from the same DataTable. A label with no PdfFile still has its old
			// asset-label document deleted when it qualifies, but gets no new one.
			scope.Connection.Execute(documentSql, new { labels = type.AsTableValuedParameter("dbo.AssetLabel"), overwriteLabels, personId }, transaction: scope.Transaction);
			scope.Connection.Execute(cmdSql, new { labels = type.AsTableValuedParameter("dbo.AssetLabel") }, transaction: scope.Transaction);
		}
	}

	/// <summary>
	/// Returns true when at least one print template of type 6 was last modified by a person who is
	/// not a system person.
	/// </summary>
	public async Task<bool> CustomAssetLabelExists(CancellationToken cancellationToken)
	{
		Log.Trace("");

		// using var disposes the scope when the method ends, after the awaited query has
		// completed.
		using var scope = dbContext.GetScope();

		var cmdSql = @"select count(*)
from PrintReportTemplate prt
join tPerson p on p.iPersonId = prt.LastModifiedByPersonId
where prt.PrintReportTemplateTypeId = 6
	and p.bPersonSystem = 0";
		var cmd = new CommandDefinition(cmdSql, transaction: scope.Transaction, cancellationToken: cancellationToken);
		var count = await scope.Connection.ExecuteScalarAsync<int>(cmd);
		return count > 0;
	}

	/// <summary>
	/// Counts the objects whose label HTML has been stored by SaveLabels or otherwise set.
	/// </summary>
	public async Task<int> GetNumberOfObjectsWithAssetLabelGenerated(CancellationToken cancellationToken)
	{
		Log.Trace("");

		using var scope = dbContext.GetScope();

		var cmdSql = $@"select count(*) from tblNode where AssetLabelHtml is not null";
		var cmd = new CommandDefinition(cmdSql, transaction: scope.Transaction, cancellationToken: cancellationToken);
		return await scope.Connection.ExecuteScalarAsync<int>(cmd);
	}
}
