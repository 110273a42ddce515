/*
 * An audit row of one change to a column (ColumnId) of a ticket, made by PersonId at ChangeDate
 * and keyed by the generated id. Old and new values are kept as one pair per SQL type.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketChange")]
    public partial class TicketChange
    {
        public virtual DateTime ChangeDate { get; set; }

        public virtual int ColumnId { get; set; }

        [Key]
        public virtual int id { get; set; }

        public virtual int PersonId { get; set; }

        public virtual int TicketId { get; set; }

        public virtual bool ValueNewBit { get; set; }

        public virtual DateTime? ValueNewDate { get; set; }

        /// <summary>
        /// Spelled Datetime here but DateTime in NodeRelationCustChange. Dapper matches column
        /// names without regard to case.
        /// </summary>
        public virtual DateTime? ValueNewDatetime { get; set; }

        /// <summary>
        /// The float pair is nullable here, unlike in NodeRelationCustChange. The bit pair is not
        /// nullable.
        /// </summary>
        public virtual double? ValueNewFloat { get; set; }

        public virtual int? ValueNewInt { get; set; }

        public virtual string ValueNewNvarchar { get; set; }

        public virtual bool ValueOldBit { get; set; }

        public virtual DateTime? ValueOldDate { get; set; }

        public virtual DateTime? ValueOldDatetime { get; set; }

        public virtual double? ValueOldFloat { get; set; }

        public virtual int? ValueOldInt { get; set; }

        public virtual string ValueOldNvarchar { get; set; }
    }
}
