/*
 * One news item row keyed by the generated id; NewsChunk and NewsHdSection rows point at it
 * through NewsId.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.News")]
    public partial class News
    {
        public virtual int CreatedByPersonId { get; set; }

        public virtual DateTime CreatedDate { get; set; }

        public virtual string HtmlText { get; set; }

        [Key]
        public virtual int id { get; set; }

        public virtual bool Important { get; set; }

        /// <summary>
        /// LocaleId is nullable, so an item may carry no locale.
        /// </summary>
        public virtual int? LocaleId { get; set; }

        public virtual int Order { get; set; }

        public virtual bool PublishToTenants { get; set; }

        /// <summary>
        /// ShowEndDate is nullable, so an item may have no end date, while CreatedDate is always
        /// set.
        /// </summary>
        public virtual DateTime? ShowEndDate { get; set; }

        public virtual bool ShowToRequesters { get; set; }

        public virtual string Subject { get; set; }

        public virtual string Text { get; set; }
    }
}
