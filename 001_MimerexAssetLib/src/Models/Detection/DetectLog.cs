/*
 * Maps each known detection log message id to the log kind it is stored under, and writes entries
 * through the repository. The static messages table is the only registry of those pairs. Add looks
 * up the first entry whose id matches. It then passes the entry's kind, the detection and node
 * ids, the person and any format parameters to AddLogEntry. The tblDetect overload only unpacks
 * the detection row before delegating to the first overload.
 */
using Mimerex.API.AM.Model.Log;
using Mimerex.API.Common.Model.Database;
using Mimerex.Asset.Lib.Repository;
using IDetectionRepository = Mimerex.Asset.Lib.Repository.IDetectionRepository;

namespace Mimerex.Asset.Lib.Models.Detection;

public class DetectLog
{
	private readonly tString.Id id;
	private readonly Kind logKind;

	/// <summary>
	/// Private, so the only instances are the fixed entries of the messages table.
	/// </summary>
	private DetectLog(tString.Id id, Kind logKind)
	{
		this.id = id;
		this.logKind = logKind;
	}

	private void Store(IDetectionRepository detectionRepository, int detectId, int? nodeId, int personId, params string[] parameters)
	{
		// The message id is stored as its integer value together with the entry's kind; the
		// parameters pass through unchanged.
		detectionRepository.AddLogEntry((int)id, detectId, nodeId, logKind, personId, parameters);
	}

	/// <summary>
	/// Each message id that Add may receive needs an entry here, since the kind to log under comes
	/// only from this table.
	/// </summary>
	private static readonly List<DetectLog> messages = new()
	{ 
		new DetectLog(tString.Id.DetectLogComputerGuiderror, Kind.Warning),
		new DetectLog(tString.Id.DetectLogProlongation, Kind.ComputerProlongation),
		new DetectLog(tString.Id.DetectLogAreTheSame, Kind.Info),
		new DetectLog(tString.Id.DetectLogUsingWmi, Kind.DetectDataProcessing),
		new DetectLog(tString.Id.DetectLogNoDb, Kind.DetectDataProcessing),
		new DetectLog(tString.Id.DetectLogReadError, Kind.DetectDataProcessing),
		new DetectLog(tString.Id.DetectLogTooNew, Kind.DetectDataProcessing),
		new DetectLog(tString.Id.DetectLogTooOld, Kind.DetectDataProcessing),
		new DetectLog(tString.Id.DetectLogRegenerateComponents, Kind.Warning),
		new DetectLog(tString.Id.DetectLogRegenerateAdapters, Kind.Warning),
		new DetectLog(tString.Id.DetectLogRegenerateComponentLogicalDevices, Kind.DetectDataProcessing),
		new DetectLog(tString.Id.DetectLogRegenerateComponentAudioDevice, Kind.Warning),
		new DetectLog(tString.Id.DetectLogRegenerateComponentBattery, Kind.Warning),
		new DetectLog(tString.Id.DetectLogCollectTimeWarnMin, Kind.Info),
		new DetectLog(tString.Id.DetectLogCollectTimeWarnHour, Kind.Info),
		new DetectLog(tString.Id.DetectLogLowPhysicalMemory, Kind.Info),
		new DetectLog(tString.Id.DetectLogGatherStoreError, Kind.DetectDataProcessing),
		new DetectLog(tString.Id.DetectLogComputerhostnameError, Kind.Warning),
		new DetectLog(tString.Id.DetectLogDifferentHostname, Kind.Warning),
		new DetectLog(tString.Id.DetectLogDuplicity, Kind.Info),
		new DetectLog(tString.Id.DetectLogChangeDomain, Kind.Warning),
		new DetectLog(tString.Id.DetectLogLimitLicence, Kind.LicenseLimit),
		new DetectLog(tString.Id.DetectLogUnknownError, Kind.Warning)
	};

	/// <summary>
	///		Find message by StringId and store it in database log
	/// </summary>
	public static void Add(IDetectionRepository detectionRepository, tString.Id stringId, int detectId, int? nodeId, int personId, params string[] parameters)
	{
		// First throws InvalidOperationException when no entry has the id; if an id appeared
		// twice, only the earlier entry would be used.
		messages.Where(x => x.id == stringId).First().Store(detectionRepository, detectId, nodeId, personId, parameters);
	}

	/// <summary>
	///		Find message by StringId and store it in database log
	/// </summary>
	public static void Add(IDetectionRepository detectionRepository, tString.Id stringId, tblDetect detect, int personId, params string[] parameters)
	{
		// Unpacks the detection row into its detect id and computer node id, then logs through the
		// other overload.
		Add(detectionRepository, stringId, detect.intDetectId, detect.lintComputerNodeId, personId, parameters);
	}
}
