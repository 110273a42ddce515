/*
 * Maps dbo.ChatModel: a model name, its deployment name and whether it is enabled, keyed by an
 * identity Id.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.ChatModel")]
    public partial class ChatModel
    {
        public virtual string DeploymentName { get; set; }

        [Key]
        public virtual int Id { get; set; }

        public virtual bool IsEnabled { get; set; }

        public virtual string ModelName { get; set; }
    }
}
