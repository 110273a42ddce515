using Dapper.Contrib.Extensions;
using System;
using System.CodeDom.Compiler;

namespace Mimerex.API.Common.Model.Database;

[Table("dbo.ArticleChunk")]
[GeneratedCode("ModelGenerator", "")]
public partial class ArticleChunk
{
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
