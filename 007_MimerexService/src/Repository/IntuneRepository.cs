/*
 * Reads and writes device nodes, their NodeCust property rows, class templates and detection
 * records so that managed devices from Intune can be matched with inventory nodes, created and
 * kept current. Most methods open a scope from dbContext.GetScope and run one Dapper command on
 * its connection, passing scope.Transaction where given, so the caller's scope decides what
 * commits together. Callers typically look a device up by Intune id or by another property, create
 * a node when none is found, then fill generated properties and flag conflicts.
 * GetAmComputersBySnOrHostnameAsync depends on CreateAndFillTempTable, whose session temp tables
 * it joins by name.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Model.Detection;
using Mimerex.API.Common.Model.Database;
using Mimerex.Service.Models.AM.Intune;
using Mimerex.Service.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using System.Data;

namespace Mimerex.Service.Repository
{
	/// <summary>
	/// Query results are returned after the scope is disposed, so they rely on Dapper's default
	/// buffering of Query rows.
	/// </summary>
	internal class IntuneRepository : RepositoryBase, IIntuneRepository
	{
		/// <summary>
		/// Kind and detection codes interpolated into SQL text or compared in C#; the SQL reads
		/// them as literals, so changing a value changes which rows match.
		/// </summary>
		private const int BiosSerialNumberKindCode = 3;
		private const int ScannerIdValue = 1;
		private const int IntuneDeviceIdKindCode = 166;
		private const int SwDetectKindId = 2;
		private const int AutomaticSwDetectionBehaviorId = 1;
		private const int WinAgentDetectSourceMethod = 7;

		private readonly IDbContext dbContext;

		public IntuneRepository(ILogger<IntuneRepository> logger, IDbContext dbContext)
			: base(logger)
		{
			this.dbContext = dbContext;
		}

		/// <summary>
		/// Counts active nodes whose class is marked as computer; with none it returns 0.
		/// </summary>
		public int GetActualComputerCount()
		{
			logger.LogTrace("");

			using (var scope = dbContext.GetScope())
			{
				var cnt = scope.Connection.ExecuteScalar<int>($@"
select count(1) cnt 
from tblNode n
	join tblClass c on c.intClassId=n.lintClassId
where c.bComputer=1
	and n.IsActive = 1",
					transaction: scope.Transaction);

				return cnt;
			}
		}

		/// <summary>
		/// Both the stored id and the argument are trimmed, so " abc " finds "abc". A null argument
		/// binds as NULL, the equality never holds and the result is null. If several visible nodes
		/// share the id, the lowest intNodeId wins. IntuneLastCheckIn is nulled unless its first
		/// ten characters form a date, so "n/a" comes back as null.
		/// </summary>
		public MimerexDeviceModel? GetDeviceNodeByIntuneDeviceId(string intuneDeviceId)
		{
			logger.LogTrace("{IntuneDeviceId} ", intuneDeviceId);

			using (var scope = dbContext.GetScope())
			{
				var nodeInfo = scope.Connection.Query<MimerexDeviceModel>(@"
select top 1
    n.intNodeId, 
    n.lintClassId, 	
    case when isdate(substring(nc.IntuneLastCheckIn,1,10))=1 then nc.IntuneLastCheckIn else null end as IntuneLastCheckIn,
    nc.UserUpn UserPrincipalName,
    n.ImportDuplicateAlert
from tblNode n
	join NodeCust nc on nc.NodeId=n.intNodeId
where n.IsHidden=0
	and ltrim(rtrim(nc.IntuneDeviceId))=@intuneDeviceId
order by n.intNodeId asc
",
					new { intuneDeviceId = intuneDeviceId?.Trim() },
					scope.Transaction).FirstOrDefault();

				return nodeInfo;
			}
		}

		/// <summary>
		/// Finds the first visible node whose NodeCust column for keyPropKindCode equals the
		/// trimmed value, restricted to classes whose template carries that kind and, when
		/// onlyInComputers is set, to computer classes.
		/// </summary>
		public MimerexDeviceModel? GetDeviceNodeWithoutSNValueByAnotherProperty(int keyPropKindCode, string? keyPropValue, bool onlyInComputers, bool isBiosSNInSourceEmpty = false)
		{
			logger.LogTrace("{KeyPropKindCode}, {KeyPropValue}, {IsComputer}",
				keyPropKindCode,
				keyPropValue,
				onlyInComputers);

			using (var scope = dbContext.GetScope())
			{
				// The column name comes from tblKind and its type from INFORMATION_SCHEMA, so
				// @value is declared with the column's own type, such as nvarchar(100), and the
				// inner query is run through sp_executesql with the name spliced in. In this C#
				// verbatim string '''' becomes '' inside the T-SQL literal, so the extra filter
				// reads isnull(nc.BiosSerialNumber,'')=''. It is added only for kind code 3 with
				// isBiosSNInSourceEmpty false, keeping just nodes without a BIOS serial.
				var sql = $@"
                declare @columnName nvarchar(255)
                set @columnName = (select k.ColumnName from tblKind k where k.intKindCode = @kindCode)

                declare @valueType nvarchar(255)
                set @valueType = (select DATA_TYPE from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = 'NodeCust' and COLUMN_NAME = @columnName)
                if (@valueType = 'varchar' or @valueType = 'nvarchar')
	                set @valueType = @valueType + '(' + cast((select CHARACTER_MAXIMUM_LENGTH from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = 'NodeCust' and COLUMN_NAME = @columnName) as nvarchar(255)) + ')'


                declare @sql nvarchar(max)
                set @sql = '
                select top 1
                    n.intNodeId, 
                    n.lintClassId, 
                    case when isdate(substring(nc.IntuneLastCheckIn,1,10))=1 then nc.IntuneLastCheckIn else null end as IntuneLastCheckIn,
                    nc.UserUpn UserPrincipalName,
                    n.ImportDuplicateAlert
                from tblNode n
                    {(onlyInComputers ? "join tblClass c on c.intClassId=n.lintClassId and c.bComputer=1" : "")}
	                join ClassKind ck on ck.ClassId=n.lintClassId
	                join tblKind k on k.intKindId=ck.KindId and k.intKindCode=@kindCode
	                join NodeCust nc on nc.NodeId = n.intNodeId
                where n.IsHidden=0
	                and ltrim(rtrim(nc.' + @columnName + '))=@value 
	                {(keyPropKindCode == BiosSerialNumberKindCode && !isBiosSNInSourceEmpty ? "and isnull(nc.BiosSerialNumber,'''')=''''" : "")}
                order by n.intNodeId asc'

                declare @prmsDecl nvarchar(max)
                set @prmsDecl = N'@kindCode int, @value ' + @valueType

                exec sp_executesql @sql, @prmsDecl, @kindCode, @value";

				// A null value stays NULL after trimming, and the inner equality then matches no
				// row.
				var param = new { kindCode = keyPropKindCode, value = keyPropValue?.Trim() };

				var nodeInfo = scope.Connection.Query<MimerexDeviceModel>(sql, param, scope.Transaction).FirstOrDefault();
				return nodeInfo;
			}
		}

		/// <summary>
		/// Runs the creation procedure and returns the new node id with the classId passed in. The
		/// second output parameter is not read.
		/// </summary>
		public MimerexDeviceModel? CreateSimpleComputer(int classId, int parentNodeId, string? hostname, int personId)
		{
			logger.LogTrace("{ClasssId}, {ParentNodeId}, {Hostname}",
				classId,
				parentNodeId,
				hostname);


			using (var scope = dbContext.GetScope())
			{
				// The final select always yields one row, so QueryFirst does not throw for lack of
				// rows.
				var createdNodeModel = scope.Connection.QueryFirst<MimerexDeviceModel>(
					 @"
declare @pcNodeId int, @setNodeId int
exec Internal.spCreateSimpleComputer @hostname, @parentNodeId, @personId, @classId, 1, @pcNodeId output, @setNodeId output
select @pcNodeId intNodeId, @classId lintClassId",
					new { hostname, parentNodeId, personId, classId },
					scope.Transaction);

				return createdNodeModel;
			}
		}

		/// <summary>
		/// Returns the first active node of the SetOfObjects class, creating it when none exists.
		/// The new node takes its name from tblDict and its icon from tblIcon by uid, gets a
		/// self-referencing tblNodeParent row, and has its name copied into NodeCust. That update
		/// changes only a NodeCust row that already exists for the new id.
		/// </summary>
		public int GetOrCreateImportedObjectsFolder()
		{
			logger.LogTrace("");

			using (var scope = dbContext.GetScope())
			{
				var folderNodeId = scope.Connection.ExecuteScalar<int>(
					@"
declare @nodeId int
select top 1
	@nodeId=n.intNodeId
from tblNode n
where n.lintClassId=@classId
	and n.IsActive = 1

if @nodeId is null
begin
	insert tblNode (lintIconId,intState,txtName,lintClassId)
	select i.intIconId,128,d.txtText,d.lintClassId
	from tblDict d
		join tblIcon i on i.uid=@iconUid
	where d.lintClassId=@classId

	select @nodeId=scope_identity()

	insert tblNodeParent values (@nodeId,@nodeId)

	update nc
	set nc.[Name]=n.txtName
	from NodeCust nc
		join tblNode n on n.intNodeId=nc.NodeId
	where nc.NodeId=@nodeId
end

select @nodeId",
					new { classId = tblClass.ClassCode.SetOfObjects, iconUid = tblIcon.IconUid.ConfigurationItem },
					scope.Transaction);

				return folderNodeId;
			}
		}

		/// <summary>
		/// Adds to the class template each kind from the comma list, such as "3,166", that the
		/// class lacks. Codes unknown in tblKind are dropped by the inner join, and the left join
		/// with ck.KindId is null skips kinds already present.
		/// </summary>
		public void AddMissingPropsToAmTemplateAndUnify(int classId, string kindCodes)
		{
			logger.LogTrace("{ClassId}, {KindCodes}", classId, kindCodes);

			using (var scope = dbContext.GetScope())
			{
				// #kinds is dropped first because a temp table from an earlier call on the same
				// session would make create table fail.
				scope.Connection.Execute(@"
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
where ck.KindId is null
", new { classId, kindCodes }, scope.Transaction
				);
			}
		}

		/// <summary>
		/// Creates a node from the class template with an empty name under the given folder and
		/// returns the procedure's return value as the node id.
		/// </summary>
		public MimerexDeviceModel? CreateObjectByClass(int classId, int importedObjectsNodeFolderNodeId, int personId)
		{
			logger.LogTrace("{ClassId}, {ImportedObjectsNodeFolderNodeId}, {PersonId}",
				classId,
				importedObjectsNodeFolderNodeId,
				personId);

			using (var scope = dbContext.GetScope())
			{
				var createdNodeModel = scope.Connection.QueryFirst<MimerexDeviceModel>(
					@"
declare @id int
exec @id=spCreateNodeFromTemplate @classId, '', @parentId, @personId, 1
select @id intNodeId, @classId lintClassId", new { classId, parentId = importedObjectsNodeFolderNodeId, personId }, scope.Transaction);

				return createdNodeModel;
			}
		}

		/// <summary>
		/// True when at least one detection row matches the node with kind 1 and status 2.
		/// </summary>
		public bool HaveDeviceHwDetectionInAm(int nodeId)
		{
			logger.LogTrace("{NodeId}", nodeId);
			using (var scope = dbContext.GetScope())
			{
				var result = scope.Connection.QueryFirstOrDefault(@"
select 1
from tblDetect 
where lintComputerNodeId=@nodeId
	and lintDetectKindId=1 --HW
	and lintDetectStatusId=2 --OK, finished", new { nodeId }, scope.Transaction);

				return result != null;
			}
		}

		/// <summary>
		/// Deletes lockout rows for scanner 1 whose ClassId and LockingKindId pair is no longer in
		/// ClassKind, so lockouts follow template changes.
		/// </summary>
		public void ClearScannerPropertyLockoutTable()
		{
			logger.LogTrace("");
			using (var scope = dbContext.GetScope())
			{
				scope.Connection.Execute(
					$@"
delete spl
from ScannerPropertyLockout spl
	left join ClassKind ck on ck.KindId=spl.LockingKindId and ck.ClassId=spl.ClassId
where spl.ScannerId={ScannerIdValue}
	and ck.KindId is null");
			}
		}

		/// <summary>
		/// Active nodes whose class template has kind 166 and which have a device id but an empty
		/// last check-in.
		/// </summary>
		public IEnumerable<MimerexDeviceModel> GetDevicesWithoutIntuneLastCheckInValue()
		{
			logger.LogTrace("");
			using (var scope = dbContext.GetScope())
			{
				var result = scope.Connection.Query<MimerexDeviceModel>($@"
select
	n.intNodeId,
    n.lintClassId,
	nc.IntuneDeviceId
from tblNode n 
    join ClassKind ck on ck.ClassId=n.lintClassId
    join tblKind k on k.intKindId=ck.KindId and k.intKindCode={IntuneDeviceIdKindCode}
    join NodeCust nc on n.intNodeId = nc.NodeId
where n.IsActive=1
	and isnull(nc.IntuneLastCheckIn,'')=''
	and isnull(nc.IntuneDeviceId,'')!=''");

				return result;
			}
		}

		/// <summary>
		/// Returns every stored value for the exact property and class name pair; no match gives an
		/// empty sequence.
		/// </summary>
		public IEnumerable<string> GetBlacklistedValuesForWbemProp(string name, string className)
		{
			logger.LogTrace("{Name}, {ClassName}", name, className);

			using (var scope = dbContext.GetScope())
			{
				var sql = @"select 
		                txtPropValue
	                from tblWbemObjectProcess 
	                where txtPropName = @name
                        and txtCLASS = @className
                    ";
				var result = scope.Connection.Query<string>(sql, new { name, className }, scope.Transaction);

				return result;
			}
		}

		public bool UpdateGeneratedPropertyWithEmptyValue(int nodeId, SequenceKindModel sequenceKind, int personId)
		{
			logger.LogTrace("{NodeId}, {SequenceId} {SequenceKind}, {PersonId}",
				nodeId,
				sequenceKind.seqId,
				sequenceKind.kind,
				personId);

			using (var scope = dbContext.GetScope())
			{
				// The column name is spliced into the text, so ColumnName must be an existing
				// NodeCust column. The assigning select returns no result set, leaving only the 0
				// or 1 that Dapper maps to bool.
				var setResult = scope.Connection.QueryFirstOrDefault<bool>(@"
declare @hasValue bit=0
select 
	@hasValue=case when isnull(nc." + sequenceKind.kind.ColumnName + @",'')='' then 0 else 1 end
from NodeCust nc
where nc.NodeId = @nodeId

if( @hasValue=1 )
begin
    select 0
    return
end

DECLARE @actualVal nvarchar(255)
EXEC spGetNextNumFromIdSeq @idSeqId,@actualVal output
EXEC spUpdatePropertyValue @nodeId, @kindId, @actualVal, null, null, null, @person, 1

select 1
",
				new
				{
					nodeId = nodeId,
					kindId = sequenceKind.kind.intKindId,
					person = personId,
					idSeqId = sequenceKind.seqId
				}, scope.Transaction);

				return setResult;
			}
		}

		/// <summary>
		/// Lists active sequences for kinds on the node's class template, leaving out kinds the
		/// node inherits from another node. The CASE passes sequences bound to no class (0=0) and,
		/// for bound ones, only rows whose class equals the node's. A sequence bound to classes 5
		/// and 7 is kept once for a node of class 5.
		/// </summary>
		public IEnumerable<SequenceKindModel> GetGeneratedProperties(int nodeId)
		{
			logger.LogTrace("{NodeId}", nodeId);

			using (var scope = dbContext.GetScope())
			{
				// splitOn starts the tblKind part at intKindId, so the first column, intIdSeqId,
				// maps to the int seqId.
				var val = scope.Connection.Query<int, tblKind, SequenceKindModel>(@"
select 
    seq.intIdSeqId, 
    k.intKindId,
    k.ColumnName    
from tblNode n 
	join ClassKind ck on n.lintClassId = ck.ClassId and n.intNodeId = @nodeId
	join tblKind k on ck.KindId = k.intKindId
	join tblIdSeq seq on seq.liKindId = k.intKindId and seq.bUse = 1
	left join tIdSeqClass isc ON isc.liIdSeqId=seq.intIdSeqId
	left join NodeColumnInheritance nci on nci.NodeId = n.intNodeId and nci.KindId = ck.KindId and nci.InheritedFromNodeId is not null	
where nci.NodeId is null
    and isnull(isc.liClassId,0)=CASE WHEN isc.liClassId is null THEN 0 ELSE n.lintClassId END
",
					(seqId, kind) =>
					{
						return new SequenceKindModel(seqId, kind);
					},
					new { nodeId = nodeId },
					scope.Transaction,
					splitOn: "intKindId");

				return val;
			}
		}

		/// <summary>
		/// Null when the setting row is absent.
		/// </summary>
		public string? GetOldSettings()
		{
			logger.LogTrace("");
			using (var scope = dbContext.GetScope())
			{
				var val = scope.Connection.QueryFirstOrDefault<string>(@"
select
    sPropertyValue
from tProperty
where sProperty = 'Intune.ProvisionedDeviceTypes'");

				return val;
			}
		}

		public void DeleteOldSettings()
		{
			logger.LogTrace("");
			using (var scope = dbContext.GetScope())
			{
				scope.Connection.Execute(@"
delete from tProperty
where sProperty = 'Intune.ProvisionedDeviceTypes'
", new { }, scope.Transaction);
			}
		}

		/// <summary>
		/// Matches computer nodes that are not templates by serial number against both
		/// BiosSerialNumber and SerialNumber, or by hostname, case-insensitively through lowered
		/// values. The result falls back to SerialNumber when BiosSerialNumber is null.
		/// </summary>
		public async Task<IEnumerable<ComputerInfo>> GetAmComputersBySnOrHostnameAsync(IEnumerable<string> serialNumbers, IEnumerable<string> hostnames, CancellationToken cancellationToken)
		{
			logger.LogTrace("");
			using (var scope = dbContext.GetScope())
			{
				// The #tmp tables are session-local, so the joins below find them only when these
				// scopes share one connection.
				var snTableName = await CreateAndFillTempTable("sn", serialNumbers, cancellationToken);
				var hostnameTableName = await CreateAndFillTempTable("hn", hostnames, cancellationToken);
				var result = await scope.Connection.QueryAsync<ComputerInfo>(new CommandDefinition(
					$@"select
    n.intNodeId PcNodeId,
    coalesce(nc.BiosSerialNumber,nc.SerialNumber) BiosSerialNumber,
    nc.Hostname
from tblNode n
    join tblClass c on c.intClassId=n.lintClassId and c.bComputer=1
    join NodeCust nc on nc.NodeId=n.intNodeId
    left join {snTableName} sn on sn.dt=lower(nc.BiosSerialNumber) and sn.dl=datalength(nc.BiosSerialNumber)
    left join {snTableName} sn2 on sn2.dt=lower(nc.SerialNumber) and sn2.dl=datalength(nc.SerialNumber)
    left join {hostnameTableName} hn on hn.dt=lower(nc.Hostname) and hn.dl=datalength(nc.Hostname)
where n.IsTemplate=0
    and (sn.dt is not null
        or sn2.dt is not null
        or hn.dt is not null)",
					transaction: scope.Transaction,
					cancellationToken: cancellationToken
				));

				return result;
			}
		}

		/// <summary>
		/// Recreates #tmp plus entityName, bulk loads the lowered non-empty values, and returns the
		/// table name for the caller to join.
		/// </summary>
		private async Task<string> CreateAndFillTempTable(
			string entityName,
			IEnumerable<string> entities,
			CancellationToken token)
		{
			string tempTableName = "#tmp" + entityName;
			using (var scope = dbContext.GetScope())
			{
				// collate database_default lets dt be compared with NodeCust columns without a
				// tempdb collation clash. dl stores datalength(dt): 'abc' and 'abc ' compare equal
				// under padding rules, but their lengths, 6 and 8 as nvarchar, differ, so the
				// join's dl condition keeps trailing spaces significant for values of the same
				// type.
				scope.Connection.Execute($@"if object_id('tempdb..{tempTableName}') is not null drop table {tempTableName}
create table {tempTableName} (dt nvarchar(255) collate database_default, dl as datalength(dt))");

				using (var dtTable = new DataTable())
				{
					dtTable.Columns.Add("dt", typeof(string));

					// Null and empty entries are skipped, and cancellation is checked once per
					// row.
					foreach (var e in entities.Where(x => !string.IsNullOrEmpty(x)))
					{
						token.ThrowIfCancellationRequested();

						dtTable.Rows.Add(e.ToLower());
					}

					// Only dt is mapped; dl is computed by the server.
					using (var bulkCopy = new SqlBulkCopy(scope.LegacyConnection, SqlBulkCopyOptions.Default, scope.LegacyTransaction) { DestinationTableName = tempTableName })
					{
						foreach (DataColumn c in dtTable.Columns)
						{
							bulkCopy.ColumnMappings.Add(c.ColumnName, c.ColumnName);
						}
						await bulkCopy.WriteToServerAsync(dtTable, token);
					}
				}
				return tempTableName;
			}
		}

		/// <summary>
		/// Visible nodes whose class template has kind 166, with a device id and a last check-in
		/// that starts with a valid date.
		/// </summary>
		public IEnumerable<ManagedDeviceModel> GetExistingAmDevices()
		{
			logger.LogTrace("");
			using (var scope = dbContext.GetScope())
			{
				var result = scope.Connection.Query<ManagedDeviceModel>($@"select
    n.intNodeId NodeId,
    n.lintClassId ClassId,
    n.ImportDuplicateAlert,
	nc.IntuneDeviceId Id,
	nc.IntuneLastCheckIn AmLastSyncDateTime,
	nc.UserUpn AmUserPrincipalName
from tblNode n
	join NodeCust nc on nc.NodeId=n.intNodeId
	join ClassKind ck on ck.ClassId=n.lintClassId
	join tblKind k on k.intKindId=ck.KindId and k.intKindCode={IntuneDeviceIdKindCode}
where n.IsHidden=0
	and isnull(nc.IntuneDeviceId,'')!=''
	and isdate(substring(nc.IntuneLastCheckIn,1,10))=1    --intune values: 2024-07-09T10:44:13Z",
					transaction: scope.Transaction
				);

				return result;
			}
		}

		/// <summary>
		/// Lists active computers matched to Intune whose profile uses automatic software detection
		/// and whose last software scan is absent or stale. An unparsable check-in fails try_cast
		/// and excludes the node. The inner join to DetectProfile drops nodes without a profile.
		/// datediff(day) counts date boundaries: a scan created on the check-in's own day gives 0
		/// and is excluded. With DetectPeriod 7, an import 8 days old passes and one 7 days old
		/// does not. When scanOnlyWindows is false, the OS filter is left out.
		/// </summary>
		public IEnumerable<ManagedDeviceModel> GetDevicesSuitableForSoftwareDetection(bool scanOnlyWindows = true)
		{
			logger.LogTrace("{ScanOnlyWindows}", scanOnlyWindows);

			using (var scope = dbContext.GetScope())
			{
				var result = scope.Connection.Query<ManagedDeviceModel>(
					$@"
select 
    n.intNodeId as NodeId,
	nc.IntuneDeviceId as Id,
    nc.OperatingSystem,
    try_cast(nc.IntuneLastCheckIn as datetime) LastSyncDateTime
from tblNode n
    join ClassKind ck on ck.ClassId = n.lintClassId
    join tblKind k on k.intKindId = ck.KindId and k.intKindCode = {IntuneDeviceIdKindCode}
    join NodeCust nc on n.intNodeId = nc.NodeId
	join tblClass c on n.lintClassId = c.intClassId
    join DetectProfile dprof on dprof.id = n.DetectProfileId
	join DetectMethod dmeth on dprof.SwMethodId = dmeth.id
    left join vComputerDetectLast lstdet on n.intNodeId = lstdet.lintComputerNodeId and lstdet.lintDetectKindId={SwDetectKindId}
	left join tblDetect det on lstdet.lintDetectId = det.intDetectId
where c.bComputer = 1                                                                                                                                               -- only PCs
    and n.IsActive = 1                                                                                                                                              -- active
	and isnull(nc.IntuneDeviceId, '') != ''																																				-- matched with Intune
    and try_cast(nc.IntuneLastCheckIn as datetime) is not null																															-- that were already HW scanned (valid date)
    {(scanOnlyWindows ? "and lower(nc.OperatingSystem) like '%windows%'" : "")}																							
	and dmeth.BehaviorId = {AutomaticSwDetectionBehaviorId}																													-- only with automatic SW scanning profile
    and (det.intDetectId is null or datediff(day, det.dteCreated, try_cast(nc.IntuneLastCheckIn as datetime)) > 0)                                                  -- there is a change in Intune (last checked-in is newer than last sw scan created date)
	and (det.intDetectId is null or datediff(day, det.dteImported, getutcdate()) > dprof.DetectPeriod)                                                              -- last scan import date was longer ago than period set in profile
    and (det.intDetectId is null or det.DetectSourceMethod != {WinAgentDetectSourceMethod} or datediff(day, n.LastAgentWSContact, getutcdate()) > 7)     -- and last scan was not agent or was agent but the agent did not contact RA for more than 7 days
    ",
					transaction: scope.Transaction
					);

				return result;
			}
		}

		/// <summary>
		/// Lists each class with a flag showing whether its template has kind 166; distinct
		/// collapses repeats from several matching ClassKind rows.
		/// </summary>
		public IEnumerable<ObjectTypeInfoModel> GetAllObjectTypeInfos()
		{
			logger.LogTrace("");
			using (var scope = dbContext.GetScope())
			{
				var result = scope.Connection.Query<ObjectTypeInfoModel>($@"select distinct
	c.intClassId,
	c.bComputer,
	case when k.intKindId is null then 0 else 1 end HasTemplateIntuneDeviceProperty
from tblClass c
    left join (
		select
			ck.ClassId,
			k.intKindId
		from ClassKind ck
			join tblKind k on k.intKindId=ck.KindId and k.intKindCode={IntuneDeviceIdKindCode}
	) k on k.ClassId=c.intClassId"
	     );

				return result;
			}
		}

		/// <summary>
		/// Writes the flag that the lookup queries return as ImportDuplicateAlert.
		/// </summary>
		public void SetImportConflict(int nodeId, bool hasConflict)
		{
			logger.LogTrace("{NodeId}, {HasConflict}", nodeId, hasConflict);
			using (var scope = dbContext.GetScope())
			{
				scope.Connection.Execute($@"
update tblNode
set ImportDuplicateAlert = @hasConflict
where intNodeId = @nodeId
",
	new { nodeId, hasConflict },
	transaction: scope.Transaction);
			}
		}

		/// <summary>
		/// Only kinds with a code are returned.
		/// </summary>
		public IEnumerable<tblKind> GetAllSystemPropertyKindsInfo()
		{
			logger.LogTrace("");
			using (var scope = dbContext.GetScope())
			{
				var result = scope.Connection.Query<tblKind>("select * from tblKind where intKindCode is not null");

				return result;
			}
		}
	}
}
