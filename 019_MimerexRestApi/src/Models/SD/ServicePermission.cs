/*
 * Role flags held for one service, each a plain bool, so any flag left unset reads as false.
 */
using Mimerex.RestApi.Models.AM;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.SD
{

    [DataContract]
    public class ServicePermission
    {

        /// <summary>
        /// [Key] marks ServiceId as the identity of a permission entry, so consumers that honour
        /// data annotations treat two entries with the same ServiceId as the same record.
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
    }
}
