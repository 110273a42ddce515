/*
 * Adapts an attachment sent as base64 text to the IAttachment interface. Only the members marked
 * DataMember belong to the wire contract. Id, Url and EmbeddedImage are computed or fixed, and
 * GetStream turns the text into a readable stream.
 */
using Mimerex.API.Common.Model;
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Mimerex.Rest.Api.Models.Common
{
    [DataContract]
    public class Attachment :  IAttachment
    {
        #region Properties

        [DataMember(Name = "contentBytes")]
        public string ContentBytes { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "uniqueName")]
        public Guid UniqueName { get; set; }

        /// <summary>
        /// Maps a missing DocumentId to 0, so 0 cannot be told apart from "no document".
        /// </summary>
        public int Id
        {
            get => DocumentId.GetValueOrDefault();
        }

        public int? DocumentId { get; set; }

        [DataMember(Name = "contentType")]
        public string ContentType { get; set; }

        public string Url
        {
            get => null;
        }

        public bool EmbeddedImage
        {
            get => false;
        }

        /// <summary>
        /// Each call decodes ContentBytes again and returns a new MemoryStream positioned at 0.
        /// Null or malformed base64 makes Convert.FromBase64String throw.
        /// </summary>
        public Stream GetStream()
        {
            var bytes = Convert.FromBase64String(ContentBytes);
            return new MemoryStream(bytes);
        }
        #endregion
    }
}
