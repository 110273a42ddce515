/*
 * A software alert rule keyed by the generated id, with an Active flag. AlertAfterDays and
 * AlertRoleId are nullable.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.SamAlertRule")]
    public partial class SamAlertRule
    {
        public virtual bool Active { get; set; }

        public virtual int? AlertAfterDays { get; set; }

        public virtual int? AlertRoleId { get; set; }

        [Key]
        public virtual int id { get; set; }
    }
}
