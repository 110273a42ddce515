/*
 * Records an audit row for each change to access rights: help-desk section rights, SLA rights,
 * per-object user rights, and the inheritance flag of a section. Each method picks a branch by the
 * operation and fills a log entity. Stored ids are turned into readable names through the lookup
 * repositories. Edit and some Remove calls also load the stored row by id to fill the "Old"
 * fields. Each call then writes one row through the matching log repository. The per-section
 * methods read the rights stored for a section and log each one through the single-right methods.
 * So when they are called relative to saving or deleting the rights decides what gets logged.
 */
using System;
using Mimerex.API.AM.Repository;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.Model.LogOperation;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Repository;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.API.Common.Service
{
    /// <summary>
    /// Stateless apart from the injected repositories, so one instance can serve many calls. Each
    /// public method writes one log row per right it handles.
    /// </summary>
    class RightsChangeDbLoggerService : ServiceBase, IRightsChangeDBLoggerService
    {
        /// <summary>
        /// Only the three log repositories (section rights log, SLA rights log, object right log)
        /// are written to. All the others are only read, to load old rows or turn ids into names.
        /// </summary>
        private readonly IHdSectionRightsLogRepository hdSectionRightsLogRepository;
        private readonly IPersonRepository personRepository;
        private readonly ISectionRepository sectionRepository;
        private readonly IRoleRepository roleRepository;
        private readonly ISectionRightRepository sectionRightRepository;
        private readonly ISlaRightsLogRepository slaRightsLogRepository;
        private readonly ISlaRepository slaRepository;
        private readonly ISlaRightsRepository slaRightsRepository;
        /// <summary>
        /// Used only to read an object's txtName for the object right log.
        /// </summary>
        private readonly IObjectRepository nodeRepository;
        private readonly IDictRepository dictRepository;
        private readonly IObjectRightRepository userNodeRightRepository;
        private readonly IObjectRightLogRepository nodeRightLogRepository;

        /// <summary>
        /// Only stores the injected repositories. There are no null checks, so a missing dependency
        /// fails only when a method first uses it.
        /// </summary>
        public RightsChangeDbLoggerService(IHdSectionRightsLogRepository hdSectionRightsLogRepository, IPersonRepository personRepository, ISectionRepository sectionRepository, IRoleRepository roleRepository, ISectionRightRepository sectionRightRepository, ISlaRightsLogRepository slaRightsLogRepository, ISlaRepository slaRepository, ISlaRightsRepository slaRightsRepository, IObjectRepository nodeRepository, IDictRepository dictRepository, IObjectRightRepository userNodeRightRepository, IObjectRightLogRepository nodeRightLogRepository)
        {
            this.hdSectionRightsLogRepository = hdSectionRightsLogRepository;
            this.personRepository = personRepository;
            this.sectionRepository = sectionRepository;
            this.roleRepository = roleRepository;
            this.sectionRightRepository = sectionRightRepository;
            this.slaRightsLogRepository = slaRightsLogRepository;
            this.slaRepository = slaRepository;
            this.slaRightsRepository = slaRightsRepository;
            this.nodeRepository = nodeRepository;
            this.dictRepository = dictRepository;
            this.userNodeRightRepository = userNodeRightRepository;
            this.nodeRightLogRepository = nodeRightLogRepository;
        }

        /// <summary>
        /// Logs every stored section right of one section as a separate Insert or Remove. For
        /// example, a section with three rights yields three log rows. Edit and any other operation
        /// match no case and write nothing.
        /// </summary>
        public void SectionsRightsForSection(Operation operation, int sectionId, int authorId)
        {
            switch (operation)
            {
                case Operation.Insert:
                case Operation.Remove:
                    // The rows come from the store. For Insert this must run after the rights are
                    // saved, and for Remove before they are deleted. Otherwise the query finds
                    // nothing and no rows are logged.
                    foreach (tHdSectionRights right in this.sectionRightRepository.GetBySectionId(sectionId))
                    {
                        // The loaded row is passed in, so rightId can be null. The Remove branch
                        // uses the row as given and never calls rightId.Value.
                        this.SectionRights(operation, right, null, authorId);
                    }
                    break;
            }
        }

        /// <summary>
        /// Works like the section-rights variant, but over the SLA rights of the section: one
        /// SlaRights call per stored row for Insert or Remove. Other operations log nothing.
        /// </summary>
        public void SlaRightsForSection(Operation operation, int sectionId, int authorId)
        {
            switch (operation)
            {
                case Operation.Insert:
                case Operation.Remove:
                    // Same timing rule: call after saving for Insert and before deleting for
                    // Remove, since the rows are read back from the store.
                    foreach (tSlaRights right in this.slaRightsRepository.GetBySectionId(sectionId))
                    {
                        this.SlaRights(operation, right, null, authorId);
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds one section-rights log row. Nullable role and person ids become null names. The
        /// section, the author and the requester role are always looked up. If the operation
        /// matches no case, the empty log created first is still written.
        /// </summary>
        public void SectionRights(Operation operation, tHdSectionRights newValues, int? rightId, int authorId)
        {
            HdSectionRightsLog log = new HdSectionRightsLog();
            switch (operation)
            {
                case Operation.Insert:

                    // Insert fills only the new-side fields. Every "Old" field keeps its default,
                    // which marks that there was no earlier state.
                    log = new HdSectionRightsLog
                    {
                        TimeStamp = DateTime.UtcNow,
                        ModifiedByPersonId = authorId,
                        ModifiedByPerson = this.personRepository.GetById(authorId).sPerson,
                        HdSectionId = newValues.liHdSectionRightsHdSectionId,
                        HdSection = this.sectionRepository.GetById(newValues.liHdSectionRightsHdSectionId).sHdSection,
                        RoleId = newValues.liHdSectionRightsRoleId,
                        Role = newValues.liHdSectionRightsRoleId == null ? null : this.roleRepository.GetById((int)newValues.liHdSectionRightsRoleId).sRole,
                        Person = newValues.liHdSectionRightsPersonId == null ? null : this.personRepository.GetById((int)newValues.liHdSectionRightsPersonId).sPerson,
                        PersonId = newValues.liHdSectionRightsPersonId,
                        MainSolver = newValues.MainSolver,
                        Solver = newValues.Solver,
                        Manager = newValues.Manager,
                        Reader = newValues.Reader,
                        ExceptionalSolver = newValues.ExceptionalSolver,
                        TicketReporter = newValues.TicketReporter,
                        SolverGroup = newValues.SolverGroup,
                        RequesterRoleId = newValues.RequesterRoleId,
                        RequesterRole = roleRepository.GetById(newValues.RequesterRoleId).sRole,                        
                    };
                    break;
                case Operation.Edit:
                    // Edit needs rightId: a null rightId makes .Value throw
                    // InvalidOperationException. The old side is read from the stored row, so this
                    // must run before the edit is saved. Otherwise old and new would match.
                    tHdSectionRights oldValue = this.sectionRightRepository.GetById(rightId.Value);

                    // Each field is written as a new/old pair. This lets a reader of the log
                    // compare what changed field by field, including the resolved names of
                    // section, role, person and requester role.
                    log = new HdSectionRightsLog
                    {
                        TimeStamp = DateTime.UtcNow,
                        ModifiedByPersonId = authorId,
                        ModifiedByPerson = this.personRepository.GetById(authorId).sPerson,
                        HdSectionId = newValues.liHdSectionRightsHdSectionId,
                        HdSection = this.sectionRepository.GetById(newValues.liHdSectionRightsHdSectionId).sHdSection,
                        HdSectionOld = this.sectionRepository.GetById(oldValue.liHdSectionRightsHdSectionId).sHdSection,
                        HdSectionIdOld = oldValue.liHdSectionRightsHdSectionId,
                        RoleId = newValues.liHdSectionRightsRoleId,
                        Role = newValues.liHdSectionRightsRoleId == null ? null : this.roleRepository.GetById((int)newValues.liHdSectionRightsRoleId).sRole,
                        RoleIdOld = oldValue.liHdSectionRightsRoleId,
                        RoleOld = oldValue.liHdSectionRightsRoleId == null ? null : this.roleRepository.GetById((int)oldValue.liHdSectionRightsRoleId).sRole,
                        Person = newValues.liHdSectionRightsPersonId == null ? null : this.personRepository.GetById((int)newValues.liHdSectionRightsPersonId).sPerson,
                        PersonId = newValues.liHdSectionRightsPersonId,
                        PersonOld = oldValue.liHdSectionRightsPersonId == null ? null : this.personRepository.GetById((int)oldValue.liHdSectionRightsPersonId).sPerson,
                        PersonIdOld = oldValue.liHdSectionRightsPersonId,
                        MainSolver = newValues.MainSolver,
                        MainSolverOld = oldValue.MainSolver,
                        Solver = newValues.Solver,
                        SolverOld = oldValue.Solver,
                        Manager = newValues.Manager,
                        ManagerOld = oldValue.Manager,
                        Reader = newValues.Reader,
                        ReaderOld = oldValue.Reader,
                        ExceptionalSolver = newValues.ExceptionalSolver,
                        ExceptionalSolverOld = oldValue.ExceptionalSolver,
                        TicketReporter = newValues.TicketReporter,
                        TicketReporterOld = oldValue.TicketReporter,
                        SolverGroup = newValues.SolverGroup,
                        SolverGroupOld = oldValue.SolverGroup,
                        RequesterRoleId = newValues.RequesterRoleId,
                        RequesterRole = roleRepository.GetById(newValues.RequesterRoleId).sRole,
                        RequesterRoleIdOld = oldValue.RequesterRoleId,
                        RequesterRoleOld = roleRepository.GetById(oldValue.RequesterRoleId).sRole,
                    };
                    break;
                case Operation.Remove:
                    // Remove prefers the row passed in, as the per-section loop does. It falls
                    // back to loading by rightId only when newValues is null. If both are null,
                    // .Value throws.
                    tHdSectionRights right = newValues != null ? newValues : this.sectionRightRepository.GetById(rightId.Value);

                    // A removal fills only the "Old" fields. RequesterRoleId is set to null on
                    // purpose, so the new side is explicitly empty.
                    log = new HdSectionRightsLog
                    {
                        TimeStamp = DateTime.UtcNow,
                        ModifiedByPersonId = authorId,
                        ModifiedByPerson = this.personRepository.GetById(authorId).sPerson,
                        HdSectionOld = this.sectionRepository.GetById(right.liHdSectionRightsHdSectionId).sHdSection,
                        HdSectionIdOld = right.liHdSectionRightsHdSectionId,
                        RoleIdOld = right.liHdSectionRightsRoleId,
                        RoleOld = right.liHdSectionRightsRoleId == null ? null : this.roleRepository.GetById((int)right.liHdSectionRightsRoleId).sRole,
                        PersonOld = right.liHdSectionRightsPersonId == null ? null : this.personRepository.GetById((int)right.liHdSectionRightsPersonId).sPerson,
                        PersonIdOld = right.liHdSectionRightsPersonId,
                        MainSolverOld = right.MainSolver,
                        SolverOld = right.Solver,
                        ManagerOld = right.Manager,
                        ReaderOld = right.Reader,
                        ExceptionalSolverOld = right.ExceptionalSolver,
                        TicketReporterOld = right.TicketReporter,
                        SolverGroupOld = right.SolverGroup,
                        RequesterRoleId = null,
                        RequesterRoleIdOld = right.RequesterRoleId,
                        RequesterRoleOld = roleRepository.GetById(right.RequesterRoleId).sRole,
                    };
                    break;
            }
            // Runs for every operation value, so exactly one row is written per call, even when no
            // case matched.
            this.hdSectionRightsLogRepository.Write(log);
        }

        /// <summary>
        /// Builds one SLA-rights log row. Here slaId is passed to slaRightsRepository.GetById, so
        /// it is the key of the stored SLA rights row that Edit and Remove load. As with section
        /// rights, an operation outside the three cases writes the empty log.
        /// </summary>
        public void SlaRights(Operation operation, tSlaRights newValues, int? slaId, int authorId)
        {
            SlaRightsLog log = new SlaRightsLog();
            switch (operation)
            {
                case Operation.Insert:
                    // Access is not read from the row. It is fixed to true because an inserted
                    // rights row means access now exists. The SLA and section names are looked up
                    // from the new row's ids.
                    log = new SlaRightsLog
                    {
                        TimeStamp = DateTime.UtcNow,
                        ModifiedByPersonId = authorId,
                        ModifiedByPerson = this.personRepository.GetById(authorId).sPerson,
                        HdSectionId = newValues.liHdSectionId,
                        HdSection = this.sectionRepository.GetById(newValues.liHdSectionId).sHdSection,
                        RoleId = newValues.liSlaRightsRoleId,
                        Role = newValues.liSlaRightsRoleId == null ? null : this.roleRepository.GetById((int)newValues.liSlaRightsRoleId).sRole,
                        Person = newValues.liSlaRightsPersonId == null ? null : this.personRepository.GetById((int)newValues.liSlaRightsPersonId).sPerson,
                        PersonId = newValues.liSlaRightsPersonId,
                        Access = true,
                        Default = newValues.bSlaRightsDefault,
                        Sla = this.slaRepository.GetById(newValues.liSlaRightsSlaId).sSla,
                        SlaId = newValues.liSlaRightsSlaId,
                    };
                    break;
                case Operation.Edit:
                    // Same precondition as section rights: slaId must be non-null, and the call
                    // must come before the edit is saved, or the old values would equal the new
                    // ones.
                    tSlaRights oldValue = this.slaRightsRepository.GetById(slaId.Value);

                    // Access and AccessOld are both fixed to true, since the row exists before and
                    // after an edit. Only Default, role, person, section and SLA can differ
                    // between the two sides.
                    log = new SlaRightsLog
                    {
                        TimeStamp = DateTime.UtcNow,
                        ModifiedByPersonId = authorId,
                        ModifiedByPerson = this.personRepository.GetById(authorId).sPerson,
                        HdSectionId = newValues.liHdSectionId,
                        HdSection = this.sectionRepository.GetById(newValues.liHdSectionId).sHdSection,
                        HdSectionOld = this.sectionRepository.GetById(oldValue.liHdSectionId).sHdSection,
                        HdSectionIdOld = oldValue.liHdSectionId,
                        RoleId = newValues.liSlaRightsRoleId,
                        Role = newValues.liSlaRightsRoleId == null ? null : this.roleRepository.GetById((int)newValues.liSlaRightsRoleId).sRole,
                        RoleIdOld = oldValue.liSlaRightsRoleId,
                        RoleOld = oldValue.liSlaRightsRoleId == null ? null : this.roleRepository.GetById((int)oldValue.liSlaRightsRoleId).sRole,
                        Person = newValues.liSlaRightsPersonId == null ? null : this.personRepository.GetById((int)newValues.liSlaRightsPersonId).sPerson,
                        PersonId = newValues.liSlaRightsPersonId,
                        PersonOld = oldValue.liSlaRightsPersonId == null ? null : this.personRepository.GetById((int)oldValue.liSlaRightsPersonId).sPerson,
                        PersonIdOld = oldValue.liSlaRightsPersonId,
                        Access = true,
                        AccessOld = true,
                        Default = newValues.bSlaRightsDefault,
                        DefaultOld = oldValue.bSlaRightsDefault,
                        Sla = this.slaRepository.GetById(newValues.liSlaRightsSlaId).sSla,
                        SlaId = newValues.liSlaRightsSlaId,
                        SlaIdOld = oldValue.liSlaRightsSlaId,
                        SlaOld = this.slaRepository.GetById(oldValue.liSlaRightsSlaId).sSla,
                    };
                    break;
                case Operation.Remove:
                    // Uses the passed row when one is given (the per-section loop passes one) and
                    // otherwise loads it by slaId.
                    tSlaRights right = newValues != null ? newValues : this.slaRightsRepository.GetById(slaId.Value);

                    // A removal is recorded as access going from true to false. The other values
                    // are kept only on the old side, so the row still shows which SLA, section,
                    // role or person lost access.
                    log = new SlaRightsLog
                    {
                        TimeStamp = DateTime.UtcNow,
                        ModifiedByPersonId = authorId,
                        ModifiedByPerson = this.personRepository.GetById(authorId).sPerson,
                        HdSectionOld = this.sectionRepository.GetById(right.liHdSectionId).sHdSection,
                        HdSectionIdOld = right.liHdSectionId,
                        RoleIdOld = right.liSlaRightsRoleId,
                        RoleOld = right.liSlaRightsRoleId == null ? null : this.roleRepository.GetById((int)right.liSlaRightsRoleId).sRole,
                        PersonOld = right.liSlaRightsPersonId == null ? null : this.personRepository.GetById((int)right.liSlaRightsPersonId).sPerson,
                        PersonIdOld = right.liSlaRightsPersonId,
                        Access = false,
                        AccessOld = true,
                        DefaultOld = right.bSlaRightsDefault,
                        SlaIdOld = right.liSlaRightsSlaId,
                        SlaOld = this.slaRepository.GetById(right.liSlaRightsSlaId).sSla,
                    };
                    break;
            }
            // One row per call through the SLA rights log, the same table that
            // InheritanceForSection writes to.
            this.slaRightsLogRepository.Write(log);
        }

        /// <summary>
        /// Logs a per-object user right. Unlike the other logs, this row stores only resolved names
        /// and flags: it keeps no ids, and the author appears only as a name in ModifiedBy. A null
        /// class, role, object or person id gives a null name.
        /// </summary>
        public void UserSecurityRight(Operation operation, tblUserNodeRight newValues, int? rightId, int authorId)
        {
            NodeRightLog log = new NodeRightLog();
            switch (operation)
            {
                case Operation.Insert:
                    // Insert fills only the new-side values. The class name comes from the
                    // dictionary lookup by class id, and the object name from the object
                    // repository.
                    log = new NodeRightLog
                    {
                        TimeStamp = DateTime.UtcNow,
                        Class = newValues.lintClassId == null ? null : this.dictRepository.GetByClassId((int)newValues.lintClassId).txtText,
                        Create = newValues.CreateObj,
                        Group = newValues.liRoleId == null ? null : this.roleRepository.GetById((int)newValues.liRoleId).sRole,
                        ModifiedBy = this.personRepository.GetById(authorId).sPerson,
                        Move = newValues.bolMove,
                        Object = newValues.lintNodeId == null ? null : this.nodeRepository.GetById((int)newValues.lintNodeId).txtName,
                        Read = newValues.bolRead,
                        Recursive = newValues.bolRecursive,
                        Write = newValues.bolWrite,
                        Delete = newValues.bolDelete,
                        User = newValues.liPersonId == null ? null : this.personRepository.GetById((int)newValues.liPersonId).sPerson,
                    };
                    break;
                case Operation.Edit:
                    // Needs a non-null rightId, and must run before the edit is saved, since the
                    // old side is read from the stored row.
                    tblUserNodeRight oldValue = userNodeRightRepository.GetById(rightId.Value);

                    // Group and User are written only from the new values, with no old
                    // counterpart. So a change of role or person shows only its result, while the
                    // flags, class and object are logged as pairs.
                    log = new NodeRightLog
                    {
                        TimeStamp = DateTime.UtcNow,
                        Class = newValues.lintClassId == null ? null : this.dictRepository.GetByClassId((int)newValues.lintClassId).txtText,
                        ClassOld = oldValue.lintClassId == null ? null : this.dictRepository.GetByClassId((int)oldValue.lintClassId).txtText,
                        Create = newValues.CreateObj,
                        CreateOld = oldValue.CreateObj,
                        Group = newValues.liRoleId == null ? null : this.roleRepository.GetById((int)newValues.liRoleId).sRole,
                        ModifiedBy = this.personRepository.GetById(authorId).sPerson,
                        Move = newValues.bolMove,
                        MoveOld = oldValue.bolMove,
                        Object = newValues.lintNodeId == null ? null : this.nodeRepository.GetById((int)newValues.lintNodeId).txtName,
                        ObjectOld = oldValue.lintNodeId == null ? null : this.nodeRepository.GetById((int)oldValue.lintNodeId).txtName,
                        Read = newValues.bolRead,
                        ReadOld = oldValue.bolRead,
                        Recursive = newValues.bolRecursive,
                        RecursiveOld = oldValue.bolRecursive,
                        Write = newValues.bolWrite,
                        WriteOld = oldValue.bolWrite,
                        Delete = newValues.bolDelete,
                        DeleteOld = oldValue.bolDelete,
                        User = newValues.liPersonId == null ? null : this.personRepository.GetById((int)newValues.liPersonId).sPerson,
                    };
                    break;
                case Operation.Remove:
                    // Uses the passed row, or loads it by rightId when newValues is null. Both
                    // null makes .Value throw.
                    tblUserNodeRight right = newValues != null ? newValues : userNodeRightRepository.GetById(rightId.Value);

                    // Flags, class and object go to the "Old" fields. Group and User still go to
                    // the plain fields, as they have no old-side fields in this log.
                    log = new NodeRightLog
                    {
                        TimeStamp = DateTime.UtcNow,
                        ClassOld = right.lintClassId == null ? null : this.dictRepository.GetByClassId((int)right.lintClassId).txtText,
                        CreateOld = right.CreateObj,
                        Group = right.liRoleId == null ? null : this.roleRepository.GetById((int)right.liRoleId).sRole,
                        ModifiedBy = this.personRepository.GetById(authorId).sPerson,
                        MoveOld = right.bolMove,
                        ObjectOld = right.lintNodeId == null ? null : this.nodeRepository.GetById((int)right.lintNodeId).txtName,
                        ReadOld = right.bolRead,
                        RecursiveOld = right.bolRecursive,
                        WriteOld = right.bolWrite,
                        User = right.liPersonId == null ? null : this.personRepository.GetById((int)right.liPersonId).sPerson,
                        DeleteOld = right.bolDelete,
                    };
                    break;
            }

            // Written once per call. If the operation matched no case, the log holds only default
            // values.
            this.nodeRightLogRepository.Write(log);
        }

        /// <summary>
        /// Logs switching SLA-rights inheritance on or off for a section, as a row in the SLA
        /// rights log. Insert records false to true and Remove records true to false. No SLA, role
        /// or person is set. Any other operation writes an empty row.
        /// </summary>
        public void InheritanceForSection(Operation operation, int sectionId, int authorId)
        {
            SlaRightsLog log = new SlaRightsLog();
            switch (operation)
            {
                case Operation.Insert:
                    log = new SlaRightsLog
                    {
                        TimeStamp = DateTime.UtcNow,
                        ModifiedByPersonId = authorId,
                        ModifiedByPerson = this.personRepository.GetById(authorId).sPerson,
                        HdSectionId = sectionId,
                        HdSection = this.sectionRepository.GetById(sectionId).sHdSection,                        
                        Inheritance = true,
                        InheritanceOld = false,
                    };
                    break;
                // Mirror of the Insert branch, with the inheritance pair reversed to show the flag
                // being cleared.
                case Operation.Remove:
                    log = new SlaRightsLog
                    {
                        TimeStamp = DateTime.UtcNow,
                        ModifiedByPersonId = authorId,
                        ModifiedByPerson = this.personRepository.GetById(authorId).sPerson,
                        HdSectionId = sectionId,
                        HdSection = this.sectionRepository.GetById(sectionId).sHdSection,
                        Inheritance = false,
                        InheritanceOld = true,
                    };
                    break;
            }

            // The inheritance change shares the SLA rights log table, so readers of that log see
            // it among the SLA right entries.
            this.slaRightsLogRepository.Write(log);
        }
    }
}
