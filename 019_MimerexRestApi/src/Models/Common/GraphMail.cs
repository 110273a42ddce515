using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Common
{
    /// <summary>
    /// graph mail model
    /// </summary>
    [DataContract]
    public class GraphMail
    {
        /// <summary>
        /// Internet message id.
        /// </summary>
        [DataMember(Name = "id")]
        [Key]
        public string InternetMessageId { get; set; }

        /// <summary>
        /// GraphMailRecipients
        /// </summary>
        [DataMember(Name = "graphMailRecipients")]
        public GraphMailRecipients GraphMailRecipients { get; set; }
    }
}
