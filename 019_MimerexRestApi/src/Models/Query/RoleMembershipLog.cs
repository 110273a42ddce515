/*
 * Records one change to a group's membership: the member and its type, who made the change, and
 * the operation as text. TimeStamp is not nullable, so a missing time reads as
 * default(DateTimeOffset).
 */
using System;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Query
{
    [DataContract()]
    public class RoleMembershipLog : QueryModelBase
    {
        [DataMember(Name="Group")]
        public virtual string Group { get; set; }
        [DataMember(Name="Member")]
        public virtual string Member { get; set; }
        [DataMember(Name="MemberType")]
        public virtual string MemberType { get; set; }
        [DataMember(Name="ModifiedBy")]
        public virtual string ModifiedBy { get; set; }
        [DataMember(Name="Operation")]
        public virtual string Operation { get; set; }
        [DataMember(Name="TimeStamp")]
        public virtual System.DateTimeOffset TimeStamp { get; set; }
    }
}
