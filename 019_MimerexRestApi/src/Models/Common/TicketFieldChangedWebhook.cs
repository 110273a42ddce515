namespace Mimerex.RestApi.Models.Common
{
    /// <summary>
    /// Webhook for tickets whose field (column id) changes ('TopicId' is 2), optionally only of one
    /// process and one service (names).
    /// </summary>
    [DataContract]
    public class TicketFieldChangedWebhook : WebhookBase
    {
        [DataMember(Name = "fieldId")]
        public int FieldId { get; set; }

        [DataMember(Name = "process")]
        public string Process { get; set; }

        [DataMember(Name = "service")]
        public string Service { get; set; }

        /// <summary>
        /// The topic the webhook repository joins for changed fields.
        /// </summary>
        public static int TopicId = 2;

        public override string ToString()
        {
            return $"FieldId: {FieldId}, Process: {Process}, Service: {Service}, WebhookUrl: {WebhookUrl}";
        }
    }
}
