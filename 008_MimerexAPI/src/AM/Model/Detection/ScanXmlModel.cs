/*
 * Reads a scan answer document into a ScanInfo through fixed XPath paths. LoadInfo loads the
 * stream into a given or new XmlDocument and, when loading fails on illegal characters, repairs
 * the text and loads it again. LoadXmlData then picks out computer identity, agent data, creation
 * date, scan kind, software filters and messages. Missing elements read as empty strings through
 * ElementStringValue, so optional values stay empty, while the strictly parsed date and kind
 * throw.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Mimerex.API.AM.Model.Detection;

internal class ScanXmlModel : XmlDocument
{
    /// <summary>
    /// With loadComputerInfo false, as for software-library scans, identity comes from fixed
    /// values: the computer-system flag is set and the name is SwLibComputerName.
    /// </summary>
    internal static ScanInfo LoadXmlData(XmlDocument xml, bool loadComputerInfo, bool loadMessageList)
    {
        var info = new ScanInfo { ScanDataType = Detection.ScanDataType.Xml };
        if (loadComputerInfo)
        {
            // Computer-system presence, domain and model come from the Win32_ComputerSystem
            // object; the domain and model paths skip objects whose property is empty.
            info.Win32ComputerSystemExists = xml.SelectSingleNode("answer/anslist/ans/data/objectlist/object/property[@name=\"__class\" and .=\"Win32_ComputerSystem\"]") != null;
            info.ComputerName = ElementStringValue(xml, "answer/creation/compaddr");
            info.DnsDomain = ElementStringValue(xml, "answer/anslist/ans/data/objectlist/object[property[@name=\"__class\" and .=\"Win32_ComputerSystem\"] and property[@name=\"domain\" and .!=\"\"]]/property[@name=\"domain\"]");
            // MAC addresses are split on commas with empty parts removed, so "a,,b" gives two
            // entries and a missing element gives an empty array.
            info.AgentData = new AgentData
            {
                MimerexAgentDeviceId = ElementStringValue(xml, "answer/creation/alvaoagentdeviceid"),
                BiosSerialNumber = ElementStringValue(xml, "answer/creation/biosserialnumber"),
                MacAddresses = ElementStringValue(xml, "answer/creation/macaddresses")?.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries),
                Model = ElementStringValue(xml, "answer/anslist/ans/data/objectlist/object[property[@name=\"__class\" and .=\"Win32_ComputerSystem\"] and property[@name=\"model\" and .!=\"\"]]/property[@name=\"model\"]")
            };
            // A chassis type or scan id that is missing or not a single integer is simply not set,
            // instead of failing the load.
            if (int.TryParse(ElementStringValue(xml, "answer/anslist/ans/data/objectlist/object[property[@name=\"__class\" and .=\"Win32_SystemEnclosure\"] and property[@name=\"chassistypes\" and .!=\"\"]]/property[@name=\"chassistypes\"]"), out int chassisTypeId))
            {
                info.AgentData.ChassisTypeId = chassisTypeId;
            }
            if (int.TryParse(ElementStringValue(xml, "answer/creation/scanid"), out int scanId))
            {
                info.ScanId = scanId;
            }
        }
        else
        {
            info.Win32ComputerSystemExists = true;
            info.ComputerName = ScanProcessor.SwLibComputerName;
        }
        // Date and kind are required: a missing element yields an empty string, and the parse
        // throws.
        info.CreatedDate = DateTime.Parse(ElementStringValue(xml, "answer/creation/datetime"));
        info.ScanType = (Detection.Kind)int.Parse(ElementStringValue(xml, "answer/anslist/ans/task/kind"));

        // Software filters are read only when swfull is present; its text must parse as an
        // integer, with 1 meaning a full scan.
        if (info.ScanType == Detection.Kind.Software)
        {
            var node = xml.SelectSingleNode("answer/anslist/ans/task/swfull");
            if (node != null)
            {
                info.IsFullSwScan = int.Parse(node.InnerText) == 1;
                info.SwInclude = ElementStringValue(xml, "answer/anslist/ans/task/swinclude");
                info.SwExclude = ElementStringValue(xml, "answer/anslist/ans/task/swexclude");
            }
        }

        // Each msg node becomes a DetectionMessage, in document order.
        if (loadMessageList)
        {
            var logMsgXPath = "answer/anslist/ans/msg";
            var logMsgXmlNodes = xml.SelectNodes(logMsgXPath) ?? throw new NullReferenceException(logMsgXPath);
            foreach (XmlNode logMsgXmlNode in logMsgXmlNodes)
            {
                info.Messages.Add(new DetectionMessage(logMsgXmlNode));
            }
        }

        return info;
    }

    /// <summary>
    /// xmlDocument lets a caller receive the content in its own document, as ScanProcessor does by
    /// passing itself; null gives a fresh one.
    /// </summary>
    internal static ScanInfo LoadInfo(MemoryStream xmlStream, XmlDocument xmlDocument, bool loadComputerInfo, bool loadMsgList)
    {
        var xml = xmlDocument ?? new XmlDocument();

        try
        {
            xml.Load(xmlStream);
        }
        catch (XmlException xmlEx)
        {
            // Only this HResult triggers the repair, which reads the whole stream again as text;
            // other XML errors propagate unchanged.
            if (xmlEx.HResult == -2146232000) // illegal character in XML file
            {
                string validXmlStr = EncodeInvalidXmlChars(xmlStream);
                xml.LoadXml(validXmlStr);
            }
            else // in this case just exception
            {
                throw;
            }
        }

        ScanInfo info = LoadXmlData(xml, loadComputerInfo, loadMsgList);
        info.Status = ScanInfo.LoadStatus.Ok;

        return info;
    }

    internal static bool WmiMonitorIdClassIsPresent(XmlNode hwDataNode)
    {
        return hwDataNode.SelectSingleNode("objectlist/object/property[@name='__class' and .='WmiMonitorID']") != null;
    }

    /// <summary>
    /// Returns the first matching node's InnerText, or an empty string when nothing matches, never
    /// null.
    /// </summary>
    private static string ElementStringValue(XmlDocument xml, string xpath)
    {
        XmlNode node = xml.SelectSingleNode(xpath);
        if (node == null) return string.Empty;
        return node.InnerText;
    }

    /// <summary>
    /// Decodes the whole buffer with Encoding.Unicode (UTF-16 little-endian), whatever the stream
    /// position. Characters XML accepts are copied as they are, and any other character is replaced
    /// with a numeric character reference.
    /// </summary>
    private static string EncodeInvalidXmlChars(MemoryStream xmlStream)
    {
        string invalidXmlString = Encoding.Unicode.GetString(xmlStream.ToArray());
        if (string.IsNullOrEmpty(invalidXmlString)) return invalidXmlString;

        var length = invalidXmlString.Length;
        var validXmlString = new StringBuilder(length);

        // A leading byte-order mark is skipped; otherwise the loop starts at the first character.
        for (int i = invalidXmlString[0] == '\uFEFF' ? 1 : 0; i < length; i++)
        {
            if (XmlConvert.IsXmlChar(invalidXmlString[i]))
            {
                validXmlString.Append(invalidXmlString[i]);
            }
            else if ((i + 1 < length) && XmlConvert.IsXmlSurrogatePair(invalidXmlString[i + 1], invalidXmlString[i]))
            {
                validXmlString.Append(invalidXmlString[i]);
                validXmlString.Append(invalidXmlString[i + 1]);
                ++i;
            }
            else
            {
                // An unpaired or invalid character becomes a numeric reference such as &#1;.
                var charCode = "&#" + (int)invalidXmlString[i] + ";";
                validXmlString.Append(charCode);
            }
        }
        return validXmlString.ToString();
    }

}
