/*
 * Requests a new solver, a solver team, or both, with an optional HTML message for the solver and
 * attachments; every field may be null.
 */
using System.Runtime.Serialization;
using Mimerex.RestApi.Models.Common;

namespace Mimerex.RestApi.Models.SD
{
    [DataContract]
    public class ChangeSolver
    {
        [DataMember(Name = "solverId")]
        public int? SolverId { get; set; }

        [DataMember(Name = "solverTeamId")]
        public int? SolverTeamId { get; set; }

        [DataMember(Name = "messageForSolverHtml")]
        public string? MessageForSolverHtml { get; set; }

        [DataMember(Name = "attachments")]
        public List<Attachment>? Attachments { get; set; }
    }
}
