using Mimerex.Context.DB;
using Mimerex.Service.Models.AM.Detection;
using Mimerex.Service.Repository.Interfaces;
using Dapper;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Repository
{
    /// <summary>
    /// What the SAM assistant's alerts (SamAlert, as 008's SamAlertsRepository sends them) need from
    /// the scans: fresh software scans of the computers they concern, and the alerts whose missing
    /// licence no longer is (uninstalled, licensed or on trial).
    /// </summary>
    internal class SamAlertRepository : RepositoryBase, ISamAlertRepository
    {
        private const int SoftwareDetectKind = 2;

        private readonly IDbContext dbContext;

        public SamAlertRepository(ILogger<SamAlertRepository> logger, IDbContext dbContext) : base(logger)
        {
            this.dbContext = dbContext;
        }

        /// <summary>
        /// One software scan for each computer with an open alert whose last software scan is older
        /// than SamAlertConfig.CheckingDetectPeriod days and that has no scan request open, with the
        /// method and settings of its scan profile (its own, else the default one), asked for by the
        /// system person.
        /// </summary>
        public async Task<IEnumerable<ExtraDetectionModel>> GetExtraDetections()
        {
            logger.LogTrace("");
            const string sql = @"select
    c.ComputerId,
    (select top 1 iPersonId from tPerson where bPersonSystem = 1 order by iPersonId) PersonId,
    case when dp.IsHwAndSwSettingsCommon = 1 then dp.CommonMethodId else dp.SwMethodId end DetectMethodId,
    dp.SwIsFull FullSwDet,
    cast(null as nvarchar(400)) SwInclude,
    cast(null as nvarchar(400)) SwExclude,
    dp.DetectPeriod
from (select distinct sa.ComputerId from SamAlert sa where sa.ResolvedDate is null and sa.ComputerId is not null) c
    join tblNode n on n.intNodeId = c.ComputerId and n.IsRemoved = 0
    join DetectProfile dp on dp.id = isnull(n.DetectProfileId, (select top 1 id from DetectProfile where DefaultProfile = 1 order by id))
    cross join SamAlertConfig sac
    left join vComputerDetectLast cdl on cdl.lintComputerNodeId = c.ComputerId and cdl.lintDetectKindId = @kind
    left join tblDetect d on d.intDetectId = cdl.lintDetectId
where isnull(d.dteCreated, '19000101') < dateadd(day, -cast(sac.CheckingDetectPeriod as int), getutcdate())
    and not exists (select 1 from tblDetect o where o.lintComputerNodeId = c.ComputerId and o.dteImported is null and o.dteCreated is null)";
            using var scope = dbContext.GetScope();
            return (await scope.Connection.QueryAsync<ExtraDetectionModel>(sql, new { kind = SoftwareDetectKind }, scope.Transaction)).ToList();
        }

        /// <summary>
        /// Marks resolved the open alerts whose product is no longer installed on the computer, or
        /// is now covered there by a licence, a user licence, a trial or a licence transfer; returns
        /// how many.
        /// </summary>
        public async Task<int> CheckResolvedMissingLicenses()
        {
            logger.LogTrace("");
            const string sql = @"update sa set ResolvedDate = getutcdate()
from SamAlert sa
where sa.ResolvedDate is null and (
    not exists (select 1 from tblInstHist ipc where ipc.lintComputerNodeId = sa.ComputerId and ipc.lintProductId = sa.ProductId and ipc.Uninstalled is null)
    or exists (select 1 from vSwLic_ProductComputer lpc where lpc.NodeId = sa.ComputerId and lpc.lintProductId = sa.ProductId)
    or exists (select 1 from vSwLic_UserComputer luc where luc.ComputerId = sa.ComputerId and luc.ProductId = sa.ProductId)
    or exists (select 1 from vInstTrial it where it.lintComputerNodeId = sa.ComputerId and it.lintProductId = sa.ProductId)
    or exists (select 1 from vLicTrans lt where lt.NodeId = sa.ComputerId and lt.lintProductId = sa.ProductId))
select @@rowcount";
            using var scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int>(sql, transaction: scope.Transaction);
        }
    }
}
