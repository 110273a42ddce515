using Mimerex.API.Common.Model.Database;
using Mimerex.Asset.Lib.Repository;
using Mimerex.Asset.Lib.Services;
using Mimerex.ActivationKey.Modules;
using IDetectionRepository = Mimerex.Asset.Lib.Repository.IDetectionRepository;

namespace Mimerex.Asset.Lib.Models.Detection;

/// <summary>
/// Applies one detection's hardware data to the computer's inventory record after the license,
/// hostname and duplicity checks pass.
/// </summary>
internal class HwData
{
	private readonly IDetectionRepository detectionRepository;
	private readonly IActivationService activationService;
	private readonly tblDetect detect;
	private readonly int personId;

	public HwData(IDetectionRepository detectionRepository, IActivationService activationService, tblDetect detect, int personId)
	{
		this.detectionRepository = detectionRepository;
		this.activationService = activationService;
		this.detect = detect;
		this.personId = personId;
	}

	/// <summary>
	/// The detect action is deleted whether the update is refused, fails or succeeds, so the
	/// computer is released from detection either way.
	/// </summary>
	public bool UpdateTreeByDetect()
	{
		if (ComputerExceededMimerexAmLicense())
		{
			DetectLog.Add(detectionRepository, tString.Id.DetectLogLimitLicence, detect, personId);
			detectionRepository.DeleteDetectAction(detect.intDetectId);
			return false;
		}

		var result = CheckAndUpdate();
		detectionRepository.DeleteDetectAction(detect.intDetectId);
		return result;
	}

	private bool CheckAndUpdate()
	{
		// No hardware data means nothing to compare, which counts as success.
		if (!detectionRepository.HasHWData(detect.intDetectId)) return true;

		// 2013-09-23 kvuli problemum s pocitany virtualnich stroju
		detectionRepository.WbemObjectProcessSetVirtual(detect.intDetectId);

		// 2013-09-23 kvuli problemum s pocitany virtualnich stroju
		detectionRepository.WbemObjectProcessClearProp(detect.intDetectId);

		// ziskat data z evidence
		var evidenceData = detectionRepository.GetActualComputerHostname(detect.lintComputerNodeId);

		// ziskat data z detekce
		var detectData = detectionRepository.GetDetectHostname(detect.intDetectId);

		// 2013-10-17 change domain?
		CheckAndLogComputerDomainChange(evidenceData, detectData);

		// This runs after the domain check, so a domain change is still logged when the detected
		// hostname is missing.
		if ((detectData is null) || String.IsNullOrEmpty(detectData.Hostname))
		{
			// 2013-03-07 detekce nevraci hostname detekovaneho pc
			DetectLog.Add(detectionRepository, tString.Id.DetectLogComputerhostnameError, detect, personId);
			return false;
		}

		// 2012-11-13 kvuli ORACLE verzi rozdeleni DB, obcas domain projde spatne,
		// tady se domain specialne neresi, snad staci hostname a pocet polozek tabulky ComputerSystem
		// tedy je to spolocne podminkou
		if (!((detectData.Hostname?.Length == 15) && (evidenceData.Hostname?.Length > 15)))
		{
			// Skipped when the detected name has exactly 15 characters and the stored one is
			// longer, e.g. 15 against 20 characters passes. Otherwise case is ignored, and a null
			// stored hostname never matches.
			if (detectData.Hostname?.ToLower() != evidenceData.Hostname?.ToLower())
			{
				DetectLog.Add(detectionRepository, tString.Id.DetectLogDifferentHostname, detect, personId, detectData.Hostname);
				return false;
			}
		}
		if (detectionRepository.AreComponentsInAnotherComputer(detect.intDetectId))
		{
			DetectLog.Add(detectionRepository, tString.Id.DetectLogDuplicity, detect, personId);
			return false;
		}

		// The record is updated only after every check above has passed.
		if (!CompareObjectBase.CompareAndUpdate(detectionRepository, detect, personId)) return false;
		return true;
	}

	private void CheckAndLogComputerDomainChange(ComputerInfo evidenceData, ComputerInfo? detectData)
	{
		// 2013-10-17 change domain?
		if (evidenceData.Domain is not null)
		{
			// Logged only when both domains are known and differ; unlike hostnames, the comparison
			// is case-sensitive.
			if (detectData?.Domain is not null)
			{
				if (evidenceData.Domain != detectData.Domain)
				{
					DetectLog.Add(detectionRepository, tString.Id.DetectLogChangeDomain, detect, personId, evidenceData.Fqdn, detectData.Fqdn);
				}
			}
		}
	}

	/// <summary>
	///		Check related to AssetLicense count of computer licence
	/// </summary>
	private bool ComputerExceededMimerexAmLicense()
	{
		// Blocks only when the record count exceeds the licensed count and this node id is above
		// the returned id. E.g. with 100 licensed, 105 records and id 340, node 341 is blocked but
		// 340 and 200 proceed. An id of zero or less blocks nothing.
		int recordCount = detectionRepository.GetActualComputerCount();
		var module = (AssetLicense)activationService.GetModule(Global.ModuleInfo.ModuleId.MimerexAssetManager);

		int computerCount = module.GetComputerCount();

		if (recordCount > computerCount)
		{
			int maxRecordId = detectionRepository.GetFirstOverLicComputerNodeId(computerCount);

			if (maxRecordId > 0)
			{
				// pokud detekovane hardware ma ID vyssi jak je ID maximalniho povoleneho z licence,
				// jiz neupdatovat (na konci funkce dojde jen k uvolneni stroje z detekovani
				if (detect.lintComputerNodeId > maxRecordId)
				{
					return true;
				}
			}
		}
		return false;
	}
}
