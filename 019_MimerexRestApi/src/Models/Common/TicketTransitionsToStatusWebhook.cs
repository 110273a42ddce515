namespace Mimerex.RestApi.Models.Common
{
    /// <summary>
    /// Webhook for tickets that reach a status ('TopicId' is 1), optionally only of one process
    /// and one service (names).
    /// </summary>
    [DataContract]
    public class TicketTransitionsToStatusWebhook : WebhookBase
    {
        [DataMember(Name = "process")]
        public string Process { get; set; }

        [DataMember(Name = "status")]
        public string Status { get; set; }

        [DataMember(Name = "service")]
        public string Service { get; set; }

        /// <summary>
        /// The topic the webhook repository joins for status transitions.
        /// </summary>
        public static int TopicId = 1;

        public override string ToString()
        {
            return $"Process: {Process}, Status: {Status}, Service: {Service}, WebhookUrl: {WebhookUrl}";
        }
    }
}
