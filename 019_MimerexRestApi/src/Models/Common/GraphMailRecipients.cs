using Microsoft.Graph.Models;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Common
{
    /// <summary>
    /// graph mail recipients model
    /// </summary>
    [DataContract]
    public class GraphMailRecipients
    {
        /// <summary>
        /// Mail from.
        /// </summary>
        [DataMember(Name = "from")]
        public Recipient From { get; set; }

        /// <summary>
        /// Mail to.
        /// </summary>
        [DataMember(Name = "to")]
        public IEnumerable<Recipient> To { get; set; }

        /// <summary>
        /// Mail Cc.
        /// </summary>
        [DataMember(Name = "cc")]
        public IEnumerable<Recipient> Cc { get; set; }
    }
}
