/*
 * Groups one sender and the To and Cc recipient lists of a mail, using the Microsoft Graph
 * Recipient type.
 */
using Microsoft.Graph;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimerex.Rest.Api.Models.Common
{
    [DataContract]
    public class GraphMailRecipients
    {
        #region Properties

        [DataMember(Name = "from")]
        public Recipient From { get; set; }

        /// <summary>
        /// Either list may be null or empty when the mail has no recipients of that kind.
        /// </summary>
        [DataMember(Name = "to")]
        public IEnumerable<Recipient> To { get; set; }

        [DataMember(Name = "cc")]
        public IEnumerable<Recipient> Cc { get; set; }

        #endregion
    }
}
