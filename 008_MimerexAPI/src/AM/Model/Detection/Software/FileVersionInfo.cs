namespace Mimerex.API.AM.Model.Detection.Software;

/// <summary>
/// The version resource of a scanned file: the fixed part (VS_FIXEDFILEINFO) and its string
/// tables by language. In the archive: the 11 fixed fields as uints, the number of string tables
/// (int), then per table its language (int), code page (uint) and the strings in StringType order.
/// In a JSON scan: one string table (Language) and the major/minor version words.
/// </summary>
public class FileVersionInfo
{
    public struct FixedFileInfoStruct
    {
        public uint dwFileVersionMS;
        public uint dwFileVersionLS;
        public uint dwProductVersionMS;
        public uint dwProductVersionLS;
        public uint dwFileFlagsMask;
        public uint dwFileFlags;
        public uint dwFileOS;
        public uint dwFileType;
        public uint dwFileSubtype;
        public uint dwFileDateMS;
        public uint dwFileDateLS;
    }

    public FixedFileInfoStruct FixedFileInfo;

    public Dictionary<int, FileStringInfo> FileStringInfoMap { get; } = [];

    public FileVersionInfo(DetectionArchive ar)
    {
        FixedFileInfo.dwFileVersionMS = ar.ReadUint();
        FixedFileInfo.dwFileVersionLS = ar.ReadUint();
        FixedFileInfo.dwProductVersionMS = ar.ReadUint();
        FixedFileInfo.dwProductVersionLS = ar.ReadUint();
        FixedFileInfo.dwFileFlagsMask = ar.ReadUint();
        FixedFileInfo.dwFileFlags = ar.ReadUint();
        FixedFileInfo.dwFileOS = ar.ReadUint();
        FixedFileInfo.dwFileType = ar.ReadUint();
        FixedFileInfo.dwFileSubtype = ar.ReadUint();
        FixedFileInfo.dwFileDateMS = ar.ReadUint();
        FixedFileInfo.dwFileDateLS = ar.ReadUint();

        int tables = ar.ReadInt();
        for (int i = 0; i < tables; i++)
        {
            int language = ar.ReadInt();
            var fsi = new FileStringInfo { Codepage = ar.ReadUint() };
            foreach (FileStringInfo.StringType type in Enum.GetValues<FileStringInfo.StringType>())
            {
                fsi.SetString(type, ar.ReadString());
            }
            FileStringInfoMap[language] = fsi;
        }
    }

    /// <param name="values">The scan's file version entry, keys in PascalCase.</param>
    public FileVersionInfo(Dictionary<string, object> values)
    {
        FixedFileInfo.dwFileVersionMS = ScanJsonHelper.GetValue<uint>(values, "FileVersionMajor");
        FixedFileInfo.dwFileVersionLS = ScanJsonHelper.GetValue<uint>(values, "FileVersionMinor");
        FixedFileInfo.dwProductVersionMS = ScanJsonHelper.GetValue<uint>(values, "ProductVersionMajor");
        FixedFileInfo.dwProductVersionLS = ScanJsonHelper.GetValue<uint>(values, "ProductVersionMinor");

        var fsi = new FileStringInfo();
        foreach (FileStringInfo.StringType type in Enum.GetValues<FileStringInfo.StringType>())
        {
            fsi.SetString(type, ScanJsonHelper.GetValue<string>(values, type.ToString()));
        }
        FileStringInfoMap[ScanJsonHelper.GetValue<int>(values, "Language")] = fsi;
    }
}
