/*
 * Request body for moving to another service, with an HTML comment, attachments and optional new
 * solver and solver team ids.
 */
using Mimerex.Rest.Api.Models.Common;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimerex.Rest.Api.Models.SD
{
	[DataContract]
	public class ChangeService
	{
		/// <summary>
		/// Sentinel -1 is the initial value of both new-solver ids in a constructed instance, which
		/// keeps it apart from an explicit null or a real id.
		/// </summary>
		private const int DontChangeSolverFlag = -1;

		[DataMember(Name = "serviceId")]
		public int? ServiceId { get; set; }

		[DataMember(Name = "serviceName")]
		public string ServiceName { get; set; }

		[DataMember(Name = "commentHtml")]
		public string CommentHtml { get; set; }

		[DataMember(Name = "attachments")]
		public List<Attachment> Attachments { get; set; }

		[DataMember(Name = "newSolverId")]
		public int? NewSolverId { get; set; } = ChangeService.DontChangeSolverFlag;

		[DataMember(Name = "newSolverTeamId")]
		public int? NewSolverTeamId { get; set; } = ChangeService.DontChangeSolverFlag;
	}
}
