/*
 * Maps a row of dbo.TicketRelation for Dapper.Contrib: a link of type TicketRelationTypeId between
 * the tickets in BeginHdTicketId and EndHdTicketId, with who created and removed it and when.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketRelation")]
    public partial class TicketRelation
    {
        public virtual int BeginHdTicketId { get; set; }

        public virtual DateTime? Created { get; set; }

        public virtual int? CreatedByPersonId { get; set; }

        public virtual int EndHdTicketId { get; set; }

        [Key]
        public virtual int id { get; set; }

        public virtual DateTime? Removed { get; set; }

        public virtual int? RemovedByPersonId { get; set; }

        public virtual int TicketRelationTypeId { get; set; }
    }
}
