/*
 * Handles SAM alert tasks: it checks resolved missing licenses, reports whether alerts are
 * activated, and turns each extra detection from the alert repository into a queued software
 * detection. PlanExtraDetectionsForSamAlerts inserts a detection row and then its options row
 * under the returned id, with one transaction per detection. It returns how many detections the
 * repository supplied.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using Mimerex.Service.Repository.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Services
{
  class SamAlertService : ServiceBase, ISamAlertService
  {
    private readonly IDbContext dbContext;
    private readonly IDetectionRepository detectionRepository;
    private readonly ISamAlertRepository samAlertRepository;
    private readonly ISamAlertsService samAlertsService;

    public SamAlertService(ILogger<SamAlertService> logger,
      IDbContext dbContext,
      IDetectionRepository detectionRepository,
      ISamAlertRepository samAlertRepository,
      ISamAlertsService samAlertsService) : base(logger)
    {
      this.dbContext = dbContext;
      this.detectionRepository = detectionRepository;
      this.samAlertRepository = samAlertRepository;
      this.samAlertsService = samAlertsService;
    }

    public async Task<int> CheckResolvedMissingLicenses()
    {
      var count = await samAlertRepository.CheckResolvedMissingLicenses();
      return count;
    }

    public bool IsActivated()
    {
      return samAlertsService.IsActivated();
    }

    public async Task<int> PlanExtraDetectionsForSamAlerts(CancellationToken cancellationToken)
    {
      var extraDetections = await samAlertRepository.GetExtraDetections();

      using (var scope = dbContext.GetScope())
      {
        foreach (var detection in extraDetections)
        {
          scope.BeginTransaction();

          // Queued software detection with a UTC request time; the computer and requesting person
          // come from the alert's entry.
          var genericDetection = new tblDetect
          {
            lintComputerNodeId = detection.ComputerId,
            lintDetectKindId = (int)Mimerex.API.AM.Model.Detection.Detection.Kind.Software,
            lintDetectStatusId = (int)DsDetectStatus.Queued,
            dteRqCreated = System.DateTime.UtcNow,
            liRqCreatedPersonId = detection.PersonId,
          };

          // The returned id links the options row to this detection, so the options insert must
          // come after it.
          int planId = await detectionRepository.InsertDetection(genericDetection);

          var detectionOptions = new tblDetectOpts
          {
            lintDetectId = planId,
            lintComputerNodeId = detection.ComputerId,
            lintDetectMethodId = detection.DetectMethodId,
            lintDetectKindId = (int)Mimerex.API.AM.Model.Detection.Detection.Kind.Software,
            bolSwFull = detection.FullSwDet,
            txtSwInclude = detection.SwInclude,
            txtSwExclude = detection.SwExclude,
            intDetectPeriod = detection.DetectPeriod,
          };

          await detectionRepository.InsertDetectionOpts(detectionOptions);

          // Committing per detection keeps earlier detections planned even if a later insert
          // throws.
          scope.CommitTransaction();
        }

        // This counts the entries the repository returned, each of which received both rows above.
        return extraDetections.Count();
      }
    }
  }
}
