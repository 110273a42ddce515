/*
 * Maps dbo.HdSectionRightsLog with no key property, so rows can be inserted but not loaded,
 * updated or deleted by key. Each audited item is an id with its name as text beside it, in a new
 * form and an Old form. Each right flag is a nullable pair.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    /// <summary>
    /// One audit row of a change to section rights: each value next to its previous one (Old); an added right leaves the Old values empty, a removed one the new values.
    /// </summary>
    [Table("dbo.HdSectionRightsLog")]
    public partial class HdSectionRightsLog
    {
        /// <summary>
        /// Time of the change; ModifiedByPersonId and ModifiedByPerson record who made it.
        /// </summary>
        public virtual DateTime TimeStamp { get; set; }

        public virtual int? ModifiedByPersonId { get; set; }

        public virtual string ModifiedByPerson { get; set; }

        /// <summary>
        /// The name is stored as text next to the id, so reading the row needs no join to the
        /// section.
        /// </summary>
        public virtual int? HdSectionId { get; set; }

        public virtual string HdSection { get; set; }

        public virtual int? HdSectionIdOld { get; set; }

        public virtual string HdSectionOld { get; set; }

        public virtual int? RoleId { get; set; }

        public virtual string Role { get; set; }

        public virtual int? RoleIdOld { get; set; }

        public virtual string RoleOld { get; set; }

        public virtual int? PersonId { get; set; }

        public virtual string Person { get; set; }

        public virtual int? PersonIdOld { get; set; }

        public virtual string PersonOld { get; set; }

        /// <summary>
        /// Example: granting Solver to a new role gives Solver true and SolverOld null, while
        /// revoking it gives SolverOld true and Solver null.
        /// </summary>
        public virtual bool? MainSolver { get; set; }

        public virtual bool? MainSolverOld { get; set; }

        public virtual bool? Solver { get; set; }

        public virtual bool? SolverOld { get; set; }

        public virtual bool? Manager { get; set; }

        public virtual bool? ManagerOld { get; set; }

        public virtual bool? Reader { get; set; }

        public virtual bool? ReaderOld { get; set; }

        public virtual bool? ExceptionalSolver { get; set; }

        public virtual bool? ExceptionalSolverOld { get; set; }

        public virtual bool? TicketReporter { get; set; }

        public virtual bool? TicketReporterOld { get; set; }

        public virtual bool? SolverGroup { get; set; }

        public virtual bool? SolverGroupOld { get; set; }

        /// <summary>
        /// The requester role follows the same pattern as Role: an id and a name, each with an Old
        /// partner.
        /// </summary>
        public virtual int? RequesterRoleId { get; set; }

        public virtual string RequesterRole { get; set; }

        public virtual int? RequesterRoleIdOld { get; set; }

        public virtual string RequesterRoleOld { get; set; }
    }
}
