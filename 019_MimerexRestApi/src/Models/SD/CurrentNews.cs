/*
 * Describes a news item: title, plain and HTML text, creation, sending and hiding dates, author,
 * flags, order, locale and attachments. Attachments use AttachmentLink, so each one carries a link
 * computed from its id.
 */
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.SD
{
    [DataContract]
    public class CurrentNews
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "title")]
        public string? Title { get; set; }

        [DataMember(Name = "text")]
        public string? Text { get; set; }

        [DataMember(Name = "textHtml")]
        public string? TextHtml { get; set; }

        [DataMember(Name = "createdDate")]
        public DateTimeOffset? CreatedDate { get; set; }

        [DataMember(Name = "hideAfterDate")]
        public DateTimeOffset? HideAfterDate { get; set; }

        [DataMember(Name = "sentDate")]
        public DateTimeOffset? SentDate { get; set; }

        [DataMember(Name = "createdByPersonId")]
        public int? CreatedByPersonId { get; set; }

        [DataMember(Name = "isDisplayedToRequesters")]
        public bool? IsDisplayedToRequesters { get; set; }

        [DataMember(Name = "isImportant")]
        public bool? IsImportant { get; set; }

        [DataMember(Name = "order")]
        public int? Order { get; set; }

        /// <summary>
        /// Unlike the other flags, this one is non-nullable, so it reads false when unset and is
        /// never null.
        /// </summary>
        [DataMember(Name = "isAutomaticallyTranslated")]
        public bool IsAutomaticallyTranslated { get; set; }

        [DataMember(Name = "localeId")]
        public int? LocaleId { get; set; }

        [DataMember(Name = "attachments")]
        public IEnumerable<AttachmentLink>? Attachments { get; set; }
    }
}
