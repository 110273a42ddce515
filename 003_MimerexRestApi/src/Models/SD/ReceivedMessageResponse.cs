/*
 * Returns just the integer id created for a received message.
 */
using System.Runtime.Serialization;

namespace Mimerex.Rest.Api.Models.SD
{
    [DataContract]
    public class ReceivedMessageResponse
    {
        #region Properties

        [DataMember(Name = "id")]
        public int Id { get; set; }

        #endregion
    }
}
