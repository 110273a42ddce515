/*
 * A piece of news content, tied to its item by NewsId and numbered by ChunkId.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.NewsChunk")]
    public partial class NewsChunk
    {
        public virtual int ChunkId { get; set; }

        public virtual string Content { get; set; }

        public virtual int NewsId { get; set; }
    }
}
