/*
 * Maps dbo.ExternalArticleChunk, one text chunk of an article and its vector under one embedding
 * model. The three explicit keys form a composite key that the caller sets. Dapper.Contrib's
 * Get<T> can't load it by key, because Get<T> takes a single key.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.ExternalArticleChunk")]
    public partial class ExternalArticleChunk
    {
        [ExplicitKey]
        public virtual int ExternalArticleId { get; set; }

        [ExplicitKey]
        public virtual int ChunkId { get; set; }

        [ExplicitKey]
        public virtual int EmbeddingModelId { get; set; }

        public virtual string Content { get; set; }

        public virtual string ContentVector { get; set; }
    }
}
