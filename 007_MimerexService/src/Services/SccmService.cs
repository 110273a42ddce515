/*
 * Loads SCCM data by reading the service settings through a cache entry with a one-hour lifetime
 * and passing them to the API-layer SCCM service.
 */
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using static Mimerex.API.Utils.CacheUtil;

namespace Mimerex.Service.Services;

/// <summary>
/// Service responsible for loading SCCM (System Center Configuration Manager) data
/// using the cached service settings.
/// </summary>
internal class SccmService : ServiceBase, Interfaces.ISccmService
{
	private readonly IDetectionsService detectionService;
	/// <summary>
	/// The API-layer service that receives the settings; it shares its interface name with the one
	/// this class implements.
	/// </summary>
	private readonly API.AM.Service.Interfaces.ISccmService sccmService;

	public SccmService(
		ILogger<SccmService> logger,
		IDetectionsService detectionService,
		API.AM.Service.Interfaces.ISccmService sccmService
	) : base(logger)
	{
		this.detectionService = detectionService;
		this.sccmService = sccmService;
	}

	public async Task LoadAsync(CancellationToken cancellationToken)
	{
		logger.LogTrace("");
		
		if (cancellationToken.IsCancellationRequested == true)
		{
			return;
		}

		// detectionService is the source used to fill the cache entry under this key, and the
		// entry is given a one-hour lifetime.
		MimerexServiceSettings? mimerexServiceSettings = CacheUtil.GetOrCreateCachedItem<MimerexServiceSettings>("MimerexServiceSettings", () => detectionService.GetMimerexServiceSettings(), TimeSpan.FromHours(1), SpecialCacheFlags.None);

		// Without settings nothing is loaded and no error is raised.
		if (mimerexServiceSettings == null)
		{
			return;
		}

		await sccmService.LoadAsync(mimerexServiceSettings, cancellationToken);
	}
}
