/*
 * Maps dbo.tColumnValue for Dapper.Contrib: a value of the column in liColumnId, with long and
 * short text, an order, an optional section and an optional ParentValue.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tColumnValue")]
    public partial class tColumnValue
    {
        public virtual string ColumnValueShort { get; set; }

        [Key]
        public virtual int iColumnValueId { get; set; }

        public virtual int liColumnId { get; set; }

        public virtual int? liHdSectionId { get; set; }

        /// <summary>
        /// Both Localized properties are [Write(false)], so Insert and Update never write them.
        /// </summary>
        [Write(false)]
        public virtual string LocalizedColumnValue { get; set; }

        [Write(false)]
        public virtual string LocalizedColumnValueShort { get; set; }

        public virtual string mColumnValue { get; set; }

        public virtual double nOrder { get; set; }

        public virtual int? ParentValue { get; set; }

        public virtual string sExtra1 { get; set; }
    }
}
