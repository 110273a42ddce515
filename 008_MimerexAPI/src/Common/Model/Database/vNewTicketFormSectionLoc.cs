/*
 * Maps a dbo.vNewTicketFormSectionLoc row: a Name in the locale given by LocaleId.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.vNewTicketFormSectionLoc")]
    public partial class vNewTicketFormSectionLoc
    {
        public virtual int LocaleId { get; set; }

        public virtual string Name { get; set; }
    }
}
