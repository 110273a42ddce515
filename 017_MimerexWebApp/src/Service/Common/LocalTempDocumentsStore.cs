/*
 * Keeps uploaded documents on local disk in a folder under the system temp path, with one
 * subfolder per directory GUID. Each document there is a binary file named by its GUID, next to a
 * sidecar file (same path plus InfoExtension) that holds the document serialized as JSON.
 * UploadDocument writes the sidecar through SaveUploadInfo first and then writes the bytes to the
 * path without the extension. GetFiles and GetFileNames find documents only through files matching
 * "*.uploadinfo", so a document is listed only once its info file exists. Remove and RemoveAll
 * delete files or whole subfolders, and CleanUp drops subfolders on a background task once they
 * have gone unaccessed for a given time.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Common;
using System.Text.Json;

namespace Mimerex.WebApp.Service.Common
{
    public class LocalTempDocumentsStore : DocumentStore
    {
        /// <summary>
        /// The root is recomputed from Path.GetTempPath on each access. Every subfolder created by
        /// this class lives directly under it, which is what DeleteOldDirectories scans.
        /// </summary>
        private static string UploadDirectoryPath => Path.Combine(Path.GetTempPath(), "async-upload");

        /// <summary>
        /// Creates the subfolder if needed and makes a new GUID for the document. It then writes
        /// the document's JSON to the sidecar file and returns that GUID. Any failure is logged and
        /// rethrown, so callers never get an id whose info file was not written.
        /// </summary>
        public override Guid SaveUploadInfo(StreamedDocument document, Guid directoryId)
        {
            try
            {
                var id = Guid.NewGuid();
                var directoryPath = GetDirectoryPath(directoryId);
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }
                // FilePath is set before serialization so the stored JSON carries the binary's
                // path. Get later reads that JSON, and GetStream opens this path.
                document.FilePath = GetFilePath(directoryId, id);
                // CreateText overwrites any existing file, but the id is freshly generated, so an
                // existing info file is not expected here.
                var infoFile = File.CreateText(document.FilePath + InfoExtension);
                infoFile.Write(JsonSerializer.Serialize(document));
                infoFile.Close();
                return id;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Upload info for {fileName} could not be saved in directory {directoryId}.", document.sDocument, directoryId);
                throw;
            }
        }

        /// <summary>
        /// The info file is written before the binary, so if the copy fails the info file is left
        /// behind and the document is still listed by GetFiles. Errors are logged and rethrown.
        /// </summary>
        public override Guid UploadDocument(Guid directoryId, StreamedDocument document, Stream stream)
        {
            try
            {
                var id = SaveUploadInfo(document, directoryId);
                var path = GetFilePath(directoryId, id);
                using (var binaryStream = System.IO.File.Create(path))
                {
                    // Rewinding copies the whole stream whatever the caller's position. A
                    // non-seekable stream throws here, and that exception is logged and rethrown.
                    stream.Position = 0;
                    stream.CopyTo(binaryStream);
                    return id;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Document {fileName} could not be uploaded into directory {directoryId}", document.sDocument, directoryId);
                throw;
            }
        }

        /// <summary>
        /// Returns true when the subfolder is already gone. File.Delete does not throw for a
        /// missing file in an existing folder, so removing an unknown id also returns true. Only
        /// I/O or permission errors give false.
        /// </summary>
        public override bool Remove(Guid directoryId, Guid fileId)
        {
            var directoryPath = GetDirectoryPath(directoryId);
            if (!Directory.Exists(directoryPath))
            {
                return true;
            }

            var filePath = GetFilePath(directoryId, fileId);
            try
            {
                System.IO.File.Delete(filePath);
                System.IO.File.Delete(filePath + InfoExtension);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "File {path} could not be removed.", filePath);
                return false;
            }
        }

        /// <summary>
        /// Deletes the subfolder recursively, taking binaries and info files together. A missing
        /// folder counts as success.
        /// </summary>
        public override bool RemoveAll(Guid directoryId)
        {
            var directoryPath = GetDirectoryPath(directoryId);
            if (!Directory.Exists(directoryPath))
            {
                return true;
            }

            try
            {
                System.IO.Directory.Delete(directoryPath, recursive: true);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Directory {directoryPath} could not be deleted.", directoryPath);
                return false;
            }
        }

        /// <summary>
        /// Keys are the info file names with the extension removed, e.g. "&lt;guid&gt;.uploadinfo"
        /// gives "&lt;guid&gt;". A matching file whose name is not a GUID makes Guid.Parse throw,
        /// and the exception propagates to the caller.
        /// </summary>
        public override Dictionary<Guid, StreamedDocument> GetFiles(Guid directoryId)
        {
            var result = new Dictionary<Guid, StreamedDocument>();
            var directoryPath = GetDirectoryPath(directoryId);
            if (!Directory.Exists(directoryPath))
            {
                return result;
            }
            foreach (var filePath in System.IO.Directory.GetFiles(directoryPath, "*.uploadinfo"))
            {
                var fileName = Path.GetFileNameWithoutExtension(filePath);
                var document = StreamedDocument.FromJson(this, System.IO.File.ReadAllText(filePath));

                result.Add(Guid.Parse(fileName), document);
            }
            return result;
        }

        /// <summary>
        /// Yields the same keys as GetFiles without reading or deserializing any info file, and an
        /// empty list for a missing folder.
        /// </summary>
        public override List<Guid> GetFileNames(Guid directoryId)
        {
            var directoryPath = GetDirectoryPath(directoryId);
            if (!Directory.Exists(directoryPath))
            {
                return [];
            }
            return Directory.GetFiles(directoryPath, "*.uploadinfo")
                .Select(f =>
                {
                    var fileName = Path.GetFileNameWithoutExtension(f);
                    return Guid.Parse(fileName);
                }).ToList();
        }

        /// <summary>
        /// Only the info file is checked. A document whose binary is missing still loads here, and
        /// GetStream then returns null for it.
        /// </summary>
        public override StreamedDocument Get(Guid directoryId, Guid fileId)
        {
            var infoFilePath = GetFilePath(directoryId, fileId) + InfoExtension;
            if (!System.IO.File.Exists(infoFilePath))
            {
                throw new FileNotFoundException($"File with ID {fileId} not found in directory {directoryId}.", fileId.ToString());
            }
            var document = StreamedDocument.FromJson(this, System.IO.File.ReadAllText(infoFilePath));
            return document;
        }
        /// <summary>
        /// Returns null when the document has no path, or when its file is missing (a warning is
        /// logged for the latter). The caller owns the returned read-only stream, which other
        /// readers may share.
        /// </summary>
        public override Stream GetStream(StreamedDocument document)
        {
            if (string.IsNullOrEmpty(document.FilePath))
            {
                return null;
            }
            if (!System.IO.File.Exists(document.FilePath))
            {
                Logger.Warn("File {filePath} does not exist.", document.FilePath);
                return null;
            }
            return System.IO.File.Open(document.FilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        /// <summary>
        /// A document without a path is given one in a brand-new random subfolder. The bytes are
        /// written only when no file exists at the path, so an existing file is never overwritten.
        /// </summary>
        public override void SaveDocumentData(StreamedDocument document)
        {
            document.FilePath ??= GetTempFilePath();
            if (!System.IO.File.Exists(document.FilePath))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(document.FilePath));
                System.IO.File.WriteAllBytes(document.FilePath, document.oDocument);
            }
        }

        /// <summary>
        /// Returns at once. The scan runs on the thread pool, and nothing observes its result or
        /// its exceptions.
        /// </summary>
        public override void CleanUp(TimeSpan time)
        {
            _ = Task.Run(() => DeleteOldDirectories(time));
        }

        private static string GetDirectoryPath(Guid directoryId) => Path.Combine(UploadDirectoryPath, directoryId.ToString());

        private static string GetFilePath(Guid directoryId, Guid fileId) => Path.Combine(GetDirectoryPath(directoryId), fileId.ToString());

        /// <summary>
        /// Both GUIDs are new, so each temp file gets its own subfolder. That subfolder is later
        /// removed by CleanUp like any upload folder.
        /// </summary>
        private static string GetTempFilePath()
        {
            var id = Guid.NewGuid();
            var fileId = Guid.NewGuid();
            return GetFilePath(id, fileId);
        }

        /// <summary>
        /// Only direct subfolders of the root are checked. For example, with time = 2 hours at
        /// 14:00 the threshold is 12:00, and folders last accessed before then are deleted. The
        /// result depends on the file system updating access times.
        /// </summary>
        private static void DeleteOldDirectories(TimeSpan time)
        {
            var directory = UploadDirectoryPath;
            if (!Directory.Exists(directory))
            {
                return;
            }
            var threshold = DateTime.Now - time;
            var subdirectories = Directory.GetDirectories(directory);
            foreach (var subdirectory in subdirectories)
            {
                var dirInfo = new DirectoryInfo(subdirectory);
                if (dirInfo.LastAccessTime < threshold)
                {
                    try
                    {
                        // An exception thrown while starting the deletion is logged, and the loop
                        // moves on to the next folder.
                        dirInfo.DeleteAsync();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "Directory {directoryPath} could not be deleted.", subdirectory);
                    }
                }
            }
        }

        /// <summary>
        /// Sums the binary sizes of the given directories; the total is capped at int.MaxValue when
        /// several directories together pass it.
        /// </summary>
        public override int GetTotalSize(IEnumerable<Guid> directoryIds)
        {
            // The total is a long, so adding several capped folder sizes cannot overflow. For
            // example, two folders at int.MaxValue each sum to 4294967294, which is then capped.
            long totalBytes = 0;

            foreach (var directoryId in directoryIds)
            {
                totalBytes += GetSingleFolderSize(directoryId);
            }

            return (totalBytes > int.MaxValue) ? int.MaxValue : (int)totalBytes;
        }
        /// <summary>
        /// Counts only files directly in the folder, not in nested folders, and skips info files by
        /// a case-insensitive suffix match. A missing folder counts as 0, and files whose size
        /// cannot be read are logged and left out.
        /// </summary>
        private int GetSingleFolderSize(Guid directoryId)
        {
            var directoryPath = GetDirectoryPath(directoryId);
            if (!Directory.Exists(directoryPath))
            {
                return 0;
            }

            long totalBytes = 0;

            // Enumerate all files in the directory
            foreach (var filePath in Directory.EnumerateFiles(directoryPath))
            {
                if (filePath.EndsWith(InfoExtension, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                try
                {
                    var info = new FileInfo(filePath);
                    totalBytes += info.Length;
                }
                catch (Exception ex)
                {
                    // File might be inaccessible or locked
                    Logger.Warn(ex, "Could not read size for file {file}.", filePath);
                }
            }

            // Return as int, capped when the directory size exceeds 2GB
            return (totalBytes > int.MaxValue) ? int.MaxValue : (int)totalBytes;
        }
    }
}
