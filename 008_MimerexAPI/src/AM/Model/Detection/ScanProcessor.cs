/*
 * Turns one uploaded scan, in JSON or XML form, into detection records for a computer node. The
 * scan is parsed into a ScanInfo, matched to an existing computer or used to create one, and
 * checked against removal, licence limits and age. It is then written under a detect id as WMI
 * objects, relations, software data and messages. The processor is itself the XmlDocument that
 * LoadXml fills, so the XML branches of LoadHwData and LoadSwData read from it and need LoadXml to
 * have run first. Both entry points share ProcessData, which returns a DetectionInfo status for
 * early rejections and, when storing fails, undoes the detect and rethrows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using NLog;
using Mimerex.API.AM.Model.Detection.Software;
using Mimerex.API.AM.Model.Detection.WmiClasses;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Context.DB;
using Mimerex.ActivationKey.Modules;

namespace Mimerex.API.AM.Model.Detection;


public class ScanProcessor: XmlDocument
{
    /// <summary>
    /// Fixed computer name for software-library scans, used both here and by ScanXmlModel when it
    /// skips computer info, which is why it is public and static.
    /// </summary>
    public static string SwLibComputerName = "SWLIBCOMPUTER";
    private readonly ILogger logger;
    private readonly IDbContext dbContext;
    private readonly IDetectionRepository detectionRepository;
    private readonly IActivationKeyService activationKeyService;
    private readonly IComputerService computerService;
    private readonly IObjectPropertyRepository objectPropertyRepository;
    private readonly ITenantLogService tenantLogService;
    private readonly IWebhookService webhookService;
    private readonly IPropertyRepository propertyRepository;
    private readonly IScanService scanService;

    public int PersonId { get; }
    public bool IsSwLibDetection { get; }

    /// <summary>
    /// personId is passed as the acting person to the repository writes and log entries that take
    /// one. isSwLibDetection switches to software-library mode: a fixed computer name, no computer
    /// info read from XML, no evaluation planning, and no diagnostics logging on failure.
    /// </summary>
    internal ScanProcessor(ILogger logger, IDbContext dbContext, IDetectionRepository detectionRepository, IActivationKeyService activationKeyService,
        IComputerService computerService, IObjectPropertyRepository objectPropertyRepository, ITenantLogService tenantLogService, IWebhookService webhookService, IPropertyRepository propertyRepository, IScanService scanService, int personId, bool isSwLibDetection = false)
    {
        this.logger = logger;
        this.dbContext = dbContext;
        this.detectionRepository = detectionRepository;
        this.activationKeyService = activationKeyService;
        this.computerService = computerService;
        this.objectPropertyRepository = objectPropertyRepository;
        this.tenantLogService = tenantLogService;
        this.webhookService = webhookService;
        this.propertyRepository = propertyRepository;
        this.scanService = scanService;
        PersonId = personId;
        IsSwLibDetection = isSwLibDetection;
    }

    /// <summary>
    /// Cancellation is checked here once before parsing; later checks happen per WMI object and
    /// inside SwData.
    /// </summary>
    public DetectionInfo LoadJson(Stream stream, ScanLoadSettings loadSettings, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        ScanInfo scanInfo = ScanJsonHelper.LoadInfo(stream);
        return ProcessData(scanInfo, loadSettings, cancellationToken);
    }

    public DetectionInfo LoadXml(MemoryStream xmlStream, ScanLoadSettings loadSettings, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Passing this loads the scan into the processor's own document, which LoadHwData and
        // LoadSwData query later. Computer info is skipped for software-library scans, and the
        // message list is always read.
        ScanInfo scanInfo = ScanXmlModel.LoadInfo(xmlStream, this, !IsSwLibDetection, true);
        return ProcessData(scanInfo, loadSettings, cancellationToken);
    }

    private DetectionInfo ProcessData(ScanInfo scanInfo, ScanLoadSettings loadSettings, CancellationToken cancellationToken)
    {
        // All software-library scans map to one computer, so name and domain are overwritten
        // before the lookup below.
        if (IsSwLibDetection)
        {
            scanInfo.ComputerName = SwLibComputerName;
            scanInfo.DnsDomain = "";
        }

        // A match on a removed computer is logged and refused instead of loading data into it.
        ComputerInfo computerinfo = computerService.GetComputerInfoByScanInfo(scanInfo);
        if (computerinfo != null && computerinfo.IsRemoved)
        {
            DetectLog.Add(detectionRepository, tString.Id.DetectNotLoadedComputerRemoved, computerinfo.PcNodeId, scanInfo.ScanType, PersonId);
            return new DetectionInfo(LoadDetectionStatus.RecycledComputer);
        }

        // Licence gate: once the counted computers reach the licensed count, new computers are
        // refused and existing ones pass only within range. Example: 100 licensed, 100 counted,
        // first over-licence node 5000; node 4000 loads, while 6000 or 0 is refused. If the
        // repository returns 0, every existing computer passes.
        int actualCount = detectionRepository.GetActualComputerCount();
        int licensedCount = ((AssetLicense)activationKeyService.GetModule(1253)).GetComputerCount();
        if (actualCount >= licensedCount)
        {
            if (computerinfo == null)
            {
                return new DetectionInfo(LoadDetectionStatus.OverLicence);
            }
            else
            {
                int firstOverCount = detectionRepository.GetFirstOverLicComputerNodeId(licensedCount);
                if (firstOverCount > 0 && (computerinfo.PcNodeId > firstOverCount || computerinfo.PcNodeId == 0))
                {
                    return new DetectionInfo(LoadDetectionStatus.OverLicence);
                }
            }
        }

        // Stays None unless an unfinished detect is reused or a manual detect is created below;
        // the value is written to the detect by UpdateDetect.
        Detection.Method newDetectMethod = Detection.Method.None;
        if (computerinfo == null)
        {
            // A new computer is created only when CreateNewComputer allows it. Without an explicit
            // parent it goes into the autoload folder, which is announced by webhook.
            if (!loadSettings.CreateNewComputer) return new DetectionInfo(LoadDetectionStatus.NotCreatedBecauseNotAllowed);
            int parentNodeId = loadSettings.ParentNodeId ?? GetOrCreateAutoloadFolder();
            int deviceTypeId = 0;
            if (scanInfo.AgentData != null)
            {
                deviceTypeId = ObjectType.GetDeviceTypeId(scanInfo.ComputerName, scanInfo.AgentData.Model, scanInfo.AgentData.ChassisTypeId);
            }
            else
            {
                deviceTypeId = ObjectType.GetDeviceTypeId(scanInfo.ComputerName, null, 0);
            }
            // 0 means no device type could be derived from name, model and chassis, so the
            // configured default computer class is used.
            if (deviceTypeId == 0)
            {
                deviceTypeId = propertyRepository.AMDefaultComputerClass.Value;
            }

            // Software-library computers keep the fixed name; otherwise the domain setting chooses
            // between the FQDN and the short name, and null becomes empty.
            string hostname = IsSwLibDetection ? SwLibComputerName : propertyRepository.AM_ShowDomainInComputerName.Value ? scanInfo.FqdnHostname : scanInfo.ComputerName;
            hostname = hostname ?? "";
            computerinfo = detectionRepository.CreateSimpleComputer(deviceTypeId, parentNodeId, hostname, PersonId);
            computerinfo.IsNewComputer = true;
            if (scanInfo.AgentData != null && !string.IsNullOrEmpty(scanInfo.AgentData.MimerexAgentDeviceId))
            {
                ProcessMimerexAgentDeviceIdValue(scanInfo, computerinfo.PcNodeId);
            }

            // Cleared so a new manual detect is created below, whatever id the file carried.
            scanInfo.ScanId = 0;
        }
        else // old computer exists
        {
            // With the old-detection setting on, a scan created before the last stored detect of
            // the same type is refused. The stored date is converted to local time before it is
            // compared with CreatedDate.
            bool isOldDetectSettingsEnabled = detectionRepository.IsRemoveOldDetectSettingsEnabled();
            DateTime lastDetectLocalDate = detectionRepository.LastComputerDetectDate(computerinfo.PcNodeId, scanInfo.ScanType).ToLocalTime();
            if (isOldDetectSettingsEnabled && lastDetectLocalDate > scanInfo.CreatedDate)
            {
                return new DetectionInfo(LoadDetectionStatus.OldDetection);
            }

            if (scanInfo.AgentData != null)
            {
                // The device ID is written when the computer has none yet or has a different one;
                // a scan with an empty ID leaves the stored value alone.
                if (AgentDeviceIdIsNotSetInAm(scanInfo, computerinfo) ||
                    AgentDeviceIdDiffers(scanInfo, computerinfo))
                {
                    ProcessMimerexAgentDeviceIdValue(scanInfo, computerinfo.PcNodeId);
                }
            }

            IEnumerable<tblKind> propertyKinds = objectPropertyRepository.GetTemplatePropertiesKindsFromObject(computerinfo.PcNodeId);

            //update hostname in computer tree if scan computer name is different from assigned computer
            bool computersAreEqual = computerService.CompareComputers(computerinfo, new ComputerInfo { Hostname = scanInfo.ComputerName, DnsDomain = scanInfo.DnsDomain });
            // When CompareComputers reports a difference, the template property with intKindCode 3
            // is rewritten with the name the domain setting selects. If the template lacks that
            // property, nothing is updated.
            if (!computersAreEqual)
            {
                int? hostnameIntKindId = propertyKinds.FirstOrDefault(i => i.intKindCode == 3)?.intKindId;
                if (hostnameIntKindId.HasValue)
                {
                    string hostname = propertyRepository.AM_ShowDomainInComputerName.Value ? scanInfo.FqdnHostname : scanInfo.ComputerName;
                    objectPropertyRepository.UpdateString(PersonId, computerinfo.PcNodeId, hostnameIntKindId.Value, hostname, true);
                }

            }

            // An unfinished detect is reused: first the detect whose id came in the scan, else the
            // oldest unfinished one for this computer and scan type. Its stored source method
            // carries over, Automatic when unset, and an undefined value throws before anything is
            // written.
            tblDetect existingUnfinishedDetect = null;
            if (scanInfo.ScanId > 0) existingUnfinishedDetect = detectionRepository.GetDetectById(scanInfo.ScanId);

            if (existingUnfinishedDetect == null)
            {
                existingUnfinishedDetect = detectionRepository.GetOldestExistingUnfinishedDetect(computerinfo.PcNodeId, scanInfo.ScanType);
            }

            if (existingUnfinishedDetect != null)
            {
                scanInfo.ScanId = existingUnfinishedDetect.intDetectId;

                if (existingUnfinishedDetect.DetectSourceMethod.HasValue && !Enum.IsDefined(typeof(Detection.Method), existingUnfinishedDetect.DetectSourceMethod))
                {
                    throw new InvalidOperationException($"Unknown KeyType enum value: {existingUnfinishedDetect.DetectSourceMethod}");
                }
                if (existingUnfinishedDetect.DetectSourceMethod.HasValue)
                {
                    newDetectMethod = (Detection.Method)existingUnfinishedDetect.DetectSourceMethod.Value;
                }
                else
                {
                    newDetectMethod = Detection.Method.Automatic;
                }

            }
            else
            {
                scanInfo.ScanId = 0;
            }
        }//old computer exists

        // No reusable detect was found, so a new manual detect is created with the
        // EvaluateImmediatelly setting, and its id becomes the scan id.
        if (scanInfo.ScanId == 0)
        {
            scanInfo.ScanId = detectionRepository.CreateNewManualDetect(computerinfo.PcNodeId, (int)scanInfo.ScanType, scanInfo.CreatedDate, PersonId, loadSettings.EvaluateImmediatelly);
            newDetectMethod = Detection.Method.Manual;
        }

        // Everything from here writes under ScanId. Any exception undoes the loaded detection, is
        // logged and rethrown, so callers still receive the original error.
        try
        {
            scanInfo.ComputerNodeId = computerinfo.PcNodeId;
            detectionRepository.UpdateDetect(scanInfo.ScanId, newDetectMethod, scanInfo.CreatedDate);
            // Messages are stored before the computer-system check, so the detect keeps them even
            // when that check returns an error status, which bypasses the undo in the catch block.
            StoreMessageList(scanInfo);
            if (!scanInfo.Win32ComputerSystemExists)
            {
                string logParam = Path.GetFileName(loadSettings.ScanName);
                DetectLog.Add(detectionRepository, tString.Id.DetectComputerSystemNotFound, scanInfo.ScanId, computerinfo.PcNodeId, PersonId, logParam);
                return new DetectionInfo(LoadDetectionStatus.ErrorComputerSystemNotFound);
            }

            // Hardware scans must yield a data node or the load fails. Software scans in JSON also
            // carry hardware classes, which are stored as well.
            switch (scanInfo.ScanType)
            {
                case Detection.Kind.Hardware:
                    if (!LoadHwData(scanInfo, cancellationToken)) throw new NullReferenceException("Error loading HW data.");
                    break;
                case Detection.Kind.Software:
                    LoadSwData(scanInfo, cancellationToken);
                    //load data from appweiz
                    if (scanInfo.ScanDataType == Detection.ScanDataType.Json)
                        LoadHwData(scanInfo, cancellationToken);
                    break;
            }

            // Software-library loads are not queued for evaluation.
            if (!IsSwLibDetection)
            {
                detectionRepository.PlanDetectionEvaluation(scanInfo.ScanId);
                DetectLog.Add(detectionRepository, tString.Id.DetectWaitingForEval, scanInfo.ScanId, computerinfo.PcNodeId, PersonId);
            }

        }
        catch (Exception ex)
        {
            detectionRepository.UndoLoadDetection(scanInfo.ScanId);

            if (!IsSwLibDetection)
            {
                // Computer name and node id are attached to the exception's Data before logging,
                // so they travel with it to callers.
                ex.Data["Computer name"] = scanInfo.ComputerName;
                ex.Data["Object ID"] = computerinfo.PcNodeId;
                tenantLogService.GetDiagnosticsLogger().Error(ex, "Error loading scan data for computer '{ComputerName}', scanId: {ScanId}.", scanInfo.ComputerName, scanInfo.ScanId);
            }

            DetectLog.Add(detectionRepository, tString.Id.DetectLoadError, scanInfo.ScanId, computerinfo.PcNodeId, PersonId);
            throw;
        }

        // Only after a successful load: webhooks are raised for the set node (when one exists) and
        // for the computer. Id sequences are then generated in the subtree rooted at the set node,
        // or at the computer when there is none.
        if (computerinfo.IsNewComputer)
        {
            if (computerinfo.SetNodeId > 0)
                webhookService.WhenObjectCreated(computerinfo.SetNodeId);
            webhookService.WhenObjectCreated(computerinfo.PcNodeId);
            detectionRepository.GenerateIdSeqValuesInSubtreeExcludingHostname(computerinfo.SetNodeId == 0 ? computerinfo.PcNodeId : computerinfo.SetNodeId, PersonId);
        }

        return new DetectionInfo
        {
            DetectId = scanInfo.ScanId,
            Status = LoadDetectionStatus.Ok
        };
    }

    /// <summary>
    /// True only when both IDs are present and differ ignoring case. For example, "ab12" and "AB12"
    /// count as equal, and an empty ID on either side never counts as different. AgentData must not
    /// be null.
    /// </summary>
    private bool AgentDeviceIdDiffers(ScanInfo scanInfo, ComputerInfo computerInfo)
    {
        return !string.IsNullOrEmpty(scanInfo.AgentData.MimerexAgentDeviceId) &&
               !string.IsNullOrEmpty(computerInfo.MimerexAgentDeviceId) &&
               !computerInfo.MimerexAgentDeviceId.Equals(scanInfo.AgentData.MimerexAgentDeviceId, StringComparison.OrdinalIgnoreCase);
    }


    /// <summary>
    /// True when the scan carries an ID but the computer has none stored; AgentData must not be
    /// null.
    /// </summary>
    private bool AgentDeviceIdIsNotSetInAm(ScanInfo scanInfo, ComputerInfo computerInfo)
    {
        return !string.IsNullOrEmpty(scanInfo.AgentData.MimerexAgentDeviceId) &&
               string.IsNullOrEmpty(computerInfo.MimerexAgentDeviceId);
    }

    /// <summary>
    /// Raises a creation webhook for the folder on every call, whether the repository just created
    /// it or it already existed.
    /// </summary>
    private int GetOrCreateAutoloadFolder()
    {
        int pcNodeId = detectionRepository.GetOrCreateAutoloadFolder();
        webhookService.WhenObjectCreated(pcNodeId);
        return pcNodeId;
    }

    /// <summary>
    /// Stores WMI objects and their relations under ScanId. Each object's WMI path is mapped to the
    /// database id StoreClassToDb returns, and the first object with a given path wins. Objects
    /// without a path or class, or with a returned id of 0, are left out, and a relation is stored
    /// only when both its ends were stored. Returns false only when the XML data node is absent;
    /// JSON without classes throws instead.
    /// </summary>
    private bool LoadHwData(ScanInfo scanInfo, CancellationToken cancellationToken)
    {
        if (scanInfo.ScanDataType == Detection.ScanDataType.Json)
        {
            List<Dictionary<string, object>> hwWmiClasses = scanInfo.JsonModel.HwWmiClassesData;
            if (hwWmiClasses == null || hwWmiClasses.Count == 0) throw new NullReferenceException("JSON HW data is NULL or empty.");

            Dictionary<string, long> dictionary = new Dictionary<string, long>();
            foreach (var classDictionary in hwWmiClasses)
            {
                cancellationToken.ThrowIfCancellationRequested();

                string path = WmiClassBase.GetPropertyValue(classDictionary, "__path");
                if (string.IsNullOrEmpty(path) || dictionary.ContainsKey(path)) continue;

                string wmiClassName = WmiClassBase.GetPropertyValue(classDictionary, "__class");
                if (string.IsNullOrEmpty(wmiClassName)) continue;

                var id = WmiClassBase.StoreClassToDb(wmiClassName, scanInfo.ScanId, classDictionary, detectionRepository, logger);
                if (id > 0) dictionary.Add(path, id);
            }
            foreach (var relationDictionary in scanInfo.JsonModel.HwWmiRelationsData)
            {
                relationDictionary.TryGetValue("Path1", out string path1);
                relationDictionary.TryGetValue("Path2", out string path2);
                if (!string.IsNullOrEmpty(path1) && !string.IsNullOrEmpty(path2) && dictionary.ContainsKey(path1) && dictionary.ContainsKey(path2))
                {
                    var relation = new tblWbemObjectRel { lintWbemObjectId1 = (int)dictionary[path1], lintWbemObjectId2 = (int)dictionary[path2] };
                    detectionRepository.StoreWbemObjectRelation(relation);
                }
            }

        }
        else
        {
            // In XML form, object nodes under each objectlist are keyed by __relpath, and
            // associator nodes link two stored objects through __relpath1 and __relpath2.
            XmlNode dataNode = SelectSingleNode("answer/anslist/ans/data");
            if (dataNode == null) return false;
            XmlNodeList objectListNodes = dataNode.SelectNodes("objectlist");
            if (objectListNodes == null) throw new NullReferenceException("XML HW objectlist node is NULL.");

            Dictionary<string, long> dictionary = new Dictionary<string, long>();
            foreach (XmlNode objectListNode in objectListNodes)
            {
                XmlNodeList objectNodes = objectListNode.SelectNodes("object");
                if (objectNodes == null) continue;

                foreach (XmlNode objectNode in objectNodes)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    string path = WmiClassBase.GetPropertyValue(objectNode, "__relpath");
                    if (path == null || dictionary.ContainsKey(path)) continue;

                    string wmiClassName = WmiClassBase.GetPropertyValue(objectNode, "__class");
                    if (wmiClassName == null) continue;
                    // Win32_DesktopMonitor objects, matched case-insensitively, are dropped
                    // whenever the same data also holds a WmiMonitorID object.
                    if (wmiClassName.ToLower() == "win32_desktopmonitor" && ScanXmlModel.WmiMonitorIdClassIsPresent(dataNode)) continue;

                    long id = WmiClassBase.StoreClassToDb(wmiClassName, scanInfo.ScanId, objectNode, detectionRepository, logger);
                    if (id > 0) dictionary.Add(path, id);
                }
            }

            XmlNodeList associatorListNodes = dataNode.SelectNodes("associator");
            if (associatorListNodes != null)
            {
                foreach (XmlNode associatorNode in associatorListNodes)
                {
                    var relation = new tblWbemObjectRel();

                    string wbemObjectPath1 = WmiClassBase.GetPropertyValue(associatorNode, "__relpath1");
                    if (wbemObjectPath1 == null || !dictionary.ContainsKey(wbemObjectPath1)) continue;
                    relation.lintWbemObjectId1 = (int)dictionary[wbemObjectPath1];

                    string wbemObjectPath2 = WmiClassBase.GetPropertyValue(associatorNode, "__relpath2");
                    if (wbemObjectPath2 == null || !dictionary.ContainsKey(wbemObjectPath2)) continue;
                    relation.lintWbemObjectId2 = (int)dictionary[wbemObjectPath2];

                    detectionRepository.StoreWbemObjectRelation(relation);
                }
            }
        }
        // Runs for both formats after all objects are stored. The lockout recalculation needs
        // ComputerNodeId, which ProcessData sets before calling here, and it runs only for scans
        // with a non-blank agent device ID.
        detectionRepository.UpdateWbemObjectDescriptions(scanInfo.ScanId);
        if (!string.IsNullOrWhiteSpace(scanInfo.AgentData?.MimerexAgentDeviceId))
        {
            scanService.RecalculateAgentScannerPropertyLockout(scanInfo.ComputerNodeId.Value);
        }

        return true;
    }

    /// <summary>
    /// Software data is parsed into SwData, which receives the token, and then stored under ScanId.
    /// JSON needs at least one of the registry and file lists to be non-empty, and XML needs the
    /// bindata node.
    /// </summary>
    private void LoadSwData(ScanInfo scanInfo, CancellationToken cancellationToken)
    {
        var sw = new SwData(cancellationToken);

        if (scanInfo.ScanDataType == Detection.ScanDataType.Json)
        {
            List<Dictionary<string, object>> registry = scanInfo.JsonModel.SwRegistryData;
            if (registry == null || registry.Count == 0)
            {
                List<Dictionary<string, object>> files = scanInfo.JsonModel.SwFilesData;
                if (files == null || files.Count == 0)
                    throw new NullReferenceException("JSON SW data is NULL or empty.");
            }

            sw.LoadFromJson(scanInfo.JsonModel);
        }
        else
        {
            XmlNode swDataNode = SelectSingleNode("answer/anslist/ans/bindata");
            if (swDataNode == null) throw new NullReferenceException("XML SW data node is NULL.");

            sw.LoadFromXml(swDataNode);
        }

        sw.Store(scanInfo.ScanId, detectionRepository);
    }

    /// <summary>
    /// Writes the agent device ID into the computer's property with intKindCode 177 inside its own
    /// transaction. If the object's template lacks that property, the AM template is extended and
    /// unified, and the kinds are read again. Failures are logged with hostname and ID and then
    /// swallowed, so the scan still loads when this step fails.
    /// </summary>
    private void ProcessMimerexAgentDeviceIdValue(ScanInfo scanInfo, int pcNodeId)
    {
        try
        {
            using var scope = dbContext.GetScope();
            scope.BeginTransaction();

            var propertyKinds = objectPropertyRepository.GetTemplatePropertiesKindsFromObject(pcNodeId);
            bool templateChanged = false;
            if (!propertyKinds.Any(s => s.intKindCode == 177))
            {
                computerService.AddMissingPropsToAmTemplateAndUnify();
                templateChanged = true;
            }
            if (templateChanged)
            {
                propertyKinds = objectPropertyRepository.GetTemplatePropertiesKindsFromObject(pcNodeId);
            }

            var deviceIdKind = propertyKinds.FirstOrDefault(s => s.intKindCode == 177);
            if (deviceIdKind != null && deviceIdKind.intKindId > 0)
            {
                objectPropertyRepository.UpdateString(PersonId, pcNodeId, deviceIdKind.intKindId, scanInfo.AgentData.MimerexAgentDeviceId, true);
                objectPropertyRepository.CalculateRequiredPropertyAlert(pcNodeId.ToString(), false);
            }
            scope.CommitTransaction();
        }
        catch (Exception ex)
        {
            ex.Data["Hostname"] = scanInfo.ComputerName;
            ex.Data["MimerexAgentDeviceId"] = scanInfo.AgentData.MimerexAgentDeviceId;
            tenantLogService.GetDiagnosticsLogger().Error(ex, "Error updating Mimerex Agent device ID value on the computer '{Hostname}'.", scanInfo.ComputerName);
        }
    }

    /// <summary>
    /// Stores every message under ScanId and sets the detect status from the highest message Type
    /// in enum order, starting at Info. A scan with no messages therefore gets the status
    /// MessageTypeToDetectStatus maps Info to.
    /// </summary>
    private void StoreMessageList(ScanInfo scanInfo)
    {
        DetectionMessage.MessageType maxMessageType = DetectionMessage.MessageType.Info;

        foreach (DetectionMessage message in scanInfo.Messages)
        {
            detectionRepository.StoreMessage(scanInfo.ScanId, scanInfo.CreatedDate, (int)message.LogKind, message.LogMessage, PersonId);

            if (message.Type > maxMessageType)
            {
                maxMessageType = message.Type;
            }
        }

        detectionRepository.UpdateDetectStatus(scanInfo.ScanId, (int)DetectionMessage.MessageTypeToDetectStatus(maxMessageType));
    }

}
