/*
 * Response models for an act and its attachment entries; the act's HAL-style links to itself and
 * its ticket, and each attachment's link, are computed from ids.
 */
using Mimerex.Rest.Api.Models.AM;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimerex.Rest.Api.Models.SD
{
	[DataContract]
	public class Act : ActBase
	{
		[DataMember(Name = "attachments")]
		public IEnumerable<AttachmentLink> Attachments { get; set; }

		[DataMember(Name = "id")]
		public int? Id { get; set; }

		[DataMember(Name = "approvalItemId")]
		public int? ApprovalItemId { get; set; }

		[DataMember(Name = "changeId")]
		public int? ChangeId { get; set; }

		/// <summary>
		/// Has no [DataMember], so data-contract serialization neither writes nor reads it; it only
		/// feeds the ticket link, and an unset value gives "tickets/0".
		/// </summary>
		public int TicketId { get; set; }

		[DataMember(Name = "_links")]
		public ActLinks Links
		{
			get
			{
				// Self is null when Id is null; Id 9 gives "acts/9".
				return new ActLinks
				{
					Self = Id != null ? new Link($"acts/{Id}") : null,
					Ticket = new Link($"tickets/{TicketId}"),
				};
			}
			set { }
		}
	}

	[DataContract]
	public class ActLinks
	{
		[DataMember(Name = "self")]
		public Link Self { get; set; }

		[DataMember(Name = "ticket")]
		public Link Ticket { get; set; }
	}

	[DataContract]
	public class AttachmentLink
	{
		[DataMember(Name = "name")]
		public string Name { get; set; }

		[DataMember(Name = "id")]
		public int? Id { get; set; }

		[DataMember(Name = "link")]
		public string Link
		{
			// string.Format writes a null Id as empty, so Id 7 gives "attachments/7" and null
			// gives "attachments/"; the empty setter drops incoming values.
			get { return string.Format("attachments/{0}", Id); }
			set { }
		}

		/// <summary>
		/// The owner ids below are excluded from serialization, so they never appear in or bind
		/// from the body.
		/// </summary>
		[IgnoreDataMember]
		public int? ApprovalItemId { get; set; }

		[IgnoreDataMember]
		public int? ActId { get; set; }

		[IgnoreDataMember]
		public int? NewsId { get; set; }

		[IgnoreDataMember]
		public int? ArticleId { get; set; }
	}
}
