/*
 * Reads and writes scan data in two places: the application's own tables, reached through a scope
 * from the injected dbContext, and an external database queried over a SqlConnection that the
 * caller passes in. On the application side it lists and counts SccmConnection rows, picks the
 * next pending scan request, finds when the previous scan of a kind was created, stores a device
 * id as a node property, and links the objects one scan stored in tblWbemObject. On the external
 * side, TestSccmConnectionAsync only checks that the connection answers. FindComputerAsync turns a
 * host name into a resource key, and the other external readers take a resourceId and return scan
 * dates, a build suffix or untyped dynamic rows from their views. Every batch sent through the
 * shared QueryViewAsync runner is wrapped in an IF EXISTS test on sys.views, and none of the
 * external queries uses a transaction.
 */
using Dapper;
using Microsoft.Data.SqlClient;
using Mimerex.API.AM.Model.Detection.Sccm;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AM.Repository
{
    /// <summary>
    /// The primary-constructor parameter dbContext is passed to RepositoryBase and also captured
    /// for the methods here, which call its GetScope. Methods that take a SqlConnection never
    /// dispose it, so its lifetime stays with the caller.
    /// </summary>
    internal class SccmRepository(IDbContext dbContext) : RepositoryBase(dbContext), ISccmRepository
    {
        /// <summary>
        /// Returns only connections made directly through the SCCM database.
        /// </summary>
        public async Task<IEnumerable<SccmConnection>> GetConnectionsAsync(CancellationToken cancellationToken)
        {
            // Each method without a SqlConnection argument follows this pattern. The scope
            // supplies both the connection and the transaction for the command, and the using
            // declaration disposes it when the method returns, after the awaited query has
            // finished.
            using var scope = dbContext.GetScope();

            // The enum value is cast to int and written into the SQL text as a literal, so the
            // command has no parameters. SELECT * relies on Dapper mapping each column to the
            // SccmConnection property with the same name.
            var sql = $@"
            SELECT * FROM SccmConnection WHERE SccmConnectionKindId = {(int)SccmConnectionKind.Database}
        ";

            return await scope.Connection.QueryAsync<SccmConnection>(new CommandDefinition(sql, transaction: scope.Transaction, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Returns one pending scan request, or null when none qualifies. A request whose last
        /// attempt ended in an unknown or failed state is held back for a while after its last log
        /// entry. The two minute arguments set that wait, and which one applies depends on the kind
        /// of that log entry.
        /// </summary>
        public async Task<SccmScanRequest?> GetOneFreeScanRequestAsync(int detAfterPcOffMinutes, int detAfterErrorMinutes, CancellationToken cancellationToken)
        {
            Log.Trace("{DetAfterPcOffMinutes} {DetAfterErrorMinutes}", detAfterPcOffMinutes, detAfterErrorMinutes);

            using var scope = dbContext.GetScope();

            // Aliases such as ScanId and WaitingForAutonomousAgent match SccmScanRequest
            // properties for Dapper's name-based mapping. The DetectMethod join admits only
            // methods whose BehaviorId is Wmi or WinRemote. The inner joins drop requests that
            // lack a node, an options row, a creator or a NodeCust row. WaitingForAutonomousAgent
            // is 1 only when the creator has bPersonSystem = 1, the method is WbemScript and
            // LastAgentWSContact is under 7 days old: 3 days gives 1, while 8 days or NULL gives
            // 0.
            var sql = $@"
            SELECT TOP 1
                D.intDetectId AS ScanId,
                D.lintComputerNodeId AS ComputerId,
                nc.Hostname AS ComputerName,
                D2.lintDetectMethodId AS ScanMethod,
                D2.lintDetectKindId AS ScanKind,
                CASE WHEN U.bPersonSystem = 1 
                        AND D2.lintDetectMethodId = {(int)DetectMethodCode.WbemScript}
                        AND n.LastAgentWSContact IS NOT NULL 
                        AND DATEADD(day,7,n.LastAgentWSContact) > GETUTCDATE()
                     THEN 1 ELSE 0 END WaitingForAutonomousAgent
            FROM tblDetect D
                JOIN tblNode n ON n.intNodeId = D.lintComputerNodeId
                JOIN tblDetectOpts D2 ON D.intDetectId = D2.lintDetectId
                JOIN tPerson U ON D.liRqCreatedPersonId = U.iPersonId
                JOIN NodeCust nc ON nc.NodeId = D.lintComputerNodeId
                JOIN DetectMethod dm ON dm.id = D2.lintDetectMethodId AND dm.BehaviorId IN ({(int)DetectMethodBehavior.Wmi}, {(int)DetectMethodBehavior.WinRemote})
                LEFT JOIN vLog_DetectLast LDL ON D.intDetectId = LDL.lintDetectId
                LEFT JOIN tblLog L ON LDL.lintMaxLogId = L.intLogId
            WHERE D.dteImported IS NULL
              AND n.IsActive = 1
              AND CASE WHEN D.lintDetectStatusId IN ({(int)DetectStatusCode.Unknown}, {(int)DetectStatusCode.Failed})
                          AND L.dteLog IS NOT NULL THEN DATEADD(minute, CASE L.lintLogKindId
                            WHEN {(int)LogKindCode.NodeIp} THEN @detAfterPcOffMinutes
                            WHEN {(int)LogKindCode.Error} THEN @detAfterErrorMinutes
                            ELSE 0 END, L.dteLog)
                       ELSE GETUTCDATE() END <= GETUTCDATE()
            ORDER BY D.ManualRq DESC, D.dteRqCreated, D2.lintDetectKindId";

            // The WHERE keeps only unimported requests on active nodes. For an Unknown or Failed
            // request that has a last log entry, the CASE yields the log time plus a delay:
            // detAfterPcOffMinutes after a NodeIp entry, detAfterErrorMinutes after an Error
            // entry, and zero otherwise. Any other request yields GETUTCDATE() and passes at once.
            // For example, a failed request with an Error log at 10:00 and a 30-minute error delay
            // is offered from 10:30. Rows sort by ManualRq descending, then oldest dteRqCreated,
            // then lowest kind id.
            return await scope.Connection.QueryFirstOrDefaultAsync<SccmScanRequest>(
                new CommandDefinition(sql, new { detAfterPcOffMinutes, detAfterErrorMinutes }, transaction: scope.Transaction, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Finds the creation time of the latest other scan of the same kind on the same computer.
        /// scanId itself is excluded, so the scan being processed cannot count as its own
        /// predecessor.
        /// </summary>
        public async Task<DateTime> GetLastCreatedDateAsync(int compNodeId, int scanId, int scanKindId, CancellationToken cancellationToken)
        {
            Log.Trace("{CompNodeId} {ScanId} {ScanKindId}", compNodeId, scanId, scanKindId);

            using var scope = dbContext.GetScope();
            // MAX over no matching rows still returns one row holding NULL, so this query never
            // comes back empty.
            var sql = @"
            SELECT MAX(dteCreated) dteCreated 
            FROM tblDetect 
            WHERE intDetectId IS NOT NULL 
                AND lintComputerNodeId = @compNodeId 
                AND intDetectId <> @scanId 
                AND lintDetectKindId = @scanKindId";

            // The value is read as DateTime?, so the NULL from MAX arrives as null rather than a
            // date.
            DateTime? date = await scope.Connection.QueryFirstOrDefaultAsync<DateTime?>(new CommandDefinition(sql, new { compNodeId, scanId, scanKindId }, transaction: scope.Transaction, cancellationToken: cancellationToken));

            // DateTime.MinValue stands for "no earlier scan", as with the first scan of a kind on
            // a computer, and it compares as older than any real date.
            return date ?? DateTime.MinValue;
        }

        /// <summary>
        /// Stores sccmDeviceId as the node's value for the MsSccmDeviceId kind. If the node's class
        /// does not yet carry that kind, it attaches the kind to the class first.
        /// </summary>
        public async Task UpdateSccmDeviceIdAsync(int computerId, int sccmDeviceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ComputerId} {SccmDeviceId}", computerId, sccmDeviceId);

            using var scope = dbContext.GetScope();

            // The batch looks up the kind id from the KindCode value written into the text. It
            // then inserts a ClassKind row only when the node's class has none for that kind,
            // because the LEFT JOIN … IS NULL test makes a repeat call insert nothing. @@ROWCOUNT
            // is copied straight after the INSERT because any later statement would reset it. The
            // template refresh and the required-value check run only when a class row was actually
            // added.
            var sql = $@"
            DECLARE @objectId INT = @computerId;
            DECLARE @kindId INT = (SELECT intKindId FROM tblKind WHERE intKindCode = {(int)Model.Kind.KindCode.MsSccmDeviceId});

			--ensure template has property MS SCCM device ID - we assume that it is not inherited
            INSERT INTO ClassKind (ClassId, KindId)
            SELECT n.lintClassId, @kindId
            FROM tblNode n
            LEFT JOIN ClassKind ck ON ck.ClassId = n.lintClassId AND ck.KindId = @kindId
            WHERE n.intNodeId = @objectId AND ck.ClassId IS NULL;

            DECLARE @rowsInserted INT = @@ROWCOUNT;

            EXEC spUpdatePropertyValue @objectId, @kindId, @sccmDeviceId, NULL, NULL, NULL, NULL, 1;

            IF @rowsInserted > 0
            BEGIN
                EXEC spUpdateNodeCust_TemplateProp @kindId;
                EXEC spRequiredPropertyValuesCheck @objectId, 0;
            END";

            // The device id is sent as its decimal text, so 16777220 becomes '16777220', and that
            // string is what spUpdatePropertyValue receives. computerId feeds @objectId. An id
            // with no tblNode row inserts no ClassKind row, but the procedure still runs.
            await scope.Connection.ExecuteAsync(new CommandDefinition(sql, new { computerId, sccmDeviceId = sccmDeviceId.ToString() }, transaction: scope.Transaction, cancellationToken: cancellationToken));
        }

        public async Task InsertHwRelationsAsync(int scanId, CancellationToken cancellationToken)
        {
            Log.Trace("{ScanId}", scanId);

            using var scope = dbContext.GetScope();

            // In each pair the device row goes in lintWbemObjectId1 and the related row in
            // lintWbemObjectId2. Video controllers, keyboards, modems, printers, USB controllers
            // and network adapters pair with Win32_PnPEntity rows that have an equal PNPDeviceID,
            // and a NULL PNPDeviceID never matches. Adapter configurations pair with adapters on
            // DeviceID, with the adapter placed first. Disk drives pair with partitions on
            // TypeDetail and with physical media on DeviceID. The enclosure-to-computer-system
            // insert has no join condition, so 2 enclosures and 1 system give 2 pairs.
            var sql = @"
            INSERT INTO tblWbemObjectRel(lintWbemObjectId1, lintWbemObjectId2)
            SELECT VIDE.intWbemObjectId, PNP.intWbemObjectId
            FROM tblWbemObject VIDE
            JOIN tblWbemObject PNP ON PNP.PNPDeviceID = VIDE.PNPDeviceID
            WHERE VIDE.__CLASS = 'Win32_VideoController' AND PNP.__CLASS = 'Win32_PnPEntity'
              AND VIDE.lintDetectId = @scanId AND PNP.lintDetectId = @scanId;

            INSERT INTO tblWbemObjectRel(lintWbemObjectId1, lintWbemObjectId2)
            SELECT KEYB.intWbemObjectId, PNP.intWbemObjectId
            FROM tblWbemObject KEYB
            JOIN tblWbemObject PNP ON PNP.PNPDeviceID = KEYB.PNPDeviceID
            WHERE KEYB.__CLASS = 'Win32_Keyboard' AND PNP.__CLASS = 'Win32_PnPEntity'
              AND KEYB.lintDetectId = @scanId AND PNP.lintDetectId = @scanId;

            INSERT INTO tblWbemObjectRel(lintWbemObjectId1, lintWbemObjectId2)
            SELECT MOD.intWbemObjectId, PNP.intWbemObjectId
            FROM tblWbemObject MOD
            JOIN tblWbemObject PNP ON PNP.PNPDeviceID = MOD.PNPDeviceID
            WHERE MOD.__CLASS = 'Win32_POTSModem' AND PNP.__CLASS = 'Win32_PnPEntity'
              AND MOD.lintDetectId = @scanId AND PNP.lintDetectId = @scanId;

            INSERT INTO tblWbemObjectRel(lintWbemObjectId1, lintWbemObjectId2)
            SELECT PRI.intWbemObjectId, PNP.intWbemObjectId
            FROM tblWbemObject PRI
            JOIN tblWbemObject PNP ON PNP.PNPDeviceID = PRI.PNPDeviceID
            WHERE PRI.__CLASS = 'Win32_Printer' AND PNP.__CLASS = 'Win32_PnPEntity'
              AND PRI.lintDetectId = @scanId AND PNP.lintDetectId = @scanId;

            INSERT INTO tblWbemObjectRel(lintWbemObjectId1, lintWbemObjectId2)
            SELECT USB.intWbemObjectId, PNP.intWbemObjectId
            FROM tblWbemObject USB
            JOIN tblWbemObject PNP ON PNP.PNPDeviceID = USB.PNPDeviceID
            WHERE USB.__CLASS = 'Win32_USBController' AND PNP.__CLASS = 'Win32_PnPEntity'
              AND USB.lintDetectId = @scanId AND PNP.lintDetectId = @scanId;

            INSERT INTO tblWbemObjectRel(lintWbemObjectId1, lintWbemObjectId2)
            SELECT ENCL.intWbemObjectId, CSYS.intWbemObjectId
            FROM tblWbemObject ENCL, tblWbemObject CSYS
            WHERE ENCL.__CLASS = 'Win32_SystemEnclosure' AND CSYS.__CLASS = 'Win32_ComputerSystem'
              AND ENCL.lintDetectId = @scanId AND CSYS.lintDetectId = @scanId;

            INSERT INTO tblWbemObjectRel(lintWbemObjectId1, lintWbemObjectId2)
            SELECT ADAP.intWbemObjectId, CONF.intWbemObjectId
            FROM tblWbemObject CONF
            JOIN tblWbemObject ADAP ON ADAP.DeviceID = CONF.DeviceID
            WHERE CONF.__CLASS = 'Win32_NetworkAdapterConfiguration' AND ADAP.__CLASS = 'Win32_NetworkAdapter'
              AND CONF.lintDetectId = @scanId AND ADAP.lintDetectId = @scanId;

            INSERT INTO tblWbemObjectRel(lintWbemObjectId1, lintWbemObjectId2)
            SELECT ADAP.intWbemObjectId, PNP.intWbemObjectId
            FROM tblWbemObject ADAP
            JOIN tblWbemObject PNP ON PNP.PNPDeviceID = ADAP.PNPDeviceID
            WHERE ADAP.__CLASS = 'Win32_NetworkAdapter' AND PNP.__CLASS = 'Win32_PnPEntity'
              AND ADAP.lintDetectId = @scanId AND PNP.lintDetectId = @scanId;

            INSERT INTO tblWbemObjectRel(lintWbemObjectId1, lintWbemObjectId2)
            SELECT DRIV.intWbemObjectId, PART.intWbemObjectId
            FROM tblWbemObject DRIV
            JOIN tblWbemObject PART ON PART.TypeDetail = DRIV.TypeDetail
            WHERE DRIV.__CLASS = 'Win32_DiskDrive' AND PART.__CLASS = 'Win32_DiskPartition'
              AND DRIV.lintDetectId = @scanId AND PART.lintDetectId = @scanId;

            INSERT INTO tblWbemObjectRel(lintWbemObjectId1, lintWbemObjectId2)
            SELECT DRIV.intWbemObjectId, PHYS.intWbemObjectId
            FROM tblWbemObject DRIV
            JOIN tblWbemObject PHYS ON PHYS.DeviceID = DRIV.DeviceID
            WHERE DRIV.__CLASS = 'Win32_DiskDrive' AND PHYS.__CLASS = 'Win32_PhysicalMedia'
              AND DRIV.lintDetectId = @scanId AND PHYS.lintDetectId = @scanId;

            INSERT INTO tblWbemObjectRel(lintWbemObjectId1, lintWbemObjectId2)
            SELECT PART.intWbemObjectId, LOGI.intWbemObjectId
            FROM tblWbemObject LOGI
            CROSS JOIN (SELECT TOP 1 intWbemObjectId FROM tblWbemObject WHERE lintDetectId = @scanId AND __CLASS = 'Win32_DiskPartition') PART
            WHERE LOGI.__CLASS = 'Win32_LogicalDisk' AND LOGI.DriveType = 3 AND LOGI.lintDetectId = @scanId;

            INSERT INTO tblWbemObjectRel(lintWbemObjectId1, lintWbemObjectId2)
            SELECT ARRAY.intWbemObjectId, MEM.intWbemObjectId
            FROM tblWbemObject MEM
            CROSS JOIN (SELECT TOP 1 intWbemObjectId FROM tblWbemObject WHERE lintDetectId = @scanId AND __CLASS = 'Win32_PhysicalMemoryArray') ARRAY
            WHERE MEM.__CLASS = 'Win32_PhysicalMemory' AND MEM.lintDetectId = @scanId;

            UPDATE PRI
              SET PRI.Manufacturer = PNP.Manufacturer
            FROM tblWbemObject PRI
            INNER JOIN tblWbemObject PNP ON PNP.lintDetectId = @scanId AND PNP.__CLASS = 'Win32_PnPEntity' AND PNP.PNPDeviceID = PRI.PNPDeviceID
            WHERE PRI.__CLASS = 'Win32_Printer' AND PRI.Manufacturer IS NULL AND PRI.lintDetectId = @scanId;";

            // Logical disks with DriveType = 3 are all tied to the single partition row picked by
            // TOP 1, and every Win32_PhysicalMemory row is tied to the single array row picked the
            // same way. If the scan has no partition or no array, the derived table is empty and
            // that CROSS JOIN inserts nothing. The final UPDATE copies Manufacturer from the
            // matching PnP entity only into printers whose Manufacturer is NULL. The whole batch
            // runs as one command in the scope's transaction.
            await scope.Connection.ExecuteAsync(new CommandDefinition(sql, new { scanId }, transaction: scope.Transaction, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Sends SELECT 1 over the caller's connection, and a returned row gives true. Connection
        /// or login failures surface as exceptions from the query, so false results only if no row
        /// comes back.
        /// </summary>
        public async Task<bool> TestSccmConnectionAsync(SqlConnection sqlCon, CancellationToken cancellationToken)
        {
            Log.Trace("");

            return (await sqlCon.QueryFirstOrDefaultAsync<int?>(new CommandDefinition("SELECT 1", cancellationToken: cancellationToken))) != null;
        }

        /// <summary>
        /// Maps a host name to the external system's resource key. It returns 0 when no row matches
        /// or when neither system view exists.
        /// </summary>
        public async Task<int> FindComputerAsync(SqlConnection sqlCon, string computerName, CancellationToken cancellationToken)
        {
            Log.Trace("{ComputerName}", computerName);

            // vSMS_R_System is tried first, using its ItemKey. Otherwise v_R_System's ResourceID
            // is returned under the same alias, and otherwise a literal 0. A name without a dot is
            // compared with Name0 alone, and a name with a dot with Name0 + '.' +
            // Full_Domain_Name0. So 'A' matches Name0 'A', while 'A.B' needs Name0 'A' and
            // Full_Domain_Name0 'B'.
            string sql = @"
            IF OBJECT_ID('vSMS_R_System') IS NOT NULL
                SELECT ItemKey
                FROM vSMS_R_System
                WHERE @computerName = (CASE CHARINDEX('.', @computerName) WHEN 0 THEN Name0 ELSE Name0 + '.' + Full_Domain_Name0 END)
            ELSE IF OBJECT_ID('v_R_System') IS NOT NULL
                SELECT ResourceID AS ItemKey
                FROM v_R_System
                WHERE @computerName = (CASE CHARINDEX('.', @computerName) WHEN 0 THEN Name0 ELSE Name0 + '.' + Full_Domain_Name0 END)
            ELSE
                SELECT CAST(0 AS int) AS ItemKey;";

            // If several rows share the name, the first is taken. No row yields default(int),
            // which is 0, so a result of 0 covers both "not found" and the literal fallback.
            return await sqlCon.QueryFirstOrDefaultAsync<int>(new CommandDefinition(sql, new { computerName }, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Returns null when the view has no row for resourceId or its LastHWScan is NULL.
        /// </summary>
        public async Task<DateTime?> GetLastHWScanCreatedDateAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return await sqlCon.QueryFirstOrDefaultAsync<DateTime?>(new CommandDefinition("SELECT LastHWScan FROM v_GS_WORKSTATION_STATUS WHERE ResourceID = @resourceId", new { resourceId }, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Returns null when v_GS_LastSoftwareScan has no row for resourceId or its LastScanDate is
        /// NULL.
        /// </summary>
        public async Task<DateTime?> GetLastSWScanCreatedDateAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return await sqlCon.QueryFirstOrDefaultAsync<DateTime?>(new CommandDefinition("SELECT LastScanDate FROM v_GS_LastSoftwareScan WHERE ResourceID = @resourceId", new { resourceId }, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Shared runner for the per-view readers. It sends the batch with resourceId as the only
        /// parameter, on the caller's connection and without a transaction, and returns Dapper's
        /// dynamic rows. Callers read those rows by the column names in each SELECT list, such as
        /// Caption0 or Size0. Each batch is wrapped in IF EXISTS on sys.views, so a missing view
        /// skips the SELECT instead of failing on an unknown object name.
        /// </summary>
        private async Task<IEnumerable<dynamic>> QueryViewAsync(SqlConnection sqlCon, string sql, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return await sqlCon.QueryAsync(new CommandDefinition(sql, new { resourceId }, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Returns the Antecedent0 text of the user on the most recently started qualifying logon
        /// session, or null.
        /// </summary>
        public async Task<string?> GetLoggedOnUserAntecedentAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            // A session is tied to a logged-on-user row by searching Dependent0 for its id. The
            // doubled quotes in the verbatim string become plain double quotes in SQL, so LogonId0
            // '123' gives the pattern %LogonId="123"%. Only the listed LogonType0 values qualify,
            // and the descending StartTime0 order puts the latest session first. The SELECT runs
            // only when both views exist.
            var result = await QueryViewAsync(sqlCon, @"
            IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_LOGON_SESSION' AND schema_id = SCHEMA_ID('dbo'))
               AND EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_LOGGED_ON_USER' AND schema_id = SCHEMA_ID('dbo'))
            SELECT TOP 1 LOU.Antecedent0
            FROM v_GS_LOGON_SESSION LS
                JOIN v_GS_LOGGED_ON_USER LOU ON LOU.ResourceID = LS.ResourceID AND LOU.Dependent0 LIKE '%LogonId=""' + LS.LogonId0 + '""%'
            WHERE LS.ResourceID = @resourceId AND LogonType0 IN (2, 10, 11, 12)
            ORDER BY StartTime0 DESC", resourceId, cancellationToken);

            var row = result.FirstOrDefault();
            // Having no qualifying session, or a skipped SELECT, ends here with null.
            if (row == null)
                return null;

            // Dapper's dynamic rows implement IDictionary<string, object>, so the column can be
            // looked up by name. A NULL column value comes out as null through the ?. operator.
            if (((IDictionary<string, object>)row).TryGetValue("Antecedent0", out var value))
                return value?.ToString();

            return null;
        }

        /// <summary>
        /// Size0 is cast to float before it is multiplied by 1024 × 1024, so the product is
        /// computed in floating point. For example, 476,940 becomes 500,107,837,440. Index0 is
        /// returned with each disk row.
        /// </summary>
        public Task<IEnumerable<dynamic>> GetDiskAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
@"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_DISK' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, CAST(Size0 AS float) * 1024 * 1024 AS Size0, InterfaceType0, MediaType0, Description0, Manufacturer0, DeviceID0, Index0
            FROM v_GS_DISK WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        /// <summary>
        /// Applies the same float scaling of 1024 × 1024 to Size0, so 100 becomes 104,857,600, and
        /// returns DiskIndex0 alongside each partition.
        /// </summary>
        public Task<IEnumerable<dynamic>> GetPartitionAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_PARTITION' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, CAST(Size0 AS float) * 1024 * 1024 AS Size0, Description0, DiskIndex0
            FROM v_GS_PARTITION WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        /// <summary>
        /// Both Size0 and FreeSpace0 are scaled. FreeSpace0 of 2,048 becomes 2,147,483,648, one
        /// more than Int32.MaxValue, which is why the cast to float comes before the
        /// multiplication.
        /// </summary>
        public Task<IEnumerable<dynamic>> GetLogicalDiskAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_LOGICAL_DISK' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, FileSystem0, VolumeSerialNumber0, CAST(Size0 AS float) * 1024 * 1024 AS Size0,
                CAST(FreeSpace0 AS float) * 1024 * 1024 AS FreeSpace0, Compressed0, Description0, DriveType0
            FROM v_GS_LOGICAL_DISK WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        public Task<IEnumerable<dynamic>> GetPhysicalMediaAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_PHYSICAL_MEDIA' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, Name0, Description0, SerialNumber0, Tag0
            FROM dbo.v_GS_PHYSICAL_MEDIA WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        public Task<IEnumerable<dynamic>> GetNetworkAdapterAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_NETWORK_ADAPTER' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, Name0, MACAddress0, AdapterType0, DeviceID0, Description0, Manufacturer0, PNPDeviceID0, ServiceName0, Speed0
            FROM dbo.v_GS_NETWORK_ADAPTER WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        public Task<IEnumerable<dynamic>> GetNetworkAdapterConfigurationAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_NETWORK_ADAPTER_CONFIGURATION' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, Description0, IPAddress0, IPSubnet0, IPEnabled0, DNSServerSearchOrder0, DHCPEnabled0, Index0, ServiceName0, MACAddress0
            FROM dbo.v_GS_NETWORK_ADAPTER_CONFIGURATION WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        public Task<IEnumerable<dynamic>> GetOperatingSystemAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_OPERATING_SYSTEM' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, Description0, CSDVersion0, Version0, Organization0, RegisteredUser0, InstallDate0,
                Manufacturer0, SystemDirectory0, SerialNumber0, OSLanguage0
            FROM dbo.v_GS_OPERATING_SYSTEM WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        /// <summary>
        /// AdapterRAM0 is multiplied by 1024 only, not by 1024 × 1024 as the disk sizes are, so
        /// 2,097,152 becomes 2,147,483,648.
        /// </summary>
        public Task<IEnumerable<dynamic>> GetVideoControllerAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_VIDEO_CONTROLLER' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, CAST(AdapterRAM0 AS float) * 1024 AS AdapterRAM0, VideoModeDescription0, CurrentRefreshRate0,
                MaxRefreshRate0, Monochrome0, Description0, PNPDeviceID0
            FROM dbo.v_GS_VIDEO_CONTROLLER WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        public Task<IEnumerable<dynamic>> GetPnPDeviceDriverAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_PNP_DEVICE_DRIVER' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, PNPDeviceID0, Manufacturer0, Description0, Service0
            FROM dbo.v_GS_PNP_DEVICE_DRIVER WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        public Task<IEnumerable<dynamic>> GetModemDeviceAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_MODEM_DEVICE' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, PNPDeviceID0, Description0, Name0, DeviceType0, AttachedTo0
            FROM dbo.v_GS_MODEM_DEVICE WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        public Task<IEnumerable<dynamic>> GetKeyboardDeviceAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_KEYBOARD_DEVICE' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, PNPDeviceID0, Description0, Name0
            FROM dbo.v_GS_KEYBOARD_DEVICE WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        /// <summary>
        /// Runs only when both v_GS_COMPUTER_SYSTEM and v_GS_PROCESSOR exist, because the subquery
        /// reads the latter. NumberOfLogicalProcessors0 sums every processor row of the resource,
        /// so two rows of 8 give 16, and it is NULL when there are none. The LEFT JOIN keeps the
        /// row when v_R_System has no match, leaving Virtual_Machine_Host_Name0 NULL.
        /// </summary>
        public Task<IEnumerable<dynamic>> GetComputerSystemAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_COMPUTER_SYSTEM' AND schema_id = SCHEMA_ID('dbo'))
              AND EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_PROCESSOR' AND schema_id = SCHEMA_ID('dbo'))
            SELECT CS.Name0, CS.Manufacturer0, CS.Domain0, CS.Caption0, CS.Model0, CS.Description0, CS.SystemType0,
                CS.WakeUpType0, CS.UserName0, CS.DomainRole0, CS.TotalPhysicalMemory0,
                NumberOfLogicalProcessors0 = (SELECT SUM(NumberOfLogicalProcessors0) FROM v_GS_PROCESSOR P WHERE P.ResourceID = CS.ResourceID),
                S.Virtual_Machine_Host_Name0
            FROM dbo.v_GS_COMPUTER_SYSTEM CS
            LEFT JOIN v_R_System S ON CS.ResourceID = S.ResourceID
            WHERE CS.ResourceID = @resourceId", resourceId, cancellationToken);
        }

        public Task<IEnumerable<dynamic>> GetSystemEnclosureAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_SYSTEM_ENCLOSURE' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, ChassisTypes0, Description0, Name0
            FROM dbo.v_GS_SYSTEM_ENCLOSURE WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        /// <summary>
        /// Here NumberOfLogicalProcessors0 and NumberOfCores0 are per processor row, not summed as
        /// in GetComputerSystemAsync.
        /// </summary>
        public Task<IEnumerable<dynamic>> GetProcessorAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_PROCESSOR' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, Description0, Name0, MaxClockSpeed0, ProcessorId0, Version0, SocketDesignation0,
                Manufacturer0, NumberOfLogicalProcessors0, NumberOfCores0
            FROM dbo.v_GS_PROCESSOR WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        /// <summary>
        /// Capacity0 gets the float scaling of 1024 × 1024, so 8,192 becomes 8,589,934,592.
        /// </summary>
        public Task<IEnumerable<dynamic>> GetPhysicalMemoryAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_PHYSICAL_MEMORY' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, Description0, Name0, Version0, Manufacturer0,
                CAST(Capacity0 AS float) * 1024 * 1024 AS Capacity0, DeviceLocator0, SerialNumber0, DataWidth0, Speed0,
                FormFactor0, MemoryType0, TypeDetail0
            FROM dbo.v_GS_PHYSICAL_MEMORY WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        /// <summary>
        /// MaxCapacity0 is returned as stored, without the scaling that GetPhysicalMemoryAsync
        /// applies to Capacity0.
        /// </summary>
        public Task<IEnumerable<dynamic>> GetPhysicalMemoryArrayAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_PHYSICAL_MEMORY_ARRAY' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, Description0, Name0, MaxCapacity0, MemoryDevices0
            FROM dbo.v_GS_PHYSICAL_MEMORY_ARRAY WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        public Task<IEnumerable<dynamic>> GetCdromAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_CDROM' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, Description0, Name0, Drive0, Manufacturer0
            FROM dbo.v_GS_CDROM WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        public Task<IEnumerable<dynamic>> GetSoundDeviceAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_SOUND_DEVICE' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, Description0, Name0, Manufacturer0
            FROM dbo.v_GS_SOUND_DEVICE WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        public Task<IEnumerable<dynamic>> GetBaseBoardAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_BASEBOARD' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, Description0, Name0, Manufacturer0, Product0, Version0, SerialNumber0
            FROM dbo.v_GS_BASEBOARD WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        public Task<IEnumerable<dynamic>> GetPcBiosAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_PC_BIOS' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, Description0, Name0, Manufacturer0, SMBIOSBIOSVersion0, Version0, SerialNumber0
            FROM dbo.v_GS_PC_BIOS WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        public Task<IEnumerable<dynamic>> GetSerialPortAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_SERIAL_PORT' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, Description0, Name0
            FROM dbo.v_GS_SERIAL_PORT WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        public Task<IEnumerable<dynamic>> GetParallelPortAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_PARALLEL_PORT' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, Description0, Name0
            FROM dbo.v_GS_PARALLEL_PORT WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        public Task<IEnumerable<dynamic>> GetUsbControllerAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_USB_CONTROLLER' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, Description0, Name0, Manufacturer0, PNPDeviceID0
            FROM dbo.v_GS_USB_CONTROLLER WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        public Task<IEnumerable<dynamic>> Get1394ControllerAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_1394_CONTROLLER' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, Description0, Name0, Manufacturer0
            FROM dbo.v_GS_1394_CONTROLLER WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        public Task<IEnumerable<dynamic>> GetPcmciaControllerAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_PCMCIA_CONTROLLER' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, Description0, Name0, Manufacturer0
            FROM dbo.v_GS_PCMCIA_CONTROLLER WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        public Task<IEnumerable<dynamic>> GetScsiControllerAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_SCSI_CONTROLLER' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, Description0, Name0, Manufacturer0
            FROM dbo.v_GS_SCSI_CONTROLLER WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        public Task<IEnumerable<dynamic>> GetIdeControllerAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_IDE_CONTROLLER' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, Description0, Name0, Manufacturer0
            FROM dbo.v_GS_IDE_CONTROLLER WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        /// <summary>
        /// UserFriendlyName0 is replaced by NULL whenever UserFriendlyNameLength0 is 0, so a name
        /// of zero length reaches callers as null whatever the column holds.
        /// </summary>
        public Task<IEnumerable<dynamic>> GetWmiMonitorIdAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_WMIMONITORID' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Active0, CASE WHEN UserFriendlyNameLength0 = 0 THEN NULL ELSE UserFriendlyName0 END UserFriendlyName0,
                   ManufacturerName0, InstanceName0, SerialNumberID0
            FROM dbo.v_GS_WMIMONITORID WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        public Task<IEnumerable<dynamic>> GetWmiMonitorBasicDisplayParamsAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_WMIMONITORBASICDISPLAYPARAMS' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Active0, InstanceName0, MaxHorizontalImageSize0, MaxVerticalImageSize0
            FROM dbo.v_GS_WMIMONITORBASICDISPLAYPARAMS WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        public Task<IEnumerable<dynamic>> GetDesktopMonitorAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_DESKTOP_MONITOR' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, Description0, Name0, MonitorManufacturer0
            FROM dbo.v_GS_DESKTOP_MONITOR WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        public Task<IEnumerable<dynamic>> GetPointingDeviceAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_POINTING_DEVICE' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, Description0, Name0, Manufacturer0
            FROM dbo.v_GS_POINTING_DEVICE WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        /// <summary>
        /// The view is aliased PRI, but the result columns and the dynamic-row keys keep their bare
        /// names, such as PortName0 and PNPDeviceID0.
        /// </summary>
        public Task<IEnumerable<dynamic>> GetPrinterDeviceAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_PRINTER_DEVICE' AND schema_id = SCHEMA_ID('dbo'))
            SELECT PRI.Caption0, PRI.Description0, PRI.Name0, PRI.PortName0, PRI.PNPDeviceID0
            FROM dbo.v_GS_PRINTER_DEVICE PRI WHERE PRI.ResourceID = @resourceId", resourceId, cancellationToken);
        }

        public Task<IEnumerable<dynamic>> GetPowerSupplyAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_POWER_SUPPLY' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, Description0, Name0, UPSPort0
            FROM dbo.v_GS_POWER_SUPPLY WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        public Task<IEnumerable<dynamic>> GetFloppyControllerAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_FLOPPY_CONTROLLER' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, Description0, Name0, Manufacturer0
            FROM dbo.v_GS_FLOPPY_CONTROLLER WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        public Task<IEnumerable<dynamic>> GetBusAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_BUS' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, Description0, Name0, DeviceID0
            FROM dbo.v_GS_BUS WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        /// <summary>
        /// Capacity0 and FreeSpace0 are returned as stored, without the float scaling that
        /// GetLogicalDiskAsync applies to its size columns.
        /// </summary>
        public Task<IEnumerable<dynamic>> GetVolumeAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_VOLUME' AND schema_id = SCHEMA_ID('dbo'))
            SELECT Caption0, Description0, Name0, Capacity0, Compressed0, DeviceID0, DriveType0, FileSystem0, FreeSpace0, SerialNumber0, DriveLetter0
            FROM dbo.v_GS_VOLUME WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        /// <summary>
        /// ProtectionStatus0 is passed through as its stored value, alongside DeviceID0 and
        /// DriveLetter0 for each volume.
        /// </summary>
        public Task<IEnumerable<dynamic>> GetEncryptableVolumeAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_ENCRYPTABLE_VOLUME' AND schema_id = SCHEMA_ID('dbo'))
            SELECT DeviceID0, DriveLetter0, ProtectionStatus0
            FROM dbo.v_GS_ENCRYPTABLE_VOLUME WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        public Task<IEnumerable<dynamic>> GetInstalledSoftwareAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name='v_GS_INSTALLED_SOFTWARE' AND schema_id = SCHEMA_ID('dbo'))
            SELECT SoftwareCode0, ProductName0, InstallDate0, InstalledLocation0, InstallSource0, Language0, ProductID0,
                ProductVersion0, Publisher0, UninstallString0, VersionMajor0, VersionMinor0, OsComponent0
            FROM dbo.v_GS_INSTALLED_SOFTWARE WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        /// <summary>
        /// Runs only when both views exist. LOWER on both sides makes the code match ignore letter
        /// case, so ProdID0 '{ABC}' matches SoftwareCode0 '{abc}'. The IS NULL test then keeps only
        /// the entries that found no match, including those whose ProdID0 is NULL. Entries are
        /// further limited to those whose lowered DisplayName0 contains the text of the LIKE
        /// pattern. The LEFT JOIN also compares ResourceID, so software on other machines never
        /// counts as a match.
        /// </summary>
        public Task<IEnumerable<dynamic>> GetAddRemoveProgramsAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name='v_GS_ADD_REMOVE_PROGRAMS' AND schema_id = SCHEMA_ID('dbo'))
             AND EXISTS(SELECT * FROM sys.views WHERE name='v_GS_INSTALLED_SOFTWARE' AND schema_id = SCHEMA_ID('dbo'))
            SELECT ARP.DisplayName0, ARP.InstallDate0, ARP.ProdID0, ARP.Publisher0, ARP.Version0
            FROM v_GS_ADD_REMOVE_PROGRAMS ARP
            LEFT JOIN v_GS_INSTALLED_SOFTWARE InsS ON LOWER(ARP.ProdID0) = LOWER(InsS.SoftwareCode0) AND InsS.ResourceID = ARP.ResourceID
            WHERE InsS.SoftwareCode0 IS NULL AND LOWER(ARP.DisplayName0) LIKE N'%visual studio%' AND ARP.ResourceID = @resourceId", resourceId, cancellationToken);
        }

        public async Task<string?> GetOsUbrAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return await sqlCon.QueryFirstOrDefaultAsync<string?>(new CommandDefinition("SELECT RIGHT(BuildExt, CHARINDEX('.', REVERSE(BuildExt)) - 1) AS Ubr FROM dbo.v_R_System WHERE ResourceID = @resourceId", new { resourceId }, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Splits FileName at its last dot. For 'setup.tar.gz', LEN is 12 and the reversed dot sits
        /// at 3, so Name keeps 12 − 3 = 9 characters ('setup.tar') and Ext keeps 2 ('gz'). A name
        /// with no dot keeps its whole text as Name and gets '' as Ext. DISTINCT collapses
        /// identical rows that the LEFT JOIN to v_ProductFileInfo can produce, and files without
        /// product info keep NULL in those columns.
        /// </summary>
        public Task<IEnumerable<dynamic>> GetSoftwareFilesAsync(SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
        {
            Log.Trace("{ResourceId}", resourceId);

            return QueryViewAsync(sqlCon,
                @"IF EXISTS(SELECT * FROM sys.views WHERE name = 'v_GS_SoftwareFile' AND schema_id = SCHEMA_ID('dbo'))
             AND EXISTS(SELECT * FROM sys.views WHERE name = 'v_ProductFileInfo' AND schema_id = SCHEMA_ID('dbo'))
            SELECT DISTINCT F.FileID,
                LEFT(F.FileName, LEN(F.FileName) - CHARINDEX('.', REVERSE(F.FileName))) AS Name,
                CASE WHEN CHARINDEX('.', F.FileName) = 0 THEN '' ELSE RIGHT(F.FileName, CHARINDEX('.', REVERSE(F.FileName)) - 1) END AS Ext,
                F.FileSize, F.FilePath, F.FileModifiedDate, F.CreationDate, F.ModifiedDate,
                I.ProductLanguage, I.CompanyName, I.FileDescription, I.FileVersion, I.ProductName, I.ProductVersion
            FROM v_GS_SoftwareFile F
            LEFT JOIN v_ProductFileInfo I ON I.FileID = F.FileID
            WHERE ResourceID = @resourceId", resourceId, cancellationToken);
        }

        /// <summary>
        /// Counts the SccmConnection rows of the given kind in the application database, using the
        /// scope's connection and transaction.
        /// </summary>
        public async Task<int> GetSccmConnectionCountAsync(SccmConnectionKind sccmConnectionType, CancellationToken cancellationToken)
        {
            Log.Trace("{SccmConnectionType}", sccmConnectionType);
            using var scope = dbContext.GetScope();

            // Dapper binds @sccmConnectinType to the anonymous property with the same spelling,
            // and the enum is sent as its int value. count(*) always returns one row, so having no
            // connection of that kind gives 0.
            return await scope.Connection.ExecuteScalarAsync<int>(@"
                SELECT count(*) FROM SccmConnection WHERE SccmConnectionKindId = @sccmConnectinType", new { sccmConnectinType = (int)sccmConnectionType }, scope.Transaction);
        }
    }
}
