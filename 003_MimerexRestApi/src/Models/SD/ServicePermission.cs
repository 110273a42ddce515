/*
 * Lists one user's roles on a single service as separate boolean flags, keyed by ServiceId.
 */
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Mimerex.Rest.Api.Models.SD
{
    [DataContract]
    public class ServicePermission
    {
        #region Properties

        /// <summary>
        /// The key, so one record per service. Each role is a separate bool, and nothing here
        /// enforces links between roles, such as main solver implying solver.
        /// </summary>
        [Key]
        [DataMember(Name = "serviceId")]
        public int ServiceId { get; set; }

        [DataMember(Name = "isSolver")]
        public bool IsSolver { get; set; }

        [DataMember(Name = "isMainSolver")]
        public bool IsMainSolver { get; set; }

        [DataMember(Name = "isManager")]
        public bool IsManager { get; set; }

        [DataMember(Name = "isReader")]
        public bool IsReader { get; set; }

        [DataMember(Name = "isExceptionalSolver")]
        public bool IsExceptionalSolver { get; set; }

        [DataMember(Name = "isRequestReporter")]
        public bool IsRequestReporter { get; set; }

        #endregion
    }
}
