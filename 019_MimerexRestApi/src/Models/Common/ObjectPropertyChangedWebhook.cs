using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Common
{
    /// <summary>
    /// Webhook for objects property change ('TopicId' is 5).
    /// </summary>
    [DataContract]
    public class ObjectPropertyChangedWebhook : WebhookBase
    {
        /// <summary>
        /// Property will be filtered by this propertyKind id.
        /// </summary>
        [DataMember(Name = "propertyKindId")]
        public int? PropertyKindId { get; set; }

        /// <summary>
        /// New value (unified string format) - for wokflow property it
        /// is names separated by comma.
        /// </summary>
        [DataMember(Name = "newValue")]
        public string NewValue { get; set; }

        /// <summary>
        /// Changed property belongs to object filtred by this kind(kind of set property).
        /// </summary>
        [DataMember(Name = "kindId")]
        public int? KindId { get; set; }

        /// <summary>
        /// For downstream compatibility - cannot be NULL in webhook future versions.
        /// But can be NULL in webhook queue table and in this case is not send in
        /// request.
        /// </summary>
        [DataMember(Name = "parentObjectId")]
        public int? ParentObjectId { get; set; }

        /// <summary>
        /// Webhook Topic id. Used during creation, if cannot be determined
        /// by pay load structure. In all other cases is constant.
        /// </summary>
        public static int TopicId = 5;

        /// <summary>
        /// Webhook to string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // NewValue is printed unquoted, so a comma-separated workflow value is not
            // distinguishable from the field separators in this output.
            return $"PropertyKindId: {PropertyKindId}, NewValue: {NewValue}, KindId: {KindId}, ParentObjectId: {ParentObjectId}, WebhookUrl: {WebhookUrl}";
        }
    }
}
