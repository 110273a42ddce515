/*
 * Dapper.Contrib row type for dbo.ArticleChunk, storing a chunk's content and its vector, both as
 * text, with an optional time.
 */
using Dapper.Contrib.Extensions;

using System;

namespace Mimerex.WebApp.Models.Database
{
    [Table("dbo.ArticleChunk")]
    public class ArticleChunk
    {
        /// <summary>
        /// All three ExplicitKey properties are supplied by the caller, and Dapper.Contrib's Update
        /// and Delete match the row on all of them together.
        /// </summary>
        [ExplicitKey]
        public virtual int ArticleId { get; set; }
        [ExplicitKey]
        public virtual int ChunkId { get; set; }
        public virtual string Content { get; set; }
        public virtual string ContentVector { get; set; }
        [ExplicitKey]
        public virtual int EmbeddingModelId { get; set; }
        public virtual DateTime? Time { get; set; }
    }
}
