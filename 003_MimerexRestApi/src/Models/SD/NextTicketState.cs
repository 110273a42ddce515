/*
 * A state a ticket can move to, adding whether comments for approvers and for requesters are
 * required.
 */
using Mimerex.Rest.Api.Infrastructure.Routing;
using Mimerex.Rest.Api.Models.Cmdb;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web;

namespace Mimerex.Rest.Api.Models.SD
{
	public class NextTicketState : TicketState
	{
		/// <summary>
		/// new hides the base RequiredColumns with a Common.Column sequence; code typed as
		/// TicketState still reaches the base member.
		/// </summary>
		[DataMember(Name = "requiredColumns")]
		new public IEnumerable<Mimerex.Rest.Api.Models.Common.Column> RequiredColumns { get; set; }

		[DataMember(Name = "isCommentForApproversRequired")]
		public bool IsCommentForApproversRequired { get; set; }

		[DataMember(Name = "isCommentForRequestersRequired")]
		public bool IsCommentForRequestersRequired { get; set; }
	}
}
