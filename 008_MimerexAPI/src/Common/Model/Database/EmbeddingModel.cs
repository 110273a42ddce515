/*
 * Maps dbo.EmbeddingModel: a model name and a deployment name with an integer Status, keyed by an
 * identity Id that ExternalArticleChunk rows refer to.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.EmbeddingModel")]
    public partial class EmbeddingModel
    {
        public virtual string DeploymentName { get; set; }

        [Key]
        public virtual int Id { get; set; }

        public virtual string ModelName { get; set; }

        public virtual int Status { get; set; }
    }
}
