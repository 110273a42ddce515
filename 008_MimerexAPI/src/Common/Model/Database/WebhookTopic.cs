/*
 * Maps dbo.WebhookTopic rows for Dapper.Contrib as a key id plus a name.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.WebhookTopic")]
    public class WebhookTopic
    {
        [Key]
        public virtual int id { get; set; }
        public virtual string Name { get; set; }
    }
}
