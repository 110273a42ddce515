/*
 * Carries only the integer id of a received message.
 */
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.SD
{
    [DataContract]
    public class ReceivedMessageResponse
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }
    }
}
