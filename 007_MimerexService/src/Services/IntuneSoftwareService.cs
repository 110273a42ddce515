/*
 * Imports the software inventory of Intune-managed devices from Microsoft Graph and stores it as
 * one software detection per device. ImportSoftwareAsync picks one of two fetch strategies: the
 * beta path asks Graph for each device's detected apps, while the stable path lists every detected
 * app and then each app's devices, turning that into the same device-to-apps map. Both strategies
 * drop devices that Graph no longer knows. They then hand the map to CreateSoftwareScansAsync,
 * which writes the detection, its options and the deduplicated application rows in one transaction
 * per device and queues each detection for evaluation.
 */
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common;
using Mimerex.API.Common.Exceptions;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model.GraphApi;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Context;
using ResourceNotFoundException = Mimerex.API.Common.Exceptions.ResourceNotFoundException;
using Mimerex.API.Utils;
using Mimerex.Context;
using Mimerex.Context.DB;
using Mimerex.Service.Models.AM.Intune;
using Mimerex.Service.Repository.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Utils;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static Mimerex.API.Context.IWebServiceAuthenticationProvider;
using IPersonService = Mimerex.Service.Services.Interfaces.IPersonService;
using IIntuneSoftwareService = Mimerex.Service.Services.Interfaces.IIntuneSoftwareService;

namespace Mimerex.Service.Services;

internal class IntuneSoftwareService : ServiceBase, IIntuneSoftwareService
{
	private readonly IIntuneRepository intuneRepository;
	private readonly IDbContext dbContext;
	private readonly IPropertyService propertyService;
	private readonly IDetectionRepository detectionRepository;
	private readonly ITenantDiagnosticsLogService tenantDiagnosticsLogService;
	private readonly IGraphApiService graphApiService;
	private readonly IAssetLibService assetLibService;
	private readonly IIntuneRegistryEntryService intuneRegistryEntryService;
	private readonly IMSEntraTenantService mSEntraTenantService;
	/// <summary>
	/// Read once in the constructor from the first tenant with the Intune feature; null when there
	/// is none, and it is then passed as-is to the Graph calls.
	/// </summary>
	private readonly string? TenantId;
	private readonly int systemPersonId;

	private const ApplicationType ApplicationType = ApplicationType.Intune;

	public IntuneSoftwareService(
		ILogger<IntuneSoftwareService> logger,
		IDbContext dbContext,
		IPropertyService propertyService,
		IIntuneRepository intuneRepository,
		ITenantDiagnosticsLogService tenantDiagnosticsLogService,
		IDetectionRepository detectionRepository,
		IGraphApiService graphApiService,
		IPersonService personService,
		IAssetLibService assetLibService,
		IIntuneRegistryEntryService intuneRegistryEntryService,
		IMSEntraTenantService mSEntraTenantService
	) : base(logger)
	{
		this.intuneRepository = intuneRepository;
		this.dbContext = dbContext;
		this.propertyService = propertyService;
		this.detectionRepository = detectionRepository;
		this.tenantDiagnosticsLogService = tenantDiagnosticsLogService;
		this.graphApiService = graphApiService;
		this.assetLibService = assetLibService;
		// Resolved once so every detection and log entry created here is attributed to the system
		// person.
		systemPersonId = personService.GetSystem().iPersonId;
		this.intuneRegistryEntryService = intuneRegistryEntryService;
		this.mSEntraTenantService = mSEntraTenantService;
		TenantId = mSEntraTenantService.GetByFeature(MSEntraTenant.Feature.Intune).FirstOrDefault()?.AzureTenantId;
	}

	/// <summary>
	/// Errors of any kind are logged to the tenant diagnostics log and swallowed. A failed import
	/// therefore raises nothing to the caller, and detections already committed for earlier devices
	/// stay in place.
	/// </summary>
	public async Task ImportSoftwareAsync(IntuneStatsModel stats, CancellationToken cancellationToken)
	{
		try
		{
			// The beta probe runs only when the property does not force v1; if the probe finds no
			// device or gets a not-found reply, the stable endpoints are used.
			bool useBetaVersion = !propertyService.IntuneSoftware_UseOnlyV1GraphApi && await IsDeviceAppsBetaEndpointValid(cancellationToken);

			if (useBetaVersion)
			{
				await ImportWithBetaGraphVersionAsync(stats, cancellationToken);
			}
			else
			{
				await ImportWithStableGraphVersionAsync(stats, cancellationToken);
			}
		}
		catch (Exception e)
		{
			tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(e, "Error importing software from Intune.");
		}
	}

	private async Task ImportWithBetaGraphVersionAsync(IntuneStatsModel stats, CancellationToken cancellationToken)
	{
		logger.LogDebug("Using Beta Graph API version for software import");

		var enableNonWindowsDevices = propertyService.IntuneSoftware_EnableNonWindowsDevices;
		var devices = intuneRepository.GetDevicesSuitableForSoftwareDetection(!enableNonWindowsDevices);
		var deviceAppMap = new Dictionary<string, List<IntuneApplicationModel>>();

		foreach (var device in devices)
		{
			try
			{
				var apps = await GetApplicationsOnDevice(device, cancellationToken);

				// Add throws on a repeated device Id, which would end the whole import through the
				// catch in ImportSoftwareAsync, so device Ids must be unique.
				deviceAppMap.Add(device.Id, apps.ToList());
			}
			catch (ResourceNotFoundException)
			{
				// A not-found reply for one device is treated as unenrollment and only skips that
				// device; any other exception ends the import.
				logger.LogWarning("Device '{id}' was not scanned because it is no longer enrolled in Intune.", device.Id);
			}
		}

		// Keeps only devices whose apps were fetched, so every device passed on has a map entry.
		devices = devices.Where(d => deviceAppMap.ContainsKey(d.Id));

		await CreateSoftwareScansAsync(stats, deviceAppMap, devices, cancellationToken);
	}

	private async Task ImportWithStableGraphVersionAsync(IntuneStatsModel stats, CancellationToken cancellationToken)
	{
		logger.LogDebug("Using stable Graph API version for software import");

		var enableNonWindowsDevices = propertyService.IntuneSoftware_EnableNonWindowsDevices;
		var devices = intuneRepository.GetDevicesSuitableForSoftwareDetection(!enableNonWindowsDevices);
		var apps = await GetInstalledApplications(cancellationToken);
		// Every suitable device starts with an empty list, so a device with no detected apps still
		// gets a detection; ToDictionary throws on a repeated Id.
		var deviceAppMap = devices.ToDictionary(d => d.Id, d => new List<IntuneApplicationModel>());

		foreach (var app in apps)
		{
			// One paged Graph request per distinct app, so the number of calls grows with the size
			// of the tenant's app list.
			var devicesWithApp = await GetDevicesWithApplication(app.Id, cancellationToken);

			foreach (var device in devicesWithApp)
			{
				// Devices reported by Graph but outside the suitable set are ignored.
				if (deviceAppMap.TryGetValue(device.Id, out var value))
				{
					value.Add(app);
				}
			}
		}

		List<string> notInIntune = new();

		foreach (var device in devices)
		{
			// The app queries on this path do not reveal unenrollment, so each device needs its
			// own lookup.
			if (!await IsDeviceEnrolledInIntune(device.Id, cancellationToken))
			{
				notInIntune.Add(device.Id);
				logger.LogWarning("Device '{id}' was not scanned because it is no longer enrolled in Intune.", device.Id);
			}
		}

		var enrolledDevices = devices.ToList();
		enrolledDevices.RemoveAll(d => notInIntune.Contains(d.Id));
		devices = enrolledDevices;

		await CreateSoftwareScansAsync(stats, deviceAppMap, devices, cancellationToken);
	}

	private async Task<IEnumerable<IntuneApplicationModel>> GetInstalledApplications(CancellationToken cancellationToken)
	{
		// Lists every app detected across the tenant; the Intune tenant is looked up again at call
		// time.
		const string url = "https://graph.microsoft.com/v1.0/deviceManagement/detectedApps";

		var response = await graphApiService.GetGraphPaginatedData<IntuneApplicationModel>(url, ApplicationType, mSEntraTenantService.GetByFeature(MSEntraTenant.Feature.Intune).FirstOrDefault()?.AzureTenantId, cancellationToken);

		return response;
	}

	private async Task<IEnumerable<ManagedDeviceModel>> GetDevicesWithApplication(string appId, CancellationToken cancellationToken)
	{
		var url = $"https://graph.microsoft.com/v1.0/deviceManagement/detectedApps/{appId}/managedDevices";

		var response = await graphApiService.GetGraphPaginatedData<ManagedDeviceModel>(url, ApplicationType, TenantId, cancellationToken);

		return response;
	}

	private async Task<bool> IsDeviceEnrolledInIntune(string intuneId, CancellationToken cancellationToken)
	{
		var url = $"https://graph.microsoft.com/v1.0/deviceManagement/managedDevices/{intuneId}";
		try
		{
			// Only the absence of an error matters; the response body is discarded.
			await graphApiService.GetGraphApiResponseRetryRateLimit(url, ApplicationType, TenantId, cancellationToken);
			return true;
		}
		catch (ResourceNotFoundException) { ; }

		// Only a not-found reply means unenrolled; any other exception propagates and ends the
		// import.
		return false;
	}

	private async Task CreateSoftwareScansAsync(IntuneStatsModel stats, Dictionary<string, List<IntuneApplicationModel>> deviceAppMap, IEnumerable<ManagedDeviceModel> devices, CancellationToken cancellationToken)
	{
		foreach (var device in devices)
		{
			// Checked per device; devices handled before cancellation keep their committed
			// detections.
			cancellationToken.ThrowIfCancellationRequested();

			// Both callers pass only devices that have a map entry, yet a null apps list is still
			// handled below.
			deviceAppMap.TryGetValue(device.Id, out var apps);

			// Throws if the repository returned a device without a node Id, which ends the import.
			var nodeId = device.NodeId!.Value;
			tblDetect detectionModel = new tblDetect
			{
				dteCreated = device.LastSyncDateTime,
				dteImported = DateTime.UtcNow,
				DetectSourceMethod = 9, // Microsoft Intune API
				lintComputerNodeId = nodeId,
				lintDetectKindId = 2, // Software
				lintDetectStatusId = 2, // Imported
				liRqCreatedPersonId = systemPersonId,
			};

			// If OS info exists, add it to apps
			if (device.OperatingSystem != null)
			{
				apps ??= new();

				// The OS is stored as one more application of the device; the list is the one held
				// in the map, so the map entry grows as well.
				var osInfo = await GetOsInfo(device, cancellationToken);
				apps.Add(osInfo);
			}

			// Read before the transaction opens; with no profile the detect period defaults to 1.
			var computerScanProfile = await detectionRepository.GetComputerScanProfileAsync(nodeId);

			using (IConnectionScope scope = dbContext.GetScope())
			{
				// Detection, options, application links, evaluation planning and log entry are
				// committed together; the commit is reached only if every step for this device
				// succeeds.
				scope.BeginTransaction();

				int detectionId = await detectionRepository.InsertDetection(detectionModel);

				// Also insert a detection options record to configure the detection profile used during evaluation
				tblDetectOpts detectionOptsModel = new tblDetectOpts
				{
					bolSwFull = false, // Scheduled scan
					intDetectPeriod = computerScanProfile == null ? 1 : computerScanProfile.DetectPeriod,
					lintComputerNodeId = nodeId,
					lintDetectKindId = 2, // Software
					lintDetectId = detectionId,
					lintDetectMethodId = detectionModel.DetectSourceMethod.GetValueOrDefault(),
					txtSwExclude = null,
					txtSwInclude = null
				};

				await detectionRepository.InsertDetectionOpts(detectionOptsModel);

				// A device with no apps and no OS still gets a detection with options, just no
				// application rows.
				if (apps != null && apps.Count > 0)
				{
					await CreateApplicationScanRecords(detectionId, detectionModel.lintComputerNodeId, apps, cancellationToken);
				}

				assetLibService.PlanDetectionEvaluation(detectionModel.intDetectId);
				assetLibService.StoreDetectionLogEntry(tString.Id.DetectionSWCreated, detectionModel.intDetectId, detectionModel.lintComputerNodeId, systemPersonId);

				scope.CommitTransaction();
			}
		}
		// Counts every device handed in; reached only when the loop finished without cancellation
		// or error.
		stats.SwScansCreatedCount = devices.Count();
	}

	/// <summary>
	/// Each app becomes a shared uninstall-registry row found by its content hash, plus a link row
	/// tying that row to this detection.
	/// </summary>
	private async Task CreateApplicationScanRecords(int detectionId, int objectId, IEnumerable<IntuneApplicationModel> apps, CancellationToken cancellationToken)
	{
		foreach (IntuneApplicationModel app in apps)
		{
			// Skip applications with null name to avoid database constraint violations
			if (app.DisplayName == null)
			{
				continue;
			}
			cancellationToken.ThrowIfCancellationRequested();

			// Fields are cut to 255 characters and a missing version or publisher becomes an empty
			// string, so the same app on different devices yields the same hash.
			var registryEntry = new IntuneRegistryEntryModel
			{
				Name = app.DisplayName.Truncate(255),
				Version = app.Version?.Truncate(255) ?? "",
				Path = "MS Intune",
				Publisher = app.Publisher?.Truncate(255) ?? ""
			};

			var hash = intuneRegistryEntryService.CalculateHash(registryEntry);
			// An existing row with this hash is reused: the same name, version and publisher seen
			// on a second device map to one row, and only a new link row is added.
			int? regUninstallId = await detectionRepository.RecordWithThisHashAlreadyExists(hash);

			if (!regUninstallId.HasValue)
			{
				regUninstallId = (int)detectionRepository.InsertRegUninstall(intuneRegistryEntryService.ToTableModel(registryEntry));
			}

			var detRegUninstallModel = new DetRegUninstall
			{
				DetectId = detectionId,
				RegUninstallId = regUninstallId.Value
			};

			detectionRepository.InsertDetRegUninstall(detRegUninstallModel);
		}
	}

	private async Task<IntuneApplicationModel> GetOsInfo(ManagedDeviceModel device, CancellationToken cancellationToken)
	{
		// Starts with just the OS name so something is returned even if the detail request fails.
		IntuneApplicationModel info = new IntuneApplicationModel()
		{
			DisplayName = device.OperatingSystem,
		};
		try
		{
			string url = $"https://graph.microsoft.com/beta/deviceManagement/managedDevices/{device.Id}?$select=hardwareInformation,osVersion";
			string response = await graphApiService.GetGraphApiResponseRetryRateLimit(url, ApplicationType, TenantId, cancellationToken);
			var detailedDevice = JsonConvert.DeserializeObject<ManagedDeviceModel>(response);

			// For example, OperatingSystem "Windows" with edition "Enterprise" gives "Windows
			// Enterprise"; a null or empty edition leaves the name unchanged.
			info.DisplayName += !string.IsNullOrEmpty(detailedDevice?.HardwareInformation?.OperatingSystemEdition) ? " " + detailedDevice?.HardwareInformation?.OperatingSystemEdition : "";
			info.Version = detailedDevice?.OsVersion;
		}
		catch (Exception)
		{ }

		// Every exception above is swallowed, including cancellation, which then surfaces at a
		// later cancellation check; on failure Version stays null.
		return info;
	}

	private async Task<IEnumerable<IntuneApplicationModel>> GetApplicationsOnDevice(ManagedDeviceModel device, CancellationToken cancellationToken)
	{
		string url = $"https://graph.microsoft.com/beta/deviceManagement/managedDevices/{device.Id}/detectedApps";
		IEnumerable<IntuneApplicationModel> data = await graphApiService.GetGraphPaginatedData<IntuneApplicationModel>(url, ApplicationType, TenantId, cancellationToken);

		return data;
	}

	/// <summary>
	/// Tests the beta per-device apps endpoint on one real device. It returns false when the tenant
	/// has no managed devices or Graph answers not-found; other exceptions propagate to
	/// ImportSoftwareAsync.
	/// </summary>
	private async Task<bool> IsDeviceAppsBetaEndpointValid(CancellationToken cancellationToken)
	{
		try
		{
			string listUrl = $"https://graph.microsoft.com/beta/deviceManagement/managedDevices?$top=1";
			string listResponse = await graphApiService.GetGraphApiResponse(listUrl, ApplicationType, TenantId, cancellationToken);
			var list = JsonConvert.DeserializeObject<OData<IEnumerable<ManagedDeviceModel>>>(listResponse);
			ManagedDeviceModel? device = list?.Value?.FirstOrDefault();

			if (device == null)
			{
				return false;
			}

			string deviceAppsUrl = $"https://graph.microsoft.com/beta/deviceManagement/managedDevices/{device.Id}/detectedApps";
			// Only whether the call succeeds matters, so the body is discarded.
			_ = await graphApiService.GetGraphApiResponse(deviceAppsUrl, ApplicationType, TenantId, cancellationToken);

			return true;
		}
		catch (ResourceNotFoundException) { ; }

		return false;
	}
}
