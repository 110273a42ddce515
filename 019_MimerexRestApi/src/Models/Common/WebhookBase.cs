namespace Mimerex.RestApi.Models.Common
{
    /// <summary>
    /// What every webhook registration carries: the address the notification is posted to.
    /// </summary>
    [DataContract]
    public abstract class WebhookBase
    {
        [DataMember(Name = "webhookUrl")]
        public string WebhookUrl { get; set; }
    }
}
