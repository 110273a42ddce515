/*
 * Maps a dbo.vNewTicketFormTextBlockLoc row: a TextHtml text for one LocaleId.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.vNewTicketFormTextBlockLoc")]
    public partial class vNewTicketFormTextBlockLoc
    {
        public virtual int LocaleId { get; set; }

        public virtual string TextHtml { get; set; }
    }
}
