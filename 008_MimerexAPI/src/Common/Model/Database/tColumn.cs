/*
 * Maps dbo.tColumn for Dapper.Contrib: the definition of a column named by sTable and sColumn,
 * with its title, description, type, length, precision, order, role and flags.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tColumn")]
    public partial class tColumn
    {
        public virtual bool bUseColumnValue { get; set; }

        /// <summary>
        /// The [Write(false)] properties Column, LocalizedDescription, LocalizedTitle and Order are
        /// left out of Insert and Update; they are filled only when a query returns columns of
        /// those names.
        /// </summary>
        [Write(false)]
        public virtual int? Column { get; set; }

        [Key]
        public virtual int iColumnId { get; set; }

        public virtual bool IncludeInIntegrations { get; set; }

        public virtual bool Localize { get; set; }

        [Write(false)]
        public virtual string LocalizedDescription { get; set; }

        [Write(false)]
        public virtual string LocalizedTitle { get; set; }

        public virtual int? MaxLength { get; set; }

        public virtual string mDescription { get; set; }

        public virtual bool Multiline { get; set; }

        public virtual double nOrder { get; set; }

        [Write(false)]
        public virtual int? Order { get; set; }

        public virtual int? Precision { get; set; }

        public virtual DateTime? Removed { get; set; }

        public virtual int? RoleId { get; set; }

        public virtual string sColumn { get; set; }

        public virtual string sTable { get; set; }

        public virtual string sTitle { get; set; }

        public virtual string Type { get; set; }
    }
}
