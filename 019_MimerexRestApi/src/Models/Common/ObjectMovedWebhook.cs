using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Common
{
    /// <summary>
    /// Webhook for moving child-object ('TopicId' is 4).
    /// </summary>
    [DataContract]
    public class ObjectMovedWebhook : WebhookBase
    {
        /// <summary>
        /// Created or moved object will be filtered by this kind(==3 for incident, object definition).
        /// </summary>
        [DataMember(Name = "kindId")]
        public int? KindId { get; set; }

        /// <summary>
        /// FromObjectId
        /// </summary>
        [DataMember(Name = "fromObjectId")]
        public int? FromObjectId { get; set; }

        /// <summary>
        /// ToObjectId
        /// </summary>
        [DataMember(Name = "toObjectId")]
        public int? ToObjectId { get; set; }

        /// <summary>
        /// Webhook Topic id. Used during creation, if cannot be determined
        /// by pay load structure. In all other cases is constant.
        /// </summary>
        public static int TopicId = 4;

        /// <summary>
        /// Webhook to string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Null ids print as empty text. This is the only place all three filter values and the
            // target URL appear together for logging.
            return $"KindId: {KindId}, FromObjectId: {FromObjectId}, ToObjectId: {ToObjectId}, WebhookUrl: {WebhookUrl}";
        }
    }
}
