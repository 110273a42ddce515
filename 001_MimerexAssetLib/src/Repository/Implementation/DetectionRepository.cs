using Dapper;
using Dapper.Contrib.Extensions;
using System.Data;
using System.Reflection;
using System.Data.SqlTypes;
using Microsoft.Extensions.Logging;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.Model.Database.tblClass;
using static Mimerex.API.Common.Model.Database.tblIcon;
using Mimerex.API.AM.Model.Log;
using static Mimerex.API.AM.Model.Kind;
using Mimerex.Context;
using Mimerex.Context.DB;
using Mimerex.Asset.Lib.Models.Detection;
using Mimerex.API.AM.Model.Detection.Software;
using Detection = Mimerex.API.AM.Model.Detection.Detection;


namespace Mimerex.Asset.Lib.Repository.Implementation
{
    /// <summary>
    /// Detection repository implementation
    /// </summary>
    internal class DetectionRepository : RepositoryBase, IDetectionRepository
    {
        /// <summary>
        /// Command timeout in seconds for Dapper's CommandDefinition; only EvaluateSoftware passes
        /// it, every other command here runs with the default timeout.
        /// </summary>
        private const int TimeoutForCommands = 300;

        /// <summary>
        /// Only forwards the typed logger to the base class, which supplies the logger field every
        /// method below traces its arguments with.
        /// </summary>
        public DetectionRepository(ILogger<DetectionRepository> logger) : base(logger)
        {
            
        }

        /// <summary>
        /// Get computer count from tblNode
        /// </summary>
        /// <returns></returns>
        public int GetActualComputerCount()
        {
            logger.LogTrace("");
            // The using declaration disposes the scope when the method returns; passing
            // conn.Transaction makes the command run inside whatever transaction the scope holds.
            using var conn = MimerexContext.GetConnectionScope();
            // Counts active nodes whose class has the bComputer flag; count over no rows is 0,
            // never null, so the scalar is always a real count.
            var sql = @"select count(1) cnt 
from tblNode n
	join tblClass c on c.intClassId=n.lintClassId
where c.bComputer=1 
	and n.IsActive = 1";
            var cnt = conn.Connection.ExecuteScalar<int>(sql, transaction: conn.Transaction);
            return cnt;
        }

         /// <summary>
        /// Get computer and set nodeId by hostname from PC identification
        /// </summary>
        /// <param name="hostname">Computer hostname</param>
        /// <returns></returns>
        public ComputerInfo? GetComputerInfo(string hostname)
        {
            logger.LogTrace("{Hostname}", hostname);
            using var conn = MimerexContext.GetConnectionScope();
            // Matches only the top-level Name property (ParentNodeId null) of active computer
            // nodes; the left join fills SetNodeId only when the computer's direct parent is a
            // node of the Set class, otherwise SetNodeId stays null while PcNodeId is still
            // returned.
            var sql = $@"select 
    n.intNodeId PcNodeId, 
    s.intNodeId SetNodeId
from tblNode n
    join tblClass c on c.intClassId=n.lintClassId and c.bComputer=1
    join tblProperty p on p.lintNodeId=n.intNodeId and p.ParentNodeId is null 
    join tblKind k on k.intKindId=p.lintKindId and k.intKindCode={(int)KindCode.Name}
    left join tblNode s on s.intNodeId=n.lintParentId and s.lintClassId={(int)ClassCode.Set}
where n.IsActive = 1
    and lower(p.txtValue)=@hostname";
            // Both sides are lowered, the parameter in C# and txtValue in SQL, so 'PC01' and
            // 'pc01' match regardless of collation. No match returns null; several matching
            // computers return whichever row the server yields first.
            var computer = conn.Connection.QueryFirstOrDefault<ComputerInfo>(sql, new { hostname = hostname.ToLower() }, 
                transaction: conn.Transaction);
            return computer;
        }


        /// <summary>
        /// Gets ID of first computer node that add computers over licence
        /// </summary>
        /// <param name="maxLicenseComputerCount"></param>
        /// <returns>Computer node Id</returns>
        public int GetFirstOverLicComputerNodeId(int maxLicenseComputerCount)
        {
            logger.LogTrace("{MaxLicenseComputerCount}", maxLicenseComputerCount);
            using var conn = MimerexContext.GetConnectionScope();
            // Numbers the active computer nodes by ascending intNodeId and returns the node at
            // position @cnt+1, the first one past the licensed count. Example: limit 50 with 53
            // active computers returns the node ranked 51; with 50 or fewer computers no row
            // matches and ExecuteScalar<int> gives 0. The drop-if-exists guard clears a #tmp left
            // over on the same session before it is recreated.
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

            var nodeId = conn.Connection.ExecuteScalar<int>(sql, new { cnt = maxLicenseComputerCount }, transaction: conn.Transaction);
            return nodeId;
        }



        /// <summary>
        /// Gets or creates autoload node from tblNode
        /// </summary>
        /// <returns>Node ID</returns>
        public int GetOrCreateAutoloadFolder()
        {
            logger.LogTrace("");
            using var conn = MimerexContext.GetConnectionScope();
            // Reuses the first active node of the autoload folder class; only when none exists
            // does it insert one, taking name and class from the tblDict row of that class and the
            // icon from tblIcon by uid, with intState fixed at 128 and both flags 0. The new node
            // is then linked to itself in tblNodeParent, the closure table other queries here join
            // on to walk subtrees. The final select returns the found or new ID.
            var sql = $@"declare @nodeId int
select top 1
	@nodeId=n.intNodeId
from tblNode n
where n.lintClassId=@classId
	and n.IsActive = 1

if @nodeId is null
begin
	insert tblNode (lintIconId,intState,txtName,lintClassId,bolAutoUpdate,bolIgnoreDifferences)
	select i.intIconId,128,d.txtText,d.lintClassId,0,0
	from tblDict d
		join tblIcon i on i.uid=@iconUid
	where d.lintClassId=@classId

	select @nodeId=scope_identity()

	insert tblNodeParent values (@nodeId,@nodeId)
end

select @nodeId";

            // The enum ClassCode.AutoloadFolder and IconUid.Folder come from the static imports of
            // tblClass and tblIcon and are bound as ordinary parameters.
            var nodeId = conn.Connection.ExecuteScalar<int>(sql, new { classId = ClassCode.AutoloadFolder, iconUid = IconUid.Folder }, transaction: conn.Transaction);

            return nodeId;
        }


        /// <summary>
        /// Insert new computer and set node with default properties
        /// </summary>
        /// <param name="classId">Class ID of computer to create</param>
        /// <param name="hostname">Computer hostname</param>
        /// <param name="personId">Person ID</param>
        /// <returns></returns>
        public ComputerInfo CreateSimpleComputer(int classId, int parentNodeId, string hostname, int personId)
        {
            logger.LogTrace("{ClasssId}, {ParentNodeId}, {Hostname}", classId, parentNodeId, hostname);
            using var conn = MimerexContext.GetConnectionScope();
            // All creation logic lives in Internal.spCreateSimpleComputer, which gets a literal 1
            // as its fifth argument and reports the two new node IDs through output parameters.
            // The closing select of variables always produces exactly one row, so QueryFirst does
            // not throw even when a value comes back null.
            var sql = $@"declare @pcNodeId int, @setNodeId int
exec Internal.spCreateSimpleComputer @hostname, @parentNodeId, @personId, @classId, 1, @pcNodeId output, @setNodeId output
select @pcNodeId PcNodeId, @setNodeId SetNodeId";

            var computerNodes = conn.Connection.QueryFirst<ComputerInfo>(sql,
                new { hostname, parentNodeId, personId, classId }, transaction: conn.Transaction);

            return computerNodes;
        }


        /// <summary>
        /// Get value of option bolDetect_RestrictDetectionCnt
        /// </summary>
        /// <returns>true if option is enabled, false otherwise</returns>
        public bool IsRemoveOldDetectSettingsEnabled()
        {
            logger.LogTrace("");
            using var conn = MimerexContext.GetConnectionScope();
            // Reads the flag from tblSystemSetting; if the table holds several rows the first
            // returned wins, and an empty table or a null value come back as false from
            // ExecuteScalar<bool>.
            var sql = "SELECT bolDetect_RestrictDetectionCnt FROM tblSystemSetting";
            var restricted = conn.Connection.ExecuteScalar<bool>(sql, transaction: conn.Transaction);
            return restricted;
        }


        /// <summary>
        /// Get last detection for given computer and detection kind by creation date
        /// </summary>
        /// <param name="computerNodeId">Computer node ID</param>
        /// <param name="kind">Detect kind</param>
        /// <returns>DateTime of the date</returns>
        public DateTime LastComputerDetectDate(int computerNodeId, Detection.Kind kind)
        {
            logger.LogTrace("{ComputerNodeId}, {DetectionKind}", computerNodeId, kind);
            using var conn = MimerexContext.GetConnectionScope();
            // Only detects in Imported status that also have dteImported count. max over no rows
            // is null, which ExecuteScalar<DateTime> returns as default(DateTime), i.e.
            // DateTime.MinValue, so that value means no imported detect of this kind exists. The
            // dteCreated values written by this class are converted to UTC before storing.
            var sql = @$"select max(dteCreated)
from tblDetect d
where lintComputerNodeId=@computerNodeId 
    and lintDetectKindId=@kindId
    and lintDetectStatusId={(int)Detection.Status.Imported}
    and dteImported is not null";

            // The Detection.Kind enum is bound directly; Dapper sends an enum as its underlying
            // integer, which is what lintDetectKindId holds.
            var dt = conn.Connection.ExecuteScalar<DateTime>(sql,
                new { computerNodeId, kindId = kind }, transaction: conn.Transaction);
            return dt;
        }


        /// <summary>
        /// Get oldest existing detection for given computer and detection kind by creation date
        /// </summary>
        /// <param name="computerNodeId">Computer node ID</param>
        /// <param name="kind">Detect kind</param>
        /// <returns></returns>
        public tblDetect GetOldestExistingUnfinishedDetect(int computerNodeId, Detection.Kind kind)
        {
            logger.LogTrace("{ComputerNodeId}, {DetectionKind}", computerNodeId, kind);
            using var conn = MimerexContext.GetConnectionScope();
            // Picks the lowest intDetectId among this computer's detects of the kind that are
            // still Created or RepeatCreated and were either requested with the Manual method in
            // tblDetectOpts or carry DetectSourceMethod 7. The inner join drops any detect that
            // has no tblDetectOpts row.
            var sql = @$"select top 1 *
from tblDetect d
	join tblDetectOpts do on d.intDetectId=do.lintDetectId
where d.lintComputerNodeId=@computerId
	and d.lintDetectStatusId in ({(int)Detection.Status.Created},{(int)Detection.Status.RepeatCreated})
	and d.lintDetectKindId=@kindId
	and (do.lintDetectMethodId={(int)Detection.Method.Manual} or d.DetectSourceMethod=7)
order by intDetectId asc";
            // select * returns columns of both tables; Dapper fills the tblDetect properties whose
            // names match. When nothing qualifies the result is null.
            var detect = conn.Connection.QueryFirstOrDefault<tblDetect>(sql, 
                new { computerId = computerNodeId, kindId = kind }, transaction: conn.Transaction);

            return detect;
        }


        /// <summary>
        /// Create new manual detect for given computer, kind and person
        /// </summary>
        /// <param name="computerId">Computer node ID</param>
        /// <param name="detectKindId">Detection kind ID</param>
        /// <param name="createdDate">Creation date</param>
        /// <param name="personId">Person ID</param>
        /// <returns>New detect ID</returns>
        public int CreateNewManualDetect(int computerId, int detectKindId, DateTime createdDate, int personId)
        {
            logger.LogTrace("{ComputerId}, {KindId}, {CreatedDate}, {PersonId}", 
                computerId, detectKindId, createdDate, personId);
            using var conn = MimerexContext.GetConnectionScope();
            // The detect row is inserted by selecting from tPerson, so it is written only when
            // @personId exists there. dteCreated and dteRqCreated both get the given date,
            // dteImported the server's UTC time, and status and source method are fixed to Created
            // and Manual. A tblDetectOpts row with method Manual and bolUpdate 1 follows, keyed by
            // scope_identity(), whose value is also returned.
            var sql = @$"insert tblDetect (lintComputerNodeId,lintDetectKindId,lintDetectStatusId,dteCreated,
    dteImported,dteRqCreated,liRqCreatedPersonId,DetectSourceMethod)
select
    @computerId,
    @detectKindId,
    {(int)Detection.Status.Created},
    @createdDate,
    getutcdate(),
    @createdDate,
    iPersonId,
    {(int)Detection.Method.Manual}
from tPerson
where iPersonId=@personId

declare @detectId int=scope_identity()

insert tblDetectOpts (lintDetectId,lintComputerNodeId,lintDetectMethodId,lintDetectKindId,bolUpdate)
values (@detectId,@computerId,{(int)Detection.Method.Manual},@detectKindId,1)

select @detectId";
            // ToUniversalTime converts Local and Unspecified values from local time and leaves Utc
            // values as they are, so the stored date is on the same UTC clock as getutcdate().
            var detectId = conn.Connection.ExecuteScalar<int>(sql, 
                new { createdDate = createdDate.ToUniversalTime(), detectKindId, personId, computerId }, transaction: conn.Transaction);

            return detectId;
        }

        /// <summary>
        /// Restamps an existing detect with the given creation date, the current UTC import time
        /// and the source method, then reads bolUpdate from its tblDetectOpts row. The UPDATE
        /// returns no result set, so ExecuteScalar reads the following select; when the detect has
        /// no options row or the ID matches nothing, no row comes back and the result is false.
        /// </summary>
        public bool UpdateDetectGetUpdateEvidence(int detectId, Detection.Method sourceMethod, DateTime createdDate)
        {
            logger.LogTrace("{DetectId}, {SourceMethod}, {CreatedDate}", detectId, sourceMethod, createdDate);
            using var conn = MimerexContext.GetConnectionScope();
            var sql = $@"update tblDetect
set dteCreated=@createdDate,
	dteImported=getutcdate(),
	DetectSourceMethod=@sourceMethod
where intDetectId=@detectId

select do.bolUpdate
from tblDetect d
	join tblDetectOpts do on do.lintDetectId=d.intDetectId
where d.intDetectId=@detectId";

            // The source method is cast to int explicitly for DetectSourceMethod, and the date is
            // converted to UTC the same way as in CreateNewManualDetect.
            var update = conn.Connection.ExecuteScalar<bool>(sql, 
                new { detectId, sourceMethod = (int)sourceMethod, createdDate = createdDate.ToUniversalTime() }, transaction: conn.Transaction);

            return update;
        }

        /// <summary>
        /// Appends one tblLog row for the detect with lintNodeId left unset and without the
        /// duplicate check AddLogEntry performs, then returns its ID. scope_identity() comes back
        /// from SQL Server as a decimal, which ExecuteScalar&lt;int&gt; converts to int.
        /// </summary>
        public int StoreMessage(int detectId, DateTime createdDate, int logKind, string logMessage, int personId)
        {
            logger.LogTrace("{DetectId}, {CreatedDate}, {LogKind}, {LogMessage}, {PersonId}", 
                detectId, createdDate, logKind, logMessage, personId);
            using var conn = MimerexContext.GetConnectionScope();
            var sql = @"insert tblLog (lintDetectId,dteLog,lintLogKindId,liLogPersonId,txtLog)
values (@detectId,@createdDate,@logKindId,@personId,@logMessage)
select scope_identity()";

            // The log date is converted to UTC before binding, like the dates written to
            // tblDetect.
            var parameters = new
            {
                detectId,
                createdDate = createdDate.ToUniversalTime(),
                logKindId = logKind,
                personId,
                logMessage
            };

            var logId = conn.Connection.ExecuteScalar<int>(sql, parameters, transaction: conn.Transaction);

            return logId;
        }

        public void UndoLoadDetection(int detectId)
        {
            logger.LogTrace("{DetectId}", detectId);
            using var conn = MimerexContext.GetConnectionScope();
            // spRemoveDetectResults removes what loading the detection produced, then the detect's
            // queued actions are deleted; since PlanDetectionEvaluation only queues a detect that
            // has no tblDetectAction row, this lets the detect be planned again after a reload.
            var sql = @"exec spRemoveDetectResults @detectId
delete tblDetectAction where lintDetectId=@detectId";
            conn.Connection.Execute(sql, new { detectId }, transaction: conn.Transaction);
        }


        /// <summary>
        /// Store WbemObject and get ID of a new stored record
        /// </summary>
        /// <param name="wbemObject"></param>
        /// <returns>Identifier of a new stored WbemObject</returns>
        public long StoreWbemObject(tblWbemObject wbemObject)
        {
            logger.LogTrace("");
            // Before insert, each public property is read by reflection; DateTime and DateTime?
            // values outside the range SQL Server's datetime accepts (SqlDateTime.MinValue to
            // MaxValue, years 1753 to 9999) would make the insert fail, so they are cleared with
            // SetValue(null). The object passed in is changed in place.
            foreach (var propInfo in wbemObject.GetType().GetProperties())
            {
                // The property pattern skips properties whose value is null, so only set values
                // are range-checked and unboxed below.
                if (propInfo.GetValue(wbemObject) is { } value)
                {
                    // Type.GetType with that name resolves to Nullable<DateTime>, the same type as
                    // typeof(DateTime?), so both plain and nullable dates are checked.
                    if (propInfo.PropertyType == typeof(DateTime) || propInfo.PropertyType == Type.GetType("System.Nullable`1[System.DateTime]"))
                    {
                        var date = (DateTime)value;
                        if (date < SqlDateTime.MinValue.Value || date > SqlDateTime.MaxValue.Value)
                        {
                            propInfo.SetValue(wbemObject, null);
                        }
                    }
                }
            }

            using var conn = MimerexContext.GetConnectionScope();
            // Dapper.Contrib's Insert builds the INSERT from the entity's type and returns the new
            // identity value as a long.
            return conn.Connection.Insert(wbemObject, transaction: conn.Transaction);
        }


        /// <summary>
        /// Store WbemObjectRelation
        /// </summary>
        /// <param name="woObjectRel"></param>
        public void StoreWbemObjectRelation(tblWbemObjectRel woObjectRel)
        {
            logger.LogTrace("");
            // Inserts the ordered pair only when the first object exists in tblWbemObject and the
            // same pair is not stored yet, so calling twice with the same IDs adds one row; the
            // reverse pair (2,1) counts as a different row, and the second ID is not checked here.
            // TOP 1 limits the select to a single inserted row.
            var sql = @"INSERT INTO tblWbemObjectRel (lintWbemObjectId1,lintWbemObjectId2)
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

            using var conn = MimerexContext.GetConnectionScope();
            conn.Connection.Execute(sql,
                new { objectId1 = woObjectRel.lintWbemObjectId1, objectId2 = woObjectRel.lintWbemObjectId2},
                transaction: conn.Transaction);
        }


        /// <summary>
        /// Update WbemObject description fields for given detect
        /// </summary>
        /// <param name="detectId"></param>
        public void UpdateWbemObjectDescriptions(int detectId)
        {
            logger.LogTrace("{DetectId}", detectId);
            using var conn = MimerexContext.GetConnectionScope();
            // Loops over each distinct class/property pair in tblWbemClassDesc and builds an
            // UPDATE per pair that copies txtPropValueDesc into tblWbemObject.txt<Prop>Desc where
            // the object's <Prop> value equals intPropValueIndex. Only this detect's rows whose
            // description is still null are touched, so a repeated run leaves filled descriptions
            // alone. Column names come from the data, so each txtPropName needs both <Prop> and
            // txt<Prop>Desc columns in tblWbemObject, otherwise exec raises an error.
            var sql = @"set nocount on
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

            // The class test is a suffix match, __CLASS like '%_' + txtCLASS, so txtCLASS
            // 'DiskDrive' matches 'Win32_DiskDrive'. @detectId is cast into the command text
            // because the string run by exec() cannot see the outer batch's parameters.
            conn.Connection.Execute(sql, new { detectId }, transaction: conn.Transaction);
        }


        /// <summary>
        /// Store event detection log
        /// </summary>
        /// <param name="detectEventLog"></param>
        public long StoreDetectEventLog(DetectEventLog detectEventLog)
        {
            logger.LogTrace("");
            using var conn = MimerexContext.GetConnectionScope();
            // Inserts the event log entity through Dapper.Contrib and returns its generated key.
            return conn.Connection.Insert(detectEventLog, transaction: conn.Transaction);
        }


        /// <summary>
        /// Store OS info
        /// </summary>
        /// <param name="os"></param>
        public void StoreOsInfo(tblOsVersionInfo os)
        {
            logger.LogTrace("");
            using var conn = MimerexContext.GetConnectionScope();
            // Inserts the OS version entity through Dapper.Contrib; the generated key is not
            // returned.
            conn.Connection.Insert(os, transaction: conn.Transaction);
        }





        /// <summary>
        /// Get RegUninstall entities by given hashes
        /// </summary>
        /// <param name="hashes">List of entity hashes</param>
        /// <returns>RegUninstall entities list</returns>
        public List<HashCheckEntity> GetRegUninstallEntitiesByHashes(List<byte[]> hashes)
        {
            logger.LogTrace("");
            // Each hash becomes a hex literal embedded in the IN list, e.g. the bytes AB 01 become
            // 0xAB01, instead of being bound as parameters. Callers must pass at least one hash:
            // an empty list yields 'in ()', which SQL Server rejects as a syntax error.
            var hashesStr = string.Join(",", hashes.Select(x => "0x" + Convert.ToHexString(x)));
            // CsvSignature rebuilds a lowercase line from the stored columns in fixed order: path,
            // display name, display version, publisher, language, major, minor, comments, each
            // followed by ';'. Text fields are wrapped in double quotes with inner quotes doubled,
            // while empty or null text gives an empty field. Example: path C:\App, name Tool,
            // every other column null gives "c:\app";"tool";;;;;;; with seven semicolons after
            // "tool".
            var sql = $@"select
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
where Hash in ({hashesStr})";

            using var conn = MimerexContext.GetConnectionScope();
            // The whole result is materialised with ToList before the scope is disposed, so the
            // returned list does not depend on the open connection.
            var results = conn.Connection.Query<HashCheckEntity>(sql, transaction: conn.Transaction, buffered: true).ToList();
            return results;
        }



        /// <summary>
        /// Insert detect RegUninstall entity
        /// </summary>
        /// <param name="dru">Detect RegUninstall model</param>
        public void InsertDetRegUninstall(DetRegUninstall dru)
        {
            logger.LogTrace("");
            using var conn = MimerexContext.GetConnectionScope();
            // Inserts the detect-to-registry-entry link through Dapper.Contrib;
            // UpdateInstHist_Update later reads these rows through the DetRegUninstall table.
            conn.Connection.Insert(dru, transaction: conn.Transaction);
        }


        /// <summary>
        /// Insert RegUninstall entity
        /// </summary>
        /// <param name="ru">RegUninstall model</param>
        /// <returns>New entity ID</returns>
        public long InsertRegUninstall(tblRegUninstall ru)
        {
            logger.LogTrace("");
            using var conn = MimerexContext.GetConnectionScope();
            // Inserts a registry uninstall entry and returns its new key so callers can link
            // detect rows to it.
            return conn.Connection.Insert(ru, transaction: conn.Transaction);
        }


        /// <summary>
        /// Insert RegValue entity
        /// </summary>
        /// <param name="rv">RegValue model</param>
        public void InsertRegValue(tblRegValue rv)
        {
            logger.LogTrace("");
            using var conn = MimerexContext.GetConnectionScope();
            // Inserts the registry value entity through Dapper.Contrib; no key is returned.
            conn.Connection.Insert(rv, transaction: conn.Transaction);
        }





        /// <summary>
        /// Gets file by given hashes
        /// </summary>
        /// <param name="hashes">List of Hash[] byte arrays</param>
        /// <returns>List of file</returns>
        public List<HashCheckEntity> GetFileEntitiesByHashes(List<byte[]> hashes)
        {
            logger.LogTrace("");

            // Hashes are loaded into the #hashes temp table with INSERT ... VALUES statements and
            // joined, rather than listed in an IN clause. SQL Server allows at most 1000 rows in
            // one VALUES list, so larger inputs are split into several statements. #hashes.hash is
            // a varbinary(20) primary key, so every hash must be at most 20 bytes and the list
            // must hold no duplicates or the insert fails; an empty list leaves a VALUES clause
            // with nothing after it, which is a syntax error.
            var sqlValues = "";
            // Up to 900 hashes fit into one statement, well under the 1000-row limit.
            if (hashes.Count <= 900)
            {
                var hashesStr = string.Join(",", hashes.Select(x => "(0x" + Convert.ToHexString(x) + ")"));
                sqlValues = "insert #hashes values " + hashesStr + "\r\n";
            }
            else
            {
                //nad 900 si musime data zarovnat
                var cnt = hashes.Count;
                var portion = new List<byte[]>();
                for (int i = 0; i < cnt; i++)
                {
                    portion.Add(hashes[i]);
                    // A batch is flushed when i is a multiple of 900 or the last index. Example
                    // with 2000 hashes: flushes at i=0 (1 hash), i=900 (900 hashes, indexes 1 to
                    // 900), i=1800 (900) and i=1999 (199), so no statement exceeds 900 rows.
                    if (i % 900 == 0 || i + 1 == cnt)
                    {
                        var hashesStr = string.Join(",", portion.Select(x => "(0x" + Convert.ToHexString(x) + ")"));
                        sqlValues += "insert #hashes values " + hashesStr + "\r\n";
                        // Clearing after each flush makes the next batch start with the following
                        // hash, so every hash is inserted exactly once.
                        portion.Clear();
                    }
                }
            }

            // The signature is the quoted name, quoted extension and size, then, only when a
            // tblFileVerInfo row exists, the string-info signature from
            // dbo.fnFileStringInfoCsvSignature (if tblFileStringInfo holds rows for the file)
            // followed by file version LS, MS and product version LS, MS, all lowercased. Example:
            // Setup, EXE, 1024 bytes, no version info gives "setup";"exe";1024;. Unlike the
            // registry signature, an empty name still yields a pair of quotes; only null gives an
            // empty field.
            var sql = @"set nocount on
if object_id('tempdb..#hashes') is not null
	drop table #hashes
create table #hashes (hash varbinary(20) primary key)
" + sqlValues + @"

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

            using (var conn = MimerexContext.GetConnectionScope())
            {
                var results = conn.Connection.Query<HashCheckEntity>(sql, transaction: conn.Transaction, buffered: true)
                    .ToList();
                return results;
            }
        }


        /// <summary>
        /// Insert file to table tblFile
        /// </summary>
        /// <param name="f">File model</param>
        /// <returns>New entity ID</returns>
        public long InsertFile(tblFile f)
        {
            logger.LogTrace("");
            using var conn = MimerexContext.GetConnectionScope();
            // Inserts a file entity and returns its new key for linking version info, string info
            // and detect rows to it.
            return conn.Connection.Insert(f, transaction: conn.Transaction);
        }


        /// <summary>
        /// Insert file version info to table tblFileVerInfo
        /// </summary>
        /// <param name="fvi">FileVerInfo model</param>
        public void InsertFileVerInfo(tblFileVerInfo fvi)
        {
            logger.LogTrace("");
            using var conn = MimerexContext.GetConnectionScope();
            // Inserts the file version info row; its presence is what adds the version part to the
            // file signature above.
            conn.Connection.Insert(fvi, transaction: conn.Transaction);
        }


        /// <summary>
        /// Insert file string info to table tblFileStringInfo
        /// </summary>
        /// <param name="fsi">FileStringInfo model</param>
        public void InsertFileStringInfo(tblFileStringInfo fsi)
        {
            logger.LogTrace("");
            using var conn = MimerexContext.GetConnectionScope();
            // Inserts one file string info row; rows here make the signature include the
            // fnFileStringInfoCsvSignature part.
            conn.Connection.Insert(fsi, transaction: conn.Transaction);
        }


        /// <summary>
        /// Insert detect file to table tblDetFile
        /// </summary>
        /// <param name="df">DetFile model</param>
        public void InsertDetFile(tblDetFile df)
        {
            logger.LogTrace("");
            using var conn = MimerexContext.GetConnectionScope();
            // Inserts the detect-to-file link through Dapper.Contrib without returning a key.
            conn.Connection.Insert(df, transaction: conn.Transaction);
        }




        /// <summary>
        /// Plan detection for evaluation in RunDataPreparation service
        /// </summary>
        /// <param name="detectId">Detect ID</param>
        public void PlanDetectionEvaluation(int detectId)
        {
            logger.LogTrace("{DetectId}", detectId);
            using var conn = MimerexContext.GetConnectionScope();
            // Queues one tblDetectAction row for the detect, but only if it has been imported
            // (dteImported set) and has no action yet, so repeated calls add nothing. The action
            // kind is 1 when the detect's kind ID is 2 and 2 otherwise, and ManualRq is copied
            // from the detect. A detect whose actions were deleted by DeleteDetectAction or
            // UndoLoadDetection can be queued again.
            var sql = @"insert tblDetectAction (lintDetectId,lintDetectActionKindId,ManualRq)
select 
	d.intDetectId,
	case when lintDetectKindId=2 then 1 else 2 end,
	d.ManualRq
from tblDetect d
	left join tblDetectAction da on da.lintDetectId=d.intDetectId
where d.intDetectId=@detectId
	and	d.dteImported is not null
	and da.intDetectActionId is null";

            conn.Connection.Execute(sql, new { detectId }, transaction: conn.Transaction);
        }




        /// <summary>
        /// Generate values for computer and set properties to replace old values formed by FK
        /// (usually using sequence in static subtree)
        /// </summary>
        /// <param name="nodeId">Computer or computer set node ID</param>
        /// <param name="personId">Person ID</param>
        public void GenerateIdSeqValuesInSubtreeExcludingHostname(int nodeId, int personId)
        {
            logger.LogTrace("{NodeId}, {PersonId}", nodeId, personId);
            using var conn = MimerexContext.GetConnectionScope();
            // For every property of nodes linked under @nodeId in tblNodeParent, except the Name
            // kind, whose kind has an active ID sequence, the inner query takes the highest
            // tIdSeqClass class that equals the node's class or is null (null counted as 0). The
            // outer join then picks the sequence registered for that class, so a class-specific
            // sequence beats a generic one. Example: a kind with a generic sequence and one for
            // the node's class 12 gets MaxClassId 12 and uses the class-12 sequence; with only the
            // generic one MaxClassId is 0. Each listed property then gets one number from
            // spGetNextNumFromIdSeq, written through spUpdatePropertyValue.
            var sql = @$"set nocount on
if object_id('tempdb..#seq') is not null
	drop table #seq
create table #seq (propId int primary key, seqId int, done bit default 0)

insert #seq (propId,seqId)
select
	p.intPropertyId,
	ids.intIdSeqId
from (
		select
			isnull(max(isc.liClassId),0) MaxClassId,
			p.intPropertyId
		from tblNode n
			join tblNodeParent np on np.lintParentNodeId=@nodeId and np.lintNodeId=n.intNodeId
			join tblProperty p on p.lintNodeId=n.intNodeId
			join tblKind k on k.intKindId=p.lintKindId and k.intKindCode!={(int)KindCode.Name}
			join tblIdSeq isq on isq.liKindId=p.lintKindId and isq.bUse=1
			join tIdSeqClass isc on isc.liIdSeqId=isq.intIdSeqId and isnull(isc.liClassId,n.lintClassId)=n.lintClassId
		group by p.intPropertyId
	) cls
	join tIdSeqClass isc on isnull(isc.liClassId,0)=cls.MaxClassId
	join tblProperty p on p.intPropertyId=cls.intPropertyId
	join tblIdSeq ids on ids.intIdSeqId=isc.liIdSeqId and ids.liKindId=p.lintKindId and ids.bUse=1

if object_id('tempdb..#num') is not null
	drop table #num
create table #num(num nvarchar(255))

while exists(select top 1 1 from #seq where done=0)
begin
	declare @propId int, @seqId int
	select top 1 @propId=propId, @seqId=seqId from #seq where done=0

    declare @actualVal nvarchar(255)
	exec spGetNextNumFromIdSeq @seqId,@actualVal output
	exec spUpdatePropertyValue @propId, @actualVal, @personId

	update #seq set done=1 where propId=@propId

	delete #num
end";
            // The loop in the batch marks each property done after its update, so every collected
            // property receives exactly one new value per call.
            conn.Connection.Execute(sql, new { nodeId, personId }, transaction: conn.Transaction);
        }


        /// <summary>
        /// Add new log entry for detection
        /// </summary>
        /// <param name="stringId">String ID</param>
        /// <param name="detectId">Detect ID</param>
        /// <param name="nodeId">Node ID</param>
        /// <param name="logKind">Log kind</param>
        /// <param name="personId">Person ID</param>
        /// <param name="parameters">Log entry message parameters</param>
        public void AddLogEntry(int stringId, int detectId, int? nodeId, Kind logKind, int personId, string[] parameters)
        {
            logger.LogTrace("{StringId}, {DetectId}, {NodeId}, {LogKindId}, {PersonId}, {Parameters}", 
                stringId, detectId, nodeId, (int)logKind, personId, parameters);
            using var conn = MimerexContext.GetConnectionScope();
            // The message template for @stringId is loaded first; with no tString row @message
            // stays null, the equality test in the duplicate check never matches, and a new row
            // with a null text is inserted.
            var sql = @"declare @message nvarchar(max)
select @message=mString from tString where iStringId=@stringId
";
            var textParameters = new Dictionary<string, object>();
            // Null or empty parameter arrays skip the substitution block, leaving the template
            // text as it is.
            if (parameters != null && parameters.Any())
            {
                sql += "declare @t table (id int identity (1,1) primary key, txt nvarchar(max), done bit default 0)\r\n";
                foreach (var p in parameters)
                {
                    // A null element is stored as a SQL null row instead of a bound parameter; it
                    // still takes an identity id in @t, so later placeholders keep their positions
                    // and its own placeholder becomes an empty quoted string.
                    if (p == null)
                    {
                        sql += "insert @t (txt) values (null)\r\n";
                        continue;
                    }
                    // Names come from the dictionary count, not the loop index, so nulls leave no
                    // gaps: for {"a", null, "b"} the bound names are messageParam0 and
                    // messageParam1 while the @t ids are 1, 2 and 3.
                    var paramName = "messageParam" + textParameters.Count;
                    sql += "insert @t (txt) values (@" + paramName + ")\r\n";
                    textParameters.Add(paramName, p);
                }
                // Each @t row replaces the placeholder "$<id>", quotes included, with its text in
                // double quotes; ids start at 1, so the first array element fills "$1". Because
                // the closing quote is part of the pattern, "$1" does not match inside "$10".
                // Example: template 'Found "$1" on "$2"' with {"disk", null} becomes 'Found "disk"
                // on ""'.
                sql += @"declare @id int, @txt nvarchar(max)
while exists(select top 1 1 from @t where done=0)
begin
	select top 1 @id=id, @txt=txt from @t where done=0
	select @message=replace(@message,'""$'+cast(@id as varchar)+'""','""'+isnull(@txt,'')+'""')
	update @t set done=1 where id=@id
end
";
            }


            // Looks at the latest log row of each detect/node pair for this detect; if one of them
            // has the same text and person, the newest such row only gets its dteLog refreshed,
            // otherwise a new row is inserted with @nodeId and the log kind. An identical message
            // repeated for the same detect and person therefore keeps a single row with the latest
            // time instead of piling up.
            sql += @"declare @logId int=null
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
	insert tblLog(lintNodeId,lintDetectId,lintLogKindId,dteLog,liLogPersonId,txtLog)
	values (@nodeId,@detectId,@logKindId,getutcdate(),@personId,@message)
end
else begin
    --just update date of the last log entry of the detection with same text and personId
	update tblLog 
	set dteLog=getutcdate()
	where intLogId=@logId
end";
            // DynamicParameters combines the fixed values with the messageParamN entries so one
            // Execute binds both sets; the log kind is passed as its int value.
            var parameters1 = new DynamicParameters(new { stringId, detectId, nodeId, logKindId = (int)logKind, personId });
            parameters1.AddDynamicParams(textParameters);
            conn.Connection.Execute(sql, parameters1, transaction: conn.Transaction);
        }


        /// <summary>
        /// Update detect status
        /// </summary>
        /// <param name="detectId">Detect ID</param>
        /// <param name="detectStatusId">New detect status ID</param>
        public void UpdateDetectStatus(int detectId, int detectStatusId)
        {
            logger.LogTrace("{DetectId}, {DetectStatusId}", detectId, detectStatusId);
            using var conn = MimerexContext.GetConnectionScope();
            // Sets the status without checking the current one; an unknown ID updates nothing and
            // raises no error.
            var sql = @"update tblDetect set lintDetectStatusId=@detectStatusId where intDetectId=@detectId";
            conn.Connection.Execute(sql, new { detectId, detectStatusId }, transaction: conn.Transaction);
        }


        /// <summary>
        /// Get detect by it's ID
        /// </summary>
        /// <param name="detectId">Detect ID</param>
        /// <returns>Detect instance</returns>
        public tblDetect GetDetectById(int detectId)
        {
            logger.LogTrace("{DetectId}", detectId);
            using var conn = MimerexContext.GetConnectionScope();
            var sql = "select * from tblDetect where intDetectId=@detectId";
            // QueryFirst throws InvalidOperationException when no detect has the ID, unlike the
            // OrDefault lookups elsewhere in this class.
            var detect = conn.Connection.QueryFirst<tblDetect>(sql, new { detectId }, transaction: conn.Transaction);
            return detect;
        }


        /// <summary>
        /// Delete detect action for given detect
        /// </summary>
        /// <param name="detectId">Detect ID</param>
        public void DeleteDetectAction(int detectId)
        {
            logger.LogTrace("{DetectId}", detectId);
            using var conn = MimerexContext.GetConnectionScope();
            // Removes every queued action of the detect, which lets PlanDetectionEvaluation queue
            // it again.
            var sql = @"delete tblDetectAction where lintDetectId=@detectId";
            conn.Connection.Execute(sql, new { detectId }, transaction: conn.Transaction);
        }


        /// <summary>
        /// Get actual computer hostname from tblNode for a given computer node ID
        /// </summary>
        /// <param name="computerNodeId">Computer node ID</param>
        /// <returns>Computer hostname and domain</returns>
        public ComputerInfo GetActualComputerHostname(int computerNodeId)
        {
            logger.LogTrace("{ComputerNodeId}", computerNodeId);
            using var conn = MimerexContext.GetConnectionScope();
            var sql = @$"declare @fqdn nvarchar(255)
select
	@fqdn=p.txtValue
from tblNode n
	join tblProperty p on p.lintNodeId=n.intNodeId and p.ParentNodeId is null
	join tblKind k on k.intKindId=p.lintKindId and k.intKindCode={(int)KindCode.Name}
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
		null Domain
else
	select
		case when charindex('.',@fqdn,0)>0 then substring(@fqdn,0,charindex('.',@fqdn)) else @fqdn end Hostname,
		case when charindex('.',@fqdn,0)>0 then substring(@fqdn,charindex('.',@fqdn)+1,len(@fqdn)) else null end Domain";

            // When the node has no Name property, @fqdn stays null and the final select still
            // returns one row with null Hostname and Domain, so QueryFirst does not throw.
            var computer = conn.Connection.QueryFirst<ComputerInfo>(sql, new { computerNodeId }, transaction: conn.Transaction);
            return computer;
        }




        /// <summary>
        /// Get detect hostname from wbem objects
        /// </summary>
        /// <param name="detectId">Detect ID</param>
        /// <returns>Computer hostname and domain</returns>
        public ComputerInfo? GetDetectHostname(int detectId)
        {
            logger.LogTrace("{DetectId}", detectId);
            using var conn = MimerexContext.GetConnectionScope();
            // Takes Prop_Name and Prop_Domain from the detect's object whose class ends in
            // _ComputerSystem ([_] matches a literal underscore in LIKE); no such object returns
            // null, several return the first the server yields.
            var sql = @"select 
	Prop_Name Hostname,
    Prop_Domain Domain
from tblWbemObject 
where lintDetectId=@detectId
	and __CLASS like '%[_]ComputerSystem'";

            var computer = conn.Connection.QueryFirstOrDefault<ComputerInfo>(sql, new { detectId }, transaction: conn.Transaction);
            return computer;
        }


        /// <summary>
        /// Set tblWbemObject.bolVirtualObject=1 for virtual objects according to definition in tblWbemObjectProcess
        /// </summary>
        /// <param name="detectId">Detect ID</param>
        public void WbemObjectProcessSetVirtual(int detectId)
        {
            logger.LogTrace("{DetectId}", detectId);
            using var conn = MimerexContext.GetConnectionScope();
            // For each distinct class/property pair flagged bolSetObjectAsVirtual in
            // tblWbemObjectProcess, runs an UPDATE that sets bolVirtualObject=1 on this detect's
            // objects whose class ends in _<class> and whose property value matches txtPropValue
            // as a LIKE pattern, so rule values may use % and _ wildcards. Nothing here resets the
            // flag to 0. GetComputerWmiCompareData and GetMonitorWmiCompareData skip flagged
            // objects. The detect ID is written into the command text because exec() cannot see
            // @detectId.
            var sql = @"if object_id('tempdb..#wop') is not null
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
            conn.Connection.Execute(sql, new { detectId }, transaction: conn.Transaction);
        }


        /// <summary>
        /// Set property value to null where defined in tblWbemObjectProcess
        /// </summary>
        /// <param name="detectId">Detec ID</param>
        public void WbemObjectProcessClearProp(int detectId)
        {
            logger.LogTrace("{DetectId}", detectId);
            using var conn = MimerexContext.GetConnectionScope();
            // Same loop driven by bolClearObjectProp: the matching property of this detect's
            // objects is set to null. The match tests the property value itself, so a value
            // already cleared no longer matches and a second run leaves it as it is.
            var sql = @"if object_id('tempdb..#wop') is not null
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
            conn.Connection.Execute(sql, new { detectId }, transaction: conn.Transaction);
        }




        /// <summary>
        /// Check if idenitification components are located in another set or another computer than current detect
        /// </summary>
        /// <param name="detectId">Detect ID</param>
        /// <returns>true if they are in other computer/set, false otherwise </returns>
        public bool AreComponentsInAnotherComputer(int detectId)
        {
            logger.LogTrace("{DetectId}", detectId);
            using var conn = MimerexContext.GetConnectionScope();
            // Gathers (serial, class) pairs from the detect: baseboard serials, MACs of adapters
            // related to both a configuration and a port resource, disk serials via
            // vWbemObjectPhysicalMedia, BIOS serials paired with every computer class, and monitor
            // serials. Only classes listed in tblComputerIdClass take part, where the class 5
            // entry expands to every computer class. Each pair is matched by serial and class
            // against active tree nodes: the MAC property for the network-adapter class, the BIOS
            // serial for computer classes, the serial property otherwise. A match counts when its
            // computer (the node itself or its direct parent) differs from the detect's computer
            // and their Set ancestors differ or neither has one.
            var sql = @$"select top 1 1
from ( 
	select
		case when n.bComputer=1 then n.intNodeId else cp.intNodeId end ComputerNodeId,
		case when n.bComputer=1 then n.ComputerName else cp.ComputerName end ComputerName,
		n.txtName,
		n.lintClassId,
		n.SerialNumber,
		cp.intNodeId ParentNodeId,
		cp.txtName ParentNodeName,
		cp.lintClassId ParentClassId,
		d.lintComputerNodeId DetectComputerNodeId
	from (
			select
				SerialNumber,
				{(int)KeyIdentificationComponent.IntComputerIdentification} ClassId
			from tblWbemObject
			where lintDetectId=@detectId
				and __CLASS like '%BaseBoard'

			union all

			select
				o2.MACAddress,
				{(int)KeyIdentificationComponent.IntNetworkAdapterIdentification}
			from tblWbemObject o1
				join tblWbemObjectRel r on o1.intWbemObjectId=r.lintWbemObjectId1
				JOIN tblWbemObject o2 on r.lintWbemObjectId2=o2.intWbemObjectId
				JOIN tblWbemObjectRel r2 on o1.intWbemObjectId=r2.lintWbemObjectId1
				JOIN tblWbemObject o3 on r2.lintWbemObjectId2=o3.intWbemObjectId
			where o1.__CLASS='Win32_NetworkAdapter'
				 and o2.__CLASS='Win32_NetworkAdapterConfiguration'
				 and o3.__CLASS='Win32_PortResource'
				 and o1.lintDetectId=@detectId

			union all

			select
				o2.SerialNumber,
				{(int)KeyIdentificationComponent.IntDiskIdentification}
			from tblWbemObject o1
				join vWbemObjectPhysicalMedia o2 on o2.lintWbemObjectId1=o1.intWbemObjectId
			where o1.__CLASS='Win32_DiskDrive' 
				and o1.lintDetectId=@detectId

			union all

			select
				SerialNumber,
				c.intClassId
			from tblWbemObject wo
				join tblClass c on c.bComputer=1
			where wo.lintDetectId=@detectId
				and wo.__CLASS LIKE '%_BIOS'

			union all

			select
				SerialNumber,
				{(int)KeyIdentificationComponent.IntMonitorIdentification}
			from tblWbemObject
			where lintDetectId=@detectId
				and __CLASS='Win32_DesktopMonitor'

			union all

			select
				id.SerialNumber,
				{(int)KeyIdentificationComponent.IntMonitorIdentification}
			from tblWbemObject id
				join tblWbemObject dp on dp.__CLASS='WmiMonitorBasicDisplayParams' and dp.PNPDeviceID=id.PNPDeviceID and dp.lintDetectId=id.lintDetectId
			where id.lintDetectId=@detectId
				and id.__CLASS='WmiMonitorID'
				and id.Caption is not null
				and dp.MaxHorizontalImageSize>0	and dp.MaxVerticalImageSize>0
		) wmi
		join tblDetect d on d.intDetectId=@detectId
		join (	--machine identification components
			select
				coalesce(c.intClassId,cic.lintClassId) lintClassId
			from tblComputerIdClass cic
				left join tblClass c on c.bComputer=1 and cic.lintClassId=5
		) tic on tic.lintClassId=wmi.ClassId
		join (	--node
			select
				n.intNodeId,
				n.lintClassId,
				c.bComputer,
				n.lintParentId,
				n.txtName,
				pk1.txtValue AS ComputerName,
				case when n.lintClassId={(int)KeyIdentificationComponent.IntNetworkAdapterIdentification} 
					then pk3.txtValue 
					else case when c.bComputer=1 
						then pk4.txtValue 
						else pk2.txtValue 
					end
				end  SerialNumber
			from tblNode n
				join tblClass c on c.intClassId=n.lintClassId
				left join vPropertyKind_ComputerName pk1 on n.intNodeId=pk1.lintNodeId
				left join vPropertyKind_SerialNumber pk2 on n.intNodeId=pk2.lintNodeId
				left join vPropertyKind_MACAddress pk3 on n.intNodeId=pk3.lintNodeId
				left join vPropertyKind_BIOSSerialNumber pk4 on n.intNodeId=pk4.lintNodeId
			where n.IsActive = 1
		) n on n.SerialNumber=wmi.SerialNumber and n.lintClassId=wmi.ClassId
		left join (
			select
				n.intNodeId,
				n.txtName,
				n.lintClassId,
				pk1.txtValue ComputerName
			from tblNode n
				left join vPropertyKind_ComputerName pk1 on n.intNodeId=pk1.lintNodeId
		) cp ON cp.intNodeId=n.lintParentId
	) aux
	left join (	--ComputerSet
		select
			np.lintNodeId,
			n.intNodeId
		from tblNodeParent np
			join tblNode n on n.intNodeId=np.lintParentNodeId
		where n.lintClassId={(int)ClassCode.Set}
	) es on es.lintNodeId=aux.ComputerNodeId
	left join (	--DetectComputerSet
		select
			np.lintNodeId,
			n.intNodeId
		from tblNodeParent np
			join tblNode n on n.intNodeId=np.lintParentNodeId
		where n.lintClassId={(int)ClassCode.Set}
	) ds on ds.lintNodeId=aux.DetectComputerNodeId
WHERE isnull(aux.ComputerNodeId,0)!=aux.DetectComputerNodeId --components in another PC
	and ( --monitor is in another set
		isnull(es.intNodeId,0)!=isnull(ds.intNodeId,0) 
		or (es.intNodeId is null and ds.intNodeId is null))
            ";
            // QueryFirstOrDefault<int> gives 0 when no row exists, so the comparison yields true
            // only when the select returned its 1. Example: a monitor from the detect of PC 100
            // found under PC 200 returns true if the two PCs sit in different sets or in none, and
            // false if both are in the same set.
            var exists = conn.Connection.QueryFirstOrDefault<int>(sql, new { detectId }, transaction: conn.Transaction) == 1;
            return exists;
        }



        /// <summary>
        /// Get data for comparison for given computers
        /// </summary>
        /// <param name="nodes">Nodes to work with</param>
        /// <param name="properties">Properties by KindCode to select</param>
        /// <returns>DataTable with given data and columns</returns>
        public DataTable GetCompareNodesData(List<int> nodes, List<KindCode> properties)
        {
            logger.LogTrace("{NodeCount}, {PropertyCount}", nodes.Count, properties.Count);
            using var conn = MimerexContext.GetConnectionScope();

            // Node IDs are joined as integer text into the IN list; callers pass at least one
            // node, since an empty list yields 'in ()', which SQL Server rejects.
            var nodesStr = string.Join(',',nodes.Select(x => x.ToString()));

            var sql = @"select
    n.intNodeId NodeId,
	n.bolAutoUpdate IsAutoUpdated,
	n.bolIgnoreDifferences IsDifferencesIgnored";

            if (properties.Any())
            {
                // One column per requested kind: the pivot column is named by the kind code number
                // and aliased by the enum member name, so a member X with value n adds p.[n] X.
                // These aliases are the same names GetComputerWmiCompareData uses for detected
                // values.
                var colNames = string.Join(",\r\n\t", properties.Select(x => $"p.[{(int)x}] {Enum.GetName(typeof(KindCode), x)}"));
                sql += $",\r\n\t{colNames}";
            }
            sql += @"
from tblNode n";

            if (properties.Any())
            {
                // The pivot turns each node's property rows into one row with a column per kind
                // code, taking max(txtValue) when a node has several properties of one kind. A
                // kind the node lacks comes out null, while an existing property with a null value
                // becomes '' through isnull.
                var pivotColumns = string.Join(",", properties.Select(x => $"[{(int)x}]"));
                sql += $@"
	left join (
			select p.lintNodeId, k.intKindCode, isnull(p.txtValue, '') txtValue
			from tblProperty p
				join tblKind k on k.intKindId=p.lintKindId
		) pb pivot (
			max(txtValue)
			for intKindCode in ({pivotColumns})
	) p on p.lintNodeId=n.intNodeId";
            }
            sql += $@"
where n.intNodeId in ({nodesStr})";

            var dt = new DataTable();
            // DataTable.Load reads the whole result and builds columns from its schema, so the
            // column names are the aliases above.
            dt.Load(conn.Connection.ExecuteReader(sql, transaction: conn.Transaction));
            return dt;
        }





        /// <summary>
        /// Builds one comparison row per non-virtual _ComputerSystem object of the detect, aliasing
        /// its columns with KindCode member names, the same names GetCompareNodesData uses for tree
        /// values; WakeUpType is a fixed alias instead. Each hardware figure comes from its own
        /// aggregate over the detect's objects.
        /// </summary>
        public DataTable GetComputerWmiCompareData(int detectId)
        {
            logger.LogTrace("{DetectId}", detectId);

            using var conn = MimerexContext.GetConnectionScope();
            // RAM is summed Capacity divided by 1024 three times and rounded to two places, e.g.
            // two 8589934592-byte modules give 16; disk capacity applies the same conversion to
            // summed Prop_Size rounded to whole units, with HdQuantity counting the drives. MAC
            // and IP lists join distinct values with ';' through FOR XML PATH, and
            // stuff(...,1,1,'') drops the leading separator, so MACs A and B give 'A;B' and no
            // qualifying adapter gives null. The aggregate subqueries always return one row each,
            // but the virt cross join multiplies rows by the number of matching tblKindValue rows,
            // so none gives an empty table. PartOfDomain text comes from the tString rows joined
            // as syes and sno.
            var sqlSelect = $@"select
    wo1.intWbemObjectId,
	wo2.SerialNumber {Enum.GetName(KindCode.BIOS_SN)},
	wo1.Manufacturer {Enum.GetName(KindCode.Manufacturer)},
	wo1.Prop_Domain {Enum.GetName(KindCode.AdDomain)},
	case when wo1.PartOfDomain=1 then syes.mString else sno.mString end {Enum.GetName(KindCode.PartOfDomain)},
	wo3.txtChassisTypesDesc {Enum.GetName(KindCode.ChassisType)}, 
	wo1.txtWakeUpTypeDesc AS WakeUpType,
	wo1.Model {Enum.GetName(KindCode.Model)},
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

            var dt = new DataTable();
            // The detect ID is the only bound parameter; KindCode names are formatted into the
            // text at build time.
            dt.Load(conn.Connection.ExecuteReader(sqlSelect, new { detectId }, transaction: conn.Transaction));

            return dt;
        }






        /// <summary>
        /// Check, whether is given class component for machine identification
        /// </summary>
        /// <param name="classId">Class ID</param>
        /// <returns>true if is key identification component, false otherwise</returns>
        public bool IsClassKeyIdentificationComponent(ClassCode classId)
        {
            logger.LogTrace("{ClassId}", classId);
            using var conn = MimerexContext.GetConnectionScope();
            // select top 1 1 returns 1 when the class is listed in tblComputerIdClass and no row
            // otherwise, which ExecuteScalar<int> reads as 0; the ClassCode enum is sent as its
            // integer.
            var sql = "select top 1 1 from tblComputerIdClass where lintClassId=@classId";
            return conn.Connection.ExecuteScalar<int>(sql, new { classId }, transaction: conn.Transaction) == 1;
        }


        /// <summary>
        /// Get CompareProperty from tblProperty
        /// </summary>
        /// <param name="nodeId">Node ID</param>
        /// <param name="kindCode">Kind Code</param>
        /// <returns>CompareProperty model</returns>
        public CompareProperty? LoadObjectProperty(int nodeId, KindCode kindCode)
        {
            logger.LogTrace("{NodeId}, {KindCode}", nodeId, kindCode);
            using var conn = MimerexContext.GetConnectionScope();
            // Returns the node's property of that kind code with the kind's name as PropertyName;
            // null when the node has none, and the first row the server yields when it has
            // several, child properties (ParentNodeId set) included.
            var sql = @"select
	p.intPropertyId PropertyId,
	k.txtName PropertyName,
    p.txtValue TreeValue
from tblProperty p
	join tblKind k on k.intKindId=p.lintKindId and k.intKindCode=@kindCode
where p.lintNodeId=@nodeId";
            var property = conn.Connection.QueryFirstOrDefault<CompareProperty>(sql, new { nodeId, kindCode = (int)kindCode }, 
                transaction: conn.Transaction);
            return property;
        }


        /// <summary>
        /// Update property value
        /// </summary>
        /// <param name="propertyId">Property ID</param>
        /// <param name="value">New value</param>
        /// <param name="personId">Person ID</param>
        /// <returns>true if success, false otherwise</returns>
        public bool UpdateObjectProperty(int propertyId, string value, int personId)
        {
            logger.LogTrace("{PropertyId}, {Value}, {PersonId}", propertyId, value, personId);
            using var conn = MimerexContext.GetConnectionScope();
            var sql = "exec spUpdatePropertyValue @propertyId, @value, @personId";
            // The result is the rows-affected count ADO.NET reports for the statements run inside
            // spUpdatePropertyValue, so true means that count was positive.
            var cnt = conn.Connection.Execute(sql, new { propertyId, value, personId }, transaction: conn.Transaction);
            return cnt > 0;
        }


        /// <summary>
        /// Move object to recycle bin
        /// </summary>
        /// <param name="nodeId">Node ID</param>
        /// <param name="personId">Person ID</param>
        public void MoveObjectToRecycleBin(int nodeId, int personId)
        {
            logger.LogTrace("{NodeId}", nodeId);
            using var conn = MimerexContext.GetConnectionScope();
            // The recycle bin is the lowest intNodeId of the recycle-bin class; when no such node
            // exists @binNodeId is null as it is passed to spMoveNode.
            var sql = $@"declare @binNodeId int
select @binNodeId=min(intNodeId) from tblNode where lintClassId={(int)ClassCode.RecycleBin}
exec spMoveNode @nodeId, @binNodeId, @personId";
            conn.Connection.Execute(sql, new { nodeId, personId }, transaction: conn.Transaction);
        }


        /// <summary>
        /// Get detect options with default values if not found
        /// </summary>
        /// <param name="detectId">Detect ID</param>
        /// <returns>Detect options instance</returns>
        public tblDetectOpts GetDetectOptsById(int detectId)
        {
            logger.LogTrace("{DetectId}", detectId);
            using var conn = MimerexContext.GetConnectionScope();
            var sql = "select * from tblDetectOpts where lintDetectId=@detectId";
            // When no options row exists, a fresh instance with bolUpdate false is returned
            // instead of null, so callers can read bolUpdate without a null check; its other
            // fields keep their defaults.
            var opts = conn.Connection.QueryFirstOrDefault<tblDetectOpts>(sql, new { detectId }, 
                transaction: conn.Transaction) ?? new tblDetectOpts { bolUpdate = false };
            return opts;
        }


        /// <summary>
        /// Get parent node ID by node type 'Computer set'
        /// </summary>
        /// <param name="computerNodeId">Child node ID, typicaly computer node ID</param>
        /// <returns>Parent node with type 'Computer set', NULL if not found</returns>
        public int? GetComputerSetNodeId(int computerNodeId)
        {
            logger.LogTrace("{ComputerNodeId}", computerNodeId);
            using var conn = MimerexContext.GetConnectionScope();
            // Only the direct parent is tested: a computer whose parent is not a Set, or an
            // unknown ID, gives no row, which ExecuteScalar<int?> returns as null.
            var sql = $@"select
	s.intNodeId
from tblNode pc
	join tblNode s on s.intNodeId=pc.lintParentId and s.lintClassId={(int)ClassCode.Set}
where pc.intNodeId=@computerNodeId";
            var intSetNodeId = conn.Connection.ExecuteScalar<int?>(sql, new { computerNodeId }, transaction: conn.Transaction);
            return intSetNodeId;
        }


        /// <summary>
        /// Whether the template of the computer's set (its class's default template node) holds
        /// an object of the class anywhere in its subtree.
        /// </summary>
        public bool TemplateSetContainsClass(int computerNodeId, int classId)
        {
            logger.LogTrace("{ComputerNodeId}, {ClassId}", computerNodeId, classId);
            using var conn = MimerexContext.GetConnectionScope();
            // Walks from the computer to its direct parent Set, from that set's class to
            // DefaultObjectTemplateNodeId, then through tblNodeParent to any node under the
            // template with class @classId. The case over exists always yields one row of 1 or 0,
            // so the scalar is never null.
            var sql = $@"select case when exists (
	select 1
	from tblNode pc
		join tblNode s on s.intNodeId=pc.lintParentId and s.lintClassId={(int)ClassCode.Set}
		join tblClass c on c.intClassId=s.lintClassId
		join tblNodeParent np on np.lintParentNodeId=c.DefaultObjectTemplateNodeId
		join tblNode t on t.intNodeId=np.lintNodeId and t.lintClassId=@classId
	where pc.intNodeId=@computerNodeId) then 1 else 0 end";
            return conn.Connection.ExecuteScalar<int>(sql, new { computerNodeId, classId }, transaction: conn.Transaction) == 1;
        }


        /// <summary>
        /// Create a new node without properties, just empty and get its node ID
        /// </summary>
        /// <param name="classId">Type of node to create</param>
        /// <param name="parentNodeId">Parent node ID</param>
        /// <param name="personId">Person, who creates the node ID</param>
        /// <returns>New node ID</returns>
        public int CreateNewObject(int classId, int parentNodeId, int personId)
        {
            logger.LogTrace("{ClassId}, {ParentNodeId}, {PersonId}", classId, parentNodeId, personId);
            using var conn = MimerexContext.GetConnectionScope();
            // spCreateNodeFromTemplate reports the new node ID as its return value (exec
            // @nodeId=...), not through an output parameter; an empty string is passed as the
            // name.
            var sql = @"declare @nodeId int
exec @nodeId=spCreateNodeFromTemplate @classId, '', @parentNodeId, @personId
select @nodeId";
            var intNewComputerNodeId = conn.Connection.QueryFirst<int>(sql, 
                new { classId, parentNodeId, personId }, transaction: conn.Transaction);
            return intNewComputerNodeId;
        }


        /// <summary>
        /// Remove old detections for given computer and detect kind if already executed
        /// </summary>
        /// <param name="detectId">Detect ID</param>
        public void RemoveOldDetections(int detectId)
        {
            logger.LogTrace("{DetectId}", detectId);
            using var conn = MimerexContext.GetConnectionScope();
            // Builds a comma-separated list of every other detect with the same computer and kind,
            // earlier or later and whatever its status, and hands it to spRemoveDetects. Example:
            // detects 10, 12 and 15 of one computer and kind, called with 15, give '10,12'. With
            // no other detects, or an unknown ID, @list is null.
            var sql = @"declare @list nvarchar(max)
select @list=stuff(
	(select 
		','+cast(do.intDetectId as nvarchar)
	from tblDetect d
		join tblDetect do on do.lintComputerNodeId=d.lintComputerNodeId 
			and do.lintDetectKindId=d.lintDetectKindId 
			and do.intDetectId!=d.intDetectId
	where d.intDetectId=@detectId
	for xml path('')),1,1,'')

exec spRemoveDetects @list";

            conn.Connection.Execute(sql, new { detectId }, transaction: conn.Transaction);
        }



        /// <summary>
        /// Get child nodes by parent node and child class ID from tblNode
        /// </summary>
        /// <param name="parentNodeId">Parent node ID</param>
        /// <param name="classId">Child node class ID</param>
        /// <returns>List of child nodes</returns>
        public List<int> GetChildNodesByClass(int parentNodeId, int classId)
        {
            logger.LogTrace("{ParentNodeId}, {ClassId}", parentNodeId, classId);

            using var conn = MimerexContext.GetConnectionScope();
            // Returns only direct children (lintParentId) of the given class, not the whole
            // subtree; an unknown parent or no children gives an empty list.
            var sql = @"select
	ch.intNodeId
from tblNode n
	join tblNode ch on ch.lintParentId=n.intNodeId and ch.lintClassId=@classId
where n.intNodeId=@parentNodeId";
            var ids = conn.Connection.Query<int>(sql, new { parentNodeId, classId }, transaction: conn.Transaction, buffered: true).ToList();
            return ids;
        }




        /// <summary>
        /// Returns one row per non-virtual monitor of the detect from two sources:
        /// Win32_DesktopMonitor objects, and WmiMonitorID objects with a caption whose
        /// WmiMonitorBasicDisplayParams partner (same PNPDeviceID and detect) reports sizes above 0
        /// and below 150 horizontally and 80 vertically. union all keeps both rows when a monitor
        /// is reported by both classes.
        /// </summary>
        public DataTable GetMonitorWmiCompareData(int detectId)
        {
            logger.LogTrace("{DetectId}", detectId);

            using var conn = MimerexContext.GetConnectionScope();
            var sqlSelect = $@"select 
	wo.intWbemObjectId,
	wo.SerialNumber,
	wo.MonitorManufacturer,
	wo.Caption
from tblWbemObject wo
where __CLASS='Win32_DesktopMonitor'
	and wo.lintDetectId=@detectId
	and wo.bolVirtualObject=0

union all

select 
	wo.intWbemObjectId,
	wo.SerialNumber,
	wo.MonitorManufacturer,
	wo.Caption
from tblWbemObject wo
	join tblWbemObject dp on dp.[__CLASS]='WmiMonitorBasicDisplayParams' and dp.PNPDeviceID=wo.PNPDeviceID and dp.lintDetectId=wo.lintDetectId
where wo.__CLASS='WmiMonitorID'
	and wo.lintDetectId=@detectId
	and wo.bolVirtualObject=0
	and wo.Caption is not null 
	and dp.MaxHorizontalImageSize>0 
	and dp.MaxVerticalImageSize>0
	and dp.MaxHorizontalImageSize<150 
	and dp.MaxVerticalImageSize<80
";

            var dt = new DataTable();
            dt.Load(conn.Connection.ExecuteReader(sqlSelect, new { detectId }, transaction: conn.Transaction));

            return dt;
        }




        /// <summary>
        /// Calculate object names in the tree in PC or in PC set subtree
        /// </summary>
        /// <param name="computerNodeId">Computer node ID</param>
        public void CalcNodeNamesInComputerOrSetSubtree(int computerNodeId)
        {
            logger.LogTrace("{ComputerNodeId}", computerNodeId);
            using var conn = MimerexContext.GetConnectionScope();
            // Chooses the computer's direct parent when that parent has class 6, otherwise the
            // computer itself, and recalculates node names for that subtree with
            // spCalcNodeNameSubtree; an unknown computer leaves @id null.
            var sql = @"declare @id int
select
	@id=coalesce(s.intNodeId,c.intNodeId)
from tblNode c
	left join tblNode s on s.intNodeId=c.lintParentId and s.lintClassId=6
where c.intNodeId=@computerNodeId

exec spCalcNodeNameSubtree @id";
            conn.Connection.Execute(sql, new { computerNodeId }, transaction: conn.Transaction);
        }




        /// <summary>
        /// Evaluate software installed in detection
        /// </summary>
        /// <param name="detectId">Detect ID</param>
        /// <param name="cancellationToken">CancellationToken</param>
        public void EvaluateSoftware(int detectId, CancellationToken cancellationToken)
        {
            logger.LogTrace("{DetectId}", detectId);
            using var conn = MimerexContext.GetConnectionScope();
            // Unlike the other methods, this one begins and commits a transaction on the scope
            // itself around spEvalSwDetection and gives the command the 300-second
            // TimeoutForCommands and the caller's cancellation token. If the command throws or is
            // cancelled, CommitTransaction is not reached.
            conn.BeginTransaction();
            conn.Connection.Execute(new CommandDefinition(
                "exec spEvalSwDetection @detectId", new { detectId }, conn.Transaction, TimeoutForCommands, 
                commandType: null, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
            conn.CommitTransaction();
        }



        /// <summary>
        /// Check, whether detection have better software records than tree
        /// </summary>
        /// <param name="detectId">Detect ID</param>
        /// <returns>true if tree should be updated, false otherwise</returns>
        public bool ExistsAnySwChangesTreeVsDetect(int detectId)
        {
            logger.LogTrace("{DetectId}", detectId);
            using var conn = MimerexContext.GetConnectionScope();
            // Two anti-joins united: products in the detect (vInstDetect) with no tree record for
            // the same computer, product, CD key and version, and tree records tied to the detect
            // (vSwInst_ProductComputerDetect) with no matching detect product. Nulls count as
            // equal for CD key and version. Each side returns the detect ID itself, grouped to one
            // row.
            var sql = @"SELECT 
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
GROUP BY PCD.intDetectId";

            var cnt = conn.Connection.ExecuteScalar<int>(sql, new { detectId }, transaction: conn.Transaction);
            // cnt holds the detect ID rather than a count: any difference returns that positive ID
            // and gives true, no difference returns no row, which ExecuteScalar<int> reads as 0.
            return cnt>0;
        }



        /// <summary>
        /// Check, whether given detect ID is last calculated for given computer and software detect kind
        /// </summary>
        /// <param name="detectId">Detect ID</param>
        /// <param name="computerNodeId">Computer node ID</param>
        /// <returns>true if detect is last calculated, false otherwise</returns>
        public bool IsLastSwDetect(int detectId, int computerNodeId)
        {
            logger.LogTrace("{DetectId}, {ComputerNodeId}", detectId, computerNodeId);
            using var conn = MimerexContext.GetConnectionScope();
            // The subquery finds the latest dteCreated among the computer's imported software
            // detects that are not RepeatCreated; the outer query returns the highest intDetectId
            // created at that moment. Example: detects 40 and 41 both at the latest time give 41,
            // so only 41 counts as last. No qualifying detect returns 0, which equals no real
            // detect ID.
            var sql = $@"SELECT TOP 1 intDetectId 
FROM tblDetect d
WHERE d.lintComputerNodeId=@computerNodeId
	AND d.lintDetectKindId={(int)Detection.Kind.Software}
	AND d.dteCreated=(
		SELECT MAX(dm.dteCreated)
		FROM tblDetect dm
		WHERE dm.lintComputerNodeId=d.lintComputerNodeId
			AND dm.lintDetectKindId=d.lintDetectKindId
			AND dm.lintDetectStatusId!={(int)Detection.Status.RepeatCreated}
			AND dm.dteImported IS NOT NULL
		)
ORDER BY d.intDetectId DESC";
            return conn.Connection.ExecuteScalar<int>(sql, new { computerNodeId }, transaction: conn.Transaction) == detectId;
        }



        /// <summary>
        /// Update table tblInstHist, insert new records for given detect records vInstDetect in detect (table tblInstHist)
        /// </summary>
        /// <param name="detectId">Detect ID</param>
        public void UpdateInstHist_InsertUninstall(int detectId)
        {
            logger.LogTrace("{DetectId}", detectId);
            using var conn = MimerexContext.GetConnectionScope();
            // Inserts a history row, with this detect as installer, for each detected product the
            // computer has no current record of in vSwInst_ProductComputer. Then open rows
            // (Uninstalled null) of the detect's computer whose product is missing from the detect
            // are marked uninstalled now by this detect, skipping hidden computer nodes. The
            // insert runs first, and rows it adds are never uninstall candidates because their
            // product is in the detect.
            var sql = @"--insert new
insert tblInstHist (lintComputerNodeId,lintProductId,lintInstallDetectId)
select
	id.lintComputerNodeId,
	id.lintProductId,
	id.intDetectId
from vInstDetect id
	left join vSwInst_ProductComputer pc on pc.lintComputerNodeId=id.lintComputerNodeId and pc.lintProductId=id.lintProductId
where id.intDetectId=@detectId
	and pc.lintComputerNodeId is null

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
	and n.IsHidden=0";
            conn.Connection.Execute(sql, new { detectId }, transaction: conn.Transaction);
       }




        /// <summary>
        /// Update tblInstHist set data from detection
        /// </summary>
        /// <param name="detectId">Detect ID</param>
        public void UpdateInstHist_Update(int detectId)
        {
            logger.LogTrace("{DetectId}", detectId);
            using var conn = MimerexContext.GetConnectionScope();
            // For each open history row of the detect's computer, collects evidence from registry
            // entries (intOrder 0) and detected files (intOrder 1), ranks them with row_number so
            // registry wins over files, then CD key, product ID and version descending, and copies
            // the top candidate's name, version, language, IDs, key, install date and source.
            // dteInstallDetected is set only while null, keeping the first detection date; the
            // other columns are overwritten each run. The CD key is CD_KEY, or DigitalProductId
            // when that is null.
            var sql = @"--update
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
					D.dteImported			AS dteInstallDetected,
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
					D.dteImported,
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
            // For file evidence, txtDetRecognizedBy is folder, file name and '.'+extension
            // concatenated with empty parts left out, cut to the rightmost 255 characters; file
            // rows have no product ID, key or install date, so those columns come out null when a
            // file wins.
            conn.Connection.Execute(sql, new { detectId }, transaction: conn.Transaction);
        }


        /// <summary>
        /// Update tblDetect change dUpdated to actual date
        /// </summary>
        /// <param name="detectId">Detect ID</param>
        public void SetDetectUpdatedDateToActualDate(int detectId)
        {
            logger.LogTrace("{DetectId}", detectId);
            using var conn = MimerexContext.GetConnectionScope();
            // dUpdated takes the server's UTC clock, like the other timestamps written here with
            // getutcdate().
            var sql = "update tblDetect set dUpdated=getutcdate() where intDetectId=@detectId";
            conn.Connection.Execute(sql, new { detectId }, transaction: conn.Transaction);
        }









        /// <summary>
        /// Check, whether tblDetect has data for hardware (tblWbemObect)
        /// </summary>
        /// <param name="detectId">Detect ID</param>
        /// <returns>true if contains data, false otherwise</returns>
        public bool HasHWData(int detectId)
        {
            logger.LogTrace("{DetectId}", detectId);
            using var conn = MimerexContext.GetConnectionScope();
            var sql = "select top 1 1 from tblWbemObject where lintDetectId = @detectId";
            // The select returns 1 when the detect has at least one WBEM object;
            // QueryFirstOrDefault<bool> maps that to true and a missing row to false.
            var result = conn.Connection.QueryFirstOrDefault<bool>(sql, new { detectId }, transaction: conn.Transaction);
            return result;
        }
    }
}
