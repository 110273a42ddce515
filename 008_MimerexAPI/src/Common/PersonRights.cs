using System;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.Common;

/// <summary>
/// The role flags that rights are asked with, and static entry points that resolve
/// IPersonRightsService through ActionInvoker.
/// </summary>
public static partial class PersonRights
{
    /// <summary>
    /// Global roles; IPersonRightsService checks the flags in this order, each against its role
    /// behavior.
    /// </summary>
    [Flags]
    public enum GlobalRoles
    {
        Administrator = 1 << 0,
        ContactManager = 1 << 1,
        SoftwareManager = 1 << 2,
        TeamManager = 1 << 3,
        WorkTime = 1 << 4,
        AssetAdministrators = 1 << 5,
        SoftwareLicenseManagers = 1 << 6,
        AssetReaders = 1 << 7,
        AssetManagers = 1 << 8,
        HWAndSWDetectionsManagers = 1 << 9,
        Accountants = 1 << 10,
        AssetRelationsManagers = 1 << 11,
        AssetRelationsReaders = 1 << 12,
        SectionAdmin = 1 << 13,
        CustomApplicationsManager = 1 << 14,
        TicketRequesterAuthority = 1 << 15,
        ContactReader = 1 << 16,
        SettingsManager = 1 << 17,
        /// <summary>
        /// Who may read the service catalogue's contact and custom data: the roles 003's copy of the
        /// REST API names Isd, Adm, SysAdm and TPM, here the section, system and team managers.
        /// </summary>
        ServiceCatalog = SectionAdmin | Administrator | TeamManager,
        /// <summary>
        /// The other names the callers ask with: single roles, and the sets their checks name (the
        /// roles the pages they open admit: users, object templates, ticket templates).
        /// </summary>
        Administration = Administrator,
        ClassicEditor = ContactManager,
        SDAdministration = SettingsManager,
        SDKBPublisher = SectionAdmin,
        SDDispatcher = TeamManager,
        AssetAdministratorsFull = AssetAdministrators,
        RelationManagers = AssetRelationsManagers,
        OrganizationAdministrators = Administrator | SettingsManager,
        TemplateAdministrators = AssetAdministrators,
        TicketAdministrators = Administrator,
        TicketTemplateAdministrators = SectionAdmin,
        KBAdministrator = SettingsManager,
        OPERATOR_ADMIN = Administrator,
        SD_MANAGER = SectionAdmin,
        SU_MANAGER = SettingsManager,
        /// <summary>Who administers asset management: the system and the asset administrators.</summary>
        AllAdministratorsAssetManagement = Administrator | AssetAdministrators,
        /// <summary>The asset-management roles that read assets (all but the asset administrators).</summary>
        assetManagementReaderCategory = SoftwareLicenseManagers | AssetReaders | AssetManagers | HWAndSWDetectionsManagers | Accountants | AssetRelationsManagers | AssetRelationsReaders,
    }

    /// <summary>
    /// Roles a person holds in a section (service); checked in this order.
    /// </summary>
    [Flags]
    public enum SectionRoles
    {
        Manager = 1 << 0,
        Operator = 1 << 1,
        Solver = 1 << 2,
        ExceptionalSolver = 1 << 3,
        Requester = 1 << 4,
        Reader = 1 << 5,
        IrregularOperator = 1 << 6,
        /// <summary>
        /// The names the REST API (019) asks with.
        /// </summary>
        IsSectionSolver = Solver,
        IsSectionOwner = Manager,
        /// <summary>
        /// The other names 007, 017 and 019 ask with. The operator is the section's main solver.
        /// </summary>
        Section = Manager,
        pRojectManager = Manager,
        EmailAccountManager = Manager,
        MainSolver = Operator,
        PrincipalSolver = Operator,
        Agent = Operator,
        assignedService = Operator,
        delegatedService = Solver,
        TechnicianAllRequests = Solver,
        SECTION_ROLE_SOLVER_ONLYTEMPLATES = ExceptionalSolver,
        CabManagers = ExceptionalSolver,
        TicketRequester = Requester,
        SDRequester = Requester,
        ROLE_REQUESTER = Requester,
    }

    /// <summary>
    /// Roles a person holds towards a ticket, through its section or the ticket itself.
    /// </summary>
    [Flags]
    public enum TicketRoles
    {
        SectionManager = 1 << 0,
        SectionOperator = 1 << 1,
        SectionSolver = 1 << 2,
        SectionReader = 1 << 3,
        SectionRequester = 1 << 4,
        SectionExceptionalSolver = 1 << 5,
        TicketApprovalAuthority = 1 << 6,
        TicketSolver = 1 << 7,
        TicketSolverGroupMember = 1 << 8,
        TicketRequesterOrRequesterManager = 1 << 9,
        TicketRequester = 1 << 10,
        TicketFollower = 1 << 11,
        TicketRequestParticipant = 1 << 12,
        TicketRequestParticipantManager = 1 << 13,
        TicketReaderDueToSectionSla = 1 << 14,
        TicketReaderDueToParentTicket = 1 << 15,
        /// <summary>
        /// The names the REST API (019) asks with.
        /// </summary>
        Requester = SectionRequester,
        ApproveAuthority = TicketApprovalAuthority,
        Approver = TicketApprovalAuthority,
        SolverGroup = TicketSolverGroupMember,
        SectionSpectator = SectionReader,
        /// <summary>
        /// The other names 007, 017 and 019 ask with; the operator is the section's main solver.
        /// </summary>
        None = 0,
        Owner = SectionManager,
        Manager = SectionManager,
        Administrator = SectionManager,
        Operator = SectionOperator,
        ManagerGroup = SectionOperator,
        Editor = SectionSolver,
        Worker = SectionExceptionalSolver,
        ImportanceEditor = SectionReader,
        RealWorker = TicketSolver,
        Executor = TicketSolver,
        PrincipalSolver = TicketSolver,
        TicketAdmin = TicketApprovalAuthority,
        ExecutorGroup = TicketSolverGroupMember,
        Opener = TicketRequester,
        Addressee = TicketApprovalAuthority,
        CommunicationEditor = TicketFollower,
        RequesterGroup = TicketRequestParticipant,
        OpenerGroup = TicketRequestParticipantManager,
        AddresseeGroup = TicketRequesterOrRequesterManager,
        /// <summary>Who resolves a ticket: its solver, its solver group and the section's solver team.</summary>
        Resolve = TicketSolver | TicketSolverGroupMember | SectionSolver | SectionOperator | SectionManager,
        /// <summary>Who manages a ticket: the section's manager and main solver.</summary>
        Manage = SectionManager | SectionOperator,
        /// <summary>Who fills a ticket's fields: the solvers and the section's solver team.</summary>
        ContributingFields = Resolve | SectionExceptionalSolver,
        All = SectionManager | SectionOperator | SectionSolver | SectionReader | SectionRequester | SectionExceptionalSolver
            | TicketApprovalAuthority | TicketSolver | TicketSolverGroupMember | TicketRequesterOrRequesterManager | TicketRequester
            | TicketFollower | TicketRequestParticipant | TicketRequestParticipantManager | TicketReaderDueToSectionSla | TicketReaderDueToParentTicket,
    }

    public static bool HaveGlobalRole(int personId, GlobalRoles roles, bool includeRemovedHidden = false)
    {
        return ActionInvoker<IPersonRightsService>.InvokeAction(service => service.HaveGlobalRole(personId, roles, includeRemovedHidden));
    }

    /// <summary>
    /// useCache false drops the person's cached global roles first, so the answer reads the roles
    /// stored now.
    /// </summary>
    public static bool HaveGlobalRole(int personId, RoleBehavior.BehaviorId behavior, bool includeRemovedHidden = false, bool useCache = true)
    {
        return ActionInvoker<IPersonRightsService>.InvokeAction(service =>
        {
            if (!useCache)
            {
                service.ClearUserRightsCache(personId);
            }
            return service.HaveGlobalRole(personId, behavior, includeRemovedHidden);
        });
    }

    public static bool HaveAnyAssetManagementRole(int personId, bool includeRemovedHidden = false)
    {
        return ActionInvoker<IPersonRightsService>.InvokeAction(service => service.HaveAnyAssetManagementRole(personId, includeRemovedHidden));
    }

    public static bool IsAnySectionRoleMember(int personId, SectionRoles role)
    {
        return ActionInvoker<IPersonRightsService>.InvokeAction(service => service.IsAnySectionRoleMember(personId, role));
    }

    public static bool IsSectionRoleMember(int personId, int? sectionId, SectionRoles role)
    {
        return ActionInvoker<IPersonRightsService>.InvokeAction(service => service.IsSectionRoleMember(personId, sectionId, role));
    }

    /// <summary>
    /// useCache false drops the person's cached rights and the ticket's cached removed flag first.
    /// </summary>
    public static bool HaveTicketRole(int personId, int? ticketId, int? sectionId = null, TicketRoles roles = default, bool includeRemovedTicket = false, bool useCache = true)
    {
        return ActionInvoker<IPersonRightsService>.InvokeAction(service =>
        {
            if (!useCache)
            {
                service.ClearUserRightsCache(personId);
                if (ticketId.HasValue)
                {
                    service.ClearTicketRemovedCache(ticketId.Value);
                }
            }
            return service.HaveTicketRole(personId, ticketId, sectionId, roles, includeRemovedTicket);
        });
    }

    public static bool IsTicketSolver(int personId, int ticketId)
    {
        return ActionInvoker<IPersonRightsService>.InvokeAction(service => service.IsTicketSolver(personId, ticketId));
    }

    public static bool IsTicketSolverGroupMember(int personId, int ticketId)
    {
        return ActionInvoker<IPersonRightsService>.InvokeAction(service => service.IsTicketSolverGroupMember(personId, ticketId));
    }

    public static bool IsTicketAnyRequesterRole(int personId, int ticketId)
    {
        return ActionInvoker<IPersonRightsService>.InvokeAction(service => service.IsTicketAnyRequesterRole(personId, ticketId));
    }

    public static bool IsTicketRequestedForDifferent(int ticketId)
    {
        return ActionInvoker<IPersonRightsService>.InvokeAction(service => service.IsTicketRequestedForDifferent(ticketId));
    }

    public static bool CanReadTicket(int personId, int ticketId)
    {
        return ActionInvoker<IPersonRightsService>.InvokeAction(service => service.CanReadTicket(personId, ticketId));
    }

    public static bool CanReadPerson(int personId, int personToReadId)
    {
        return ActionInvoker<IPersonRightsService>.InvokeAction(service => service.CanReadPerson(personId, personToReadId));
    }

    public static bool IsAdmin(int personId)
    {
        return ActionInvoker<IPersonRightsService>.InvokeAction(service => service.IsAdmin(personId));
    }
}
