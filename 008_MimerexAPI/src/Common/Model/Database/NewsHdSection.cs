/*
 * Links one news item (NewsId) to one section (HdSectionId); the row holds nothing else.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.NewsHdSection")]
    public partial class NewsHdSection
    {
        public virtual int HdSectionId { get; set; }

        public virtual int NewsId { get; set; }
    }
}
