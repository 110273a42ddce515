/*
 * Request body for a state change: a target state id and name, an HTML comment, attachments, and
 * separate comments for approvers and requesters, each of which may be null.
 */
using Mimerex.Rest.Api.Models.Common;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimerex.Rest.Api.Models.SD
{
	[DataContract]
	public class ChangeState
	{
		[DataMember(Name = "stateId")]
		public int? StateId { get; set; }

		[DataMember(Name = "stateName")]
		public string StateName { get; set; }

		[DataMember(Name = "commentHtml")]
		public string CommentHtml { get; set; }

		[DataMember(Name = "attachments")]
		public List<Attachment> Attachments { get; set; }

		[DataMember(Name = "commentForApprovers")]
		public string CommentForApprovers { get; set; }

		[DataMember(Name = "commentForRequesters")]
		public string CommentForRequesters { get; set; }
	}
}
