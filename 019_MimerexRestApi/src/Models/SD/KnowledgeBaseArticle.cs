/*
 * Describes a knowledge base article with its text, audit dates and authors, visibility, order,
 * locale, attachments, services, rating and seen flag; its self link is derived from Id.
 */
using System.Runtime.Serialization;
using Mimerex.RestApi.Models.AM;

namespace Mimerex.RestApi.Models.SD
{
    [DataContract]
    public class KnowledgeBaseArticle
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "name")]
        public string? Name { get; set; }

        [DataMember(Name = "annotation")]
        public string? Annotation { get; set; }

        [DataMember(Name = "text")]
        public string? Text { get; set; }

        [DataMember(Name = "textHtml")]
        public string? TextHtml { get; set; }

        [DataMember(Name = "createdDate")]
        public DateTimeOffset? CreatedDate { get; set; }

        [DataMember(Name = "modifiedDate")]
        public DateTimeOffset? ModifiedDate { get; set; }

        [DataMember(Name = "removedDate")]
        public DateTimeOffset? RemovedDate { get; set; }

        [DataMember(Name = "authorId")]
        public int? AuthorId { get; set; }

        [DataMember(Name = "modifiedById")]
        public int? ModifiedById { get; set; }

        [DataMember(Name = "showToRequester")]
        public bool? ShowToRequester { get; set; }

        [DataMember(Name = "order")]
        public int? Order { get; set; }

        [DataMember(Name = "isAutomaticallyTranslated")]
        public bool IsAutomaticallyTranslated { get; set; }

        [DataMember(Name = "localeId")]
        public int? LocaleId { get; set; }

        /// <summary>
        /// Uses AttachmentLink, whose link is likewise computed from its own id.
        /// </summary>
        [DataMember(Name = "attachments")]
        public IEnumerable<AttachmentLink>? Attachments { get; set; }

        [DataMember(Name = "external")]
        public bool External { get; set; }

        /// <summary>
        /// Nullable bool with three states (null, true and false), unlike the non-nullable External
        /// and Seen, which read false when unset.
        /// </summary>
        [DataMember(Name = "rating")]
        public bool? Rating { get; set; }

        [DataMember(Name = "seen")]
        public bool Seen { get; set; }

        [DataMember(Name = "url")]
        public string? Url { get; set; }

        [DataMember(Name = "services")]
        public IEnumerable<Service>? Services { get; set; }

        /// <summary>
        /// Built fresh from Id on every read, so Id 7 gives a self link built from
        /// "knowledgeBase/7". The empty setter discards incoming links, and KnowledgeLinks is
        /// defined in KnowledgeFeedback.cs.
        /// </summary>
        [DataMember(Name = "_links")]
        public KnowledgeLinks Links { get { return new KnowledgeLinks() { Self = new Link($"knowledgeBase/{Id}") }; } set { } }
    }
}
