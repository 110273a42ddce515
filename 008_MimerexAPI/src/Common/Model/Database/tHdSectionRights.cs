/*
 * Maps dbo.tHdSectionRights for Dapper.Contrib: one grant of boolean rights on a section, with a
 * generated key that Insert omits.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tHdSectionRights")]
    public partial class tHdSectionRights
    {
        public virtual bool ExceptionalSolver { get; set; }

        [Key]
        public virtual int? iHdSectionRightsId { get; set; }

        public virtual int liHdSectionRightsHdSectionId { get; set; }

        /// <summary>
        /// Both the person id and the role id are nullable, so a row may name a person, a role,
        /// both or neither.
        /// </summary>
        public virtual int? liHdSectionRightsPersonId { get; set; }

        public virtual int? liHdSectionRightsRoleId { get; set; }

        public virtual bool MainSolver { get; set; }

        public virtual bool Manager { get; set; }

        public virtual bool Reader { get; set; }

        public virtual int RequesterRoleId { get; set; }

        public virtual bool Solver { get; set; }

        public virtual bool SolverGroup { get; set; }

        public virtual bool TicketReporter { get; set; }
    }
}
