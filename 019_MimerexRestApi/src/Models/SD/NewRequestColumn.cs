/*
 * Adds required and system flags and an order number to the common column description.
 */
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.SD
{
    [DataContract]
    public class NewRequestColumn : Common.Column
    {
        [DataMember(Name = "isRequired")]
        public bool IsRequired { get; set; }

        [DataMember(Name = "isSystem")]
        public bool IsSystem { get; set; }

        [DataMember(Name = "order")]
        public int Order { get; set; }
    }
}
