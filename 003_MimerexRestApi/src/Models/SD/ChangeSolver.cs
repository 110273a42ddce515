/*
 * Request body naming a solver and a solver team, with an HTML message for the solver and
 * attachments; each id may be null.
 */
using Mimerex.Rest.Api.Models.Common;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimerex.Rest.Api.Models.SD
{
	[DataContract]
	public class ChangeSolver
	{
		[DataMember(Name = "solverId")]
		public int? SolverId { get; set; }

		[DataMember(Name = "solverTeamId")]
		public int? SolverTeamId { get; set; }

		[DataMember(Name = "messageForSolverHtml")]
		public string MessageForSolverHtml { get; set; }

		[DataMember(Name = "attachments")]
		public List<Attachment> Attachments { get; set; }
	}
}
