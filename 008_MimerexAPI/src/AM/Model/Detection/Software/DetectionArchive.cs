using Mimerex.API.Utils;
using System.Xml;

namespace Mimerex.API.AM.Model.Detection.Software;

/// <summary>
/// The binary software data of an XML scan ("bindata"): the element's text is the archive in
/// base64. It starts with the archive version (2 bytes); then each object starts with a one-byte
/// ObjectType tag, and tag 0 or the end of the data ends the list. Values are read with
/// ArchiveStream's readers (strings UTF-16 from the Unicode versions on).
/// </summary>
public class DetectionArchive : ArchiveStream
{
    public enum Version : short
    {
        Ansi = 1,
        Unicode = 2,
        UnicodeWithDuration = 3
    }

    public enum ObjectType : byte
    {
        None = 0,
        OsVersionInfo = 1,
        OsVersionInfoEx = 2,
        RegValue = 3,
        Folder = 4,
        File = 5,
        FileVerInfo = 6
    }

    public Version ArchiveVersion { get; }

    public DetectionArchive(XmlNode dataXmlNode)
    {
        var data = Convert.FromBase64String(dataXmlNode.InnerText.Trim());
        Write(data, 0, data.Length);
        Position = 0;
        ArchiveVersion = (Version)ReadShort();
        IsUnicode = ArchiveVersion >= Version.Unicode;
    }

    public ObjectType ReadObjectType()
    {
        var tag = ReadByte();
        return tag < 0 ? ObjectType.None : (ObjectType)tag;
    }
}
