using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    /// <summary>
    /// Embedding model row in dbo.EmbeddingModel, keyed by Id. Status holds an
    /// AI.Model.EmbeddingModelStatus value; the Primary one is the model in use.
    /// </summary>
    [Table("dbo.EmbeddingModel")]
    public class EmbeddingModel
    {
        [Key]
        public virtual int Id { get; set; }
        public virtual string ModelName { get; set; }
        public virtual string DeploymentName { get; set; }
        public virtual int Status { get; set; }
    }
}
