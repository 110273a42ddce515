using System;
using System.IO;
using Mimerex.API.Common.Model;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// A file or link that a form posts with a new record (object note, asset document): an
    /// uploaded file taken over from the temporary store, or a link that has a Url and no content.
    /// </summary>
    public class AttachmentModel : IAttachment
    {
        private readonly IAttachment file;

        public AttachmentModel(IAttachment file)
        {
            this.file = file;
            Name = file.Name;
            UniqueName = file.UniqueName;
            DocumentId = file.DocumentId;
            ContentType = file.ContentType;
            Url = file.Url;
            EmbeddedImage = file.EmbeddedImage;
        }

        public AttachmentModel(LinksModel link)
        {
            Name = link.Link;
            UniqueName = link.UniqueName;
            Url = link.Link;
        }

        public string Name { get; }
        public Guid UniqueName { get; }
        public int? DocumentId { get; }
        public string ContentType { get; }
        public string Url { get; }
        public bool EmbeddedImage { get; }

        /// <summary>
        /// A link has no content and gives null.
        /// </summary>
        public Stream GetStream() => file?.GetStream();
    }
}
