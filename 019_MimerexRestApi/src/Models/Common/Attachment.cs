using Mimerex.API.Common.Model;
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Common
{
    /// <summary>
    /// attachment model
    /// </summary>
    [DataContract]
    public class Attachment : IAttachment
    {
        /// <summary>
        /// Bytes of content (File).
        /// </summary>
        [DataMember(Name = "contentBytes")]
        public string ContentBytes { get; set; }

        /// <summary>
        /// Name of file.
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Unique name of file.
        /// </summary>
        [DataMember(Name = "uniqueName")]
        public Guid UniqueName { get; set; }

        /// <summary>
        /// Attachment id.
        /// </summary>
        public int Id { get { return DocumentId ?? default; } }

        /// <summary>
        /// Document id.
        /// </summary>
        public int? DocumentId { get; set; }

        /// <summary>
        /// content type
        /// </summary>
        [DataMember(Name = "contentType")]
        public string ContentType { get; set; }

        /// <summary>
        /// Url of content.
        /// </summary>
        public string Url { get => null; }

        /// <summary>
        /// Property determines if attachment is embeded (is part of body).
        /// </summary>
        public bool EmbeddedImage { get => false; }

        /// <summary>
        /// Attachment stream (no need to dispose).
        /// </summary>
        /// <returns></returns>
        public Stream GetStream()
        {
            // A null ContentBytes decodes to an empty array and an empty stream. Text that is not
            // valid base64 throws FormatException here.
            byte[] data = Convert.FromBase64String(ContentBytes ?? string.Empty);

            // The MemoryStream wraps a managed array only, so skipping Dispose leaks nothing. Each
            // call decodes again and returns a fresh stream positioned at 0.
            return new MemoryStream(data);
        }
    }
}
