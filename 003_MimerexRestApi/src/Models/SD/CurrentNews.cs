/*
 * Response model for a news item with plain and HTML text, creation, hide and send dates, author
 * id, display flags, order and attachment links.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimerex.Rest.Api.Models.SD
{
    [DataContract]
	public class CurrentNews
	{
		[DataMember(Name = "id")]
		public int Id { get; set; }

		[DataMember(Name = "title")]
		public string Title { get; set; }

		[DataMember(Name = "text")]
		public string Text { get; set; }

		[DataMember(Name = "textHtml")]
		public string TextHtml { get; set; }

		/// <summary>
		/// EmitDefaultValue keeps its default of true here, so null dates and flags are written as
		/// JSON null.
		/// </summary>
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
		/// Each attachment entry computes its own "attachments/{id}" link.
		/// </summary>
		[DataMember(Name = "attachments")]
		public IEnumerable<AttachmentLink> Attachments { get; set; }
	}
}
