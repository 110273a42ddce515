using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    /// <summary>
    /// Chat model row in dbo.ChatModel, keyed by Id. The enabled one is the model in use; its
    /// deployment name falls back to the model name.
    /// </summary>
    [Table("dbo.ChatModel")]
    public class ChatModel
    {
        [Key]
        public virtual int Id { get; set; }
        public virtual string ModelName { get; set; }
        public virtual string DeploymentName { get; set; }
        public virtual bool IsEnabled { get; set; }
    }
}
