/*
 * Requests a move to another service, given by id or name, with an optional comment, attachments,
 * and a new solver or solver team.
 */
using System.Runtime.Serialization;
using Mimerex.RestApi.Models.Common;

namespace Mimerex.RestApi.Models.SD
{
    [DataContract]
    public class ChangeService
    {
        [DataMember(Name = "serviceId")]
        public int? ServiceId { get; set; }

        [DataMember(Name = "serviceName")]
        public string? ServiceName { get; set; }

        /// <summary>
        /// -1 as don't change
        /// </summary>
        [DataMember(Name = "newSolverId")]
        public int? NewSolverId { get; set; } = DontChangeSolverFlag;

        [DataMember(Name = "commentHtml")]
        public string? CommentHtml { get; set; }

        [DataMember(Name = "attachments")]
        public List<Attachment>? Attachments { get; set; }

        /// <summary>
        /// Like NewSolverId, this starts at the flag only when the object is built through its
        /// constructor and the field is absent. An explicit JSON null replaces the flag.
        /// </summary>
        [DataMember(Name = "newSolverTeamId")]
        public int? NewSolverTeamId { get; set; } = DontChangeSolverFlag;

        private const int DontChangeSolverFlag = -1;
    }
}
