/*
 * Response model for a knowledge base article: name, annotation, plain and HTML text, created,
 * modified and removed dates, author and editor ids, requester visibility, order and attachments.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimerex.Rest.Api.Models.SD
{
	[DataContract]
	public class KnowledgeBaseArticle
	{
		[DataMember(Name = "id")]
		public int Id { get; set; }

		[DataMember(Name = "name")]
		public string Name { get; set; }

		[DataMember(Name = "annotation")]
		public string Annotation { get; set; }

		[DataMember(Name = "text")]
		public string Text { get; set; }

		[DataMember(Name = "textHtml")]
		public string TextHtml { get; set; }

		[DataMember(Name = "createdDate")]
		public DateTimeOffset? CreatedDate { get; set; }

		[DataMember(Name = "modifiedDate")]
		public DateTimeOffset? ModifiedDate { get; set; }

		/// <summary>
		/// Null values, such as an unset RemovedDate, are written as JSON null, because
		/// EmitDefaultValue is left at true.
		/// </summary>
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

		[DataMember(Name = "attachments")]
		public IEnumerable<AttachmentLink> Attachments { get; set; }
	}
}
