/*
 * Holds the same three text fields as News. This type has no key and no NewsId.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.NewsLoc")]
    public partial class NewsLoc
    {
        public virtual string HtmlText { get; set; }

        public virtual string Subject { get; set; }

        public virtual string Text { get; set; }
    }
}
