/*
 * Tracks one upload batch by a GUID key into the ITemporaryDocumentsStore, along with the file
 * count the client declared. The HttpContext constructor reads both values from request
 * parameters. GetFiles lists what the store holds for the key. Validate throws when the stored
 * file count differs from the declared one.
 */
using Mimerex.API.SD.Exceptions;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Custom;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Interfaces;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Models
{
    public class AttachmentsModel
    {
        public Guid UniqueUploadId { get; set; }

        public int Count { get; set; }

        public AttachmentsModel(Guid uniqueUploadId)
        {
            UniqueUploadId = uniqueUploadId;
        }

        public AttachmentsModel()
        {
            UniqueUploadId = Guid.NewGuid();
        }

        /// <summary>
        /// Both values are looked up under the given property name. An absent or empty id gets a
        /// fresh GUID, while a non-empty value that is not a GUID makes Guid.Parse throw. Count
        /// stays 0 when it is missing or not an integer.
        /// </summary>
        public AttachmentsModel(string propertyName, HttpContext httpContext)
        {
            var uniqueUploadId = GetParameter(httpContext, propertyName, nameof(UniqueUploadId));
            UniqueUploadId = string.IsNullOrEmpty(uniqueUploadId) ? Guid.NewGuid() : Guid.Parse(uniqueUploadId);

            var count = GetParameter(httpContext, propertyName, nameof(Count));
            if (int.TryParse(count, out var result))
            {
                Count = result;
            }
        }

        /// <summary>
        /// Tries three key spellings in turn and returns the first found. For "Files" and "Count"
        /// it tries "Files.Count", then "[Files].Count", then the DynamicModel prefix form. A null
        /// context yields null.
        /// </summary>
        private static string GetParameter(HttpContext httpContext, string propertyName, string suffix)
        {
            if (httpContext == null)
            {
                return null;
            }

            return httpContext.GetParam($"{propertyName}.{suffix}")
                   ?? httpContext.GetParam($"[{propertyName}].{suffix}")
                   ?? httpContext.GetParam($"{DynamicModel.AttachmentRequestKeyPrefix}[{propertyName}].{suffix}");
        }

        /// <summary>
        /// Dictionary of document IDs and filenames
        /// </summary>
        public IDictionary<Guid, string> GetFiles()
        {
            var store = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
            var files = store.GetFiles(UniqueUploadId);
            // Entries that have a Url get the localized link marker appended to their name.
            return files.ToDictionary(entry => entry.Key, entry => entry.Value.sDocument + (entry.Value.Url == null ? "" : Localization.LinkAttachment));
        }
        
        public void Validate()
        {
            var store = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
            var fileCount = store.GetFileNames(UniqueUploadId).Count;
            if (Count != fileCount)
            {
                throw new ValidationException(Localization.AttachmentUploadFailed);
            }
        }

        public string GetPrefix(string original)
        {
            var prefix = "Attachment[";
            if (original.StartsWith(prefix))
            {
                // "Attachment[Files]" gives "Files": the prefix is dropped along with the final
                // character.
                return original.Substring(prefix.Length, original.Length - prefix.Length - 1);
            }
            else
            {
                return original;
            }
        }
    }
}
