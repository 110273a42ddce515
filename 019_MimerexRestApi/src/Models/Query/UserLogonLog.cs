using System;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Query
{
    /// <summary>
    /// UserLogonLog query model
    /// </summary>
    [DataContract]
    public class UserLogonLog : QueryModelBase
    {
        /// <summary>
        /// Action
        /// </summary>
        [DataMember(Name = "Action")]
        public virtual string Action { get; set; }

        /// <summary>
        /// Application
        /// </summary>
        [DataMember(Name = "Application")]
        public virtual string Application { get; set; }

        /// <summary>
        /// Computer
        /// </summary>
        [DataMember(Name = "Computer")]
        public virtual string Computer { get; set; }

        /// <summary>
        /// IsAdmin
        /// </summary>
        [DataMember(Name = "IsAdmin")]
        public virtual bool IsAdmin { get; set; }

        /// <summary>
        /// TimeStamp
        /// </summary>
        [DataMember(Name = "TimeStamp")]
        public virtual DateTimeOffset TimeStamp { get; set; }

        /// <summary>
        /// User
        /// </summary>
        [DataMember(Name = "User")]
        public virtual string User { get; set; }

        /// <summary>
        /// Username
        /// </summary>
        [DataMember(Name = "Username")]
        public virtual string Username { get; set; }
    }
}
