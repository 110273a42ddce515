/*
 * An audit row of one change to a column (ColumnId) of a node relation, made by PersonId at
 * ChangeDate. There is no key, so Dapper.Contrib can insert rows but has no key for Get, Update or
 * Delete.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.NodeRelationCustChange")]
    public partial class NodeRelationCustChange
    {
        public virtual DateTime ChangeDate { get; set; }

        public virtual int ColumnId { get; set; }

        public virtual int NodeRelationId { get; set; }

        public virtual int PersonId { get; set; }

        /// <summary>
        /// Old and new values are kept as one pair per SQL type: bit, date, datetime, float, int
        /// and nvarchar.
        /// </summary>
        public virtual bool ValueNewBit { get; set; }

        public virtual DateTime? ValueNewDate { get; set; }

        public virtual DateTime? ValueNewDateTime { get; set; }

        /// <summary>
        /// The float and bit pairs are plain value types, so a new object holds 0 or false in them.
        /// The date, int and string pairs can be null.
        /// </summary>
        public virtual double ValueNewFloat { get; set; }

        public virtual int? ValueNewInt { get; set; }

        public virtual string ValueNewNvarchar { get; set; }

        public virtual bool ValueOldBit { get; set; }

        public virtual DateTime? ValueOldDate { get; set; }

        public virtual DateTime? ValueOldDateTime { get; set; }

        public virtual double ValueOldFloat { get; set; }

        public virtual int? ValueOldInt { get; set; }

        public virtual string ValueOldNvarchar { get; set; }
    }
}
