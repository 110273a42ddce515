using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using Mimerex.Service.Repository.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;
using Microsoft.Extensions.Logging;
using ApiDetectionRepository = Mimerex.API.AM.Repository.Interfaces.IDetectionRepository;

namespace Mimerex.Service.Repository
{
    /// <summary>
    /// The service's side of the scans (tblDetect): the load and evaluation queues, the planning of
    /// periodic scans, the scan tables' upkeep. What the core library's repository already does
    /// (old scans, uninstall records) is handed on to it.
    /// </summary>
    public class DetectionRepository : RepositoryBase, IDetectionRepository
    {
        private const int DetectStatusCreated = 1;
        private const int ProductStateRetired = 5;

        private readonly IDbContext dbContext;
        private readonly ApiDetectionRepository apiDetectionRepository;

        public DetectionRepository(ILogger<DetectionRepository> logger, IDbContext dbContext, ApiDetectionRepository apiDetectionRepository) : base(logger)
        {
            this.dbContext = dbContext;
            this.apiDetectionRepository = apiDetectionRepository;
        }

        public MimerexServiceSettings GetMimerexServiceSettings()
        {
            logger.LogTrace("");
            using var scope = dbContext.GetScope();
            return scope.Connection.QueryFirstOrDefault<MimerexServiceSettings>("select top 1 * from MimerexServiceSettings order by id", transaction: scope.Transaction);
        }

        /// <summary>
        /// Manual scan requests still waiting for their scan file, oldest first.
        /// </summary>
        public IEnumerable<int> GetManualDetectionIdList()
        {
            logger.LogTrace("");
            const string sql = @"select intDetectId from tblDetect
where ManualRq = 1 and lintDetectStatusId = @status and dteImported is null
order by intDetectId";
            using var scope = dbContext.GetScope();
            return scope.Connection.Query<int>(sql, new { status = DetectStatusCreated }, scope.Transaction).ToList();
        }

        public bool ExistsAnyManualDetectEvaluateRequest()
        {
            logger.LogTrace("");
            using var scope = dbContext.GetScope();
            return scope.Connection.ExecuteScalar<bool>("select case when exists(select 1 from tblDetectAction where ManualRq = 1) then 1 else 0 end", transaction: scope.Transaction);
        }

        /// <summary>
        /// The next evaluation request, manual ones first. It stays queued until the evaluation
        /// removes it (AssetLibService deletes the action of each scan it evaluates).
        /// </summary>
        public tblDetectAction GetAndLockOneFreeDetectIdForEval()
        {
            logger.LogTrace("");
            const string sql = @"select top 1 lintDetectId, lintDetectActionKindId, ManualRq from tblDetectAction
order by case when ManualRq = 1 then 0 else 1 end, intDetectActionId";
            using var scope = dbContext.GetScope();
            return scope.Connection.QueryFirstOrDefault<tblDetectAction>(sql, transaction: scope.Transaction);
        }

        public void RemoveOldDetections(int detectId)
        {
            logger.LogTrace("{DetectId}", detectId);
            apiDetectionRepository.RemoveOldDetections(detectId);
        }

        public async Task<int> InsertDetection(tblDetect detection)
        {
            logger.LogTrace("");
            using var scope = dbContext.GetScope();
            return await scope.Connection.InsertAsync(detection, scope.Transaction);
        }

        public async Task InsertDetectionOpts(tblDetectOpts detectionOpts)
        {
            logger.LogTrace("{DetectId}", detectionOpts.lintDetectId);
            using var scope = dbContext.GetScope();
            await scope.Connection.InsertAsync(detectionOpts, scope.Transaction);
        }

        /// <summary>
        /// Plans a scan for every active computer whose scan profile (its own, else the default one)
        /// asks for a scan every DetectPeriod days and whose last request is older than that, unless
        /// a request of it is still open. Returns how many computers got one.
        /// </summary>
        public async Task<int> PlanAllNeededDetectionsAsync(int personId, CancellationToken cancellationToken)
        {
            logger.LogTrace("{PersonId}", personId);
            const string sql = @"declare @nodes nvarchar(max)
select @nodes = stuff((
    select ',' + cast(n.intNodeId as nvarchar(20))
    from tblNode n
        join tblClass c on c.intClassId = n.lintClassId and c.bComputer = 1
        join DetectProfile dp on dp.id = isnull(n.DetectProfileId, (select top 1 id from DetectProfile where DefaultProfile = 1 order by id))
    where n.IsRemoved = 0 and n.IsTemplate = 0 and dp.DetectPeriod > 0
        and not exists (select 1 from tblDetect d where d.lintComputerNodeId = n.intNodeId and d.dteImported is null and d.dteCreated is null)
        and isnull((select max(d.dteRqCreated) from tblDetect d where d.lintComputerNodeId = n.intNodeId), '19000101') < dateadd(day, -dp.DetectPeriod, getutcdate())
    for xml path('')), 1, 1, '')

declare @before int = (select count(*) from tblDetect)
if @nodes is not null
    exec spCreateDetectsBySetting @nodes, 0, @personId
select (select count(*) from tblDetect) - @before";
            using var scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(sql, new { personId }, scope.Transaction, cancellationToken: cancellationToken));
        }

        public async Task UpdateDetectStatusWithDateImportedValueAsync(int detectId, int detectStatusId, CancellationToken cancellationToken)
        {
            logger.LogTrace("{DetectId} {DetectStatusId}", detectId, detectStatusId);
            const string sql = "update tblDetect set lintDetectStatusId = @detectStatusId, dteImported = getutcdate() where intDetectId = @detectId";
            using var scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(new CommandDefinition(sql, new { detectId, detectStatusId }, scope.Transaction, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// The statistics of the scan queue and the loaded scan results.
        /// </summary>
        public async Task UpdateStatisticsPartOneAsync(CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            const string sql = @"update statistics dbo.tblDetect
update statistics dbo.tblDetectAction
update statistics dbo.tblDetectOpts
update statistics dbo.tblWbemObject
update statistics dbo.tblWbemObjectRel";
            using var scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(new CommandDefinition(sql, transaction: scope.Transaction, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// The statistics of the software the scans found (files and uninstall records).
        /// </summary>
        public async Task UpdateStatisticsPartTwoAsync(CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            const string sql = @"update statistics dbo.tblFile
update statistics dbo.tblDetFile
update statistics dbo.tblRegUninstall
update statistics dbo.DetRegUninstall
update statistics dbo.tblRegValue";
            using var scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(new CommandDefinition(sql, transaction: scope.Transaction, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Files no scan refers to any more, with their version and string records.
        /// </summary>
        public async Task RemoveUnusedFilesAsync(CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            const string sql = @"delete fvi from tblFileVerInfo fvi where not exists (select 1 from tblDetFile df where df.lintFileId = fvi.lintFileId)
delete fsi from tblFileStringInfo fsi where not exists (select 1 from tblDetFile df where df.lintFileId = fsi.lintFileId)
delete f from tblFile f where not exists (select 1 from tblDetFile df where df.lintFileId = f.intFileId)";
            using var scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(new CommandDefinition(sql, transaction: scope.Transaction, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Uninstall records no scan refers to any more.
        /// </summary>
        public async Task RemoveUnusedRegsAsync(CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            const string sql = "delete ru from tblRegUninstall ru where not exists (select 1 from DetRegUninstall dru where dru.RegUninstallId = ru.intRegUninstallId)";
            using var scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(new CommandDefinition(sql, transaction: scope.Transaction, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Products whose "will be retired" date (ProductRejectedFrom, as ProductRepository.ChangeStatus
        /// stores it) has come get the retired state (5), set by the system person.
        /// </summary>
        public async Task SetDiscontinuedProductStateAsync(int systemPersonId, CancellationToken cancellationToken)
        {
            logger.LogTrace("{SystemPersonId}", systemPersonId);
            const string sql = @"update tblProduct set
    ProductStateId = @retired,
    ProductStateModifiedPersonId = @systemPersonId,
    ProductStateModifiedDate = getutcdate()
where ProductRejectedFrom is not null and ProductRejectedFrom <= getutcdate() and isnull(ProductStateId, 0) <> @retired";
            using var scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(new CommandDefinition(sql, new { systemPersonId, retired = ProductStateRetired }, scope.Transaction, cancellationToken: cancellationToken));
        }

        public async Task<int?> RecordWithThisHashAlreadyExists(byte[] hash)
        {
            logger.LogTrace("");
            using var scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int?>("select top 1 intRegUninstallId from tblRegUninstall where Hash = @hash order by intRegUninstallId", new { hash }, scope.Transaction);
        }

        public void InsertDetRegUninstall(DetRegUninstall dru)
        {
            logger.LogTrace("");
            apiDetectionRepository.InsertDetRegUninstall(dru);
        }

        public long InsertRegUninstall(tblRegUninstall ru)
        {
            logger.LogTrace("");
            return apiDetectionRepository.InsertRegUninstall(ru);
        }

        /// <summary>
        /// The computer's own scan profile, else the default one.
        /// </summary>
        public async Task<DetectProfile> GetComputerScanProfileAsync(int nodeId)
        {
            logger.LogTrace("{NodeId}", nodeId);
            const string sql = @"select top 1 dp.* from DetectProfile dp
where dp.id = (select DetectProfileId from tblNode where intNodeId = @nodeId) or dp.DefaultProfile = 1
order by case when dp.id = (select DetectProfileId from tblNode where intNodeId = @nodeId) then 0 else 1 end, dp.id";
            using var scope = dbContext.GetScope();
            return await scope.Connection.QueryFirstOrDefaultAsync<DetectProfile>(sql, new { nodeId }, scope.Transaction);
        }
    }
}
