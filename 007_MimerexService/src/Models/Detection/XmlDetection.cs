/*
 * One detection answer XML, hardware or software, is loaded into the detection database. Load
 * parses the stream, falling back to EncodeInvalidXmlChars when parsing fails. LoadXmlData then
 * reads the header values and messages into the properties. ProcessData finds the computer by FQDN
 * or bare name, checks the license and old-detection rules, and reuses or creates the detect
 * record. It then stores the messages and worst status, loads software and/or hardware data, plans
 * the evaluation and logs message 106. If loading the data fails, the detect load is undone and
 * the exception is rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using Mimerex.ActivationKey.Modules;
using Mimerex.API.Common.Model.Database;
using Mimerex.Service.Models.Detection.Software;
using Mimerex.Service.Repository;
using Mimerex.Service.Services;
using static Mimerex.Global.ModuleInfo;

// ReSharper disable PossibleMultipleEnumeration

namespace Mimerex.Service.Models.Detection
{
    internal class XmlDetection : XmlDocument
    {
        private readonly IDetectionRepository detectionRepository;
        private readonly IActivationService activationService;
        private readonly IPropertyService propertyService;
        public string ComputerName { get; private set; } = "";
        public string Domain { get; private set; } = "";
        /// <summary>
        /// The FQDN form is the first key used to find the computer; the bare ComputerName is the
        /// fallback lookup.
        /// </summary>
        public string FqdnHostname => Domain.Any() ? Domain + "." + ComputerName : ComputerName ?? "";
        public DateTime CreatedDate { get; private set; } = DateTime.MinValue;
        public Detection.Kind Kind { get; private set; }
        public bool IsFullSwDetection { get; private set; }
        public int DetectId { get; private set; }
        public bool UpdateEvidence { get; private set; }
        public int PersonId { get; }
        public List<DetectionMessage> Messages { get; private set; } = new List<DetectionMessage>();
        public string SwIncludeMask { get; private set; } = "";
        public string SwExcludeMask { get; private set; } = "";

        public ComputerInfo ComputerInfo { get; private set; }

        public XmlDetection(IDetectionRepository detectionRepository, IActivationService activationService, IPropertyService propertyService, int personId)
        {
            this.detectionRepository = detectionRepository;
            this.activationService = activationService;
            this.propertyService = propertyService;
            this.PersonId = personId;
            ComputerInfo = null;
        }

        /// <returns>Detection result, 0 = OK, 1 = old detection, 2 = not enough licences</returns>
        public LoadDetectionStatus Load(MemoryStream xmlStream, CancellationToken cancellationToken)
        {
            // Cancellation is checked once before parsing; later, only the hardware object loop
            // checks it again.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // Calls the base XmlDocument.Load(Stream) overload, not this method.
                Load(xmlStream);
            }
            catch (XmlException ex)
            {
                // Only an XmlException with this particular HResult triggers the fallback; any
                // other XmlException propagates. The fallback rereads the whole buffer through
                // ToArray, so it does not depend on where the failed parse left the stream
                // position.
                if (ex.HResult == -2146232000) // hack
                {
                    string replacedXml = EncodeInvalidXmlChars(xmlStream);
                    LoadXml(replacedXml);
                }
                else
                    throw;
            }

            // The header values must be read before ProcessData, which uses ComputerName, Domain,
            // Kind and CreatedDate.
            LoadXmlData();
            return ProcessData(cancellationToken);
        }

        private LoadDetectionStatus ProcessData(CancellationToken cancellationToken)
        {
            ComputerInfo = detectionRepository.GetComputerInfo(FqdnHostname);

            if (ComputerInfo == null)
                ComputerInfo = detectionRepository.GetComputerInfo(ComputerName);

            int totalCountOfExistingComputers = detectionRepository.GetActualComputerCount();
            int allowedCountOfComputersByLicense = ((AssetLicense)activationService.GetModule(ModuleId.assetsLicense)).GetComputerCount();
            // When the license is exceeded, a computer not found in the database is rejected
            // outright. A known computer is rejected when its node id is 0 or greater than the
            // first over-license node id. For example, with a first over-license id of 5000, node
            // 4999 continues and node 5001 returns OverLicence. No detect record has been created
            // at this point.
            if (totalCountOfExistingComputers > allowedCountOfComputersByLicense)
            {
                if (ComputerInfo == null)
                    return LoadDetectionStatus.OverLicence; // this is a new computer

                int firstOverLicNodeId = detectionRepository.GetFirstOverLicComputerNodeId(allowedCountOfComputersByLicense);
                if (firstOverLicNodeId > 0)
                {
                    if (ComputerInfo.PcNodeId > firstOverLicNodeId || ComputerInfo.PcNodeId == 0)
                    {
                        return LoadDetectionStatus.OverLicence;
                    }
                }
            }

            var oldDetectionMethod = Detection.Method.None;
            // A new computer is created under the autoload folder, using the default computer
            // class and the upper-cased computer name, and is flagged so subtree ids are generated
            // at the end.
            if (ComputerInfo == null)
            {
                // New PC
                int detectionFolderNodeId = detectionRepository.GetOrCreateAutoloadFolder();
                int computerClassId = propertyService.AM_DefaultComputerClass;
                ComputerInfo = detectionRepository.CreateSimpleComputer(computerClassId, detectionFolderNodeId, ComputerName.ToUpper(), PersonId);
                ComputerInfo.IsNewComputer = true;
            }
            else
            {
                bool isDetectOnlyNew = detectionRepository.IsRemoveOldDetectSettingsEnabled();
                var lastComputerDetectedTime = detectionRepository.LastComputerDetectDate(ComputerInfo.PcNodeId, Kind).ToLocalTime();
                // With the setting enabled, a detection whose creation time is earlier than the
                // computer's last detection of the same kind, in local time, is rejected as
                // OldDetection.
                if (isDetectOnlyNew && lastComputerDetectedTime > CreatedDate)
                {
                    return LoadDetectionStatus.OldDetection;
                }

                // The oldest unfinished detect of the same kind is reused instead of a new one
                // being created. Its stored source method must be a defined Detection.Method value
                // or InvalidOperationException is thrown; a null method becomes the enum's zero
                // value.
                var oldestExistingUnfinishedDetect = detectionRepository.GetOldestExistingUnfinishedDetect(ComputerInfo.PcNodeId, Kind);

                if (oldestExistingUnfinishedDetect != null)
                {
                    DetectId = oldestExistingUnfinishedDetect.intDetectId;
                    if (oldestExistingUnfinishedDetect.DetectSourceMethod.HasValue && !Enum.IsDefined(typeof(Detection.Method), oldestExistingUnfinishedDetect.DetectSourceMethod))
                        throw new InvalidOperationException($"Unknown KeyType enum value: {oldestExistingUnfinishedDetect.DetectSourceMethod}");
                    oldDetectionMethod = (Detection.Method)oldestExistingUnfinishedDetect.DetectSourceMethod.GetValueOrDefault();
                }
            }

            // DetectId is still 0 for a new computer, or when no unfinished detect exists; a new
            // manual detect is then created and its method is set to Manual.
            if (DetectId == 0)
            {
                DetectId = detectionRepository.CreateNewManualDetect(ComputerInfo.PcNodeId, (int)Kind, CreatedDate, PersonId);
                oldDetectionMethod = Detection.Method.Manual;
            }

            // Messages and the resulting detect status are stored before any hardware or software
            // data is loaded.
            UpdateEvidence = detectionRepository.UpdateDetectGetUpdateEvidence(DetectId, oldDetectionMethod, CreatedDate);
            StoreMessageList();

            try
            {
                // Software detections load software data and then hardware data. Hardware
                // detections load only hardware data. Any other kind loads nothing but still plans
                // the evaluation and logs message 106.
                switch (Kind)
                {
                    case Detection.Kind.Hardware:
                        LoadHwData(cancellationToken);
                        break;

                    case Detection.Kind.Software:
                        LoadSwData(cancellationToken);
                        LoadHwData(cancellationToken);
                        break;
                }

                detectionRepository.PlanDetectionEvaluation(DetectId);

                DetectLog.Add(detectionRepository, tString.Id.Detection_Log106, DetectId, ComputerInfo.PcNodeId, PersonId);
            }
            catch (Exception)
            {
                // Any failure while loading data, planning or logging rolls back the detect load
                // before the exception propagates.
                detectionRepository.UndoLoadDetection(DetectId);
                throw;
            }

            // Ids are generated from SetNodeId when it is set, and from PcNodeId otherwise.
            if (ComputerInfo.IsNewComputer)
                detectionRepository.GenerateIdSeqValuesInSubtreeExcludingHostname(ComputerInfo.SetNodeId == 0 ? ComputerInfo.PcNodeId : ComputerInfo.SetNodeId, PersonId);
            return LoadDetectionStatus.Ok;
        }

        /// <summary>
        /// Objects are keyed by their __relpath value; the first object seen for a path wins, and
        /// objects lacking a path or class are skipped. Only objects for which StoreClassToDb
        /// returns a positive id are recorded. After that, associators whose two paths both map to
        /// recorded objects are stored as relations, and all others are dropped.
        /// </summary>
        private void LoadHwData(CancellationToken cancellationToken)
        {
            var hwDataNode = this.SelectSingleNode("answer/anslist/ans/data");
            if (hwDataNode == null)
                throw new NullReferenceException("XML HW data node is NULL");

            var hwDataObjectLists = hwDataNode.SelectNodes("objectlist");
            if (hwDataObjectLists == null)
                throw new NullReferenceException("XML HW objectlist node is NULL");

            var wmiObjectIds = new Dictionary<string, long>();

            foreach (XmlNode hwDataObjectList in hwDataObjectLists)
            {
                var objectNodeList = hwDataObjectList.SelectNodes("object");
                if (objectNodeList is null)
                    continue;
                
                foreach (XmlNode objectNode in objectNodeList)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var path = WmiClasses.WmiClassBase.GetPropertyValue(objectNode, "__relpath");

                    if (path == null)
                        continue;

                    // A path already recorded is skipped, so a repeated object is not stored
                    // twice.
                    if (wmiObjectIds.ContainsKey(path))
                        continue;

                    var className = WmiClasses.WmiClassBase.GetPropertyValue(objectNode, "__class");
                    if (className == null)
                        continue;

                    // If hw data contains Win32_DesktopMonitor class, we will skip WmiMonitorID class 
                    if (className.ToLower() == "win32_desktopmonitor" && WmiMonitorIdClassIsPresent(hwDataNode))
                        continue;

                    var localId = WmiClasses.WmiClassBase.StoreClassToDb(className, DetectId, objectNode, detectionRepository);
                    if (localId > 0)
                        wmiObjectIds.Add(path, localId);
                }
            }

            var associatorNodes = hwDataNode.SelectNodes("associator");
            if (associatorNodes is not null)
            {
                foreach (XmlNode associatorNode in associatorNodes)
                {
                    var rel = new tblWbemObjectRel();
                    string? id1 = WmiClasses.WmiClassBase.GetPropertyValue(associatorNode, "__relpath1");
                    if (id1 == null || !wmiObjectIds.ContainsKey(id1)) continue;
                    // The stored ids are long but the relation columns take int, so the cast
                    // assumes every id fits in an int.
                    rel.lintWbemObjectId1 = (int)wmiObjectIds[id1];
                    string? id2 = WmiClasses.WmiClassBase.GetPropertyValue(associatorNode, "__relpath2");
                    if (id2 == null || !wmiObjectIds.ContainsKey(id2)) continue;
                    rel.lintWbemObjectId2 = (int)wmiObjectIds[id2];
                    detectionRepository.StoreWbemObjectRelation(rel);
                }
            }

            // Runs after all objects and relations are stored, so the descriptions can use the
            // complete data.
            detectionRepository.UpdateWbemObjectDescriptions(DetectId);
        }

        /// <summary>
        /// Matches any object in any objectlist whose __class property equals "WmiMonitorID"
        /// exactly, including case. The XPath is re-run for each Win32_DesktopMonitor object.
        /// </summary>
        private static bool WmiMonitorIdClassIsPresent(XmlNode hwDataNode)
        {
            var classWmiMonitorIdNode = hwDataNode.SelectSingleNode("objectlist/object/property[@name='__class' and .='WmiMonitorID']");
            return classWmiMonitorIdNode != null;
        }

        private void LoadSwData(CancellationToken cancellationToken)
        {
            // Software data is read from the bindata node; its absence aborts the load, and
            // ProcessData then undoes it.
            var xmlNodeSoftware = this.SelectSingleNode("answer/anslist/ans/bindata");
            if (xmlNodeSoftware == null)
                throw new NullReferenceException("XML SW data node is NULL");

            var swData = new SwData(cancellationToken);
            swData.LoadFromXml(xmlNodeSoftware);
            swData.Store(DetectId, detectionRepository);
        }

        /// <summary>
        /// Each message is stored, and the detect status is set from the most severe message type.
        /// This relies on MessageType values growing with severity. An empty message list leaves
        /// the status at the value mapped from Info.
        /// </summary>
        private void StoreMessageList()
        {
            var worstStatus = DetectionMessage.MessageType.Info;
            foreach (var message in Messages)
            {
                detectionRepository.StoreMessage(DetectId, CreatedDate, (int)message.LogKind, message.LogMessage, PersonId);
                if (message.Type > worstStatus)
                    worstStatus = message.Type;
            }

            detectionRepository.UpdateDetectStatus(DetectId, (int)DetectionMessage.MessageTypeToDetectStatus(worstStatus));
        }

        public static string EncodeInvalidXmlChars(MemoryStream xmlStream)
        {
            // Decodes the whole buffer as UTF-16 little-endian, regardless of the stream's current
            // position.
            string xmlString = Encoding.Unicode.GetString(xmlStream.ToArray());

            if (string.IsNullOrEmpty(xmlString))
                return xmlString;

            int len = xmlString.Length;
            var stringBuilder = new StringBuilder(len);

            // A leading byte-order mark is skipped; otherwise the loop starts at the first unit.
            for (int i = xmlString[0] == '\uFEFF' ? 1 : 0; i < len; i++)
            {
                if (XmlConvert.IsXmlChar(xmlString[i]))
                {
                    stringBuilder.Append(xmlString[i]);
                    continue;
                }

                // IsXmlSurrogatePair takes the low surrogate first, so this accepts a high
                // surrogate at i followed by a low surrogate at i+1. Both are copied, and i is
                // advanced past the pair.
                if (i + 1 < len && XmlConvert.IsXmlSurrogatePair(xmlString[i + 1], xmlString[i]))
                {
                    stringBuilder.Append(xmlString[i]);
                    stringBuilder.Append(xmlString[i + 1]);
                    i++;
                    continue;
                }

                // Any other unit becomes a numeric character reference. For example, a lone 0xD800
                // becomes "&#55296;".
                string encodedName = $"&#{(int)xmlString[i]};";
                stringBuilder.Append(encodedName);
            }

            return stringBuilder.ToString();
        }

        private void LoadXmlData()
        {
            // Picks the domain property of the Win32_ComputerSystem object only when it is
            // non-empty. When there is none, ElementStringValue throws, and loading stops before
            // any database work.
            const string DataDomainWithUnknownSpecifier = "answer/anslist/ans/data/objectlist/object[property[@name=\"__class\" and .=\"Win32_ComputerSystem\"] and property[@name=\"domain\" and .!=\"\"]]/property[@name=\"domain\"]";
            ComputerName = ElementStringValue("answer/creation/compaddr");
            Domain = ElementStringValue(DataDomainWithUnknownSpecifier);
            // Uses DateTime.Parse with the current culture, so the accepted format depends on the
            // machine's regional settings.
            CreatedDate = DateTime.Parse(ElementStringValue("answer/creation/datetime"));
            // The number is cast to the enum without validation; an undefined value passes here
            // and matches neither case in ProcessData.
            Kind = (Detection.Kind)int.Parse(ElementStringValue("answer/anslist/ans/task/kind"));

            if (Kind == Detection.Kind.Software)
            {
                // The full flag and both masks are read only for software detections that have a
                // swfull node. When swfull exists, missing swinclude or swexclude nodes throw.
                var swFull = this.SelectSingleNode("answer/anslist/ans/task/swfull");
                if (swFull != null)
                {
                    IsFullSwDetection = int.Parse(swFull.InnerText) == 1;
                    SwIncludeMask = ElementStringValue("answer/anslist/ans/task/swinclude");
                    SwExcludeMask = ElementStringValue("answer/anslist/ans/task/swexclude");
                }
            }

            LoadMessageList();
        }

        /// <summary>
        /// Each msg node becomes a DetectionMessage appended to Messages; no msg nodes leave the
        /// list empty.
        /// </summary>
        private void LoadMessageList()
        {
            const string messageListXpath = "answer/anslist/ans/msg";
            var messages = this.SelectNodes(messageListXpath);
            if (messages == null)
                throw new NullReferenceException(messageListXpath);

            foreach (XmlNode message in messages)
                Messages.Add(new DetectionMessage(message));
        }


        private string ElementStringValue(string xpath)
        {
            return SpecificNode(xpath).InnerText;
        }

        /// <summary>
        /// Throws NullReferenceException with the XPath as its message when nothing matches, so
        /// callers treat every element read through it as required.
        /// </summary>
        private XmlNode SpecificNode(string xpath)
        {
            var node = this.SelectSingleNode(xpath);
            if (node == null)
                throw new NullReferenceException(xpath);
            return node;
        }

        /// <summary>
        /// Ok is returned after a full load. OldDetection and OverLicence are returned before any
        /// detect record is created or reused.
        /// </summary>
        public enum LoadDetectionStatus
        {
            Ok,
            OldDetection,
            OverLicence
        }
    }
}
