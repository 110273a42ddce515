/*
 * Decides whether a detection's hardware data may update the computer tree, running its checks in
 * a fixed order. UpdateTreeByDetect first turns away computers over the license limit.
 * CheckAndUpdate then checks the detected hostname and BIOS serial before handing the comparison
 * to CompareObjectBase. Each refusal writes a DetectLog entry and returns false. True means either
 * the update went through or there was no hardware data.
 */
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using System.Linq;

namespace Mimerex.API.AM.Model.Detection
{
    /// <summary>
    /// Hw data processing from Detection
    /// </summary>
    internal class HwData
    {
        private readonly IDetectionRepository detectionRepository;
        private readonly IObjectPropertyRepository objectPropertyRepository;
        private readonly IComputerService computerService;
        private readonly tblDetect detect;
        private readonly int personId;

        public HwData(IDetectionRepository detectionRepository, IObjectPropertyRepository objectPropertyRepository, IComputerService computerService, tblDetect detect, int personId)
        {
            this.detectionRepository = detectionRepository;
            this.objectPropertyRepository = objectPropertyRepository;
            this.computerService = computerService;
            this.detect = detect;
            this.personId = personId;
        }

        public bool UpdateTreeByDetect()
        {
            if (computerService.ComputerExceededMimerexAmLicense(detect.lintComputerNodeId))
            {
                // This returns before CheckAndUpdate, so for an over-license computer none of the
                // repository processing below runs.
                DetectLog.Add(detectionRepository, tString.Id.DetectNotEvaluatedComputerExceededLicence, detect, personId);
                return false;
            }
            return CheckAndUpdate();
        }


        private bool CheckAndUpdate()
        {
            // A detection without hardware data counts as success, so the caller gets true and
            // nothing changes.
            if (!detectionRepository.HasHWData(detect.intDetectId))
                return true;
            // These two steps run before the hostname and BIOS checks, so they take effect even
            // when a later check rejects the detection.
            detectionRepository.WbemObjectProcessSetVirtual(detect.intDetectId);
            detectionRepository.WbemObjectProcessClearProp(detect.intDetectId);
            var actualComputerHostname = detectionRepository.GetActualComputerHostname(detect.lintComputerNodeId);
            var detectComputerHostname = detectionRepository.GetDetectHostname(detect.intDetectId);
            if (detectComputerHostname == null || string.IsNullOrEmpty(detectComputerHostname.Hostname))
            {
                // The logged parameter is the hostname the tree currently holds, since the
                // detected one is missing.
                DetectLog.Add(detectionRepository, tString.Id.DetectComputerSystemNotFound, detect, personId, actualComputerHostname.Hostname);
                return false;
            }
            //Find in tCore by bios (computer moved from other tree directory)
            var comByBiosIgnoreClientId = detectionRepository.FindAnotherComputerByBiosSn(detect.intDetectId);
            if (comByBiosIgnoreClientId != null)
            {
                DetectLog.Add(detectionRepository, tString.Id.DetectBiosSnIsInAnotherComputer, detect, personId, comByBiosIgnoreClientId.Hostname, comByBiosIgnoreClientId.BiosSerialNumber);
                return false;
            }
            //Summary comparation
            if (!CompareObjectBase.CompareAndUpdate(detectionRepository, objectPropertyRepository, detect, personId))
                return false;
            return true;
        }
    }
}
