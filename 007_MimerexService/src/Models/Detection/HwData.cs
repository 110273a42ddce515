/*
 * One stored detect is checked against the computer's evidence tree before the tree is updated.
 * UpdateTreeByDetect first rejects computers beyond the license limit, then CheckAndUpdate runs
 * checks in order: the detected hostname must be present, it must match the recorded hostname, and
 * the components must not belong to another computer. Only then does
 * CompareObjectBase.CompareAndUpdate apply the detect. Each rejection writes its own detection log
 * entry and returns false. A domain change is only logged and never rejects the detect. Whenever
 * UpdateTreeByDetect returns normally, the detect action is deleted, whether the result is success
 * or failure.
 */
using System;
using Mimerex.ActivationKey.Modules;
using Mimerex.API.AM.Model.Log;
using Mimerex.API.Common.Model.Database;
using Mimerex.Service.Repository;
using Mimerex.Service.Services;

namespace Mimerex.Service.Models.Detection
{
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
        /// Returns true only when the license check passes and every check in CheckAndUpdate,
        /// including CompareAndUpdate, succeeds.
        /// </summary>
        public bool UpdateTreeByDetect()
        {
            // An over-license computer is logged with message 120 and its action is removed
            // without touching the tree.
            if (ComputerExceededMimerexAmLicense())
            {
                DetectLog.Add(detectionRepository, tString.Id.Detection_Log120, detect, personId);
                detectionRepository.DeleteDetectAction(detect.intDetectId);
                return false;
            }

            bool isSuccess = CheckAndUpdate();
            // The action is deleted after a normal return, whatever the result; if CheckAndUpdate
            // throws, this line is not reached.
            detectionRepository.DeleteDetectAction(detect.intDetectId);
            return isSuccess;
        }


        private bool CheckAndUpdate()
        {
            // These two repository steps run before any check, so they take effect even when a
            // later check rejects the detect.
            detectionRepository.WbemObjectProcessSetVirtual(detect.intDetectId);
            detectionRepository.WbemObjectProcessClearProp(detect.intDetectId);

            var evidenceData = detectionRepository.GetActualComputerHostname(detect.lintComputerNodeId);
            var detectData = detectionRepository.GetDetectHostname(detect.intDetectId);

            // Runs before the hostname checks, so a domain change is logged even when the detect
            // is then rejected.
            CheckAndLogComputerDomainChange(evidenceData, detectData);

            // detectData.Hostname is null in case of new computer adding
            if (string.IsNullOrEmpty(detectData.Hostname))
            {
                DetectLog.Add(detectionRepository, tString.Id.Detection_Log121, detect, personId);
                return false;
            }

            // During the detection, hostname is truncated to 15 characters. Such hostnames of already existing computers with longer names are not compared.
            if (!(detectData.Hostname?.Length == 15 && evidenceData.Hostname?.Length > 15))
            {
                if (detectData.Hostname?.ToLower() != evidenceData.Hostname?.ToLower())
                {
                    // The detected hostname becomes parameter 1 of message 122.
                    DetectLog.Add(detectionRepository, tString.Id.Detection_Log122, detect, personId, detectData.Hostname);
                    return false;
                }
            }

            if (detectionRepository.AreComponentsInAnotherComputer(detect.intDetectId))
            {
                DetectLog.Add(detectionRepository, tString.Id.Detection_Log124, detect, personId);
                return false;
            }

            // CompareAndUpdate does the actual tree update; its result is passed on unchanged.
            if (!CompareObjectBase.CompareAndUpdate(detectionRepository, detect, personId))
                return false;

            return true;
        }

        /// <summary>
        /// Logs message 123 only when both domains are known and differ by ordinal, case-sensitive
        /// comparison. The evidence FQDN is passed first and the detected FQDN second. This never
        /// changes the outcome of the detect.
        /// </summary>
        private void CheckAndLogComputerDomainChange(ComputerInfo evidenceData, ComputerInfo detectData)
        {
            var evidenceDataDomain = evidenceData.Domain;
            var detectDataDomain = detectData.Domain;

            // We are not able to detect domain in case of work out of domain
            if (evidenceDataDomain != null && detectDataDomain != null && evidenceDataDomain != detectDataDomain)
            {
                DetectLog.Add(detectionRepository, tString.Id.Detection_Log123, detect, personId, evidenceData.Fqdn, detectData.Fqdn);
            }
        }

        /// <summary>
        /// A computer counts as over the license only when the number of existing computers exceeds
        /// the licensed count and its node id is strictly greater than the first over-license node
        /// id. For example, with 100 allowed, 102 existing and a first over-license node id of
        /// 5000, node 5000 passes and node 5001 is rejected. A first over-license id of 0 or less
        /// rejects nothing.
        /// </summary>
        private bool ComputerExceededMimerexAmLicense()
        {
            int totalCountOfExistingComputers = detectionRepository.GetActualComputerCount();
            // Assumes the module returned for assetsLicense is an AssetLicense; any other type
            // makes the cast throw InvalidCastException.
            int allowedCountOfComputersByLicense = ((AssetLicense)activationService.GetModule(Global.ModuleInfo.ModuleId.assetsLicense)).GetComputerCount();
            if (totalCountOfExistingComputers > allowedCountOfComputersByLicense)
            {
                int firstOverLicNodeId = detectionRepository.GetFirstOverLicComputerNodeId(allowedCountOfComputersByLicense);
                if (firstOverLicNodeId > 0 && detect.lintComputerNodeId > firstOverLicNodeId)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
