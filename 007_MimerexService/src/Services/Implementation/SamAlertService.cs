/*
 * Exposes SAM alert checks and plans extra software detections for alerts.
 * PlanExtraDetectionsForSamAlerts reads the extra detections from the SAM alert repository and,
 * for each one, inserts a detection request and its options row inside one transaction, returning
 * how many rows it read.
 */
using Mimerex.API.AM.Service;
using Mimerex.Context.DB;
using Mimerex.Service.Models.AM.Detection;
using Mimerex.Service.Repository;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Implementation;

internal class SamAlertService : ServiceBase, ISamAlertService
{
	private readonly IDbContext dbContext;
	private readonly IDetectionRepository detectionRepository;
	private readonly ISamAlertRepository samAlertRepository;
	private readonly ISamAlertsService samAlertsService;

	public SamAlertService(ILogger<SamAlertService> logger, IDbContext dbContext, IDetectionRepository detectionRepository, ISamAlertRepository samAlertRepository, ISamAlertsService samAlertsService) : base(logger)
	{
		this.dbContext = dbContext;
		this.detectionRepository = detectionRepository;
		this.samAlertRepository = samAlertRepository;
		this.samAlertsService = samAlertsService;
	}

	public async Task<int> CheckResolvedMissingLicenses()
	{
		var updatedRowsCount = await samAlertRepository.CheckResolvedMissingLicenses();
		return updatedRowsCount;
	}

	public bool IsActivated() => samAlertsService.IsActivated();

	public async Task<int> PlanExtraDetectionsForSamAlerts(CancellationToken cancellationToken)
	{
		var extraDetections = await samAlertRepository.GetExtraDetections();
		using var scope = dbContext.GetScope();

		foreach (var detection in extraDetections)
		{
			// One transaction per detection commits the request and its options together; the
			// options row refers to the id returned by the first insert.
			scope.BeginTransaction();
			var tblDetect = new API.Common.Model.Database.tblDetect
			{
				lintComputerNodeId = detection.ComputerId,
				lintDetectKindId = 2,
				lintDetectStatusId = 1,
				dteRqCreated = DateTime.UtcNow,
				liRqCreatedPersonId = detection.PersonId
			};
			var detId = await detectionRepository.InsertDetection(tblDetect);

			var tblDetectOpts = new API.Common.Model.Database.tblDetectOpts
			{
				lintDetectId = detId,
				lintComputerNodeId = detection.ComputerId,
				lintDetectMethodId = detection.DetectMethodId,
				lintDetectKindId = 2,
				bolSwFull = detection.FullSwDet,
				txtSwInclude = detection.SwInclude,
				txtSwExclude = detection.SwExclude,
				intDetectPeriod = detection.DetectPeriod
			};
			await detectionRepository.InsertDetectionOpts(tblDetectOpts);
			scope.CommitTransaction();
		}

		// Reports the number of rows read, which equals the number planned only when every
		// iteration completes.
		return extraDetections.Count();
	}
}
