/*
 * Dapper.Contrib entity for dbo.tHdTicketAltMessageTag rows: a database-generated key, the int
 * column liHdTicketAltMessageTagHdTicketId and a tag string.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tHdTicketAltMessageTag")]
    public class tHdTicketAltMessageTag
    {
        [Key]
        public virtual int iHdTicketAltMessageTagId { get; set; }
        public virtual int liHdTicketAltMessageTagHdTicketId { get; set; }
        public virtual string sHdTicketAltMessageTag { get; set; }
    }
}
