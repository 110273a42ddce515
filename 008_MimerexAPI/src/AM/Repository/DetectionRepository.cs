/*
 * Reads and writes the SQL Server tables behind computer scans with Dapper, one command batch per
 * method: scan records and their options, raw WMI objects and their relations, registry-uninstall
 * and file records looked up by hash, install history, logs, scan profiles and property lockouts.
 * The class keeps no state of its own; each method opens a scope from the context, runs on that
 * scope's connection and transaction, and disposes the scope on return. Data passes between calls
 * through the tables. Stored WMI objects and their relations are later marked virtual, have
 * properties cleared and get descriptions filled in, and are then read back with columns named by
 * KindCode for comparison with tree nodes. Registry and file rows are offered for evaluation while
 * their EvalSwLibDate differs from tblVersion, and the evaluation updates stamp that date so the
 * rows drop out of the next read.
 */
using Mimerex.API.AM.Model.Detection;
using Mimerex.API.AM.Model.Detection.Software;
using static Mimerex.API.AM.Model.Kind;
using Mimerex.API.AM.Model.Log;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AM.Repository;

/// <summary>
/// Every method writes a trace line with its arguments before it builds its SQL, and returns
/// results as Dapper maps them: null or the type's default for a missing row in the FirstOrDefault
/// and scalar reads, and an exception from QueryFirst when no row comes back.
/// </summary>
internal class DetectionRepository : RepositoryBase, IDetectionRepository
{
    public DetectionRepository(IDbContext dbContext) : base(dbContext)
    {
    }

    #region 00_Detection
    /// <summary>
    /// Points every computer-class node listed under objectId in tblNodeParent at the profile
    /// flagged DefaultProfile=1. A node paired with itself in tblNodeParent, as
    /// GetOrCreateAutoloadFolder writes, is included when it is a computer. With no default profile
    /// the inner join matches nothing and no row changes.
    /// </summary>
    public void SetDetectionProfileToDefault(int objectId)
    {
        Log.Trace("{ObjectId}", objectId);

        string sql = @"
            update pc
            set pc.DetectProfileId=dp.id
            from tblNodeParent np
	            join tblNode pc on pc.intNodeId=np.lintNodeId
	            join tblClass c on c.intClassId=pc.lintClassId and c.bComputer=1
	            join DetectProfile dp on dp.DefaultProfile=1
            where np.lintParentNodeId=@objectId";

        using var scope = dbContext.GetScope();
        scope.Connection.Execute(sql, new { objectId }, scope.Transaction);
    }

    public async Task SetDetectionProfilesToDefaultAsync(IEnumerable<int> objectIds, CancellationToken cancellationToken = default)
    {
        Log.Trace("{ObjectIdsCount}", objectIds?.Count() ?? 0);

        string sql = @"
            update pc
            set pc.DetectProfileId=dp.id
            from tblNodeParent np
	            join tblNode pc on pc.intNodeId=np.lintNodeId
	            join tblClass c on c.intClassId=pc.lintClassId and c.bComputer=1
	            join DetectProfile dp on dp.DefaultProfile=1
            where np.lintParentNodeId in @objectIds";

        using var scope = dbContext.GetScope();
        await scope.Connection.ExecuteAsync(new CommandDefinition(sql, new { objectIds }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }
    #endregion

    #region 01_ComputerEntities
    /// <summary>
    /// Counts active nodes of computer classes; GetFirstOverLicComputerNodeId ranks this same set.
    /// </summary>
    public int GetActualComputerCount()
    {
        Log.Trace(string.Empty);

        string sql = @"select count(1) cnt 
from tblNode n
	join tblClass c on c.intClassId=n.lintClassId
where c.bComputer=1 
	and n.IsActive = 1";

        using var scope = dbContext.GetScope();
        return scope.Connection.ExecuteScalar<int>(sql, transaction: scope.Transaction);
    }

    /// <summary>
    /// Returns null when the node is missing, is not of a computer class, or has no NodeCust row.
    /// Each of the three derived tables lists the classes that carry one kind code, so the agent
    /// device id, hostname and DNS domain are copied from NodeCust only when the node's class has
    /// that kind, and are null otherwise. SetNodeId is the parent's id only when the parent is a
    /// Set node. The nolock hint lets the tblNode read go ahead without waiting on locks.
    /// </summary>
    public ComputerInfo GetComputerInfoByObjectId(int objectId)
    {
        Log.Trace("{ObjectId}", objectId);

        string sql = $@"select 
    n.intNodeId PcNodeId, 
    s.intNodeId SetNodeId,
    case when aadi.ClassId is null then null else nc.MimerexAgentDeviceId end MimerexAgentDeviceId,
    case when n.IsRemoved=1 then 1 else 0 end IsRemoved,
	case when hn.ClassId is null then null else nc.Hostname end Hostname,
	case when dom.ClassId is null then null else nc.DnsDomain end DnsDomain
from tblNode n with(nolock)
    join tblClass c on c.intClassId=n.lintClassId and c.bComputer=1
	join NodeCust nc on nc.NodeId=n.intNodeId
	left join (select ck.ClassId from tblKind k join ClassKind ck on ck.KindId=k.intKindId and k.intKindCode={(int)KindCode.MimerexAgentDeviceId}) aadi on aadi.ClassId=n.lintClassId
	left join (select ck.ClassId from tblKind k join ClassKind ck on ck.KindId=k.intKindId and k.intKindCode={(int)KindCode.HostName}) hn on hn.ClassId=n.lintClassId
	left join (select ck.ClassId from tblKind k join ClassKind ck on ck.KindId=k.intKindId and k.intKindCode={(int)KindCode.DnsDomain}) dom on dom.ClassId=n.lintClassId
    left join tblNode s on s.intNodeId=n.lintParentId and s.lintClassId={(int)tblClass.ClassCode.Set}
where n.intNodeId = @objectId";

        using var scope = dbContext.GetScope();
        return scope.Connection.QueryFirstOrDefault<ComputerInfo>(sql, new { objectId }, scope.Transaction);
    }

    /// <summary>
    /// Ranks active computers by ascending node id in a session temp table, which is dropped first
    /// if an earlier batch left it behind, and returns the id ranked maxLicenseComputerCount+1, the
    /// first computer past the limit. With a limit of 10 and 12 active computers it returns the
    /// 11th lowest id; with 10 or fewer there is no row and ExecuteScalar&lt;int&gt; yields 0.
    /// </summary>
    public int GetFirstOverLicComputerNodeId(int maxLicenseComputerCount)
    {
        Log.Trace("{MaxLicenseComputerCount}", maxLicenseComputerCount);

        string sql = @"if object_id('tempdb..#tmp') is not null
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

        using var scope = dbContext.GetScope();
        return scope.Connection.ExecuteScalar<int>(sql, new { cnt = maxLicenseComputerCount }, scope.Transaction);
    }

    /// <summary>
    /// Returns the first active node of the autoload folder class that it finds. When there is
    /// none, it inserts one, named from the class's tblDict text and with the icon looked up by
    /// uid. It then pairs the new node with itself in tblNodeParent so that subtree joins on that
    /// table reach it. The value returned is the found or the new node id.
    /// </summary>
    public int GetOrCreateAutoloadFolder()
    {
        Log.Trace(string.Empty);

        string sql = @"declare @nodeId int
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
end

select @nodeId";

        using var scope = dbContext.GetScope();
        return scope.Connection.ExecuteScalar<int>(sql, new { classId = tblClass.ClassCode.AutoloadFolder, iconUid = tblIcon.IconUid.HwCard }, scope.Transaction);
    }

    /// <summary>
    /// The stored procedure creates the computer and reports the new computer and set ids through
    /// output parameters; the final select turns them into one row that QueryFirst maps onto
    /// ComputerInfo. The literal 1 is passed through as given.
    /// </summary>
    public ComputerInfo CreateSimpleComputer(int classId, int parentNodeId, string hostname, int personId)
    {
        Log.Trace("{ClassId} {ParentNodeId} {Hostname} {PersonId}", classId, parentNodeId, hostname, personId);

        string sql = @"declare @pcNodeId int, @setNodeId int
exec Internal.spCreateSimpleComputer @hostname, @parentNodeId, @personId, @classId, 1, @pcNodeId output, @setNodeId output
select @pcNodeId PcNodeId, @setNodeId SetNodeId";

        using var scope = dbContext.GetScope();
        return scope.Connection.QueryFirst<ComputerInfo>(sql, new { hostname, parentNodeId, personId, classId }, scope.Transaction);
    }

    /// <summary>
    /// Reads the bolDetect_RestrictDetectionCnt flag; ExecuteScalar takes the first column of the
    /// first row, and a null value or no row gives false.
    /// </summary>
    public bool IsRemoveOldDetectSettingsEnabled()
    {
        Log.Trace(string.Empty);

        string sql = "SELECT bolDetect_RestrictDetectionCnt FROM tblSystemSetting";
        using var scope = dbContext.GetScope();
        return scope.Connection.ExecuteScalar<bool>(sql, transaction: scope.Transaction);
    }

    /// <summary>
    /// Returns the latest dteCreated among finished scans of this kind that have been imported.
    /// When there is none, max returns null and ExecuteScalar&lt;DateTime&gt; gives
    /// DateTime.MinValue, so callers must test for that value rather than for null. Dapper sends
    /// the enum as its underlying integer.
    /// </summary>
    public DateTime LastComputerDetectDate(int computerNodeId, Detection.Kind kind)
    {
        Log.Trace("{ComputerNodeId} {Kind}", computerNodeId, kind);

        string sql = $@"select max(dteCreated)
from tblDetect d
where lintComputerNodeId=@computerNodeId 
    and lintDetectKindId=@kindId
    and lintDetectStatusId={(int)Detection.Status.Finished}
    and dteImported is not null";

        using var scope = dbContext.GetScope();
        return scope.Connection.ExecuteScalar<DateTime>(sql, new { computerNodeId, kindId = kind }, scope.Transaction);
    }

    /// <summary>
    /// Returns the lowest-id scan of this computer and kind with status 1 or 4 whose options name
    /// the RQ method or whose DetectSourceMethod is 7, or null when there is none. The select *
    /// spans both joined tables, and Dapper maps only the columns whose names match tblDetect.
    /// </summary>
    public tblDetect GetOldestExistingUnfinishedDetect(int computerNodeId, Detection.Kind kind)
    {
        Log.Trace("{ComputerNodeId} {Kind}", computerNodeId, kind);

        string sql = $@"select top 1 *
from tblDetect d
	join tblDetectOpts do on d.intDetectId=do.lintDetectId
where d.lintComputerNodeId=@computerId
	and d.lintDetectStatusId in (1,4)
	and d.lintDetectKindId=@kindId
	and (do.lintDetectMethodId={(int)Detection.Method.RQ} or d.DetectSourceMethod=7)
order by intDetectId asc";

        using var scope = dbContext.GetScope();
        return scope.Connection.QueryFirstOrDefault<tblDetect>(sql, new { computerId = computerNodeId, kindId = kind }, scope.Transaction);
    }

    /// <summary>
    /// Inserts the scan row with status 1, sets both the request date and the created date to
    /// createdDate in UTC, sets dteImported to the server's UTC now, and records RQ as the source
    /// method; the person id comes from the tPerson row matched by personId. scope_identity then
    /// feeds the tblDetectOpts row, which repeats the computer, kind and RQ method, and it is
    /// returned as the new scan id.
    /// </summary>
    public int CreateNewManualDetect(int computerId, int detectKindId, DateTime createdDate, int personId, bool isManualRq)
    {
        Log.Trace("{ComputerId} {DetectKindId} {CreatedDate} {PersonId} {IsManualRq}", computerId, detectKindId, createdDate, personId, isManualRq);

        string sql = $@"insert tblDetect (lintComputerNodeId,lintDetectKindId,lintDetectStatusId,dteCreated,
    dteImported,dteRqCreated,liRqCreatedPersonId,DetectSourceMethod,ManualRq)
select
    @computerId,
    @detectKindId,
    1,
    @createdDate,
    getutcdate(),
    @createdDate,
    iPersonId,
    {(int)Detection.Method.RQ},
    @isManualRq
from tPerson
where iPersonId=@personId

declare @detectId int=scope_identity()

insert tblDetectOpts (lintDetectId,lintComputerNodeId,lintDetectMethodId,lintDetectKindId)
values (@detectId,@computerId,{(int)Detection.Method.RQ},@detectKindId)

select @detectId";

        using var scope = dbContext.GetScope();
        return scope.Connection.ExecuteScalar<int>(sql, new { createdDate = createdDate.ToUniversalTime(), personId, computerId, detectKindId, isManualRq }, scope.Transaction);
    }

    public async Task CreateNewManualDetectRequestsAsync(int personId, IEnumerable<int> computerNodes, int profileId, CancellationToken cancellationToken)
    {
        Log.Trace("{PersonId} {ProfileId}", personId, profileId);

        // The ids travel as one comma-joined string, so [5, 8, 13] becomes "5,8,13" for the
        // procedure's @nodes argument; the literal 1 is passed through as given.
        var computerNodesStr = string.Join(',', computerNodes);
        string sql = $@"exec spCreateDetectsBySetting @nodes, 1, @personId, @profileId";

        using var scope = dbContext.GetScope();
        await scope.Connection.ExecuteAsync(new CommandDefinition(sql, new { nodes = computerNodesStr, personId, profileId }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// Stamps the scan with createdDate converted to UTC, the server's UTC now as the import time,
    /// and the source method as its integer value.
    /// </summary>
    public void UpdateDetect(int detectId, Detection.Method sourceMethod, DateTime createdDate)
    {
        Log.Trace("{DetectId} {SourceMethod} {CreatedDate}", detectId, sourceMethod, createdDate);

        string sql = @"update tblDetect
set dteCreated=@createdDate,
	dteImported=getutcdate(),
	DetectSourceMethod=@sourceMethod
where intDetectId=@detectId";

        using var scope = dbContext.GetScope();
        scope.Connection.Execute(sql, new { detectId, sourceMethod = (int)sourceMethod, createdDate = createdDate.ToUniversalTime() }, scope.Transaction);
    }

    public void UpdateImportedDateAndStatusOnScan(int scanId, DateTime importedDate, Detection.Status? status = null)
    {
        Log.Trace("{ScanId} {ImportedDate} {Status}", scanId, importedDate, status);

        using var scope = dbContext.GetScope();
        // A null status leaves lintDetectStatusId untouched, so only dteImported changes.
        // importedDate is written as given, without the ToUniversalTime conversion that the other
        // date setters in this class apply.
        if (status.HasValue)
        {
            scope.Connection.Execute(@"
                UPDATE tblDetect 
                SET dteImported = @importedDate,
                    lintDetectStatusId = @status
                WHERE intDetectId = @scanId", new { scanId, importedDate, status = (int)status.Value }, scope.Transaction);
        }
        else
        {
            scope.Connection.Execute(@"
                UPDATE tblDetect 
                SET dteImported = @importedDate
                WHERE intDetectId = @scanId", new { scanId, importedDate }, scope.Transaction);
        }
    }

    /// <summary>
    /// Adds a log line tied to the scan, with createdDate in UTC; scope_identity returns the new
    /// intLogId, which ExecuteScalar&lt;int&gt; converts from SQL's numeric type.
    /// </summary>
    public int StoreMessage(int detectId, DateTime createdDate, int logKind, string logMessage, int personId)
    {
        Log.Trace("{DetectId} {CreatedDate} {LogKind} {LogMessage} {PersonId}", detectId, createdDate, logKind, logMessage, personId);

        string sql = @"insert tblLog (lintDetectId,dteLog,lintLogKindId,liLogPersonId,txtLog)
values (@detectId,@createdDate,@logKindId,@personId,@logMessage)
select scope_identity()";

        using var scope = dbContext.GetScope();
        return scope.Connection.ExecuteScalar<int>(sql, new { detectId, createdDate = createdDate.ToUniversalTime(), logKindId = logKind, personId, logMessage }, scope.Transaction);
    }

    /// <summary>
    /// Removes the scan's stored results through the procedure and then deletes its tblDetectAction
    /// rows; once those rows are gone, PlanDetectionEvaluation can insert a fresh action for the
    /// scan later.
    /// </summary>
    public void UndoLoadDetection(int detectId)
    {
        Log.Trace("{DetectId}", detectId);

        const string sql = @"exec spRemoveDetectResults @detectId
delete tblDetectAction where lintDetectId=@detectId";

        using var scope = dbContext.GetScope();
        scope.Connection.Execute(sql, new { detectId }, scope.Transaction);
    }
    #endregion

    #region 02_ScanData
    /// <summary>
    /// SQL Server datetime only holds values from 1753-01-01 to 9999-12-31. Any DateTime? property
    /// outside that range is cleared before Insert, and a DateTime property is set to the lowest SQL
    /// datetime value, so the insert does not fail on conversion. This
    /// applies to both DateTime and DateTime? properties, and null values are skipped.
    /// </summary>
    public long StoreWbemObject(tblWbemObject wbemObject)
    {
        Log.Trace(string.Empty);

        //SQL Server DateTime sa ahova v rozmedzi 1753-01-01 00:00:00 az 9999-12-31 23:59:59
        foreach (var prop in wbemObject.GetType().GetProperties())
        {
            // Reflection walks every public property of the object on each call. A boxed DateTime?
            // that holds a value unboxes as a plain DateTime, so the cast below serves both
            // property types.
            var propVal = prop.GetValue(wbemObject);
            if (propVal != null && (prop.PropertyType == typeof(DateTime) || prop.PropertyType == Type.GetType("System.Nullable`1[System.DateTime]")))
            {
                var dt = (DateTime)propVal;
                if (dt >= SqlDateTime.MinValue.Value && dt <= SqlDateTime.MaxValue.Value)
                    continue;

                // For example, DateTime.MinValue (year 1) becomes SqlDateTime.MinValue.Value in a
                // DateTime property and becomes null in a DateTime? property.
                prop.SetValue(wbemObject, prop.PropertyType == typeof(DateTime) ? (object)SqlDateTime.MinValue.Value : null);
            }
        }

        using var scope = dbContext.GetScope();
        // Dapper.Contrib's Insert returns the new row's identity, which becomes the stored
        // object's id.
        return scope.Connection.Insert(wbemObject, scope.Transaction);
    }

    /// <summary>
    /// Inserts the pair only when the first object exists in tblWbemObject and the same ordered
    /// pair is not stored yet, so repeated calls add at most one row; the second id is not checked
    /// against tblWbemObject. GetComputerWmiCompareData follows these relations from network
    /// adapters to their configurations and resources.
    /// </summary>
    public void StoreWbemObjectRelation(tblWbemObjectRel woObjectRel)
    {
        Log.Trace(string.Empty);

        string sql = @"INSERT INTO tblWbemObjectRel (lintWbemObjectId1,lintWbemObjectId2)
SELECT TOP 1 
    @objectId1, @objectId2
FROM tblWbemObject 
WHERE intWbemObjectId=@objectId1
    AND NOT EXISTS (
        SELECT 1
        FROM tblWbemObjectRel
        WHERE lintWbemObjectId1=@objectId1 
            AND lintWbemObjectId2=@objectId2
    )";

        using var scope = dbContext.GetScope();
        scope.Connection.Execute(sql, new { objectId1 = woObjectRel.lintWbemObjectId1, objectId2 = woObjectRel.lintWbemObjectId2 }, scope.Transaction);
    }

    /// <summary>
    /// For each distinct class and property named in tblWbemClassDesc, builds and executes an
    /// update that writes the matching txtPropValueDesc into column txt&lt;Prop&gt;Desc of this
    /// scan's objects. An object matches when its __CLASS ends in an underscore plus the class name
    /// and its property value equals intPropValueIndex. For class SystemEnclosure and property
    /// ChassisTypes, a Win32_SystemEnclosure object's ChassisTypes value is looked up and written
    /// to txtChassisTypesDesc. Descriptions that are already set are left alone. The loop takes one
    /// undone row at a time and marks it done.
    /// </summary>
    public void UpdateWbemObjectDescriptions(int detectId)
    {
        Log.Trace("{DetectId}", detectId);

        string sql = @"set nocount on
if object_id('tempdb..#t') is not null
	drop table #t
create table #t (id int identity(1,1) primary key, ClassName nvarchar(255), PropName nvarchar(255), done bit default 0)

insert #t (ClassName,PropName)
select
	txtCLASS, txtPropName
from tblWbemClassDesc 
group by txtCLASS, txtPropName


declare @id int, @class nvarchar(255), @prop nvarchar(255)
while exists(select top 1 1 from #t where done=0)
begin
	select top 1 @id=id, @class=ClassName, @prop=PropName from #t where done=0

	declare @cmd nvarchar(max)=N'update tblWbemObject
set txt'+@prop+N'Desc=wcd.txtPropValueDesc
from tblWbemObject wo
	join tblWbemClassDesc wcd on wo.__CLASS like ''%%[_]''+wcd.txtCLASS and wo.'+@prop+N'=wcd.intPropValueIndex
where wo.txt'+@prop+N'Desc is null
	and wcd.txtPropName=N'''+@prop+'''
	and wcd.txtCLASS=N'''+@class+'''
	and wo.lintDetectId='+cast(@detectId as nvarchar)

    exec(@cmd)

	update #t set done=1 where id=@id
end";

        using var scope = dbContext.GetScope();
        scope.Connection.Execute(sql, new { detectId }, scope.Transaction);
    }

    /// <summary>
    /// Dapper.Contrib inserts the entity and returns its new identity.
    /// </summary>
    public long StoreDetectEventLog(DetectEventLog detectEventLog)
    {
        Log.Trace(string.Empty);

        using var scope = dbContext.GetScope();
        return scope.Connection.Insert(detectEventLog, scope.Transaction);
    }

    public void StoreOsInfo(tblOsVersionInfo os)
    {
        Log.Trace(string.Empty);

        using var scope = dbContext.GetScope();
        scope.Connection.Insert(os, scope.Transaction);
    }
    #endregion

    #region 03_SoftwareScan
    public List<HashCheckEntity> GetRegUninstallEntitiesByHashes(List<byte[]> hashes)
    {
        Log.Trace(string.Empty);

        // Each hash becomes a hex binary literal such as 0x0A1B, written into the IN list as text
        // rather than sent as a parameter.
        var hashesStr = string.Join(",", hashes.Select(x => $"0x{Convert.ToHexString(x)}"));

        // CsvSignature lowercases a list of fields, each closed by a semicolon. Text fields are
        // wrapped in double quotes with inner quotes doubled, numbers are written bare, and null
        // or empty values leave the field blank. Path C:\A, name Foo "X", version 1.0, no
        // publisher, language 1033, major 1, no minor and empty comments give "c:\a";"foo
        // ""x""";"1.0";;1033;1;;;
        string sqlGetEntities = @"select
    intRegUninstallId Id,
    Hash,
    lower(
        case when datalength(txtPath)=0 or txtPath is null then '' else '""'+replace(txtPath,'""','""""')+'""' end+';'+
        case when datalength(txtDisplayName)=0 or txtDisplayName is null then '' else '""'+replace(txtDisplayName,'""','""""')+'""' end+';'+
        case when datalength(txtDisplayVersion)=0 or txtDisplayVersion is null then '' else '""'+replace(txtDisplayVersion,'""','""""')+'""' end+';'+
        case when datalength(txtPublisher)=0 or txtPublisher is null then '' else '""'+replace(txtPublisher,'""','""""')+'""' end+';'+
        isnull(cast(intLanguage as nvarchar),'')+';'+
        isnull(cast(intVersionMajor as nvarchar),'')+';'+
        isnull(cast(intVersionMinor as nvarchar),'')+';'+
        case when datalength(txtComments)=0 or txtComments is null then '' else '""'+replace(txtComments,'""','""""')+'""' end+';'
    ) CsvSignature
from tblRegUninstall
where Hash in (" + hashesStr + ")";

        using var scope = dbContext.GetScope();
        return [.. scope.Connection.Query<HashCheckEntity>(sqlGetEntities, transaction: scope.Transaction, buffered: true)];
    }

    public void InsertDetRegUninstall(DetRegUninstall dru)
    {
        Log.Trace(string.Empty);

        using var scope = dbContext.GetScope();
        scope.Connection.Insert(dru, scope.Transaction);
    }

    public long InsertRegUninstall(tblRegUninstall ru)
    {
        Log.Trace(string.Empty);

        using var scope = dbContext.GetScope();
        return scope.Connection.Insert(ru, scope.Transaction);
    }

    public void InsertRegValue(tblRegValue rv)
    {
        Log.Trace(string.Empty);

        using var scope = dbContext.GetScope();
        scope.Connection.Insert(rv, scope.Transaction);
    }

    public List<HashCheckEntity> GetFileEntitiesByHashes(List<byte[]> hashes)
    {
        Log.Trace(string.Empty);

        var hashesInsertSql = string.Empty;
        // Up to 900 hashes go into #hashes with one multi-row insert, which stays under SQL
        // Server's limit of 1000 rows in a VALUES list.
        if (hashes.Count <= 900)
        {
            var hashesStr = string.Join(",", hashes.Select(x => $"(0x{Convert.ToHexString(x)})"));
            hashesInsertSql = "insert #hashes values " + hashesStr + Environment.NewLine;
        }
        else
        {
            // Longer lists are cut into batches, and a batch is flushed when i is a multiple of
            // 900 or at the last hash. For 2000 hashes the batches hold indexes 0, 1–900, 901–1800
            // and 1801–1999, each within the row limit.
            var hashesCount = hashes.Count;
            var hashesToInsert = new List<byte[]>();
            for (int i = 0; i < hashesCount; i++)
            {
                hashesToInsert.Add(hashes[i]);
                if (i % 900 == 0 || i + 1 == hashesCount)
                {
                    var hashesStr900 = string.Join(",", hashesToInsert.Select(x => $"(0x{Convert.ToHexString(x)})"));
                    hashesInsertSql += "insert #hashes values " + hashesStr900 + Environment.NewLine;
                    hashesToInsert.Clear();
                }
            }
        }

        // #hashes has the hash as its primary key, and the select joins it to tblFile. The
        // signature is name;ext;size; followed, when tblFileVerInfo has a row, by the
        // dbo.fnFileStringInfoCsvSignature text (only when tblFileStringInfo has rows) and the
        // four version numbers, each closed by a semicolon, all lowercased. Here a name or
        // extension is blank only when it is null; an empty name gives two quote characters.
        string sqlGetEntities = @"set nocount on
if object_id('tempdb..#hashes') is not null
	drop table #hashes
create table #hashes (hash varbinary(20) primary key)
" + hashesInsertSql + @"

select
	f.intFileId Id,
	f.Hash,
	lower(
		isnull('""'+replace(f.txtName,'""','""""')+'""','')+';'+isnull('""'+replace(f.txtExt,'""','""""')+'""','')+';'+cast(f.intSize as nvarchar)+';'+
		case when vi.lintFileId is null
			then ''
			else case when exists(select 1 from tblFileStringInfo si where si.lintFileId=f.intFileId) 
				then dbo.fnFileStringInfoCsvSignature(f.intFileId) 
				else ''
			end +
			isnull(cast(vi.intFileVersionLS as nvarchar),'')+';'+
			isnull(cast(vi.intFileVersionMS as nvarchar),'')+';'+
			isnull(cast(vi.intProductVersionLS as nvarchar),'')+';'+
			isnull(cast(vi.intProductVersionMS as nvarchar),'')+';' 
			end
	) CsvSignature
from tblFile f
	join #hashes h on h.hash=f.Hash
	left join tblFileVerInfo vi on vi.lintFileId=f.intFileId";

        using var scope = dbContext.GetScope();
        return [.. scope.Connection.Query<HashCheckEntity>(sqlGetEntities, transaction: scope.Transaction, buffered: true)];
    }

    public long InsertFile(tblFile f)
    {
        Log.Trace(string.Empty);

        using var scope = dbContext.GetScope();
        return scope.Connection.Insert(f, scope.Transaction);
    }

    public void InsertFileVerInfo(tblFileVerInfo fvi)
    {
        Log.Trace(string.Empty);

        using var scope = dbContext.GetScope();
        scope.Connection.Insert(fvi, scope.Transaction);
    }

    public void InsertFileStringInfo(tblFileStringInfo fsi)
    {
        Log.Trace(string.Empty);

        using var scope = dbContext.GetScope();
        scope.Connection.Insert(fsi, scope.Transaction);
    }

    public void InsertDetFile(tblDetFile df)
    {
        Log.Trace(string.Empty);

        using var scope = dbContext.GetScope();
        scope.Connection.Insert(df, scope.Transaction);
    }

    /// <summary>
    /// The first statement adds one action row for an imported scan that has none, with action kind
    /// 1 for scan kind 2 and 2 otherwise, and copies ManualRq. The second statement raises an
    /// existing action from ManualRq 0 to 1 when the scan is manual and never lowers it. A second
    /// call adds nothing new, and a scan with dteImported null gets no action.
    /// </summary>
    public void PlanDetectionEvaluation(int detectId)
    {
        Log.Trace("{DetectId}", detectId);

        string sql = @"
insert tblDetectAction (lintDetectId,lintDetectActionKindId,ManualRq)
select 
	d.intDetectId,
	case when lintDetectKindId = 2 then 1 else 2 end,
	d.ManualRq
from tblDetect d
	left join tblDetectAction da on da.lintDetectId = d.intDetectId
where d.intDetectId = @detectId
	and	d.dteImported is not null
	and da.intDetectActionId is null

update da
set ManualRq = d.ManualRq
from tblDetectAction da
	join tblDetect d on d.intDetectId = da.lintDetectId
where da.lintDetectId = @detectId
	and da.ManualRq = 0
	and d.ManualRq = 1 -- only planned->manual";

        using var scope = dbContext.GetScope();
        scope.Connection.Execute(sql, new { detectId }, scope.Transaction);
    }

    /// <summary>
    /// Collects an enabled id sequence for each node under nodeId and each kind of its class other
    /// than hostname. tIdSeqClass rows with a null class apply to all classes; MaxClassId is the
    /// highest class-specific match, or 0 when there is none, and the second join picks the
    /// sequence bound to that value. For a node of class 40 whose kind has sequence A for all
    /// classes and B for class 40, B is used; with only A, A is used. The loop writes each
    /// sequence's next value as the node's property under personId.
    /// </summary>
    public void GenerateIdSeqValuesInSubtreeExcludingHostname(int nodeId, int personId)
    {
        Log.Trace("{NodeId} {PersonId}", nodeId, personId);

        string sql = @"set nocount on
if object_id('tempdb..#seq') is not null
	drop table #seq
create table #seq (nodeId int, kindId int, seqId int, done bit default 0)

insert #seq
select
	cls.intNodeId as nodeId,
	cls.KindId as kindId,
	ids.intIdSeqId as seqId,
    0 as done
from (
		select
			isnull(max(isc.liClassId),0) MaxClassId,
            n.intNodeId,
			ck.KindId
		from tblNode n
			join tblNodeParent np on np.lintParentNodeId=@nodeId and np.lintNodeId=n.intNodeId
		    join ClassKind ck ON ck.ClassId=n.lintClassId
			join tblKind k on k.intKindId=ck.KindId and (k.intKindCode != " + ((int)KindCode.HostName).ToString() + @" OR k.intKindCode IS NULL)
			join tblIdSeq isq on isq.liKindId=ck.KindId and isq.bUse=1
			join tIdSeqClass isc on isc.liIdSeqId=isq.intIdSeqId and isnull(isc.liClassId,n.lintClassId)=n.lintClassId
		group by n.intNodeId, ck.KindId
	) cls
	join tIdSeqClass isc on isnull(isc.liClassId,0)=cls.MaxClassId
	join tblIdSeq ids on ids.intIdSeqId=isc.liIdSeqId and ids.liKindId=cls.KindId and ids.bUse=1

if object_id('tempdb..#num') is not null
	drop table #num
create table #num(num nvarchar(255))

while exists(select top 1 1 from #seq where done=0)
begin
	declare @seqNodeId int, @kindId int, @seqId int
	select top 1 @seqNodeId=nodeId, @kindId=kindId, @seqId=seqId from #seq where done=0

    declare @actualVal nvarchar(255)
	exec spGetNextNumFromIdSeq @seqId,@actualVal output
	exec spUpdatePropertyValue @seqNodeId, @kindId, @actualVal, null, null, null, @personId

	update #seq set done=1 where nodeId=@seqNodeId and kindId=@kindId

	delete #num
end";

        using var scope = dbContext.GetScope();
        scope.Connection.Execute(sql, new { nodeId, personId }, scope.Transaction);
    }

    public void AddLogEntry(int stringId, int? detectId, int? nodeId, Detection.Kind? detectKind, Kind logKind, int personId, string[] parameters)
    {
        Log.Trace("{StringId} {DetectId} {NodeId} {LogKind} {PersonId} {ParametersCount}", stringId, detectId, nodeId, logKind, personId, parameters != null ? parameters.Length : 0);

        // The kind of a logged scan is read from tblDetect; when no detectId is given, detectKind
        // is stored instead.
        if (!detectId.HasValue && !detectKind.HasValue)
        {
            throw new ArgumentException("One of the argumets 'detectId' or 'detectKind' must be set.");
        }

        string sql = @"declare @message nvarchar(max)
select @message=mString from tString where iStringId=@stringId
";
        // Parameters are inlined as N'...' literals with single quotes doubled and then
        // substituted by position: the n-th parameter replaces $n, and a null parameter replaces
        // it with an empty string. Template "Scan $1 failed: $2" with ["A", null] gives "Scan A
        // failed: ".
        if (parameters != null && parameters.Length > 0)
        {
            sql += @"declare @t table (id int identity (1,1) primary key, txt nvarchar(max), done bit default 0)
";
            foreach (string parameter in parameters)
            {
                if (parameter == null)
                {
                    sql += @"insert @t (txt) values (null)
";
                }
                else
                {
                    sql += @"insert @t (txt) values (N'" + parameter.Replace("'", "''") + @"')
";
                }
            }
            sql += @"declare @id int, @txt nvarchar(max)
while exists(select top 1 1 from @t where done=0)
begin
	select top 1 @id=id, @txt=txt from @t where done=0
	select @message=replace(@message,'$'+cast(@id as varchar),isnull(@txt,''))
	update @t set done=1 where id=@id
end
";
        }

        // With a detectId, the batch looks at the latest entry in each node's log for that scan;
        // if one of those has the same text and person, its dteLog is refreshed instead of a row
        // being added. Without a detectId, a new row is always inserted.
        sql += @"declare @logId int=null
if (@detectId is not null)
    select 
	    @logId=max(l.intLogId)
    from tblLog l
	    join (
		    select
			    lintDetectId,
			    lintNodeId,
			    max(intLogId) LastDetectLogId
		    from tblLog
		    group by lintDetectId, lintNodeId
	    ) mdl on mdl.lintDetectId=l.lintDetectId and l.intLogId=mdl.LastDetectLogId and mdl.lintNodeId=l.lintNodeId
    where l.lintDetectId=@detectId
	    and l.txtLog=@message
	    and l.liLogPersonId=@personId

if @logId is null
begin
    declare @detectKindId int = null
    if @detectId is null
        set @detectKindId=@detectKind
    else
        select @detectKindId=lintDetectKindId from tblDetect where intDetectId=@detectId
	insert tblLog(lintNodeId,lintDetectId,lintLogKindId,dteLog,liLogPersonId,txtLog,DetectKindId)
    select @nodeId,@detectId,@logKindId,getutcdate(),@personId,@message,@detectKindId
end
else begin
    --just update date of the last log entry of the detection with same text and personId
	update tblLog 
	set dteLog=getutcdate()
	where intLogId=@logId
end";

        using var scope = dbContext.GetScope();
        scope.Connection.Execute(sql, new { stringId, detectId, nodeId, detectKind, logKindId = logKind, personId }, scope.Transaction);
    }

    public void UpdateDetectStatus(int detectId, int detectStatusId)
    {
        Log.Trace("{DetectId} {DetectStatusId}", detectId, detectStatusId);

        using var scope = dbContext.GetScope();
        scope.Connection.Execute("update tblDetect set lintDetectStatusId=@detectStatusId where intDetectId=@detectId", new { detectId, detectStatusId }, scope.Transaction);
    }

    /// <summary>
    /// Returns null when no scan has this id.
    /// </summary>
    public tblDetect GetDetectById(int detectId)
    {
        Log.Trace("{DetectId}", detectId);

        using var scope = dbContext.GetScope();
        return scope.Connection.QueryFirstOrDefault<tblDetect>("select * from tblDetect where intDetectId=@detectId", new { detectId }, scope.Transaction);
    }

    /// <summary>
    /// Clears the scan's pending evaluation rows; UndoLoadDetection runs the same delete after it
    /// removes the results.
    /// </summary>
    public void DeleteDetectAction(int detectId)
    {
        Log.Trace("{DetectId}", detectId);

        using var scope = dbContext.GetScope();
        scope.Connection.Execute("delete tblDetectAction where lintDetectId=@detectId", new { detectId }, scope.Transaction);
    }
    #endregion

    #region 04_HardwareEval
    public ComputerInfo GetActualComputerHostname(int computerNodeId)
    {
        Log.Trace("{ComputerNodeId}", computerNodeId);

        string sql = $@"declare @fqdn nvarchar(255)
select
	@fqdn=nc.Hostname
from tblNode n
	join vNodeProperty p on p.NodeId=n.intNodeId and p.InheritedFromNodeId is null and p.KindCode={(int)KindCode.HostName}
	join NodeCust nc on nc.NodeId = p.NodeId
	join tblClass c on c.intClassId=n.lintClassId and c.bComputer=1
where n.intNodeId=@computerNodeId

--IP adress test
declare @isIp bit = 1
if( charindex('.',@fqdn)>0)
begin
	declare @start int = 0
	declare @end int = charindex('.', @fqdn)

	declare @p1 nvarchar(255) = null
	declare @p2 nvarchar(255) = null
	declare @p3 nvarchar(255) = null
	declare @p4 nvarchar(255) = null

	--1st digit
	select @p1 = substring(@fqdn, @start, @end-@start)
	set @start = @end+1
	select @end = charindex('.', @fqdn, @start)
	select @isIp = 0
	where not(
			@p1 like '[0-9]'
			or @p1 like '[0-9][0-9]'
			or @p1 like '[0-9][0-9][0-9]'
		)
		or cast(@p1 as int)>255

    --2nd digit
	if @isIp = 1 and @end > 0
	begin
		select @p2 = substring(@fqdn, @start, @end-@start)
		set @start = @end+1
		select @end = charindex('.', @fqdn, @start)
		select @isIp = 0
		where not(
				@p2 like '[0-9]'
				or @p2 like '[0-9][0-9]'
				or @p2 like '[0-9][0-9][0-9]'
			)
			or cast(@p2 as int)>255
	end
	else set @isIp = 0

    --3rd digit
	if @isIp = 1 and @end > 0
	begin
		select @p3 = substring(@fqdn, @start, @end-@start)
		set @start = @end+1
		select @end = charindex('.', @fqdn, @start)
		select @isIp = 0
		where not(
				@p3 like '[0-9]'
				or @p3 like '[0-9][0-9]'
				or @p3 like '[0-9][0-9][0-9]'
			)
			or cast(@p3 as int)>255
	end
	else set @isIp = 0

    --4th digit
	if @isIp = 1 and @end = 0
	begin
		select @p4 = substring(@fqdn, @start, len(@fqdn) - @start + 1)
		select @isIp = 0
		where not(
				@p4 like '[0-9]'
				or @p4 like '[0-9][0-9]'
				or @p4 like '[0-9][0-9][0-9]'
			)
			or cast(@p4 as int)>255
	end
	else set @isIp = 0
end

if @isIp=1	--IP address
	select 
		@fqdn Hostname, 
		null DnsDomain
else
	select
		case when charindex('.',@fqdn,0)>0 then substring(@fqdn,0,charindex('.',@fqdn)) else @fqdn end Hostname,
		case when charindex('.',@fqdn,0)>0 then substring(@fqdn,charindex('.',@fqdn)+1,len(@fqdn)) else null end DnsDomain";

        using var scope = dbContext.GetScope();
        // A value without a dot skips the IPv4 block with @isIp still 1 and is returned whole with
        // a null domain, which is what the split would give. When no hostname is found, @fqdn is
        // null, the block is skipped and both columns are null. QueryFirst always gets one row
        // because the final select has no FROM.
        return scope.Connection.QueryFirst<ComputerInfo>(sql, new { computerNodeId }, scope.Transaction);
    }

    /// <summary>
    /// Takes Prop_Name and DnsDomain from the scan's object whose __CLASS ends in _ComputerSystem;
    /// returns null when the scan holds none.
    /// </summary>
    public ComputerInfo GetDetectHostname(int detectId)
    {
        Log.Trace("{DetectId}", detectId);

        string sql = @"select 
	Prop_Name Hostname,
    DnsDomain
from tblWbemObject
where lintDetectId=@detectId
	and __CLASS like '%[_]ComputerSystem'";

        using var scope = dbContext.GetScope();
        return scope.Connection.QueryFirstOrDefault<ComputerInfo>(sql, new { detectId }, scope.Transaction);
    }

    /// <summary>
    /// For each distinct class and property with bolSetObjectAsVirtual in tblWbemObjectProcess, a
    /// dynamic update flags this scan's objects whose __CLASS ends in _&lt;class&gt; and whose
    /// property matches any rule value used as a LIKE pattern. GetComputerWmiCompareData and
    /// GetActiveMonitorsWbemDataByScanIdAsync read only objects with bolVirtualObject = 0, so they
    /// skip the flagged ones.
    /// </summary>
    public void WbemObjectProcessSetVirtual(int detectId)
    {
        Log.Trace("{DetectId}", detectId);

        string sql = @"if object_id('tempdb..#wop') is not null
	drop table #wop
create table #wop (id int identity(1,1) primary key, class nvarchar(255), prop nvarchar(255), done bit default 0)
insert #wop (class,prop)
select txtCLASS, txtPropName
from tblWbemObjectProcess
where bolSetObjectAsVirtual=1
group by txtCLASS, txtPropName

while exists (select top 1 1 from #wop where done=0)
begin
	declare @id int, @class nvarchar(255), @prop nvarchar(255)
	select top 1 @id=id,@class=class,@prop=prop from #wop where done=0

	declare @cmd nvarchar(max)=N'update wo
set wo.bolVirtualObject=1
from tblWbemObject wo
	join tblWbemObjectProcess wop on wo.__CLASS like N''%[_]'+@class+''' and wo.'+@prop+' like wop.txtPropValue
where wop.txtCLASS=N'''+@class+'''
	and wop.txtPropName=N'''+@prop+'''
	and wop.bolSetObjectAsVirtual=1
	and wo.lintDetectId='+cast(@detectId as nvarchar)

	exec(@cmd)
	update #wop set done=1 where id=@id
end";

        using var scope = dbContext.GetScope();
        scope.Connection.Execute(sql, new { detectId }, scope.Transaction);
    }

    /// <summary>
    /// Walks the rules the same way as WbemObjectProcessSetVirtual, but rules with
    /// bolClearObjectProp set the matched property itself to null on this scan's objects.
    /// </summary>
    public void WbemObjectProcessClearProp(int detectId)
    {
        Log.Trace("{DetectId}", detectId);

        string sql = @"if object_id('tempdb..#wop') is not null
	drop table #wop
create table #wop (id int identity(1,1) primary key, class nvarchar(255), prop nvarchar(255), done bit default 0)
insert #wop (class,prop)
select txtCLASS, txtPropName
from tblWbemObjectProcess
where bolClearObjectProp=1
group by txtCLASS, txtPropName

while exists (select top 1 1 from #wop where done=0)
begin
	declare @id int, @class nvarchar(255), @prop nvarchar(255)
	select top 1 @id=id,@class=class,@prop=prop from #wop where done=0

	declare @cmd nvarchar(max)='update wo
set '+@prop+'=null
from tblWbemObject wo
	join tblWbemObjectProcess wop on wo.__CLASS like N''%[_]'+@class+''' and wo.'+@prop+' like wop.txtPropValue
where wop.txtCLASS=N'''+@class+'''
	and wop.txtPropName=N'''+@prop+'''
	and wop.bolClearObjectProp=1
	and wo.lintDetectId='+cast(@detectId as nvarchar)

	exec(@cmd)
	update #wop set done=1 where id=@id
end";

        using var scope = dbContext.GetScope();
        scope.Connection.Execute(sql, new { detectId }, scope.Transaction);
    }

    /// <summary>
    /// Returns one row per node with NodeId, the class's tblDict text, the node name, and one
    /// column per requested property, named by the KindCode enum name so that the columns line up
    /// with GetComputerWmiCompareData. A property column is null when the node's class has no kind
    /// with that ColumnName; otherwise it holds the NodeCust value, with null turned into an empty
    /// string.
    /// </summary>
    public DataTable GetCompareNodesData(List<int> nodes, List<CompareProperty> properties)
    {
        Log.Trace("{Count} {Count2}", nodes?.Count ?? 0, properties?.Count ?? 0);

        // Node ids are inlined as integers into the IN list.
        var nodesStr = string.Join(',', nodes.Select(x => x.ToString()));
        var sql = @"select
n.intNodeId NodeId,
    d.txtText ObjectType,
    n.txtName ObjectName";

        if (properties.Any())
        {
            // DbColumnName has its single quotes doubled where it sits in a string literal and its
            // closing brackets doubled where it is used as a bracketed column name.
            var addProperties = string.Join(",\r\n\t", properties.Select(x => $@"case when exists(select 1 from ClassKind ck join tblKind k on k.intKindId=ck.KindId where ck.ClassId=n.lintClassId and k.ColumnName='{x.DbColumnName?.Replace("'", "''")}')
        then isnull(nc.[{x.DbColumnName?.Replace("]", "]]")}],'')
        else null end {Enum.GetName(typeof(KindCode), x.KindCode)}"));
            sql += ",\r\n\t" + addProperties;
        }

        sql += @"
from tblNode n
    join tblDict d on d.lintClassId=n.lintClassId";

        // NodeCust is joined only when properties are requested. The join is inner, so nodes
        // without a NodeCust row then drop out of the result.
        if (properties.Any())
        {
            sql += @"
    join NodeCust nc on nc.NodeId=n.intNodeId";
        }

        sql += @"
where n.intNodeId in (" + nodesStr + ")";

        var dataTable = new DataTable();
        using var scope = dbContext.GetScope();
        // DataTable.Load reads the whole result before the scope is disposed.
        dataTable.Load(scope.Connection.ExecuteReader(sql, transaction: scope.Transaction));
        return dataTable;
    }

    /// <summary>
    /// Flattens one scan into a row for each non-virtual ComputerSystem object, with columns
    /// aliased by KindCode names so they match GetCompareNodesData. Single-row cross joins
    /// aggregate the scan's operating system, memory, disks, processors and video controllers. The
    /// virt cross join repeats the row for each tblKindValue of the ComputerKind kind with
    /// KindValueBehaviorId 4, and yields no row when there is none.
    /// </summary>
    public DataTable GetComputerWmiCompareData(int detectId)
    {
        Log.Trace("{DetectId}", detectId);

        // The MAC and IP columns list distinct values from adapter-to-configuration relations,
        // joined by ';' through FOR XML PATH, with STUFF removing the leading separator; two
        // addresses give a;b. An adapter counts when it has a port or IRQ resource relation, or
        // when its configuration is IP-enabled, neither service name is in the excluded list, and
        // the description is not PPP Adapter. The RAM and disk sums are divided by 1024 three
        // times, so 17179869184 gives 16. PartOfDomain shows the syes string when it is 1 and the
        // sno string otherwise.
        string sql = $@"select
wo1.intWbemObjectId,
	wo2.SerialNumber {Enum.GetName(KindCode.BIOS_SN)},
	wo1.Manufacturer {Enum.GetName(KindCode.Manufacturer)},
	case when wo1.PartOfDomain=1 then syes.mString else sno.mString end {Enum.GetName(KindCode.PartOfDomain)},
	wo3.txtChassisTypesDesc {Enum.GetName(KindCode.ChassisType)}, 
	wo1.txtWakeUpTypeDesc AS WakeUpType,
	wo1.Model {Enum.GetName(KindCode.Model)},
    wo1.Prop_Domain {Enum.GetName(KindCode.AdDomain)},
    wo1.DnsDomain {Enum.GetName(KindCode.DnsDomain)},
	os.txtPcDesc {Enum.GetName(KindCode.PcDescription)},
	wo1.UserName {Enum.GetName(KindCode.LastLoggedUser)},
	wo1.NumberOfLogicalProcessors {Enum.GetName(KindCode.NumberOfLogicalProcessors)},
	ram.RamCapacity {Enum.GetName(KindCode.RAMCapacityInGB)},
	hd.hdCapacity {Enum.GetName(KindCode.TotalStorageSpaceInGB)},
	hd.hdQuantity {Enum.GetName(KindCode.HdQuantity)},
	prc.processor {Enum.GetName(KindCode.Procesor)},
	prc.prcQuantity {Enum.GetName(KindCode.ProcesorQuantity)},
	os.operatingSystem {Enum.GetName(KindCode.OperatingSystem)},
	stuff((select ';'+cast(MACAddress as nvarchar)
		from (
			SELECT DISTINCT
				O2.MACAddress 
			FROM tblWbemObject O1 
				JOIN tblWbemObjectRel AS R ON O1.intWbemObjectId=R.lintWbemObjectId1
				JOIN tblWbemObject AS O2 ON R.lintWbemObjectId2=O2.intWbemObjectId
				LEFT JOIN (
					SELECT R2.lintWbemObjectId1 
					FROM tblWbemObject AS O INNER JOIN tblWbemObjectRel AS R2 ON R2.lintWbemObjectId2=O.intWbemObjectId 
					WHERE O.[__CLASS]='Win32_PortResource'
				) AS O3 ON O1.intWbemObjectId=O3.lintWbemObjectId1
				LEFT JOIN (
					SELECT R2.lintWbemObjectId1 
					FROM tblWbemObject AS O INNER JOIN tblWbemObjectRel AS R2 ON R2.lintWbemObjectId2=O.intWbemObjectId 
					WHERE O.[__CLASS]='Win32_IRQResource'
				) AS O4 ON O1.intWbemObjectId=O4.lintWbemObjectId1 
			WHERE O1.[__CLASS] in ('Win32_NetworkAdapter', 'WiFi_NetworkAdapter')
				AND O2.[__CLASS]='Win32_NetworkAdapterConfiguration'
				AND O1.MACAddress IS NOT NULL
				AND O2.MACAddress IS NOT NULL
				AND (
					O3.lintWbemObjectId1 IS NOT NULL
					OR O4.lintWbemObjectId1 IS NOT NULL
					OR (O2.IPEnabled=1
						AND O2.ServiceName NOT IN ('','AsyncMac','msloop','VMnetx','VMnetadapter','PptpMiniport','Rasl2tp','Raspti','Rasirda','RasPppoe','NdisWan4','NdisWan','NdisIP')
						AND O1.ServiceName NOT IN ('','AsyncMac','msloop','VMnetx','VMnetadapter','PptpMiniport','Rasl2tp','Raspti','Rasirda','RasPppoe','NdisWan4','NdisWan','NdisIP')
						AND O2.Description NOT IN ('PPP Adapter.')
					)
				)
				AND O1.lintDetectId=@detectId 
				AND O1.bolVirtualObject=0
		) na
		for xml path('')),1,1,'') {Enum.GetName(KindCode.MACAddresses)},
	stuff((select ';'+cast(IPAddress as nvarchar)
		from (
			SELECT DISTINCT
				O2.IPAddress
			FROM tblWbemObject O1 
				JOIN tblWbemObjectRel AS R ON O1.intWbemObjectId=R.lintWbemObjectId1
				JOIN tblWbemObject AS O2 ON R.lintWbemObjectId2=O2.intWbemObjectId
				LEFT JOIN (
					SELECT R2.lintWbemObjectId1 
					FROM tblWbemObject AS O INNER JOIN tblWbemObjectRel AS R2 ON R2.lintWbemObjectId2=O.intWbemObjectId 
					WHERE O.[__CLASS]='Win32_PortResource') AS O3 
				ON O1.intWbemObjectId=O3.lintWbemObjectId1
				LEFT JOIN (
					SELECT R2.lintWbemObjectId1 
					FROM tblWbemObject AS O INNER JOIN tblWbemObjectRel AS R2 ON R2.lintWbemObjectId2=O.intWbemObjectId 
					WHERE O.[__CLASS]='Win32_IRQResource') AS O4 
				ON O1.intWbemObjectId=O4.lintWbemObjectId1 
			WHERE O1.[__CLASS] in ('Win32_NetworkAdapter', 'WiFi_NetworkAdapter')
				AND O2.[__CLASS]='Win32_NetworkAdapterConfiguration'
				AND O1.MACAddress IS NOT NULL
				AND O2.MACAddress IS NOT NULL
				AND (
					O3.lintWbemObjectId1 IS NOT NULL
					OR O4.lintWbemObjectId1 IS NOT NULL
					OR (O2.IPEnabled=1
						AND O2.ServiceName NOT IN ('','AsyncMac','msloop','VMnetx','VMnetadapter','PptpMiniport','Rasl2tp','Raspti','Rasirda','RasPppoe','NdisWan4','NdisWan','NdisIP')
						AND O1.ServiceName NOT IN ('','AsyncMac','msloop','VMnetx','VMnetadapter','PptpMiniport','Rasl2tp','Raspti','Rasirda','RasPppoe','NdisWan4','NdisWan','NdisIP')
						AND O2.Description NOT IN ('PPP Adapter.')
					)
				)
				AND O1.lintDetectId=@detectId
				AND O1.bolVirtualObject=0
		) na
		for xml path('')),1,1,'') {Enum.GetName(KindCode.IPAddresses)},
	gc.graphicCard {Enum.GetName(KindCode.GraphicCard)},
	numOfCores.NumberOfCores {Enum.GetName(KindCode.NumberOfCores)},
	wo1.MimerexVirtualMachineHostname {Enum.GetName(KindCode.VmHostName)},
	virt.ComputerKind {Enum.GetName(KindCode.ComputerKind)}
FROM tblWbemObject wo1
	join tString syes on syes.iStringId=62
	join tString sno on sno.iStringId=63
	left join vWbemObject_BIOS AS wo2 ON wo2.lintDetectId=wo1.lintDetectId 
	left join vWbemObject_SystemEnclosure AS wo3 ON wo3.lintDetectId=wo1.lintDetectId
	cross join (
		select kv.txtValue ComputerKind
		from tblKindValue kv
			join tblKind k on k.intKindId=kv.lintKindId
		where k.intKindCode={(int)KindCode.ComputerKind}
			and kv.KindValueBehaviorId=4
	) virt
	CROSS JOIN (
		select
			MAX(Description) as txtPcDesc,
			MAX(Caption) as operatingSystem
		from tblWbemObject
		where __CLASS like '%OperatingSystem'
			and lintDetectId=@detectId
	) os
	CROSS JOIN (
		select
			ROUND(((SUM(Capacity)/1024)/1024)/1024, 2) RamCapacity		
		from tblWbemObject
		where __CLASS like '%PhysicalMemory'
			and lintDetectId=@detectId
	) ram 
	CROSS JOIN (
		select
			ROUND(((SUM(Prop_Size)/1024)/1024)/1024, 0) as hdCapacity,
			COUNT(Prop_Size) as hdQuantity		
		from tblWbemObject
		where __CLASS like '%DiskDrive'
			and lintDetectId=@detectId
	) hd 
	CROSS JOIN (
		select
			MAX(Prop_Name) as processor,
			COUNT(Prop_Name) as prcQuantity
		from tblWbemObject
		where __CLASS like '%Processor'
			and lintDetectId=@detectId
	) prc
	CROSS JOIN (
		select
			MAX(Caption) as graphicCard
		from tblWbemObject
		where __CLASS like '%VideoController'
			and lintDetectId=@detectId
	) gc
	CROSS JOIN (
		select
			sum(NumberOfCores) NumberOfCores
		from tblWbemObject
		where __CLASS like '%_Processor'
			and lintDetectId=@detectId
	) numOfCores
WHERE wo1.__CLASS LIKE '%_ComputerSystem' 
	AND wo1.lintDetectId=@detectId 
	AND wo1.bolVirtualObject=0";

        using var scope = dbContext.GetScope();
        var dataTable = new DataTable();
        dataTable.Load(scope.Connection.ExecuteReader(sql, new { detectId }, scope.Transaction));
        return dataTable;
    }

    /// <summary>
    /// Returns the kind id, the kind's txtName and the node's NodeCust value in columnName, whose
    /// closing brackets are doubled inside the bracketed name. Returns null when the node's class
    /// lacks the kind with kindCode or the node has no NodeCust row.
    /// </summary>
    public CompareProperty LoadObjectProperty(int nodeId, KindCode kindCode, string columnName)
    {
        Log.Trace("{NodeId} {KindCode} {ColumnName}", nodeId, kindCode, columnName);

        var sql = @"select
ck.KindId,
	k.txtName PropertyName,
nc.[" + columnName?.Replace("]", "]]") + @"] TreeValue
from NodeCust nc
join tblNode n on n.intNodeId=nc.NodeId
	join tblKind k on k.intKindCode=@kindCode
join ClassKind ck on ck.ClassId=n.lintClassId and ck.KindId=k.intKindId
where nc.NodeId=@nodeId";

        using var scope = dbContext.GetScope();
        return scope.Connection.QueryFirstOrDefault<CompareProperty>(sql, new { nodeId, kindCode }, scope.Transaction);
    }

    /// <summary>
    /// Moves the node under the lowest-id node of the recycle bin class through spMoveNode.
    /// </summary>
    public void MoveObjectToRecycleBin(int nodeId, int personId)
    {
        Log.Trace("{NodeId} {PersonId}", nodeId, personId);

        var sql = @$"declare @binNodeId int
select @binNodeId=min(intNodeId) from tblNode where lintClassId={(int)tblClass.ClassCode.RecycleBin}
exec spMoveNode @nodeId, @binNodeId, @personId";

        using (var scope = dbContext.GetScope())
        {
            scope.Connection.Execute(sql, new { nodeId, personId }, scope.Transaction);
        }
    }
    #endregion

    #region 05_StoreResults
    /// <summary>
    /// A missing options row gives a new empty tblDetectOpts instead of null, so callers can read
    /// its properties without a null check.
    /// </summary>
    public tblDetectOpts GetDetectOptsById(int detectId)
    {
        Log.Trace("{DetectId}", detectId);

        var sql = "select * from tblDetectOpts where lintDetectId=@detectId";
        using var scope = dbContext.GetScope();
        var opts = scope.Connection.QueryFirstOrDefault<tblDetectOpts>(sql, new { detectId }, scope.Transaction);
        return opts ?? new tblDetectOpts();
    }

    /// <summary>
    /// Returns the parent's id when the parent is a Set node and null otherwise; int? keeps the
    /// null that ExecuteScalar&lt;int&gt; would turn into 0.
    /// </summary>
    public int? GetComputerSetNodeId(int computerNodeId)
    {
        Log.Trace("{ComputerNodeId}", computerNodeId);

        using var scope = dbContext.GetScope();
        return scope.Connection.ExecuteScalar<int?>(@$"select
	s.intNodeId
from tblNode pc
	join tblNode s on s.intNodeId=pc.lintParentId and s.lintClassId={(int)tblClass.ClassCode.Set}
where pc.intNodeId=@computerNodeId", new { computerNodeId }, scope.Transaction);
    }

    /// <summary>
    /// Whether the template of the computer's set (its class's default template node) holds an
    /// object of the class anywhere in its subtree.
    /// </summary>
    public bool TemplateSetContainsClass(int computerNodeId, int classId)
    {
        Log.Trace("{ComputerNodeId} {ClassId}", computerNodeId, classId);

        using var scope = dbContext.GetScope();
        return scope.Connection.ExecuteScalar<int>(@$"select case when exists (
	select 1
	from tblNode pc
		join tblNode s on s.intNodeId=pc.lintParentId and s.lintClassId={(int)tblClass.ClassCode.Set}
		join tblClass c on c.intClassId=s.lintClassId
		join tblNodeParent np on np.lintParentNodeId=c.DefaultObjectTemplateNodeId
		join tblNode t on t.intNodeId=np.lintNodeId and t.lintClassId=@classId
	where pc.intNodeId=@computerNodeId) then 1 else 0 end", new { computerNodeId, classId }, scope.Transaction) == 1;
    }

    public int CreateNewObject(int classId, int parentNodeId, int personId)
    {
        Log.Trace("{ClassId} {ParentNodeId} {PersonId}", classId, parentNodeId, personId);

        const string sql = @"declare @nodeId int
exec @nodeId=spCreateNodeFromTemplate @classId, '', @parentNodeId, @personId
select @nodeId";

        using var scope = dbContext.GetScope();
        return scope.Connection.QueryFirst<int>(sql, new { classId, parentNodeId, personId }, scope.Transaction);
    }

    /// <summary>
    /// Builds a comma list of every other scan, older or newer, of the same computer and kind whose
    /// dteCreated is set, and hands it to spRemoveDetects. With scans 10, 12 and 15 and detectId
    /// 15, the list is 10,12. Scans whose dteCreated was cleared by RevertDetectCreatedDate are
    /// kept.
    /// </summary>
    public void RemoveOldDetections(int detectId)
    {
        Log.Trace("{DetectId}", detectId);

        string sql = @"declare @list nvarchar(max)
select @list=stuff(
	(select 
		','+cast(do.intDetectId as nvarchar)
	from tblDetect d
		join tblDetect do on do.lintComputerNodeId=d.lintComputerNodeId 
			and do.lintDetectKindId=d.lintDetectKindId 
			and do.intDetectId!=d.intDetectId
            and do.dteCreated is not null
	where d.intDetectId=@detectId
	for xml path('')),1,1,'')

exec spRemoveDetects @list";

        using var scope = dbContext.GetScope();
        scope.Connection.Execute(sql, new { detectId }, scope.Transaction);
    }

    /// <summary>
    /// Returns only direct children (lintParentId), not the whole tblNodeParent subtree.
    /// </summary>
    public List<int> GetChildNodesByClass(int parentNodeId, int classId)
    {
        Log.Trace("{ParentNodeId} {ClassId}", parentNodeId, classId);

        string sql = @"select
	ch.intNodeId
from tblNode n
	join tblNode ch on ch.lintParentId=n.intNodeId and ch.lintClassId=@classId
where n.intNodeId=@parentNodeId";

        using var scope = dbContext.GetScope();
        return [.. scope.Connection.Query<int>(sql, new { parentNodeId, classId }, scope.Transaction, buffered: true)];
    }

    /// <summary>
    /// Recalculates names starting from the computer's parent when that parent has class id 6, and
    /// from the computer itself otherwise.
    /// </summary>
    public void CalcNodeNamesInComputerOrSetSubtree(int computerNodeId)
    {
        Log.Trace("{ComputerNodeId}", computerNodeId);

        string sql = @"declare @id int
select
	@id=coalesce(s.intNodeId,c.intNodeId)
from tblNode c
	left join tblNode s on s.intNodeId=c.lintParentId and s.lintClassId=6
where c.intNodeId=@computerNodeId

exec spCalcNodeNameSubtree @id";

        using var scope = dbContext.GetScope();
        scope.Connection.Execute(sql, new { computerNodeId }, scope.Transaction);
    }

    /// <summary>
    /// The first half returns the scan id when vInstDetect holds a product for the scan that
    /// vSwInst_ProductComputer lacks for the computer, matching product, CD key and version with
    /// nulls treated as equal. The second half returns it when vSwInst_ProductComputerDetect holds
    /// one that vInstDetect lacks. Each half groups to at most one row and UNION merges them, so
    /// the result is detectId or nothing, and ExecuteScalar gives 0 for nothing. Version 2 of a
    /// product against version 1 counts as a change.
    /// </summary>
    public bool ExistsAnySwChangesTreeVsDetect(int detectId)
    {
        Log.Trace("{DetectId}", detectId);

        string sql = @"SELECT 
	ID.intDetectId
FROM
	(
		SELECT * 
		FROM vInstDetect 
		WHERE intDetectId=@detectId
	) AS ID
	LEFT JOIN vSwInst_ProductComputer AS PC	ON ID.lintComputerNodeId=PC.lintComputerNodeId
		AND ID.lintProductId=PC.lintProductId 
		AND (ID.txtDetCDKey=PC.txtDetCDKey OR ID.txtDetCDKey IS NULL AND PC.txtDetCDKey IS NULL)
		--zmena verze
		AND ((ID.txtProductVersion is null and PC.txtDetProductVersion is null) or
			(ID.txtProductVersion=PC.txtDetProductVersion))
WHERE PC.lintComputerNodeId IS NULL
GROUP BY ID.intDetectId

UNION

SELECT 
	PCD.intDetectId
FROM
	(
		SELECT * 
		FROM vSwInst_ProductComputerDetect 
		WHERE intDetectId=@detectId
	) AS PCD
	LEFT JOIN vInstDetect AS ID ON PCD.intDetectId=ID.intDetectId 
		AND PCD.lintProductId=ID.lintProductId 
		AND (ID.txtDetCDKey=PCD.txtDetCDKey OR ID.txtDetCDKey IS NULL AND PCD.txtDetCDKey IS NULL)
		--zmena verze
		AND ((PCD.txtDetProductVersion is null and ID.txtProductVersion is null) or
			(PCD.txtDetProductVersion=ID.txtProductVersion))
WHERE ID.lintComputerNodeId IS NULL
GROUP BY PCD.intDetectId
OPTION (RECOMPILE)";

        using var scope = dbContext.GetScope();
        return scope.Connection.ExecuteScalar<int>(sql, new { detectId }, scope.Transaction) > 0;
    }

    /// <summary>
    /// Finds the newest creation date among the computer's imported software scans with a status
    /// other than 4, takes the highest-id software scan created at that moment, and compares it
    /// with detectId. No match gives 0 and therefore false.
    /// </summary>
    public bool IsLastSwDetect(int detectId, int computerNodeId)
    {
        Log.Trace("{DetectId} {ComputerNodeId}", detectId, computerNodeId);

        string sql = @$"SELECT TOP 1 intDetectId 
FROM tblDetect d
WHERE d.lintComputerNodeId=@computerNodeId
	AND d.lintDetectKindId={(int)Detection.Kind.Software}
	AND d.dteCreated=(
		SELECT MAX(dm.dteCreated)
		FROM tblDetect dm
		WHERE dm.lintComputerNodeId=d.lintComputerNodeId
			AND dm.lintDetectKindId=d.lintDetectKindId
			AND dm.lintDetectStatusId!=4
			AND dm.dteImported IS NOT NULL
		)
ORDER BY d.intDetectId DESC";

        using var scope = dbContext.GetScope();
        return scope.Connection.ExecuteScalar<int>(sql, new { computerNodeId }, scope.Transaction) == detectId;
    }

    /// <summary>
    /// The first statement adds a history row for each product in the scan that
    /// vSwInst_ProductComputer does not list for the computer. The second statement records this
    /// scan as the uninstall on the computer's open history rows (Uninstalled null) whose product
    /// the scan no longer contains, and skips hidden computer nodes.
    /// </summary>
    public void UpdateInstHist_InsertUninstall(int detectId)
    {
        Log.Trace("{DetectId}", detectId);

        const string sql = @"--insert new
insert tblInstHist (lintComputerNodeId,lintProductId,lintInstallDetectId)
select
	id.lintComputerNodeId,
	id.lintProductId,
	id.intDetectId
from vInstDetect id
	left join vSwInst_ProductComputer pc on pc.lintComputerNodeId=id.lintComputerNodeId and pc.lintProductId=id.lintProductId
where id.intDetectId=@detectId
	and pc.lintComputerNodeId is null
option (recompile)

--uninstall
update ih
set ih.dteUninstallDetected=getutcdate(),
	ih.lintUnistallDetectId=@detectId
from tblInstHist ih
	join tblDetect d on d.lintComputerNodeId=ih.lintComputerNodeId and d.intDetectId=@detectId
	join tblNode n on n.intNodeId=ih.lintComputerNodeId
	left join vInstDetect id on id.intDetectId=d.intDetectId and id.lintProductId=ih.lintProductId
where id.intDetectId is null
	and ih.Uninstalled is null
	and n.IsHidden=0
option (recompile)";

        using var scope = dbContext.GetScope();
        scope.Connection.Execute(sql, new { detectId }, scope.Transaction);
    }

    /// <summary>
    /// For each open history row of the computer, the candidates are the scan's registry uninstall
    /// entries (order 0) and detected files (order 1) that resolved to the same product. row_number
    /// keeps one candidate per history row: registry entries first, then the highest CD key,
    /// product id and version. Fields are copied from that candidate, but dteInstallDetected is set
    /// only while it is still null. The CD key falls back from CD_KEY to DigitalProductId. A file's
    /// RecognizedBy is the folder, name and .ext, cut to the last 255 characters, so C:\App\, app
    /// and exe give C:\App\app.exe.
    /// </summary>
    public void UpdateInstHist_Update(int detectId)
    {
        Log.Trace("{DetectId}", detectId);

        const string sql = @"--update
update ih
set ih.dteInstallDetected=case when ih.dteInstallDetected is null then t.dteInstallDetected else ih.dteInstallDetected end,
	ih.txtDetProductName=t.txtDetProductName,
	ih.txtDetProductVersion=t.txtDetProductVersion,
	ih.intDetLanguage=t.intDetLanguage,
	ih.txtDetProductId=t.txtDetProductId,
	ih.txtDetCDKey=t.txtDetCDKey,
	ih.txtDetInstallDate=t.txtDetInstallDate,
	ih.txtDetRecognizedBy=t.txtDetRecognizedBy
from (
		select
			row_number() over (partition by ih.intInstHistId ORDER BY ih.intInstHistId, id.intOrder, id.txtDetCDKey DESC, id.txtDetProductId desc, id.txtDetProductVersion desc) rn,
			ih.intInstHistId,
			id.*
		from tblInstHist ih
			join (
				SELECT
					D.intDetectId			AS lintDetectId,
					D.lintComputerNodeId	AS lintComputerNodeId,
					getutcdate()			AS dteInstallDetected,
					RU.lintProductId		AS lintProductId,
					RU.txtDisplayName		AS txtDetProductName, 
					RU.txtDisplayVersion	AS txtDetProductVersion, 
					RU.intLanguage			AS intDetLanguage,
					dru.ProductID			AS txtDetProductId, 
					coalesce(dru.CD_KEY,dru.DigitalProductId) txtDetCDKey,
					dru.InstallDate			AS txtDetInstallDate,  
					RU.txtPath				AS txtDetRecognizedBy,
					0						AS intOrder					
				FROM 
					tblDetect AS D 
					join DetRegUninstall dru on dru.DetectId=D.intDetectId
					join tblRegUninstall AS RU ON dru.RegUninstallId=RU.intRegUninstallId
				WHERE 
					D.intDetectId=@detectId
					AND RU.lintProductId IS not NULL

				UNION ALL

				SELECT
					D.intDetectId,
					D.lintComputerNodeId,
					getutcdate(),
					DF.lintProductId,
					DF.txtProductName,
					DF.txtProductVersion,
					DF.intLanguage,
					NULL,
					NULL,
					NULL,
					RIGHT(
						CASE ISNULL(DF.txtFolderPath,'') WHEN '' 
							THEN '' 
							ELSE DF.txtFolderPath	
						END +
						CASE ISNULL(DF.txtFileName,'') WHEN '' 
							THEN '' 
							ELSE DF.txtFileName	
						END +
						CASE ISNULL(DF.txtExt,'') WHEN '' 
							THEN '' 
							ELSE '.'+DF.txtExt	
						END,255) txtDetRecognizedBy,
					1						AS intOrder					
				FROM 
					tblDetect AS D
					INNER JOIN vDetFiles AS DF ON D.intDetectId=DF.lintDetectId
				WHERE 
					D.intDetectId=@detectId
					AND DF.lintProductId IS not NULL
			) id on id.lintComputerNodeId=ih.lintComputerNodeId and id.lintProductId=ih.lintProductId
		where ih.Uninstalled is null
	) t
	join tblInstHist ih on ih.intInstHistId=t.intInstHistId
where t.rn=1";

        using var scope = dbContext.GetScope();
        scope.Connection.Execute(sql, new { detectId }, scope.Transaction);
    }

    /// <summary>
    /// LastSWScan orders a computer's scans by this dUpdated value.
    /// </summary>
    public void SetDetectUpdatedDateToActualDate(int detectId)
    {
        Log.Trace("{DetectId}", detectId);

        const string sql = "update tblDetect set dUpdated=getutcdate() where intDetectId=@detectId";
        using var scope = dbContext.GetScope();
        scope.Connection.Execute(sql, new { detectId }, scope.Transaction);
    }

    /// <summary>
    /// Clears dteCreated and DetectSourceMethod. With dteCreated null, RemoveOldDetections skips
    /// the scan, and GetPreviousDetectIdAsync has no created date to compare against.
    /// </summary>
    public void RevertDetectCreatedDate(int detectId)
    {
        Log.Trace("{DetectId}", detectId);

        const string sql = "update tblDetect set dteCreated = null, DetectSourceMethod = null where intDetectId=@detectId";
        using var scope = dbContext.GetScope();
        scope.Connection.Execute(sql, new { detectId }, scope.Transaction);
    }

    /// <summary>
    /// The query yields 1 for the scan's first WMI object; QueryFirstOrDefault&lt;bool&gt; maps
    /// that to true and maps no row to false.
    /// </summary>
    public bool HasHWData(int detectId)
    {
        Log.Trace("{DetectId}", detectId);

        const string sql = @"select top 1 1 from tblWbemObject where lintDetectId = @detectId";
        using var scope = dbContext.GetScope();
        return scope.Connection.QueryFirstOrDefault<bool>(sql, new { detectId }, scope.Transaction);
    }

    /// <summary>
    /// Looks for an active node other than the scan's computer whose NodeCust BIOS serial equals
    /// the scan's Win32_BIOS SerialNumber, comparing both in lower case. Returns the first one
    /// found, or null.
    /// </summary>
    public ComputerInfo FindAnotherComputerByBiosSn(int detectId)
    {
        Log.Trace("{DetectId}", detectId);

        var sql = @"select top 1
	nc.NodeId PcNodeId,
	nc.Hostname,
	o.SerialNumber BiosSerialNumber
from tblWbemObject o
	join tblDetect d on d.intDetectId=o.lintDetectId
	join NodeCust nc on lower(nc.BiosSerialNumber)=lower(o.SerialNumber) and nc.NodeId!=d.lintComputerNodeId
	join tblNode n on n.intNodeId=nc.NodeId and n.IsActive=1
where o.lintDetectId=@detectId
	and lower(o.__CLASS)='win32_bios'";

        using var scope = dbContext.GetScope();
        return scope.Connection.QueryFirstOrDefault<ComputerInfo>(sql, new { detectId }, scope.Transaction);
    }

    /// <summary>
    /// The OUTPUT clause returns the profile id the node had before the update, for use by
    /// LogScanProfileChange; a previous null or a missing node gives 0.
    /// </summary>
    public int SetScanProfile(int objectId, int profileId)
    {
        Log.Trace("{ObjectId} {ProfileId}", objectId, profileId);

        const string sql = "update tblNode set DetectProfileId=@profileId output deleted.DetectProfileId where intNodeId=@objectId";
        using var scope = dbContext.GetScope();
        return scope.Connection.ExecuteScalar<int>(sql, new { profileId, objectId }, scope.Transaction);
    }

    /// <summary>
    /// The text is tString 166 with $1 replaced by the old profile's name and $2 by the new one's,
    /// stored under the ObjectInfoScanProfileChangedText log kind.
    /// </summary>
    public void LogScanProfileChange(int objectId, int oldProfileId, int newProfileId, int personId)
    {
        Log.Trace("{ObjectId} {OldProfileId} {NewProfileId} {PersonId}", objectId, oldProfileId, newProfileId, personId);

        string sql = $@"insert into tblLog (lintNodeId, dteLog, liLogPersonId, lintLogKindId, txtLog)
values (
    @objectId,
    getutcdate(),
    @personId,
    {(int)Kind.ObjectInfoScanProfileChangedText},
    replace(
        replace((select mString from tString where iStringId = 166), '$1', (
            select ProfileName from DetectProfile where id = @oldProfileId
        )), '$2', (
            select ProfileName from DetectProfile where id = @newProfileId
    ))
)";

        using var scope = dbContext.GetScope();
        scope.Connection.Execute(sql, new { objectId, oldProfileId, newProfileId, personId }, scope.Transaction);
    }

    /// <summary>
    /// Resolves nodeId to the first computer-class node that is either the node itself or one of
    /// its direct children, reached through tblNodeParent. It then returns the created date of that
    /// computer's most recently updated software scan (by dUpdated), or null when there is none.
    /// </summary>
    public DateTime? LastSWScan(int computerId)
    {
        Log.Trace("{ComputerId}", computerId);

        var sql = @$"SELECT TOP 1 dteCreated 
                    FROM tblDetect 
                    WHERE lintDetectKindId={(int)Detection.Kind.Software} 
                        AND lintComputerNodeId=(
                            select top 1 npc.intNodeId 
			          from tblNode n
			           join tblNodeParent np on np.lintParentNodeId=n.intNodeId
			           join tblNode npc on npc.intNodeId=np.lintNodeId and (npc.lintParentId=n.intNodeId or npc.intNodeId=n.intNodeId) and npc.lintClassId IN (SELECT intClassId FROM tblClass WHERE bComputer = 1)
			          where n.intNodeId=@nodeId)
                    ORDER BY dUpdated DESC";

        using var scope = dbContext.GetScope();
        return scope.Connection.QueryFirstOrDefault<DateTime?>(sql, new { nodeId = computerId }, scope.Transaction);
    }

    /// <summary>
    /// Runs the same spCreateDetectsBySetting procedure as CreateNewManualDetectRequestsAsync,
    /// passing only the node id.
    /// </summary>
    public async Task PlanScansForComputer(int nodeId, CancellationToken cancellationToken)
    {
        Log.Trace("{NodeId}", nodeId);

        string sql = $@"exec spCreateDetectsBySetting @nodeId";

        using var scope = dbContext.GetScope();
        await scope.Connection.ExecuteAsync(new CommandDefinition(sql, new { nodeId }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns the node's own profile and falls back to the profile flagged DefaultProfile=1 when
    /// the node has none; a missing node gives no row and 0.
    /// </summary>
    public async Task<int> GetScanProfileIdAsync(int nodeId, CancellationToken cancellationToken)
    {
        Log.Trace("{NodeId}", nodeId);

        var sql = @"select isnull(DetectProfileId, 
                            (select id from DetectProfile where DefaultProfile=1))
                        from tblNode where intNodeId=@nodeId";

        using var scope = dbContext.GetScope();
        return await scope.Connection.QueryFirstOrDefaultAsync<int>(new CommandDefinition(sql, new { nodeId }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// Makes the lockout rows of one scanner, class and locking kind equal to the given comma list of
    /// locked kind codes. Missing pairs are inserted. Pairs no longer listed are deleted, but only for
    /// this scanner, class and locking kind, so other scanners, classes and locking kinds keep their
    /// rows. An empty list removes all of this scanner's pairs for the class and locking kind.
    /// </summary>
    public void RecalculateScannerPropertyLockoutByClass(int scannerId, int classId, int lockingKindCode, string lockedKindCodes)
    {
        Log.Trace("{ScannerId} {ClassId} {LockingKindCode} {LockedKindCodes}", scannerId, classId, lockingKindCode, lockedKindCodes);

        // dbo.ftCommaListToTableIds turns the comma list into ids, which are matched against
        // intKindCode, so codes with no tblKind row add nothing. "3,7" yields up to two source
        // pairs, each with the locking kind's id.
        string sql = @"
if object_id('tempdb..#locked') is not null
	drop table #locked

create table #locked (id int primary key, notInTemplate bit default 0)
insert #locked (id)
select id from dbo.ftCommaListToTableIds(@lockedKindCodes)

merge into ScannerPropertyLockout tar using (
	select
		@scannerId,
		@classId,
		locking.intKindId,
		locked.intKindId
	from tblKind locked
		join #locked l on l.id=locked.intKindCode
		join tblKind locking on locking.intKindCode=@lockingKindCode
) src (ScannerId,ClassId,LockingKindId,LockedKindId) on 
	tar.ScannerId=src.ScannerId 
	and tar.ClassId=src.ClassId 
	and tar.LockingKindId=src.LockingKindId
	and tar.LockedKindId=src.LockedKindId
when not matched by target then insert (ScannerId,ClassId,LockingKindId,LockedKindId) values (ScannerId,ClassId,LockingKindId,LockedKindId)
when not matched by source and tar.ClassId=@classId and tar.ScannerId=@scannerId
	and tar.LockingKindId in (select intKindId from tblKind where intKindCode=@lockingKindCode) then delete;";

        using var scope = dbContext.GetScope();
        scope.Connection.Execute(sql, new { scannerId, classId, lockingKindCode, lockedKindCodes }, scope.Transaction);
    }
    #endregion

    #region Evaluation
    /// <summary>
    /// Loads valid registry rules in lower case. They are sorted with product-key rules first, then
    /// rules whose txtCertifiedBy equals the certificator parameter, then by intOrder, then newest
    /// id first.
    /// </summary>
    public List<RegImage> GetRegistryImages()
    {
        Log.Trace(string.Empty);

        string sql = @"select 
	intRegImageId Id,
	lower(txtDisplayName) DisplayName,
    lower(txtPublisher) Publisher,
	lower(txtDisplayVersion) DisplayVersion,
    lower(txtPath) Path,
    intLanguage Language,
    intVersionMajorHi VersionMajorHi,
	intVersionMajorLo VersionMajorLo,
	intVersionMinorHi VersionMinorHi,
    intVersionMinorLo VersionMinorLo,
	lower(txtComments) Comments
from tblRegImage
where bolValid=1
order by bolProductKey desc, case when txtCertifiedBy=@MimerexCertificator then 0 else 1 end asc, intOrder asc, intRegImageId desc";
        using var scope = dbContext.GetScope();
        return [.. scope.Connection.Query<RegImage>(sql, new { MimerexCertificator = "__ALC__" }, scope.Transaction, buffered: true)];
    }

    /// <summary>
    /// Returns the scan's distinct registry uninstall entries that are not yet evaluated: the left
    /// join finds no tblVersion row when EvalSwLibDate is null or differs from dteSwLib.
    /// UpdateSwScanEvalRegs stamps that date, so evaluated entries drop out until tblVersion
    /// changes. Empty comments come back as null.
    /// </summary>
    public List<SwEvalDataReg> GetScanRegsForEval(int detectId)
    {
        Log.Trace("{DetectId}", detectId);

        string sql = @"select distinct
	ru.intRegUninstallId Id,
	lower(ru.txtDisplayName) DisplayName,
    lower(ru.txtPublisher) Publisher,
    lower(ru.txtDisplayVersion) DisplayVersion,
    lower(ru.txtPath) Path,
	ru.intLanguage Language,
	ru.intVersionMajor VersionMajor,
	ru.intVersionMinor VersionMinor,
	case when ru.txtComments='' then null else lower(ru.txtComments) end Comments
from tblRegUninstall ru
	join DetRegUninstall dru on dru.RegUninstallId=ru.intRegUninstallId
	left join tblVersion v on v.dteSwLib=ru.EvalSwLibDate
where dru.DetectId=@detectId
	and v.intVersion is null";

        using var scope = dbContext.GetScope();
        return [.. scope.Connection.Query<SwEvalDataReg>(sql, new { detectId }, scope.Transaction, buffered: true)];
    }

    /// <summary>
    /// Loads valid file rules that are product keys, in lower case and in the same priority order
    /// as GetRegistryImages.
    /// </summary>
    public List<FileImage> GetFileImages()
    {
        Log.Trace(string.Empty);

        string sql = @"select 
	intFileImageId Id,
    lower(txtOriginalFilename) OriginalFilename,
    lower(txtCompanyName) CompanyName,
    lower(txtProductName) ProductName,
    lower(txtExt) Extension,
	lower(txtName) Name,
	intSize Size,
    lower(txtProductVersion) ProductVersion,
    intLanguage Language,
    lower(txtFileDescription) FileDescription,
	intProductVersionMSLo ProductVersionMSLo,
	intProductVersionLSLo ProductVersionLSLo,
    intProductVersionMSHi ProductVersionMSHi,
	intProductVersionLSHi ProductVersionLSHi,
    lower(txtComments) Comments,
    lower(txtFileVersion) FileVersion,
    intFileVersionMSLo FileVersionMSLo,
	intFileVersionLSLo FileVersionLSLo,
    intFileVersionMSHi FileVersionMSHi,
	intFileVersionLSHi FileVersionLSHi,
	lower(txtInternalName) InternalName
from tblFileImage
where bolValid=1
    and bolProductKey=1 --nonkey file rules are ignored
order by bolProductKey desc, case when txtCertifiedBy=@MimerexCertificator then 0 else 1 end asc, intOrder asc, intFileImageId desc";
        using var scope = dbContext.GetScope();
        return [.. scope.Connection.Query<FileImage>(sql, new { MimerexCertificator = "__ALC__" }, scope.Transaction, buffered: true)];
    }

    /// <summary>
    /// Applies the same pending filter as GetScanRegsForEval to the scan's files; the left joins
    /// leave string and version fields null when a file has no such rows.
    /// </summary>
    public List<SwEvalDataFile> GetScanFilesForEval(int detectId)
    {
        Log.Trace("{DetectId}", detectId);

        const string sql = @"select distinct
	f.intFileId Id,
	lower(f.txtExt) Extension,
	lower(f.txtName) [Name],
	f.intSize [Size],
	lower(fs.txtCompanyName) CompanyName,
	lower(fs.txtProductName) ProductName,
	lower(fs.txtProductVersion) ProductVersion,
	fs.intLanguage [Language],
	lower(fs.txtFileDescription) FileDescription,
	fv.intProductVersionMS ProductVersionMs,
	fv.intProductVersionLS ProductVersionLs,
	lower(fs.txtComments) Comments,
	lower(fs.txtFileVersion) FileVersion,
	fv.intFileVersionMS FileVersionMs,
	fv.intFileVersionLS FileVersionLs,
	lower(fs.txtInternalName) InternalName,
	lower(fs.txtOriginalFilename) OriginalFilename
from tblDetFile df
	join tblFile f on df.lintFileId=f.intFileId 
	left join tblFileStringInfo fs ON df.lintFileId=fs.lintFileId
	left join tblFileVerInfo AS fv ON df.lintFileId=fv.lintFileId
	left join tblVersion v on v.dteSwLib=f.EvalSwLibDate
where df.lintDetectId=@detectId
	and v.intVersion is null";

        using var scope = dbContext.GetScope();
        return [.. scope.Connection.Query<SwEvalDataFile>(sql, new { detectId }, scope.Transaction, buffered: true)];
    }

    /// <summary>
    /// map goes from uninstall entry id to chosen rule id, and the update joins #map on id and id2,
    /// so the helper's SQL must create that table. Entries of the scan that appear in the map get
    /// the rule's product (only when the rule is a product key), the rule id, and the current
    /// library date. An id2 with no tblRegImage row clears the product and rule but still stamps
    /// the date, so the entry counts as evaluated. Entries missing from map are untouched.
    /// </summary>
    public void UpdateSwScanEvalRegs(int detectId, Dictionary<int, int> map)
    {
        Log.Trace("{DetectId}", detectId);

        var sb = new StringBuilder();
        sb.Append(SqlHelpers.ConvertDictToTempTable(map));
		sb.Append(@"update ru
set ru.lintProductId=case when ri.bolProductKey=1 then ri.lintProductId else null end,
	ru.lintRegImageId=ri.intRegImageId,
	ru.EvalSwLibDate=v1.dteSwLib
from tblRegUninstall ru
	join DetRegUninstall dru on dru.RegUninstallId=ru.intRegUninstallId
	join #map m on m.id=ru.intRegUninstallId
    left join tblRegImage ri on ri.intRegImageId=m.id2
    cross join tblVersion v1
where dru.DetectId=@detectId");

        using var scope = dbContext.GetScope();
        scope.Connection.Execute(sb.ToString(), new { detectId }, scope.Transaction);
    }

    /// <summary>
    /// Stamps tblFile rows the same way as UpdateSwScanEvalRegs, keyed by file id and tblFileImage.
    /// </summary>
    public void UpdateSwScanEvalFiles(int detectId, Dictionary<int, int> map)
    {
        Log.Trace("{DetectId}", detectId);

        var sb = new StringBuilder();
        sb.Append(SqlHelpers.ConvertDictToTempTable(map));
		sb.Append(@"update f
set f.ProductId=case when fi.bolProductKey=1 then fi.lintProductId else null end,
	f.FileImageId=fi.intFileImageId,
	f.EvalSwLibDate=v1.dteSwLib
from tblFile f
	join tblDetFile df on df.lintFileId=f.intFileId
	join #map m on m.id=f.intFileId
    left join tblFileImage fi on fi.intFileImageId=m.id2
	cross join tblVersion v1
where df.lintDetectId=@detectId");

        using var scope = dbContext.GetScope();
        scope.Connection.Execute(sb.ToString(), new { detectId }, scope.Transaction);
    }

    /// <summary>
    /// Adds the last-check-in kind to the node's class in ClassKind when it is missing, which
    /// affects every node of that class. It then returns LastAgentWSContact formatted in en-US as
    /// year-month-day with a 12-hour time and AM/PM, or null when the node or the value is missing.
    /// </summary>
    public string CheckClassKindAndInsertAndGetDateTime(int nodeId)
    {
        Log.Trace("{NodeId}", nodeId);

        var sql = $@"
DECLARE @kindId int
SELECT @kindId = intKindId FROM tblKind WHERE intKindCode = @kindCode

INSERT ClassKind (ClassId, KindId)
SELECT
	tN.lintClassId, @kindId
FROM tblNode tN
	LEFT JOIN ClassKind CK ON CK.ClassId = tN.lintClassId AND CK.KindId = @kindId
WHERE tN.intNodeId = @nodeId
	AND CK.KindId IS NULL

SELECT FORMAT(LastAgentWSContact, 'yyyy-MM-dd hh:mm tt', 'en-US')
FROM tblNode
WHERE intNodeId = @nodeId";

        using var scope = dbContext.GetScope();
        return scope.Connection.QueryFirstOrDefault<string>(sql, new { nodeId, kindCode = KindCode.MimerexAgentLastCheckIn }, scope.Transaction);
    }

    /// <summary>
    /// Checks only the scan's latest log entry. When that entry has this log kind, person and
    /// tString text, its dteLog is refreshed and the method returns true. Otherwise nothing is
    /// written and it returns false; AddLogEntry, by contrast, inserts a row in that case.
    /// </summary>
    public bool UpdateLogStatus(int detectId, int logKindId, int personId, int stringId)
    {
        Log.Trace("{DetectId} {LogKindId} {PersonId} {StringId}", detectId, logKindId, personId, stringId);

        string sql = $@"
            declare @message nvarchar(max)
            select @message=mString from tString where iStringId = @stringId

            select top 1 intLogId
            from tblLog l
                join (
                    select lintDetectId, max(intLogId) LastDetectLogId
                    from tblLog
                    where lintDetectId = @detectId
                    group by lintDetectId
                ) mdl on mdl.lintDetectId = l.lintDetectId and mdl.LastDetectLogId = l.intLogId
            where l.lintDetectId=@detectId
                and l.lintLogKindId = @logKindId
                and l.liLogPersonId = @personId
                and l.txtLog = @message";

        using var scope = dbContext.GetScope();
        var logId = scope.Connection.QueryFirstOrDefault<int?>(sql, new { detectId, logKindId, personId, stringId }, scope.Transaction);

        if (!logId.HasValue)
        {
            return false;
        }

        scope.Connection.Execute(@"update tblLog set dteLog = getutcdate() where intLogId = @logId", new { logId }, scope.Transaction);	
        return true;
    }

    /// <summary>
    /// Takes the other scan of the same computer and kind with the latest dteCreated before that of
    /// the current scan. Returns 0 when there is none.
    /// </summary>
    public async Task<int> GetPreviousDetectIdAsync(int computerNodeId, int currentDetectId, int detectKindId, CancellationToken cancellationToken)
    {
        Log.Trace("{ComputerNodeId} {CurrentDetectId} {DetectKindId}", computerNodeId, currentDetectId, detectKindId);

        // When the current scan has a null dteCreated or does not exist, the subquery yields null,
        // no row passes the filter, and the result is 0.
        string sql = @"
            SELECT TOP 1 intDetectId
            FROM tblDetect
            WHERE lintComputerNodeId = @computerNodeId
              AND intDetectId <> @currentDetectId
              AND lintDetectKindId = @detectKindId
              AND dteCreated < (SELECT dteCreated FROM tblDetect WHERE intDetectId = @currentDetectId)
            ORDER BY dteCreated DESC";

        using var scope = dbContext.GetScope();
        return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(sql, new 
        { 
            computerNodeId, 
            currentDetectId, 
            detectKindId 
        }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
    }

    /// <summary>
    /// Only Hardware selects HwMethodId; every other kind reads SwMethodId. Returns the method name
    /// of the default profile, or null when there is no default profile or no matching method row.
    /// </summary>
    public async Task<string> GetDefaultDetectionMethodNameAsync(Detection.Kind kind, CancellationToken cancellationToken)
    {
        Log.Trace("{Kind}", kind);

        string columnName = kind == Detection.Kind.Hardware ? "HwMethodId" : "SwMethodId";
        string sql = $@"select dm.[Name] from DetectProfile dp
                    join DetectMethod dm on dm.id = dp.{columnName}
                    where DefaultProfile = 1";

        using var scope = dbContext.GetScope();
        return await scope.Connection.QueryFirstOrDefaultAsync<string>(new CommandDefinition(sql, null, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
    }

    /// <summary>
    /// Returns true when any profile, not only the default one, has the method column set.
    /// </summary>
    public async Task<bool> IsDetectionMethodEnabledAsync(Detection.Kind kind, CancellationToken cancellationToken)
    {
        Log.Trace("{Kind}", kind);

        string columnName = kind == Detection.Kind.Hardware ? "HwMethodId" : "SwMethodId";
        string sql = $@"select top 1 1 from DetectProfile
                    where {columnName} is not null";

        using var scope = dbContext.GetScope();
        return await scope.Connection.QueryFirstOrDefaultAsync<bool>(new CommandDefinition(sql, null, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
    }
    #endregion

    #region AI/AM
    /// <summary>
    /// Returns the scan's WmiMonitorID objects that are not virtual and have a Caption. Each must
    /// pair with a WmiMonitorBasicDisplayParams object of the same PNPDeviceID whose maximum image
    /// sizes are above 0 and below 150 horizontally and 80 vertically. Only the WmiMonitorID
    /// columns are mapped.
    /// </summary>
    public async Task<IEnumerable<tblWbemObject>> GetActiveMonitorsWbemDataByScanIdAsync(int scanId, CancellationToken cancellationToken = default)
    {
        Log.Trace("{ScanId}", scanId);

        var sql = @"select wo.*
from tblWbemObject wo
    join tblWbemObject dp on dp.[__CLASS]='WmiMonitorBasicDisplayParams' and dp.PNPDeviceID=wo.PNPDeviceID and dp.lintDetectId=wo.lintDetectId
where wo.__CLASS='WmiMonitorID'
    and wo.lintDetectId = @scanId
    and wo.bolVirtualObject = 0
    and wo.Caption is not null 
    and dp.MaxHorizontalImageSize > 0 
    and dp.MaxVerticalImageSize > 0
    and dp.MaxHorizontalImageSize < 150 
    and dp.MaxVerticalImageSize < 80";

        using var scope = dbContext.GetScope();
        return await scope.Connection.QueryAsync<tblWbemObject>(new CommandDefinition(sql, new { scanId }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
    }

    /// <summary>
    /// The property name becomes a column name in brackets, with closing brackets doubled. Only
    /// the given WmiMonitorID object gets the value.
    /// </summary>
    public async Task UpdateWbemObjectPropertyAsync(int wbemObjectId, string propertyName, string propertyValue, CancellationToken cancellationToken = default)
    {
        Log.Trace("{WbemObjectId} {PropertyName} {PropertyValue}", wbemObjectId, propertyName, propertyValue);

        var sql = @"update tblWbemObject 
set [" + propertyName?.Replace("]", "]]") + @"] = @propertyValue
where intWbemObjectId = @wbemObjectId
    and __CLASS = 'WmiMonitorID'";

        using var scope = dbContext.GetScope();
        await scope.Connection.ExecuteAsync(new CommandDefinition(sql, new { wbemObjectId, propertyValue }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
    }
    #endregion
}
