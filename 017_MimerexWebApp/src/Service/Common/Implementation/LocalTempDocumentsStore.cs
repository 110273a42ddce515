/*
 * Keeps uploaded documents as files under a per-directory folder in the system temp path. Each
 * document gets a random file id; its bytes go in a file named by that id, and its metadata is
 * written as JSON beside it, with InfoExtension appended to the name. UploadDocument calls
 * SaveUploadInfo first, which creates the folder and sets FilePath, and only then writes the
 * content, so the info file exists before the data file. Listing and lookup read the info files
 * back through StreamedDocument.FromJson, while GetStream opens content by the document's
 * FilePath. Removal, size totals and CleanUp all work on the folder layout built by
 * GetDirectoryPath and GetFilePath.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Common;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.Common.Implementation
{
    public class LocalTempDocumentsStore : DocumentStore
    {
        /// <summary>
        /// Root for every store folder. It is evaluated on each access, so it follows the current
        /// temp path; the layout under it is async-upload/{directoryId}/{fileId}.
        /// </summary>
        private static string UploadDirectoryPath => Path.Combine(Path.GetTempPath(), "async-upload");

        public override Guid SaveUploadInfo(StreamedDocument document, Guid directoryId)
        {
            try
            {
                // The id is generated here and returned, so callers learn the file name only from
                // the return value.
                var fileId = Guid.NewGuid();
                var directoryPath = GetDirectoryPath(directoryId);
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                // FilePath is assigned before the info is written and points at the content file
                // that UploadDocument writes next; the info file is that path plus InfoExtension.
                document.FilePath = GetFilePath(directoryId, fileId);
                string finalPath = document.FilePath + InfoExtension;
                var outFile = File.CreateText(finalPath);
                outFile.Write(JsonSerializer.Serialize(document));
                outFile.Close();
                return fileId;
            }
            catch(Exception e)
            {
                Logger.Error(e, "Upload info for {fileName} could not be saved in directory {directoryId}.", document.sDocument, directoryId);
                throw;
            }
        }

        public override Guid UploadDocument(Guid directoryId, StreamedDocument document, Stream stream)
        {
            try
            {
                // Info is saved first, so if that step throws, no content is written.
                Guid fileId = SaveUploadInfo(document, directoryId);
                string filePath = GetFilePath(directoryId, fileId);
                using (var fileStream = File.Create(filePath))
                {
                    // Rewinds the source so that a stream already read to its end is copied from
                    // the beginning; the stream must be seekable, or setting Position throws.
                    stream.Position = 0;
                    stream.CopyTo(fileStream);
                    return fileId;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Document {fileName} could not be uploaded into directory {directoryId}", document.sDocument, directoryId);
                throw;
            }
        }

        public override bool Remove(Guid directoryId, Guid fileId)
        {
            var directoryPath = GetDirectoryPath(directoryId);
            if (!Directory.Exists(directoryPath))
            {
                // A missing folder counts as success, since there is nothing to remove.
                return true;
            }

            var filePath = GetFilePath(directoryId, fileId);
            try
            {
                // File.Delete does not throw for a missing file, so an unknown id still returns
                // true; false comes only from an I/O or access error.
                File.Delete(filePath);
                File.Delete(filePath + InfoExtension);
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(e, "File {path} could not be removed.", filePath);
                return false;
            }
        }

        public override bool RemoveAll(Guid directoryId)
        {
            var directoryPath = GetDirectoryPath(directoryId);
            if (!Directory.Exists(directoryPath))
            {
                return true;
            }

            try
            {
                // Recursive deletion removes info files, content files and any subfolders in one
                // call.
                Directory.Delete(directoryPath, true);
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(e, "Directory {directoryPath} could not be deleted.", directoryPath);
                return false;
            }
        }

        public override Dictionary<Guid, StreamedDocument> GetFiles(Guid directoryId)
        {
            var dictionary = new Dictionary<Guid, StreamedDocument>();

            var directoryPath = GetDirectoryPath(directoryId);
            if (!Directory.Exists(directoryPath))
            {
                return dictionary;
            }

            // Only info files are enumerated, so a content file without its info file is not
            // listed.
            var files = Directory.GetFiles(directoryPath, $"*{InfoExtension}");
            foreach (var file in files)
            {
                var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(file);
                StreamedDocument streamedDocument = StreamedDocument.FromJson(this, File.ReadAllText(file));
                // The key comes from the info file name; Guid.Parse throws FormatException for a
                // matching name that is not a GUID, which ends the whole listing.
                dictionary.Add(Guid.Parse(fileNameWithoutExtension), streamedDocument);
            }

            return dictionary;
        }

        public override List<Guid> GetFileNames(Guid directoryId)
        {
            var directoryPath = GetDirectoryPath(directoryId);
            if (!Directory.Exists(directoryPath))
            {
                return new List<Guid>();
            }

            var files = Directory.GetFiles(directoryPath, $"*{InfoExtension}");
            return files
                .Select(f =>
                {
                    var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(f);
                    return Guid.Parse(fileNameWithoutExtension);
                })
                .ToList();
        }

        public override StreamedDocument Get(Guid directoryId, Guid fileId)
        {
            // Existence is tested on the info file only; the content file may still be absent.
            var filePath = GetFilePath(directoryId, fileId) + InfoExtension;
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException($"File with ID {fileId} not found in directory {directoryId}.", fileId.ToString());
            }
            var document = StreamedDocument.FromJson(this, File.ReadAllText(filePath));
            return document;

        }

        public override Stream GetStream(StreamedDocument document)
        {
            // Returns null for a missing path or a missing file. Otherwise the caller owns the
            // returned stream and must dispose it, and FileShare.Read lets other readers open the
            // same file meanwhile.
            if (string.IsNullOrEmpty(document.FilePath))
            {
                return null;
            }

            if (!File.Exists(document.FilePath))
            {
                Logger.Warn("File {filePath} does not exist.", document.FilePath);
                return null;
            }

            return File.Open(document.FilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public override void SaveDocumentData(StreamedDocument document)
        {
            if (document.FilePath == null)
            {
                // A fresh directory id is used here, and that directory is created before the
                // write.
                document.FilePath = GetTempFilePath();
                Directory.CreateDirectory(Path.GetDirectoryName(document.FilePath));
            }

            // An existing file is never overwritten, so a second call with changed bytes keeps the
            // first write. When FilePath was already set, its folder is not created here and must
            // already exist.
            if (!File.Exists(document.FilePath))
            {
                File.WriteAllBytes(document.FilePath, document.oDocument);
            }
        }

        public override void CleanUp(TimeSpan time)
        {
            // Returns at once; the deletion runs on a thread-pool task that is not awaited, so the
            // caller does not see when it finishes or whether it failed.
            Task.Run(() => DeleteOldDirectories(time));
        }

        private static string GetDirectoryPath(Guid directoryId)
        {
            return Path.Combine(UploadDirectoryPath, directoryId.ToString());
        }

        private static string GetFilePath(Guid directoryId, Guid fileId)
        {
            return Path.Combine(GetDirectoryPath(directoryId), fileId.ToString());
        }

        private static string GetTempFilePath()
        {
            Guid directoryId = Guid.NewGuid();
            Guid fileId = Guid.NewGuid();
            return GetFilePath(directoryId, fileId);
        }

        private static void DeleteOldDirectories(TimeSpan time)
        {
            var directoryPath = UploadDirectoryPath;
            if (!Directory.Exists(directoryPath))
            {
                return;
            }

            // Example: with time = 2 hours at 14:00 the cutoff is 12:00, so a folder last accessed
            // at 11:30 is deleted and one accessed at 12:30 is kept.
            DateTime olderThanTime = DateTime.Now - time;

            // Only direct child folders are judged, each by its own last access time.
            var directoryPaths = Directory.GetDirectories(directoryPath);
            foreach (var oldDirectoryPath in directoryPaths)
            {
                var directoryInfo = new DirectoryInfo(oldDirectoryPath);
                if (directoryInfo.LastAccessTime < olderThanTime)
                {
                    try
                    {
                        directoryInfo.DeleteAsync();
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e, "Directory {directoryPath} could not be deleted.", oldDirectoryPath);
                    }
                }
            }
        }

        /// <summary>
        /// Sum of content bytes in the given directories; an int, so the total is clamped to
        /// int.MaxValue when several large folders are added.
        /// </summary>
        public override int GetTotalSize(IEnumerable<Guid> directoryIds)
        {
            long total = 0;

            foreach (var id in directoryIds)
            {
                // Each folder is clamped to int.MaxValue before it is added, and the long sum
                // cannot wrap; two folders of 1.5 GB each give 3 GB, returned as int.MaxValue.
                total += GetSingleFolderSize(id);
            }

            return total <= int.MaxValue
                ? (int)total
                : int.MaxValue;
        }

        private int GetSingleFolderSize(Guid directoryId)
        {
            var directoryPath = GetDirectoryPath(directoryId);
            if (!Directory.Exists(directoryPath))
                return 0;

            long size = 0;

            foreach (var file in Directory.EnumerateFiles(directoryPath))
            {
                // Info files are skipped so that only content bytes count; the suffix test ignores
                // case.
                if (file.EndsWith(InfoExtension, StringComparison.OrdinalIgnoreCase))
                    continue;

                // A file that vanishes between enumeration and the Length read is logged and
                // skipped instead of failing the sum.
                try
                {
                    var fi = new FileInfo(file);
                    size += fi.Length;
                }
                catch (Exception e)
                {
                    Logger.Warn(e, "Could not read size for file {file}.", file);
                }
            }

            return size <= int.MaxValue
                ? (int)size
                : int.MaxValue;
        }
    }
}
