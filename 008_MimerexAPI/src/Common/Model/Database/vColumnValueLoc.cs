/*
 * Maps a dbo.vColumnValueLoc row: one value iColumnValueId of column liColumnId, with its
 * mColumnValue text, short forms, localized texts and an nOrder position.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.vColumnValueLoc")]
    public partial class vColumnValueLoc
    {
        public virtual int ColumnValueLocaleId { get; set; }

        public virtual string ColumnValueShort { get; set; }

        public virtual int iColumnValueId { get; set; }

        public virtual int liColumnId { get; set; }

        /// <summary>
        /// Nullable, unlike the other ids, so a value row may carry no section.
        /// </summary>
        public virtual int? liHdSectionId { get; set; }

        public virtual string LocalizedColumnValue { get; set; }

        public virtual string LocalizedColumnValueShort { get; set; }

        public virtual string mColumnValue { get; set; }

        public virtual int nOrder { get; set; }
    }
}
