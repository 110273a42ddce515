/*
 * Request body for a new act: base act fields plus attachments, requester visibility and a message
 * id, with extra settings outside the contract.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Rest.Api.Models.Common;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimerex.Rest.Api.Models.SD
{
	[DataContract]
	public class CreateAct : ActBase
	{
		[DataMember(Name = "attachments")]
		public List<Attachment> Attachments { get; set; }

		[DataMember(Name = "showToRequester")]
		public bool ShowToRequester { get; set; }

		[DataMember(Name = "actMessageId")]
		public string ActMessageId { get; set; }

		/// <summary>
		/// This and the members below carry no [DataMember], so data-contract serialization never
		/// binds them from the body.
		/// </summary>
		public bool IgnoreRights { get; set; }

		public tPerson FromPerson { get; set; }

		public string ActAutoSubmitted { get; set; }
		public string ActSpamLevel { get; set; }
		public string ActSpamStatus { get; set; }
	}
}
