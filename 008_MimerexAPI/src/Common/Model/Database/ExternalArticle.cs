/*
 * Maps dbo.ExternalArticle, an external file: its file id, name, URL, CTag and modification time,
 * keyed by the identity Id that chunks point to.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.ExternalArticle")]
    public partial class ExternalArticle
    {
        public virtual string CTag { get; set; }

        public virtual string FileId { get; set; }

        public virtual string FileName { get; set; }

        [Key]
        public virtual int Id { get; set; }

        /// <summary>
        /// DateTimeOffset keeps the UTC offset along with the time.
        /// </summary>
        public virtual DateTimeOffset ModifiedTime { get; set; }

        public virtual string Url { get; set; }
    }
}
