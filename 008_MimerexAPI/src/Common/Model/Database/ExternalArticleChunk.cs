using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.ExternalArticleChunk")]
    public partial class ExternalArticleChunk
    {
    }
}
