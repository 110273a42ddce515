/*
 * Holds one scanned file, read either from a binary detection archive or from a JSON dictionary.
 * From its name, extension, size and version resources it builds a lowercase CSV signature and the
 * SHA-1 hash of that signature. Both constructors fill each property once and split Name and
 * Extension from Filename at the end. Reading CsvSignature is what sets Hash, so read it before
 * StoreFile or IsHashEqual if they are to see this file's hash. StoreFile returns the new file id,
 * and StoreDetFile needs that id to link the file, with its folder path, dates and run data, to a
 * detection.
 */
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Model.Detection.Software
{
    class DetectionFile
    {
        public string Filename { get; private set; }
        public uint Size { get; private set; }
        public DateTime CreatedDate { get; private set; }
        public DateTime ModifiedDate { get; private set; }
        public DateTime AccessedDate { get; private set; }
        public uint Attributes { get; private set; }
        /// <summary>
        /// Filled only from archives of version UnicodeWithDuration; the JSON constructor sets it
        /// to 0, and neither store method writes it.
        /// </summary>
        public float DurationDays { get; private set; }
        /// <summary>
        /// Stays null when the archive is older than version Unicode, since the run data is not
        /// read then.
        /// </summary>
        public DateTime? LastRun { get; private set; }
        public int RunCount { get; private set; }
        public Software.FileVersionInfo FileVersionInfo { get; private set; }

        public string Name { get; private set; }
        public string Extension { get; private set; }
        /// <summary>
        /// Each read rebuilds the signature and recomputes Hash as a side effect, so this is not a
        /// plain getter.
        /// </summary>
        public string CsvSignature
        {
            get
            {
                var csvSig = GetCsvSignature();
                Hash = CalculateHash(csvSig);
                return csvSig;
            }
        }
        /// <summary>
        /// Until CsvSignature is first read, this is a freshly allocated 20-byte array, the SHA-1
        /// length, and not a hash of this file.
        /// </summary>
        public byte[] Hash { get; private set; } = new byte[20];

        /// <summary>
        /// Folder path given by the caller; StoreDetFile cuts it to 255 characters when storing.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Fields go in a fixed order: name, extension and size, then for each locale the locale
        /// key and eight version strings, then the four fixed version words. StoreFile keeps
        /// LegalCopyright, LegalTrademarks, PrivateBuild and SpecialBuild, but they are not part of
        /// the signature, so files that differ only there hash equal. Example: Setup.EXE of 1024
        /// bytes with no version info gives "setup";"exe";1024;
        /// </summary>
        private string GetCsvSignature()
        {
            var result = CsvFormat(Name);
            result += CsvFormat(Extension);
            result += $"{Size};";

            if (FileVersionInfo != null)
            {
                if (FileVersionInfo.FileStringInfoMap != null)
                {
                    foreach (var locale in FileVersionInfo.FileStringInfoMap.Keys)
                    {
                        FileStringInfo fsi = FileVersionInfo.FileStringInfoMap[locale];
                        result += $"{locale};";
                        result += CsvFormat(fsi.GetString(FileStringInfo.StringType.Comments));
                        result += CsvFormat(fsi.GetString(FileStringInfo.StringType.CompanyName));
                        result += CsvFormat(fsi.GetString(FileStringInfo.StringType.FileDescription));
                        result += CsvFormat(fsi.GetString(FileStringInfo.StringType.FileVersion));
                        result += CsvFormat(fsi.GetString(FileStringInfo.StringType.InternalName));
                        result += CsvFormat(fsi.GetString(FileStringInfo.StringType.OriginalFilename));
                        result += CsvFormat(fsi.GetString(FileStringInfo.StringType.ProductName));
                        result += CsvFormat(fsi.GetString(FileStringInfo.StringType.ProductVersion));
                    }
                }

                // The fixed version words are appended once, after all locales, and are written as
                // signed int values.
                result += $"{(int)FileVersionInfo.FixedFileInfo.dwFileVersionLS};";
                result += $"{(int)FileVersionInfo.FixedFileInfo.dwFileVersionMS};";
                result += $"{(int)FileVersionInfo.FixedFileInfo.dwProductVersionLS};";
                result += $"{(int)FileVersionInfo.FixedFileInfo.dwProductVersionMS};";
            }

            // Lowercasing the whole string makes the signature and its hash ignore case in names
            // and version strings.
            return result.ToLower();
        }

        /// <summary>
        /// Null or empty text becomes a bare ; so both give the same field. Anything else is quoted
        /// with inner quotes doubled, so a"b becomes "a""b";
        /// </summary>
        private static string CsvFormat(string value)
        {
            return (value == null || value.Length == 0 ? ";" : ($"\"{value.Replace("\"", "\"\"")}\";"));
        }

        /// <summary>
        /// Hashes the UTF-16 little-endian bytes of the signature into 20 bytes; changing the
        /// encoding or the lowercasing would change every stored hash.
        /// </summary>
        private static byte[] CalculateHash(string csvSig)
        {
            return System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.Unicode.GetBytes(csvSig));
        }

        /// <summary>
        /// Reads fields in the archive's exact order; reordering or skipping a read would shift
        /// every later field, including those of the files that follow.
        /// </summary>
        public DetectionFile(DetectionArchive ar, string path)
        {
            Filename = ar.ReadString();
            Size = ar.ReadUint();
            CreatedDate = FileTimeToDateTime(ar.ReadLong());
            ModifiedDate = FileTimeToDateTime(ar.ReadLong());
            AccessedDate = FileTimeToDateTime(ar.ReadLong());
            Attributes = ar.ReadUint();
            // Duration is read only for exactly this version, while the run data below is read for
            // any version at or above Unicode.
            if (ar.ArchiveVersion == DetectionArchive.Version.UnicodeWithDuration)
            {
                DurationDays = ar.ReadFloat();
            }
            if (ar.ArchiveVersion >= DetectionArchive.Version.Unicode)
            {
                LastRun = ar.ReadCOleDateTime();
                RunCount = ar.ReadInt();
            }
            // Version info follows only when the next object tag says so; otherwise
            // FileVersionInfo stays null and the signature ends after the size.
            if (ar.ReadObjectType() == DetectionArchive.ObjectType.FileVerInfo)
            {
                FileVersionInfo = new FileVersionInfo(ar);
            }

            // GetExtension keeps the leading dot, which Replace removes, so archive.tar.gz gives
            // Name archive.tar and Extension gz; a name without a dot gives an empty Extension.
            Name = System.IO.Path.GetFileNameWithoutExtension(Filename);
            Extension = System.IO.Path.GetExtension(Filename).Replace(".", "");
            Path = path;
        }

        /// <summary>
        /// JSON input carries no duration, so DurationDays is fixed at 0; the final Name, Extension
        /// and Path steps match the archive constructor.
        /// </summary>
        public DetectionFile(Dictionary<string, object> fileDict, string path)
        {
            Filename = ScanJsonHelper.GetValue<string>(fileDict, "Filename");
            Size = ScanJsonHelper.GetValue<uint>(fileDict, "Size");
            CreatedDate = ScanJsonHelper.GetValue<DateTime>(fileDict, "Created");
            ModifiedDate = ScanJsonHelper.GetValue<DateTime>(fileDict, "Modified");
            AccessedDate = ScanJsonHelper.GetValue<DateTime>(fileDict, "Accessed");
            Attributes = ScanJsonHelper.GetValue<uint>(fileDict, "Attributes");
            DurationDays = 0;
            LastRun = ScanJsonHelper.GetValue<DateTime?>(fileDict, "LastRun");
            RunCount = ScanJsonHelper.GetValue<int>(fileDict, "RunCount");
            FileVersionInfo = ScanJsonHelper.ExtractFileVersionInfo(fileDict, "FileVerInfo");

            Name = System.IO.Path.GetFileNameWithoutExtension(Filename);
            Extension = System.IO.Path.GetExtension(Filename).Replace(".", "");
            Path = path;
        }

        /// <summary>
        /// FromFileTime converts to local time and throws for negative or too large values; those
        /// become DateTime.MinValue, which StoreDetFile then stores as null.
        /// </summary>
        private DateTime FileTimeToDateTime(long fileTime)
        {
            try
            {
                return DateTime.FromFileTime(fileTime);
            }
            catch (ArgumentOutOfRangeException)
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// The file row is inserted first because its returned id keys the version info row and one
        /// string info row per locale. No version rows are written when FileVersionInfo is null.
        /// The row takes whatever Hash holds at that moment.
        /// </summary>
        public long StoreFile(IDetectionRepository repository)
        {
            var file = new tblFile
            {
                txtName = this.Name,
                txtExt = this.Extension,
                intSize = (int)this.Size,
                Hash = this.Hash
            };
            var fileId = repository.InsertFile(file);

            if (FileVersionInfo != null)
            {
                var fileVerInfo = new tblFileVerInfo
                {
                    lintFileId = (int)fileId,
                    intFileVersionMS = (int)FileVersionInfo.FixedFileInfo.dwFileVersionMS,
                    intFileVersionLS = (int)FileVersionInfo.FixedFileInfo.dwFileVersionLS,
                    intProductVersionMS = (int)FileVersionInfo.FixedFileInfo.dwProductVersionMS,
                    intProductVersionLS = (int)FileVersionInfo.FixedFileInfo.dwProductVersionLS,
                    intFileFlagsMask = (int)FileVersionInfo.FixedFileInfo.dwFileFlagsMask,
                    intFileFlags = (int)FileVersionInfo.FixedFileInfo.dwFileFlags,
                    intFileOS = (int)FileVersionInfo.FixedFileInfo.dwFileOS,
                    intFileType = (int)FileVersionInfo.FixedFileInfo.dwFileType,
                    intFileSubtype = (int)FileVersionInfo.FixedFileInfo.dwFileSubtype,
                    intFileDateMS = (int)FileVersionInfo.FixedFileInfo.dwFileDateMS,
                    intFileDateLS = (int)FileVersionInfo.FixedFileInfo.dwFileDateLS
                };
                repository.InsertFileVerInfo(fileVerInfo);

                if (FileVersionInfo.FileStringInfoMap != null)
                {
                    foreach (var locale in FileVersionInfo.FileStringInfoMap.Keys)
                    {
                        var fileStringInfo = FileVersionInfo.FileStringInfoMap[locale];
                        var fileStringInfoModel = new tblFileStringInfo
                        {
                            lintFileId = (int)fileId,
                            intLanguage = locale,
                            intCodePage = (int)fileStringInfo.Codepage,
                            txtComments = fileStringInfo.GetString255(FileStringInfo.StringType.Comments),
                            txtCompanyName = fileStringInfo.GetString255(FileStringInfo.StringType.CompanyName),
                            txtFileDescription = fileStringInfo.GetString255(FileStringInfo.StringType.FileDescription),
                            txtFileVersion = fileStringInfo.GetString255(FileStringInfo.StringType.FileVersion),
                            txtInternalName = fileStringInfo.GetString255(FileStringInfo.StringType.InternalName),
                            txtLegalCopyright = fileStringInfo.GetString255(FileStringInfo.StringType.LegalCopyright),
                            txtLegalTrademarks = fileStringInfo.GetString255(FileStringInfo.StringType.LegalTrademarks),
                            txtOriginalFilename = fileStringInfo.GetString255(FileStringInfo.StringType.OriginalFilename),
                            txtPrivateBuild = fileStringInfo.GetString255(FileStringInfo.StringType.PrivateBuild),
                            txtProductName = fileStringInfo.GetString255(FileStringInfo.StringType.ProductName),
                            txtProductVersion = fileStringInfo.GetString255(FileStringInfo.StringType.ProductVersion),
                            txtSpecialBuild = fileStringInfo.GetString255(FileStringInfo.StringType.SpecialBuild),
                        };
                        repository.InsertFileStringInfo(fileStringInfoModel);
                    }
                }
            }
            // Returned as long, though every row written here stores it cast to int.
            return fileId;
        }

        /// <summary>
        /// fileId must come from StoreFile. Dates earlier than SQL Server datetime can hold,
        /// including the MinValue from FileTimeToDateTime, and a null LastRun are all stored as
        /// null.
        /// </summary>
        internal void StoreDetFile(long fileId, int detectId, IDetectionRepository repository)
        {
            var detFile = new tblDetFile
            {
                lintDetectId = detectId,
                lintFileId = (int)fileId,
                txtFolderPath = (Path.Length > 255 ? Path.Substring(0, 255) : Path),
                dteCreated = CreatedDate >= System.Data.SqlTypes.SqlDateTime.MinValue.Value ? CreatedDate : default(DateTime?),
                dteAccessed = AccessedDate >= System.Data.SqlTypes.SqlDateTime.MinValue.Value ? AccessedDate : default(DateTime?),
                dteModified = ModifiedDate >= System.Data.SqlTypes.SqlDateTime.MinValue.Value ? ModifiedDate : default(DateTime?),
                intAttribs = (int)Attributes,
                LastRun = LastRun >= System.Data.SqlTypes.SqlDateTime.MinValue.Value ? LastRun : default(DateTime?),
                RunCount = RunCount,
            };

            repository.InsertDetFile(detFile);
        }

        /// <summary>
        /// The same array instance, including both null, returns true; one null or a different
        /// length returns false; otherwise the bytes are compared in order and the first difference
        /// returns false.
        /// </summary>
        public bool IsHashEqual(byte[] hash)
        {
            if (this.Hash == hash)
            {
                return true;
            }
            if (this.Hash == null || hash == null)
            {
                return false;
            }
            if (this.Hash.Length != hash.Length)
            {
                return false;
            }
            for (var i = 0; i < this.Hash.Length; i++)
            {
                if (this.Hash[i] != hash[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
