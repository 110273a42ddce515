/*
 * One HTML text block of a new-ticket form, keyed by the generated id and placed by SectionId,
 * Order, Column and ColSpan.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.NewTicketFormTextBlock")]
    public partial class NewTicketFormTextBlock
    {
        public virtual int ColSpan { get; set; }

        /// <summary>
        /// Column is nullable, unlike ColSpan, so a block may have no column set.
        /// </summary>
        public virtual int? Column { get; set; }

        [Key]
        public virtual int id { get; set; }

        public virtual int Order { get; set; }

        public virtual int SectionId { get; set; }

        public virtual string TextHtml { get; set; }
    }
}
