/*
 * Request body that carries a new due date and an HTML message for the requester; either may be
 * null.
 */
using System;
using System.Runtime.Serialization;
using System.Web;

namespace Mimerex.Rest.Api.Models.SD
{
	[DataContract]
	public class ChangeDueDate
	{
		[DataMember(Name = "dueDate")]
		public DateTimeOffset? DueDate { get; set; }

		[DataMember(Name = "messageForRequesterHtml")]
		public string MessageForRequesterHtml { get; set; }
	}
}
