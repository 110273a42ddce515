/*
 * Parses one detection answer document and loads it into the asset database for a computer. Load
 * parses the stream, retrying with escaped characters when the parser rejects it, then LoadXmlData
 * reads name, domain, creation date, kind and messages into properties. ProcessData uses these to
 * find or create the computer, enforce the licensed computer count, reuse or create a detect
 * record and store messages plus hardware or software data. DetectId, Kind, CreatedDate and
 * ComputerInfo are set by earlier steps and read by later ones, so the order inside Load matters.
 */
using LoadDetectionStatus = Mimerex.API.AM.Model.Detection.LoadDetectionStatus;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.Asset.Lib.Repository;
using Mimerex.Asset.Lib.Services;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using IDetectionRepository = Mimerex.Asset.Lib.Repository.IDetectionRepository;

namespace Mimerex.Asset.Lib.Models.Detection
{
  internal class XmlDetection : XmlDocument
  {
    private readonly IDetectionRepository detectionRepository;
    private readonly IActivationService activationService;
    private readonly ILogger logger;

    /// <summary>
    /// With a domain the name is qualified, e.g. PC01 and corp.local give PC01.corp.local; without
    /// one it is the computer name, or empty if that is null.
    /// </summary>
    public string FqdnHostname => Domain.Any() ? ComputerName + "." + Domain : ComputerName ?? "";
    public string ComputerName { get; private set; } = "";
    public string Domain { get; private set; } = "";
    public Detection.Kind Kind { get; private set; }
    public bool IsFullSwDetection { get; private set; }

    public int DetectId { get; private set; }
    public DateTime CreatedDate { get; private set; } = DateTime.MinValue;
    public List<DetectionMessage> Messages { get; private set; } = new List<DetectionMessage>();
    public string SwIncludeMask { get; private set; } = "";
    public string SwExcludeMask { get; private set; } = "";

    public bool UpdateEvidence { get; private set; }

    public int PersonId { get; }

    public ComputerInfo ComputerInfo { get; private set; }
    /// <summary>
    /// Set by LoadXmlData; without it the detection is refused after its messages are stored.
    /// </summary>
    private bool Win32ComputerSystemExists { get; set; } = false;

    /// <summary>
    /// A null ComputerName tells Load to read the name, domain and Win32_ComputerSystem presence
    /// from the XML.
    /// </summary>
    internal XmlDetection(ILogger logger, IDetectionRepository detectionRepository, IActivationService activationService, int personId)
    {
      this.logger = logger;
      this.detectionRepository = detectionRepository;
      this.activationService = activationService;
      PersonId = personId;

      ComputerInfo = null;
      ComputerName = null;
    }

    /// <summary>
    /// With a given name the XML name is not read and Win32_ComputerSystem is treated as present.
    /// </summary>
    internal XmlDetection(ILogger logger, IDetectionRepository detectionRepository, IActivationService activationService, int personId, string computerName)
    {
      this.logger = logger;
      this.detectionRepository = detectionRepository;
      this.activationService = activationService;
      PersonId = personId;

      ComputerInfo = null;
      ComputerName = computerName;
    }

    internal LoadDetectionStatus Load(MemoryStream xmlStream, CancellationToken cancellationToken)
    {
      cancellationToken.ThrowIfCancellationRequested();

      // On an XmlException with this particular HResult the raw bytes are reread as UTF-16 and
      // parsed again; ToArray returns the whole buffer regardless of the position left by the
      // failed attempt.
      try
      {
        Load(xmlStream);
      }
      catch (XmlException e) when (e.HResult == -2146232000)
      {
        // Invalid characters in the xml must be encoded.
        string xmlString = EncodeInvalidXmlChars(xmlStream);
        LoadXml(xmlString);
      }

      LoadXmlData(ComputerName == null);

      return ProcessData(cancellationToken);
    }

    private LoadDetectionStatus ProcessData(CancellationToken cancellationToken)
    {
      ComputerInfo = detectionRepository.GetComputerInfo(FqdnHostname);

      // When no ComputerInfo for node "hostname.domain" or "hostname.localdomain" was found and no domain was provided in the network detection,
      // try once more only with the hostname.
      if (ComputerInfo == null)
      {
        ComputerInfo = detectionRepository.GetComputerInfo(ComputerName ?? "");
      }

      int actualComputerCount = detectionRepository.GetActualComputerCount();
      int licensedComputerCount = ((ActivationKey.Modules.AssetLicense)activationService.GetModule(Mimerex.Global.ModuleInfo.ModuleId.Asset)).GetComputerCount();

      // The licence check applies only when more computers exist than are licensed. An unknown
      // computer is then refused, as is a known one whose node id is 0 or past the first
      // over-licence node, e.g. with that node at 5000, node 4990 loads and 5010 is refused; an
      // offset of 0 lets every known computer through.
      if (actualComputerCount > licensedComputerCount)
      {
        if (ComputerInfo == null)
        {
          return LoadDetectionStatus.OverLicence;
        }

        var overLicenceOffset = detectionRepository.GetFirstOverLicComputerNodeId(licensedComputerCount);

        if (overLicenceOffset > 0)
        {
          if (ComputerInfo.PcNodeId > overLicenceOffset || ComputerInfo.PcNodeId == 0)
          {
            return LoadDetectionStatus.OverLicence;
          }
        }
      }

      Detection.Method detectSourceMethod = Detection.Method.None;

      if (ComputerInfo == null)
      {
        // An unknown computer is created in the autoload folder with the default computer class
        // and an uppercased name, and flagged new for the webhooks raised after loading.
        int orgRootId = GetOrCreateAutoloadFolder();

        int classId = DbProperty.AMDefaultComputerClass;

        ComputerInfo = detectionRepository.CreateSimpleComputer(classId, orgRootId, (ComputerName ?? "").ToUpper(), PersonId);
        ComputerInfo.IsNewComputer = true;
      }
      else
      {
        bool needRemoveOldDetectSettings = detectionRepository.IsRemoveOldDetectSettingsEnabled();

        DateTime lastComputerDetectDate = detectionRepository.LastComputerDetectDate(ComputerInfo.PcNodeId, Kind);
        DateTime actualDetectDate = lastComputerDetectDate.ToLocalTime();
        // With old-settings removal enabled, a detection created before the computer's last
        // detection of the same kind is refused as old and nothing is stored.
        if (needRemoveOldDetectSettings && actualDetectDate > CreatedDate)
        {
          return LoadDetectionStatus.OldDetection;
        }

        // An unfinished detect of the same kind is reused with its source method; a stored method
        // outside Detection.Method throws.
        tblDetect oldestExistingDetect = detectionRepository.GetOldestExistingUnfinishedDetect(ComputerInfo.PcNodeId, Kind);

        if (oldestExistingDetect != null)
        {
          DetectId = oldestExistingDetect.intDetectId;

          if (oldestExistingDetect.DetectSourceMethod.HasValue
              && !Enum.IsDefined(typeof(Detection.Method), oldestExistingDetect.DetectSourceMethod.Value))
          {
            throw new InvalidOperationException(
                $"Unknown KeyType enum value: {oldestExistingDetect.DetectSourceMethod.Value}");
          }
          detectSourceMethod = (Detection.Method)oldestExistingDetect.DetectSourceMethod.GetValueOrDefault();
        }
      }

      // DetectId is still 0 for a new computer or when no unfinished detect exists, so a manual
      // detect dated CreatedDate is created.
      if (DetectId == 0)
      {
        DetectId = detectionRepository.CreateNewManualDetect(ComputerInfo.PcNodeId, (int)Kind, CreatedDate, PersonId);
        detectSourceMethod = Detection.Method.Manual;
      }

      // Any exception from here calls UndoLoadDetection for this DetectId and logs a load error
      // before it is rethrown.
      try
      {
        UpdateEvidence = detectionRepository.UpdateDetectGetUpdateEvidence(DetectId, detectSourceMethod, CreatedDate);

        StoreMessageList();

        // This return does not undo, so the detect and its stored messages remain, with the
        // missing computer system logged against it.
        if (!Win32ComputerSystemExists)
        {
          DetectLog.Add(
            detectionRepository,
            tString.Id.DetectLogMessCompSystemNotFound,
            DetectId,
            null,
            PersonId);
          return LoadDetectionStatus.ErrorComputerSystemNotFound;
        }

        // Hardware fails when its data node is missing; software stores the software data, then
        // any hardware data, ignoring a missing hardware node. Other kinds store neither.
        switch (Kind)
        {
          case Detection.Kind.Hardware:
            if (!LoadHwData(cancellationToken))
            {
              throw new NullReferenceException("Error loading HW data");
            }
            break;

          case Detection.Kind.Software:
            LoadSwData(cancellationToken);
            LoadHwData(cancellationToken);
            break;
        }

        detectionRepository.PlanDetectionEvaluation(DetectId);

        DetectLog.Add(
                  detectionRepository,
                  tString.Id.DetectLogMessLoadDetect,
                  DetectId,
                  ComputerInfo.PcNodeId,
                  PersonId);
      }
      catch (Exception)
      {
        detectionRepository.UndoLoadDetection(DetectId);

        DetectLog.Add(
                  detectionRepository,
                  tString.Id.LoadDetectError,
                  DetectId,
                  ComputerInfo.PcNodeId,
                  PersonId);

        throw;
      }

      // Only a newly created computer raises creation webhooks, for its set node when it has one
      // and for the computer node, then gets id sequences generated from the set node if present,
      // else the computer node.
      if (ComputerInfo.IsNewComputer)
      {
        if (ComputerInfo.SetNodeId > 0)
        {
          Webhook.WhenObjectCreated(ComputerInfo.SetNodeId);
        }
        Webhook.WhenObjectCreated(ComputerInfo.PcNodeId);

        detectionRepository.GenerateIdSeqValuesInSubtreeExcludingHostname(ComputerInfo.SetNodeId == 0 ? ComputerInfo.PcNodeId : ComputerInfo.SetNodeId, PersonId);
      }

      return LoadDetectionStatus.Ok;
    }

    private int GetOrCreateAutoloadFolder()
    {
      int orgRootId = detectionRepository.GetOrCreateAutoloadFolder();
      // The webhook is raised on every call.
      Webhook.WhenObjectCreated(orgRootId);
      return orgRootId;
    }

    /// <summary>
    /// Stores hardware objects in two passes. First each object is stored once per __relpath, the
    /// first occurrence winning, and its new id is remembered under that path; objects without a
    /// path or class are skipped. Then each associator becomes a relation only when both its paths
    /// resolve to stored ids. Returns false only when the data node is missing.
    /// </summary>
    private bool LoadHwData(CancellationToken cancellationToken)
    {
      XmlNode hwNode = SelectSingleNode("answer/anslist/ans/data");

      if (hwNode == null)
        return false;

      XmlNodeList objectLists = hwNode.SelectNodes("objectlist");
      if (objectLists == null)
      {
        throw new NullReferenceException("XML HW objectlist node is NULL");
      }

      var nodePathObjectIdMap = new Dictionary<string, long>();

      foreach (XmlNode objectList in objectLists)
      {
        XmlNodeList objects = objectList.SelectNodes("object");

        if (objects != null)
        {
          foreach (XmlNode one in objects)
          {
            cancellationToken.ThrowIfCancellationRequested();

            string relPath = WmiClasses.WmiClassBase.GetPropertyValue(one, "__relpath");
            if (relPath != null && !nodePathObjectIdMap.ContainsKey(relPath))
            {

              string className = WmiClasses.WmiClassBase.GetPropertyValue(one, "__class");

              if (className != null)
              {
                // Workaround for "bug-like" detection data:
                // (accidentely more WmiMonitorIDs returned from one monitor)
                if (className.ToLower() == "win32_desktopmonitor" && WmiMonitorIdClassIsPresent(hwNode))
                {
                  continue;
                }

                long id = WmiClasses.WmiClassBase.StoreClassToDb(className, DetectId, one, detectionRepository, logger);

                // Ids of 0 or less, as from IgnoredWmiClass, are not recorded, so associators
                // naming them are dropped.
                if (id > 0)
                {
                  nodePathObjectIdMap.Add(relPath, id);
                }
              }
            }
          }
        }
      }

      XmlNodeList associators = hwNode.SelectNodes("associator");
      if (associators != null)
      {
        foreach (XmlNode one in associators)
        {
          tblWbemObjectRel objectRelation = new tblWbemObjectRel();

          string objectRelPath1 = WmiClasses.WmiClassBase.GetPropertyValue(one, "__relpath1");
          if (objectRelPath1 != null && nodePathObjectIdMap.ContainsKey(objectRelPath1))
          {
            objectRelation.lintWbemObjectId1 = (int)nodePathObjectIdMap[objectRelPath1];

            string objectRelPath2 = WmiClasses.WmiClassBase.GetPropertyValue(one, "__relpath2");
            if (objectRelPath2 != null && nodePathObjectIdMap.ContainsKey(objectRelPath2))
            {
              objectRelation.lintWbemObjectId2 = (int)nodePathObjectIdMap[objectRelPath2];

              detectionRepository.StoreWbemObjectRelation(objectRelation);
            }
          }
        }
      }

      detectionRepository.UpdateWbemObjectDescriptions(DetectId);

      return true;
    }

    private static bool WmiMonitorIdClassIsPresent(XmlNode hwDataNode)
    {
      return hwDataNode.SelectSingleNode("objectlist/object/property[@name='__class' and .='WmiMonitorID']") != null;
    }

    private void LoadSwData(CancellationToken cancellationToken)
    {
      XmlNode swNode = SelectSingleNode("answer/anslist/ans/bindata");

      if (swNode == null)
      {
        throw new NullReferenceException("XML SW data node is NULL");
      }

      Software.SwData swData = new Software.SwData(cancellationToken);
      swData.LoadFromXml(swNode);

      swData.Store(DetectId, detectionRepository);
    }

    /// <summary>
    /// Stores each message under the detect, then sets the detect status from the highest message
    /// type, starting from Info so an empty list yields the Info status.
    /// </summary>
    private void StoreMessageList()
    {
      var maxKind = DetectionMessage.MessageType.Info;

      foreach (var one in Messages)
      {
        detectionRepository.StoreMessage(
          DetectId,
          CreatedDate,
          (int)one.LogKind,
          one.LogMessage,
          PersonId);

        if (one.Type > maxKind)
        {
          maxKind = one.Type;
        }
      }

      detectionRepository.UpdateDetectStatus(DetectId, (int)DetectionMessage.MessageTypeToDetectStatus(maxKind));
    }

    public static string EncodeInvalidXmlChars(MemoryStream xmlStream)
    {
      // The whole buffer is decoded as UTF-16 little-endian.
      string xmlString = Encoding.Unicode.GetString(xmlStream.ToArray());

      if (string.IsNullOrEmpty(xmlString))
        return xmlString;

      int xmlStringLength = xmlString.Length;
      var sb = new StringBuilder(xmlStringLength);
      // A leading byte-order mark is skipped; otherwise the loop starts at the first character.
      for (int index = xmlString[0] == '\uFEFF' ? 1 : 0; index < xmlStringLength; index++)
      {
        if (XmlConvert.IsXmlChar(xmlString[index]))
        {
          sb.Append(xmlString[index]);
        }
        else if ((index + 1 < xmlStringLength) && XmlConvert.IsXmlSurrogatePair(xmlString[index + 1], xmlString[index]))
        {
          sb.Append(xmlString[index]);
          sb.Append(xmlString[index + 1]);
          index++;
        }
        else
        {
          // Anything else becomes a decimal character reference, e.g. U+0001 becomes &#1;.
          string ccc_char = "&#" + ((int)xmlString[index]) + ";";
          sb.Append(ccc_char);
        }
      }

      return sb.ToString();
    }

    private void LoadXmlData(bool loadComputerInfo)
    {
      if (loadComputerInfo)
      {
        Win32ComputerSystemExists = SelectSingleNode("answer/anslist/ans/data/objectlist/object/property[@name=\"__class\" and .=\"Win32_ComputerSystem\"]") != null;

        ComputerName = ElementStringValue("answer/creation/compaddr");
        // Taken from the first Win32_ComputerSystem object whose domain is non-empty, otherwise
        // empty.
        Domain = ElementStringValue("answer/anslist/ans/data/objectlist/object[property[@name=\"__class\" and .=\"Win32_ComputerSystem\"] and property[@name=\"domain\" and .!=\"\"]]/property[@name=\"domain\"]");
      }
      else
      {
        Win32ComputerSystemExists = true;
      }

      // Parsing uses the current culture; a missing date or kind node yields an empty string,
      // which makes Parse throw.
      CreatedDate = DateTime.Parse(ElementStringValue("answer/creation/datetime"));
      Kind = (Detection.Kind)(int.Parse(ElementStringValue("answer/anslist/ans/task/kind")));

      if (Kind == Detection.Kind.Software)
      {
        XmlNode swDetectTypeFull = SelectSingleNode("answer/anslist/ans/task/swfull");
        if (swDetectTypeFull != null)
        {
          // Only swfull equal to 1 marks a full detection; the include and exclude masks are read
          // only when swfull exists.
          IsFullSwDetection = int.Parse(swDetectTypeFull.InnerText) == 1;

          SwIncludeMask = ElementStringValue("answer/anslist/ans/task/swinclude");
          SwExcludeMask = ElementStringValue("answer/anslist/ans/task/swexclude");
        }
      }

      LoadMessageList();
    }

    private void LoadMessageList()
    {
      string xpath = "answer/anslist/ans/msg";
      XmlNodeList msgNodes = SelectNodes(xpath);
      if (msgNodes == null)
      {
        throw new NullReferenceException(xpath);
      }

      foreach (XmlNode one in msgNodes)
      {
        Messages.Add(new DetectionMessage(one));
      }
    }

    private string ElementStringValue(string xpath)
    {
      // Returns the first match's text, or an empty string when the path matches nothing.
      XmlNode node = SelectSingleNode(xpath);
      if (node == null)
      {
        return string.Empty;
      }

      return node.InnerText;
    }
  }
}
