using Mimerex.API.Common.Model.Database;
using System.Xml;

namespace Mimerex.API.AM.Model.Detection;

/// <summary>
/// One message the scanner wrote into an XML scan ("answer/anslist/ans/msg"): a child element
/// "kind" with the diary kind id (tblLog.lintLogKindId) and "text" with the message. The severity
/// follows the kind, and the scan's detect status follows the most severe message.
/// </summary>
public class DetectionMessage
{
    public enum MessageType
    {
        Info = 0,
        Warning = 1,
        Error = 2
    }

    public Log.Kind LogKind { get; }
    public string LogMessage { get; }
    public MessageType Type { get; }

    public DetectionMessage(XmlNode msgNode)
    {
        LogKind = int.TryParse(msgNode.SelectSingleNode("kind")?.InnerText, out var kind) ? (Log.Kind)kind : Log.Kind.Info;
        LogMessage = msgNode.SelectSingleNode("text")?.InnerText ?? msgNode.InnerText;
        Type = LogKind switch
        {
            Log.Kind.Error => MessageType.Error,
            Log.Kind.Warning or Log.Kind.ComputerOff => MessageType.Warning,
            _ => MessageType.Info
        };
    }

    /// <summary>
    /// Errors mark the scan failed; infos and warnings leave it imported.
    /// </summary>
    public static int MessageTypeToDetectStatus(MessageType type)
    {
        return type == MessageType.Error ? (int)DetectStatusCode.Failed : (int)Detection.Status.Imported;
    }
}
