/*
 * Stores uploaded documents in an Azure blob container and uses a LocalTempDocumentsStore behind
 * it when blob calls fail. Each document is two blobs under its directory GUID: the content at
 * "directoryId/fileId" and the JSON-serialized StreamedDocument at the same name plus
 * InfoExtension. Listings are built from the info blobs. Writes fall back to the local store on
 * error, and reads merge in or fall back to local results, so callers see files from both places.
 * The container is created at construction and again when a listing finds it missing, and CleanUp
 * deletes old blobs on a background task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Microsoft.Extensions.Configuration;
using Mimerex.WebApp.Models.Common;

namespace Mimerex.WebApp.Service.Common
{
    public partial class AzureBlobDocumentStore : DocumentStore
    {
        private readonly BlobServiceClient _blobServiceClient;
        private readonly string _containerName;
        /// <summary>
        /// The local store catches writes that fail in blob storage, and its contents are merged
        /// into every read.
        /// </summary>
        private readonly LocalTempDocumentsStore _localStore = new LocalTempDocumentsStore();

        public AzureBlobDocumentStore(IConfiguration configuration) 
        {
            // Reads the connection string named "AzureBlobAttachments"; the container name comes
            // from the "AzureBlobAttachmentsContainer" setting.
            string? connectionString = configuration.GetConnectionString("AzureBlobAttachments");
            _blobServiceClient = new BlobServiceClient(connectionString);

            _containerName = configuration.GetValue<string?>("AzureBlobAttachmentsContainer");

            // Creating the container calls storage, so an unreachable account makes the
            // constructor throw.
            EnsureContainerExists();
        }


        public override Guid SaveUploadInfo(StreamedDocument document, Guid directoryId)
        {
            try
            {
                // On any error the info is saved by the local store instead, and the ID that store
                // generates is returned.
                return SaveUploadInfoInternal(document, directoryId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Upload info for {fileName} could not be saved in Azure blob directory {directoryId}.", document.sDocument, directoryId);
                return _localStore.SaveUploadInfo(document, directoryId);
            }
        }

        private Guid SaveUploadInfoInternal(StreamedDocument document, Guid directoryId)
        {
            Guid guid = Guid.NewGuid();
            // FilePath is set before serialization, so the stored JSON carries the content blob
            // name; for example, directory d and file f give "d/f", with the info at "d/f" plus
            // InfoExtension.
            document.FilePath = GetFilePath(directoryId, guid);
            UploadText(document.FilePath + InfoExtension, JsonSerializer.Serialize(document));
            return guid;
        }

        public override Guid UploadDocument(Guid directoryId, StreamedDocument document, Stream stream)
        {
            Guid? guid = null;
            try
            {
                //upload info
                guid = SaveUploadInfoInternal(document, directoryId);
                // upload file
                UploadStream(document.FilePath, stream);
                //ok
                return guid.Value;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Document {fileName} could not be uploaded into Azure blob directory {directoryId}", document.sDocument, directoryId);
                // guid has a value only when the info upload finished; otherwise there is no blob
                // to remove.
                if (guid.HasValue)
                {
                    try
                    {
                        RemoveBlob(GetContainerClient(), GetFilePath(directoryId, guid.Value) + InfoExtension);
                    }
                    catch (Exception removeEx)
                    {
                        Logger.Error(removeEx, "Upload info {fileId} could not be removed from Azure blob directory {directoryId}", guid.Value, directoryId);
                    }
                }
                // The failed blob upload may have consumed the stream, so it is rewound when
                // possible. A non-seekable stream is passed on as it is.
                if (stream.CanSeek)
                {
                    stream.Position = 0;
                }
                // The caller gets the local store's ID, not the blob ID generated above.
                return _localStore.UploadDocument(directoryId, document, stream);
            }
        }

        public override bool Remove(Guid directoryId, Guid fileId)
        {
            // The local copy is removed first. A blob failure returns false even when the local
            // removal succeeded; otherwise the local result decides.
            bool success = _localStore.Remove(directoryId, fileId);
            try
            {
                BlobContainerClient containerClient = GetContainerClient();
                string blobName = GetFilePath(directoryId, fileId);
                // delete both info and actual file
                RemoveBlob(containerClient, blobName);
                RemoveBlob(containerClient, blobName + InfoExtension);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "File {fileId} could not be removed from Azure blob directory {directoryId}", fileId, directoryId);
                return false;
            }

            return success;
        }

        public override bool RemoveAll(Guid directoryId)
        {
            bool success = true;
            try
            {
                BlobContainerClient containerClient = GetContainerClient();
                // Gathers every blob under the directory prefix, content and info alike.
                var blobNames = GetBlobNames(containerClient, GetDirectoryPath(directoryId));

                foreach (var blobName in blobNames)
                {
                    RemoveBlob(containerClient, blobName);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Files could not be removed from Azure blob directory {directoryId}", directoryId);
                success = false;
            }

            // The local store is cleared even when the blob deletion failed, and either failure
            // makes the result false.
            if (!_localStore.RemoveAll(directoryId))
            {
                success = false;
            }

            return success;
        }

        public override Dictionary<Guid, StreamedDocument> GetFiles(Guid directoryId)
        {
            Dictionary<Guid, StreamedDocument> directory = new Dictionary<Guid, StreamedDocument>();

            try
            {
                BlobContainerClient containerClient = GetContainerClient();
                List<string> infoFiles = GetBlobNames(containerClient, GetDirectoryPath(directoryId), InfoExtension);
                foreach (string file in infoFiles)
                {
                    // An info blob named "d/f" plus InfoExtension yields "f", which is parsed as
                    // the file's GUID.
                    string fileId = Path.GetFileNameWithoutExtension(file);
                    string jsonContent = DownloadText(containerClient, file);
                    StreamedDocument streamedDocument = StreamedDocument.FromJson(this, jsonContent);
                    directory.Add(Guid.Parse(fileId), streamedDocument);
                }
            }
            catch (Azure.RequestFailedException ex) when (ex.ErrorCode == "ContainerNotFound")
            {
                Logger.Warn(ex, "Files could not be read from Azure blob directory {directoryId}. The container was not found. Creating a new one.", directoryId);
                EnsureContainerExists();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Files could not be read from Azure blob directory {directoryId}.", directoryId);
            }

            //merge
            var temps = _localStore.GetFiles(directoryId);
            foreach (var pair in temps)
            {
                // A local entry replaces a blob entry with the same ID.
                directory[pair.Key] = pair.Value;
            }

            return directory;
        }

        public override List<Guid> GetFileNames(Guid directoryId)
        {
            List<Guid> fileIds = new List<Guid>();
            try
            {
                BlobContainerClient containerClient = GetContainerClient();
                string dirPath = GetDirectoryPath(directoryId);
                string trimmedDir = (dirPath ?? string.Empty).Trim('/');
                // The trailing slash limits the prefix to blobs inside this directory; for a GUID
                // directory the Trim has no effect and the prefix is "guid/".
                string prefix = string.IsNullOrEmpty(trimmedDir) ? string.Empty : trimmedDir + "/";

                foreach (BlobItem blobItem in containerClient.GetBlobs(BlobTraits.None, BlobStates.None, prefix, default))
                {
                    // Only info blobs produce IDs; content blobs are skipped so each file is
                    // counted once from the blob side.
                    if (!blobItem.Name.EndsWith(InfoExtension, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    
                    string fileId = Path.GetFileNameWithoutExtension(blobItem.Name);
                    fileIds.Add(Guid.Parse(fileId));
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Files could not be read from Azure blob directory {directoryId}.", directoryId);
            }

            //merge
            var temps = _localStore.GetFiles(directoryId);
            foreach (var pair in temps)
            {
                // Local IDs are appended to the blob IDs.
                fileIds.Add(pair.Key);
            }

            return fileIds;
        }

        public override StreamedDocument Get(Guid directoryId, Guid fileId)
        {
            try
            {
                // Reads only the info blob. Any failure, including a blob that does not exist,
                // falls through to the local store.
                string blobName = GetFilePath(directoryId, fileId) + InfoExtension;
                BlobContainerClient containerClient = GetContainerClient();
                string jsonContent = DownloadText(containerClient, blobName);
                StreamedDocument streamedDocument = StreamedDocument.FromJson(this, jsonContent);
                return streamedDocument;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "File info {fileId} could not be read from Azure blob directory {directoryId}.", fileId, directoryId);
            }

            //fall back
            return _localStore.Get(directoryId, fileId);
        }

        public override Stream? GetStream(StreamedDocument document)
        {
            // A document without FilePath has no blob to read, so null is returned.
            if (string.IsNullOrEmpty(document.FilePath))
            {
                return null;
            }

            // FilePath holds the content blob name, so this opens the content and not the info;
            // the caller owns the returned stream.
            return DownloadStream(document.FilePath);
        }

        public override void SaveDocumentData(StreamedDocument document)
        {
            // A document without a path gets a new random directory and file ID, which lie outside
            // any directory the caller lists. An existing path is overwritten.
            document.FilePath ??= GetTempFilePath();
            using var stream = new MemoryStream(document.oDocument);
            UploadStream(document.FilePath, stream);
        }

        public override void CleanUp(TimeSpan time)
        {
            // Blob deletion is started on the thread pool and not awaited; RemoveOldFiles logs its
            // own errors. The local cleanup runs synchronously.
            Task.Run(() => RemoveOldFiles(time));
            _localStore.CleanUp(time);
        }


        /******************************** helpers ******************************/


        private static string DownloadText(BlobContainerClient containerClient, string blobName)
        {
            var blobClient = containerClient.GetBlobClient(blobName);
            // BinaryData.ToString decodes the downloaded content as UTF-8.
            return blobClient.DownloadContent().Value.Content.ToString();
        }

        private BlobContainerClient GetContainerClient()
        {
            var containerClient = _blobServiceClient.GetBlobContainerClient(_containerName);
            return containerClient;
            //Azure SDK lazy
        }

        private void EnsureContainerExists()
        {
            var container = GetContainerClient();
            // Does nothing when the container already exists.
            container.CreateIfNotExists();
        }

        private static List<string> GetBlobNames(BlobContainerClient containerClient, string directoryName, string? extension = null)
        {
            List<string> names = new List<string>();
            string trimmedDir = (directoryName ?? string.Empty).Trim('/');
            string prefix = string.IsNullOrEmpty(trimmedDir) ? string.Empty : trimmedDir + "/";

            foreach (var blobItem in containerClient.GetBlobs(BlobTraits.None, BlobStates.None, prefix, default))
            {
                // A null extension keeps every blob under the prefix; the extension match ignores
                // case.
                if (extension == null || blobItem.Name.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                {
                    names.Add(blobItem.Name);
                }
            }
            return names;
        }

        private static string GetDirectoryPath(Guid directoryId)
        {
            return directoryId.ToString();
        }

        private static string GetFilePath(Guid directoryId, Guid fileId)
        {
            return directoryId + "/" + fileId;
        }

        private static string GetTempFilePath()
        {
            // Both GUIDs are new, so every call gives a unique path in a directory of its own.
            Guid directory = Guid.NewGuid();
            Guid fileId = Guid.NewGuid();
            return GetFilePath(directory, fileId);
        }

        private static void RemoveBlob(BlobContainerClient containerClient, string blobName)
        {
            var blobClient = containerClient.GetBlobClient(blobName);
            // DeleteIfExists makes a missing blob a no-op instead of an error.
            blobClient.DeleteIfExists();
        }

        private void RemoveOldFiles(TimeSpan time)
        {
            try
            {
                BlobContainerClient containerClient = GetContainerClient();
                // For example, a time of one day deletes every blob last modified more than 24
                // hours ago. Blobs without a LastModified value are kept.
                var deleteFrom = DateTime.UtcNow - time;

                // Scans the whole container, not one directory, so content and info blobs of every
                // directory are checked.
                foreach (var blobItem in containerClient.GetBlobs())
                {
                    if (blobItem.Properties.LastModified.HasValue && blobItem.Properties.LastModified.Value < deleteFrom)
                    {
                        var client = containerClient.GetBlobClient(blobItem.Name);
                        client.DeleteIfExists();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Old files could not be removed from Azure blob storage.");
            }
        }

        private void UploadStream(string blobName, Stream stream)
        {
            var containerClient = GetContainerClient();
            var blobClient = containerClient.GetBlobClient(blobName);
            
            // Ensure stream is at beginning
            stream.Position = 0;
            blobClient.Upload(stream, overwrite: true);
        }

        private Stream DownloadStream(string blobName)
        {
            var blobClient = GetContainerClient().GetBlobClient(blobName);
            return blobClient.OpenRead();
        }

        private void UploadText(string blobName, string text)
        {
            using var stream = new MemoryStream();
            using var writer = new StreamWriter(stream);
            writer.Write(text);
            // The flush moves the written bytes into the MemoryStream before UploadStream rewinds
            // and sends it; StreamWriter's default encoding is UTF-8 without a BOM.
            writer.Flush();
            UploadStream(blobName, stream);
        }

        public override int GetTotalSize(IEnumerable<Guid> directoryIds)
        {
            long size = 0;

            try
            {
                BlobContainerClient containerClient = GetContainerClient();
                // A null collection is treated as empty for the blob part.
                foreach (Guid id in directoryIds ?? Enumerable.Empty<Guid>())
                {
                    string dirPath = GetDirectoryPath(id);
                    string trimmedDir = (dirPath ?? string.Empty).Trim('/');
                    string prefix = string.IsNullOrEmpty(trimmedDir) ? string.Empty : trimmedDir + "/";

                    foreach (BlobItem blobItem in containerClient.GetBlobs(BlobTraits.None, BlobStates.None, prefix, default))
                    {
                        // Only content blobs count toward the size; info blobs are skipped.
                        if (!blobItem.Name.EndsWith(InfoExtension, StringComparison.OrdinalIgnoreCase))
                        {
                            size += blobItem.Properties.ContentLength ?? 0;
                        }
                    }
                }
            }
            catch (Azure.RequestFailedException ex) when (ex.ErrorCode == "ContainerNotFound")
            {
                Logger.Warn(ex, "Total size could not be computed. The container was not found. Creating a new one.");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Total size could not be computed from Azure blob storage.");
            }

            try
            {
                // Local sizes are added even when the blob part failed, so the result can be
                // local-only.
                size += _localStore.GetTotalSize(directoryIds);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Total size could not be computed from local temp store.");
            }

            // Clamped to fit an int; for example, 3,000,000,000 bytes is reported as
            // 2,147,483,647.
            return size > int.MaxValue ? int.MaxValue : (int)size;
        }
    }
}
