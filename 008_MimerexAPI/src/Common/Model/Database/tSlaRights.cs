/*
 * Maps dbo.tSlaRights: it links an SLA to a section, and optionally to a person or role, with a
 * nullable generated key.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tSlaRights")]
    public partial class tSlaRights
    {
        public virtual bool bSlaRightsDefault { get; set; }

        [Key]
        public virtual int? iSlaRightsId { get; set; }

        public virtual int liHdSectionId { get; set; }

        public virtual int? liSlaRightsPersonId { get; set; }

        public virtual int? liSlaRightsRoleId { get; set; }

        public virtual int liSlaRightsSlaId { get; set; }
    }
}
