using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Common
{
    /// <summary>
    /// Webhook for objects ('TopicId'  is 3).
    /// </summary>
    [DataContract]
    public class ObjectCreatedWebhook : WebhookBase
    {
        /// <summary>
        /// Created or moved object will be filtered by this kind(==3 for incident, object definition).
        /// </summary>
        [DataMember(Name = "kindId")]
        public int? KindId { get; set; }

        /// <summary>
        /// ParentObjectId
        /// </summary>
        [DataMember(Name = "parentObjectId")]
        public int? ParentObjectId { get; set; }

        /// <summary>
        /// Webhook Topic id. Used during creation, if cannot be determined
        /// by pay load structure. In all other cases is constant.
        /// </summary>
        public static int TopicId = 3;

        /// <summary>
        /// Webhook to string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // A null KindId or ParentObjectId interpolates as an empty string, so missing filters
            // show as "KindId: ," rather than as "null".
            return $"KindId: {KindId}, ParentObjectId: {ParentObjectId}, WebhookUrl: {WebhookUrl}";
        }
    }
}
