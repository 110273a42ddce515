/*
 * Seeds a demonstration data set into the database inside one transaction, and can remove it again
 * through the repository in a separate transaction. InsertSampleData runs in a fixed order. The
 * repository first inserts organizations. This class then creates sample persons and groups with
 * roles and SLA rights, and the repository inserts products and licenses. Next comes a tree of
 * configuration objects with properties, relations, license assignments and installations, then
 * eight tickets tied to those persons and objects. The repository finishes with templates,
 * knowledge base and news. The object ids that tickets need are kept in instance fields, so
 * objects must be built before tickets are created. Nothing is inserted unless the database locale
 * is one of two listed culture ids.
 */
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Mimerex.API.Resources;
using RoleBehaviorId = Mimerex.API.Common.Model.Database.RoleBehavior.BehaviorId;

namespace Mimerex.API.Common.Service
{
    /// <summary>
    /// Carries state between steps of one InsertSampleData call in five object-id fields; a second
    /// call on the same instance overwrites them.
    /// </summary>
    internal class SampleDataService : ServiceBase, ISampleDataService
    {
        /// <summary>
        /// Supplies the connection scope whose transaction wraps both insertion and removal.
        /// </summary>
        private readonly IDbContext dbContext;
        /// <summary>
        /// Performs the bulk inserts this class does not build item by item, the removal, and the
        /// FixTickets adjustment of created tickets.
        /// </summary>
        private readonly ISampleDataRepository sampleDataRepository;
        private readonly IObjectService objectService;
        private readonly IObjectPropertyService objectPropertyService;
        /// <summary>
        /// Used only for assigning license seats to objects at the end of CreateObjects.
        /// </summary>
        private readonly ILicenseService licenseService;
        private readonly ICreateTicketService createTicketService;
        /// <summary>
        /// SLA rights are written straight through this repository rather than through a service.
        /// </summary>
        private readonly ISlaRightsRepository slaRightsRepository;
        private readonly IPersonService personService;
        private readonly IInstallationService installationService;
        private readonly IRoleService roleService;
        private readonly ITicketRelationService ticketRelationService;
        private readonly IObjectRelationService objectRelationService;
        /// <summary>
        /// Writes the single custom column value attached to one object relation.
        /// </summary>
        private readonly ICustomColumnsService customColumnsService;
        private readonly IEnterApprovalService enterApprovalService;
        private readonly ILocalizationService localizationService;
        private readonly IOrganizationService organizationService;
        private readonly IObjectTypeService objectTypeService;

        /// <summary>
        /// Set by CreateObjects and read afterwards by CreateTickets and AddTicketObjectRelations;
        /// each stays 0 until CreateObjects has run in the current call.
        /// </summary>
        private int MicrosoftDynamicsCrmObjectId;
        /// <summary>
        /// Holds the second notebook object, later linked to the first ticket and used in licenses
        /// and installations.
        /// </summary>
        private int Ntb2ObjectId;
        /// <summary>
        /// Besides ticket relations, this id is formatted into the third ticket description, so the
        /// number appears in ticket text.
        /// </summary>
        private int Server1ObjectId;
        private int Server2ObjectId;
        /// <summary>
        /// Holds the first printer object, linked to the eighth ticket and to the second network
        /// device.
        /// </summary>
        private int P1ObjectId;

        #region Constructor
        /// <summary>
        /// Receives all seventeen collaborators and stores them without null checks, so a missing
        /// one only fails when the step using it runs.
        /// </summary>
        public SampleDataService(
            IDbContext dbContext,
            ISampleDataRepository sampleDataRepository,
            IObjectService objectService,
            IObjectPropertyService objectPropertyService,
            ILicenseService licenseService,
            ICreateTicketService createTicketService,
            ISlaRightsRepository slaRightsRepository,
            IPersonService personService,
            IInstallationService installationService, 
            IRoleService roleService,
            ITicketRelationService ticketRelationService,
            IObjectRelationService objectRelationService,
            ICustomColumnsService customColumnsService,
            IEnterApprovalService enterApprovalService,
            ILocalizationService localizationService,
            IOrganizationService organizationService,
            IObjectTypeService objectTypeService)
        {
            this.dbContext = dbContext;
            this.sampleDataRepository = sampleDataRepository;
            this.objectService = objectService;
            this.objectPropertyService = objectPropertyService;
            this.licenseService = licenseService;
            this.createTicketService = createTicketService;
            this.slaRightsRepository = slaRightsRepository;
            this.personService = personService;
            this.installationService = installationService;
            this.roleService = roleService;
            this.objectRelationService = objectRelationService;
            this.customColumnsService = customColumnsService;
            this.ticketRelationService = ticketRelationService;
            this.enterApprovalService = enterApprovalService;
            this.localizationService = localizationService;
            this.organizationService = organizationService;
            this.objectTypeService = objectTypeService;
        }
        #endregion

        /// <summary>
        /// Removal has no locale check and runs in its own transaction; CommitTransaction is
        /// reached only when the repository call returns without throwing.
        /// </summary>
        public void RemoveSampleData()
        {
            // The using declaration disposes the scope when the method ends, after the commit or
            // when an exception leaves it.
            using var connectionScope = this.dbContext.GetScope();
            connectionScope.BeginTransaction();

            this.sampleDataRepository.RemoveSampleData();

            connectionScope.CommitTransaction();
        }

        /// <summary>
        /// userId is the acting user: it is recorded as actor, becomes default requester or solver
        /// of tickets, and gets its own person object if it has none.
        /// </summary>
        public void InsertSampleData(int userId)
        {
            // The database locale id both decides whether anything is inserted and is turned into
            // the thread culture used while the steps below run.
            var langId = localizationService.GetDbLocaleId();

            // Any other locale returns here, before a scope or transaction is opened, so nothing
            // is written and no error is raised.
            if (!new[] { 1029, 1033 }.Contains(langId)) return;

            // Major component of the executing assembly's version; for a version a.b.c.d the value
            // is a. It is passed as a format argument to ticket descriptions and to the template
            // column, knowledge base and news inserts.
            var relVersion = Assembly.GetExecutingAssembly().GetName().Version.Major;

            // One scope and one transaction cover every step below, so a throw in any of them
            // leaves the commit unreached.
            using var connectionScope = this.dbContext.GetScope();
            connectionScope.BeginTransaction(null, true);
            // new CultureInfo(int) throws for an unknown culture id, but the guard above lets only
            // the two listed ids reach this line. The returned object is disposed at the end of
            // the block, before the commit.
            using (LanguageUtil.ChangeThreadLanguageTemporarily(new System.Globalization.CultureInfo(langId)))
            {
                // Must precede CreateUsers, which looks the organizations up by their localized
                // names.
                sampleDataRepository.InsertOrganizations(userId);
                // Returns six person ids in a fixed order that CreateTickets indexes into.
                var userIds = CreateUsers(userId);
                // Product ids feed both InsertLicenses and the installations at the end of
                // CreateObjects.
                var productIds = sampleDataRepository.InsertProducts();
                // InsertLicenses runs as an argument, before CreateObjects starts. CreateObjects
                // must run before CreateTickets because it fills the object-id fields the tickets
                // use.
                CreateObjects(userId, sampleDataRepository.InsertLicenses(userId, productIds), productIds);
                // Needs the person ids from CreateUsers and the object-id fields from
                // CreateObjects; relVersion goes into the descriptions.
                CreateTickets(userId, userIds, relVersion);
                // Templates, knowledge base and news come after tickets and do not use any id
                // produced above.
                sampleDataRepository.InsertTicketTemplates();
                sampleDataRepository.InsertTicketTemplateColumns(relVersion);
                // Each content insert runs before the matching section insert on the next line.
                sampleDataRepository.InsertKnowledgeBase(relVersion);
                sampleDataRepository.InsertKnowledgeBaseSection();
                sampleDataRepository.InsertNews(relVersion);
                sampleDataRepository.InsertNewsSection();
            }

            // Reached only when every step inside the culture block returned normally.
            connectionScope.CommitTransaction();
        }

        #region Users
        /// <summary>
        /// Creates six persons, then four groups, and adds persons to groups by position. personId
        /// is the acting user recorded on each membership. The returned ids keep creation order, so
        /// indexes 0 to 5 follow the initializer below.
        /// </summary>
        private List<int> CreateUsers(int personId)
        {
            // Both organizations are found by a name built with the localized sample suffix, so
            // the text must match what InsertOrganizations wrote under the same culture.
            var organizationAccount = organizationService.GetByName($"Contoso ({Localization.Sample})");
            // The second organization is used only for the last person in the list.
            var organizationBID = organizationService.GetByName($"Bluegrid Systems ({Localization.Sample})");

            // Order here fixes later indexes: 0 to 2 join the first group, 3 the second, 4 the
            // third and 5 the fourth, and CreateTickets picks requesters and solvers by the same
            // positions.
            var persons = new List<tPerson>
            {
                new()
                {
                    // The display name carries the localized sample suffix; CreateObjects writes
                    // the same text, login and email onto the matching person object.
                    sPerson = $"James Smith ({Localization.Sample})",
                    sPersonLogin = "james_sample",
                    sPersonEmail = "james.smith@contoso.com",
                    sPersonDepartment = "IT",
                    sPersonWorkPosition = "IT Administrator",
                    liAccountId = organizationAccount.iAccountId,
                    IsSample = true
                },
                new()
                {
                    sPerson = $"David Cooper ({Localization.Sample})",
                    sPersonLogin = "david_sample",
                    sPersonEmail = "david.cooper@contoso.com",
                    sPersonDepartment = "IT",
                    sPersonWorkPosition = "CIO",
                    liAccountId = organizationAccount.iAccountId,
                    IsSample = true
                },
                new()
                {
                    sPerson = $"Peter Jenkins ({Localization.Sample})",
                    sPersonLogin = "peter_sample",
                    sPersonEmail = "peter.jenkins@contoso.com",
                    sPersonDepartment = "IT",
                    sPersonWorkPosition = "IT Support",
                    liAccountId = organizationAccount.iAccountId,
                    IsSample = true
                },
                new()
                {
                    sPerson = $"Samantha Reed ({Localization.Sample})",
                    sPersonLogin = "samantha_sample",
                    sPersonEmail = "samantha.reed@contoso.com",
                    sPersonDepartment = "HR",
                    sPersonWorkPosition = "HR Manager",
                    liAccountId = organizationAccount.iAccountId,
                    IsSample = true
                },
                new()
                {
                    sPerson = $"Veronica Palmer ({Localization.Sample})",
                    sPersonLogin = "veronica_sample",
                    sPersonEmail = "veronica.palmer@contoso.com",
                    sPersonDepartment = "Finance",
                    sPersonWorkPosition = "Project Manager",
                    liAccountId = organizationAccount.iAccountId,
                    IsSample = true
                },
                new()
                {
                    sPerson = $"Liam Torres ({Localization.Sample})",
                    sPersonLogin = "liam_sample",
                    sPersonEmail = "liam.torres@bluegridsystems.com",
                    sPersonDepartment = null,
                    sPersonWorkPosition = "Network Specialist",
                    liAccountId = organizationBID.iAccountId,
                    IsSample = true
                }
            };

            // Filled in the same order as the initializer above.
            var createdPersonIds = new List<int>();
            foreach (var person in persons)
            {
                // Create returns the new id, and one id is appended per person, so the list holds
                // six entries unless Create throws.
                createdPersonIds.Add(this.personService.Create(person));
            }

            // Groups are created after the persons; each group receives its roles and SLA rights
            // inside CreateGroups before any membership is added.
            var groups = CreateGroups();
            // Both lists have fixed lengths here, six and four, so the guard holds whenever
            // creation succeeded and the fixed indexes below stay in range. Adding, removing or
            // reordering entries above means updating these indexes.
            if(createdPersonIds.Any() && groups.Any())
            {
                // Each call adds one person to one group, with personId recorded as the actor.
                this.personService.AddToGroup(createdPersonIds[0], new List<int> { groups[0] }, personId);
                this.personService.AddToGroup(createdPersonIds[1], new List<int> { groups[0] }, personId);
                this.personService.AddToGroup(createdPersonIds[2], new List<int> { groups[0] }, personId);
                // The fourth person is the only member of the second group, and the fifth of the
                // third group.
                this.personService.AddToGroup(createdPersonIds[3], new List<int> { groups[1] }, personId);
                this.personService.AddToGroup(createdPersonIds[4], new List<int> { groups[2] }, personId);
                // The last person, from the second organization, is the only member of the fourth
                // group.
                this.personService.AddToGroup(createdPersonIds[5], new List<int> { groups[3] }, personId);
            }

            // Creation order is preserved; CreateTickets depends on it.
            return createdPersonIds;
        }

        /// <summary>
        /// Creates four groups, grants them roles and two SLA rights each, and returns their ids in
        /// initializer order.
        /// </summary>
        private List<int> CreateGroups()
        {
            // All four use the default role behavior and are flagged as samples; the creation time
            // is taken in UTC.
            var groups = new List<tRole>
            {
                new()
                {
                    // The group name carries the localized sample suffix, and the description
                    // comes from a localized resource.
                    sRole = $"IT Department ({Localization.Sample})",
                    dRoleCreated = DateTime.UtcNow,
                    sDesc = Localization.SampleGroupIT,
                    RoleBehaviorId = (int)RoleBehaviorId.Default,
                    IsSample = true
                },
                new()
                {
                    sRole = $"HR Department ({Localization.Sample})",
                    dRoleCreated = DateTime.UtcNow,
                    sDesc = Localization.SampleGroupHR,
                    RoleBehaviorId = (int)RoleBehaviorId.Default,
                    IsSample = true
                },
                new()
                {
                    sRole = $"Finance Department ({Localization.Sample})",
                    dRoleCreated = DateTime.UtcNow,
                    sDesc = Localization.SampleGroupFinance,
                    RoleBehaviorId = (int)RoleBehaviorId.Default,
                    IsSample = true
                },
                new()
                {
                    sRole = $"Contractors ({Localization.Sample})",
                    dRoleCreated = DateTime.UtcNow,
                    sDesc = Localization.SampleGroupContractors,
                    RoleBehaviorId = (int)RoleBehaviorId.Default,
                    IsSample = true
                }
            };

            // One id per role, so four entries in initializer order.
            var groupIds = new List<int>();
            foreach (var group in groups)
            {
                // Create returns the new role id, which the role and SLA assignments below refer
                // to.
                groupIds.Add(this.roleService.Create(group));
            }

            // True once four roles were created, so indexes 0 to 3 are in range.
            if (groupIds.Any())
            {
                //IT
                this.roleService.AddToRole(groupIds[0], (int)RoleId.HdAdministrator);
                // The first group also gets the solver role and role 17; the fourth group receives
                // the same pair below.
                this.roleService.AddToRole(groupIds[0], (int)RoleId.HdSolver);
                // The literal 17 is used as given; it has no named constant here.
                this.roleService.AddToRole(groupIds[0], 17);

                //HR
                this.roleService.AddToRole(groupIds[1], (int)RoleId.HdAdministrator);

                //Finance
                this.roleService.AddToRole(groupIds[2], (int)RoleId.HdAdministrator);

                //Contractors
                this.roleService.AddToRole(groupIds[3], (int)RoleId.HdSolver);
                this.roleService.AddToRole(groupIds[3], 17);

                // Runs once, inside this branch, so it only takes effect when sample groups were
                // created.
                this.roleService.RemoveFromRole(29, (int)RoleId.HdSolver); // remove solver role from integration account (credentials user)

                // Every group receives these two roles in addition to the group-specific ones
                // above.
                foreach (var groupId in groupIds)
                {
                    // Editor rights go to each sample group, not only to the first.
                    this.roleService.AddToRole(groupId, (int)RoleId.OpEditor);
                    this.roleService.AddToRole(groupId, (int)RoleId.HdAdministrator);

                    // Two SLA rights per group, identical except for the section, so four groups
                    // yield eight rows, each marked as default for SLA 1.
                    var slaRight = new tSlaRights
                    {
                        liSlaRightsSlaId = 1,
                        liSlaRightsRoleId = groupId,
                        bSlaRightsDefault = true,
                        liHdSectionId = 2 //Technical support
                    };
                    // Each row is added separately; the variable is reused for the second row
                    // below.
                    this.slaRightsRepository.Add(slaRight);

                    // Same SLA and group as the row above, but for the other section.
                    slaRight = new tSlaRights
                    {
                        liSlaRightsSlaId = 1,
                        liSlaRightsRoleId = groupId,
                        bSlaRightsDefault = true,
                        liHdSectionId = 3 //Coffee break
                    };
                    this.slaRightsRepository.Add(slaRight);
                }
            }

            // Index 0 is the IT group, 1 HR, 2 Finance and 3 Contractors, matching the membership
            // indexes in CreateUsers.
            return groupIds;
        }
        #endregion

        #region Tickets
        /// <summary>
        /// Builds eight tickets and creates them through createTicketService, then adjusts them,
        /// links them to each other and to objects, and enters approvals. userId is the acting user
        /// and the fallback participant; userIds are the sample persons by position; version
        /// formats the descriptions.
        /// </summary>
        private void CreateTickets(int userId, List<int> userIds, int version)
        {
            // One model instance is reused for every ticket; Ticket, Description and
            // InitialActModel are all reassigned on each pass, so no value carries over from the
            // previous ticket.
            var ticketViewModel = new NewTicketModel();

            // Without sample persons nothing is created and all follow-up steps are skipped.
            if (userIds == null || !userIds.Any()) return;

            // Requester and solver come from userIds by position. ElementAtOrDefault yields 0 for
            // a missing index, and the loop replaces 0 with userId. The fixed ids 1 to 8 are set
            // on the entities, but later steps use the ids returned by Create.
            var tickets = new List<tHdTicket>
            {
                new()
                {
                    // Timestamps count from today's UTC midnight. Here two days back plus 7 hours
                    // 30 minutes gives 07:30 UTC two days ago; the other tickets use the same
                    // pattern with their own offsets.
                    iHdTicketId = 1,
                    liHdTicketHdSectionId = 3, //Coffee break
                    dHdTicket = DateTime.UtcNow.Date.AddDays(-2).AddHours(7).AddMinutes(30),
                    liHdTicketSlaId = 4, //High priority
                    sHdTicket = Localization.SampleTicketName1,
                    Impact = 2, //Company
                    Urgency = 5, //High
                    liHdTicketSolverPersonId = userId,
                    liHdTicketUserPersonId = userIds.ElementAtOrDefault(3),
                    Priority = 22,
                },
                new() //In solution status
                {
                    iHdTicketId = 2,
                    liHdTicketHdSectionId = 2, //Technical support
                    dHdTicket = DateTime.UtcNow.Date.AddDays(-2).AddHours(14),
                    liHdTicketSlaId = 8, //Low
                    sHdTicket = Localization.SampleTicketName2,
                    Impact = 2, //Company
                    Urgency = 5, //High
                    liHdTicketSolverPersonId = userId,
                    liHdTicketUserPersonId = userIds.ElementAtOrDefault(4),
                    Priority = 20,
                },
                new() //In solution status, redirected
                {
                    iHdTicketId = 3,
                    liHdTicketHdSectionId = 2, //Technical support
                    dHdTicket = DateTime.UtcNow.Date.AddDays(-10).AddHours(11),
                    liHdTicketSlaId = 8, //Low
                    sHdTicket = Localization.SampleTicketName3,
                    Impact = 2, //Company
                    Urgency = 5, //High
                    Priority = 21,
                    liHdTicketSolverPersonId = userId,
                    liHdTicketUserPersonId = userIds.ElementAtOrDefault(1),
                },
                new() //In approval
                {
                    iHdTicketId = 4,
                    liHdTicketHdSectionId = 2, //Technical support
                    dHdTicket = DateTime.UtcNow.Date.AddDays(-1).AddHours(9),
                    liHdTicketSlaId = 8, //Low
                    sHdTicket = Localization.SampleTicketName4,
                    Impact = 2, //Company
                    Urgency = 5, //High
                    Priority = 22,
                    liHdTicketSolverPersonId = userIds.ElementAtOrDefault(0),
                    liHdTicketUserPersonId = userId,
                },
                new() //In solving
                {
                    iHdTicketId = 5,
                    liHdTicketHdSectionId = 2, //Technical support
                    dHdTicket = DateTime.UtcNow.Date.AddDays(-2).AddHours(16),
                    liHdTicketSlaId = 8, //Low
                    sHdTicket = Localization.SampleTicketName5,
                    Impact = 2, //Company
                    Urgency = 5, //High
                    Priority = 22,
                    liHdTicketSolverPersonId = userId,
                    liHdTicketUserPersonId = userIds.ElementAtOrDefault(5),
                },
                new() //Solved
                {
                    iHdTicketId = 6,
                    liHdTicketHdSectionId = 2, //Technical support
                    dHdTicket = DateTime.UtcNow.Date.AddDays(-5).AddHours(8),
                    liHdTicketSlaId = 8, //Low
                    sHdTicket = Localization.SampleTicketName6,
                    Impact = 2, //Company
                    Urgency = 5, //High
                    Priority = 21,
                    liHdTicketSolverPersonId = userIds.ElementAtOrDefault(3),
                    liHdTicketUserPersonId = userIds.ElementAtOrDefault(4),
                },
                new() //relation
                {
                    iHdTicketId = 7,
                    liHdTicketHdSectionId = 2, //Technical support
                    dHdTicket = DateTime.UtcNow.Date.AddDays(-3).AddHours(10),
                    liHdTicketSlaId = 8, //Low
                    sHdTicket = Localization.SampleTicketName7,
                    Impact = 2, //Company
                    Urgency = 5, //High
                    Priority = 21,
                    liHdTicketSolverPersonId = userIds.ElementAtOrDefault(0),
                    liHdTicketUserPersonId = userIds.ElementAtOrDefault(2),
                },
                new() //Coffee break not assigned
                {
                    iHdTicketId = 8,
                    liHdTicketHdSectionId = 3, //Coffee break
                    dHdTicket = DateTime.UtcNow.Date.AddDays(-1).AddHours(19),
                    liHdTicketSlaId = 3, //Standard 
                    sHdTicket = Localization.SampleTicketName8,
                    Impact = 2, //Company
                    Urgency = 5, //High
                    Priority = 22,
                    liHdTicketUserPersonId = userId,
                }
            };

            // Matched to tickets by position, so entry i describes ticket i; a ticket without a
            // matching entry makes descriptions[i] throw ArgumentOutOfRangeException. The third
            // entry also formats Server1ObjectId, which is 0 unless CreateObjects ran first.
            var descriptions = new List<HtmlTextModel>
            {
                new(string.Format(Localization.SampleTicketDesc1, version, 1), null),
                new(string.Format(Localization.SampleTicketDesc2, version, 2), null),
                new(string.Format(Localization.SampleTicketDesc3, version, 3, this.Server1ObjectId), null),
                new(string.Format(Localization.SampleTicketDesc4, version, 4), null),
                new(string.Format(Localization.SampleTicketDesc5, version), null),
                new(string.Format(Localization.SampleTicketDesc6, version), null),
                new(string.Format(Localization.SampleTicketDesc7, version), null),
                new(string.Format(Localization.SampleTicketDesc8, version), null)
            };

            // Ids returned by Create, in initializer order, so ticketIds[k] is the (k+1)-th ticket
            // above.
            var ticketIds = new List<int>();
            for (int i = 0; i < tickets.Count; i++)
            {
                // Entities are changed in place before being handed to the service.
                var ticket = tickets[i];
                // A value of 0 means unset: either the initializer left the property out, or
                // ElementAtOrDefault ran past the end of userIds. In both cases the acting user
                // takes the role.
                if (ticket.liHdTicketUserPersonId == 0)
                {
                    ticket.liHdTicketUserPersonId = userId;
                }
                // The eighth ticket sets no solver, so this check gives it userId as solver.
                if (ticket.liHdTicketSolverPersonId == 0)
                {
                    ticket.liHdTicketSolverPersonId = userId;
                }

                // The requester is loaded after the defaults are applied, so it is never looked up
                // with id 0; its display name is copied onto the ticket.
                var requester = personService.GetById(ticket.liHdTicketUserPersonId);
                ticket.sHdTicketUser = requester.sPerson;

                // The initial act is authored by the requester at the ticket's own timestamp,
                // ignores rights, sends no email and calls no custom apps.
                var actSettings = new InitialActSettings
                {
                    ActMark = ActMark.ActMarkId.RequestSpecification,
                    IgnoreRights = true,
                    SendEmail = false,
                    CallCustomApps = false,
                    ActAuthor = requester,
                    ActCreated = ticket.dHdTicket
                };

                // Set here rather than in each initializer, so every ticket created by the loop
                // carries the flag.
                ticket.IsSample = true;
                ticketViewModel.Ticket = ticket;
                // Description index equals ticket index; both lists hold eight entries.
                ticketViewModel.Description = descriptions[i];
                ticketViewModel.InitialActModel = actSettings;

                // Returns the stored ticket; its iHdTicketId is the id that all later steps use.
                var createdTicket = createTicketService.Create(ticketViewModel);
                ticketIds.Add(createdTicket.iHdTicketId);
            }

            // Zero only if the loop created nothing; otherwise the four steps run in this order,
            // with FixTickets before relations and approvals.
            if (ticketIds.Count != 0)
            {
                // Receives all created ticket ids together with the acting user.
                this.sampleDataRepository.FixTickets(ticketIds, userId);
                // Ticket-to-ticket links first, then ticket-to-object links, which read the fields
                // set by CreateObjects.
                this.AddTicketRelations(ticketIds, userId);
                this.AddTicketObjectRelations(ticketIds, userId);
                // userIds is passed on so that one approval can be entered by a sample person.
                this.AddTicketApprover(ticketIds, userIds, userId);
            }
        }

        /// <summary>
        /// Enters two approvals by ticket position: the second ticket by the first sample person,
        /// the seventh by the acting user, both recorded by the acting user with an empty HTML
        /// body. At least seven ticket ids are required, since List indexing throws
        /// ArgumentOutOfRangeException otherwise.
        /// </summary>
        private void AddTicketApprover(List<int> ticketIds, List<int> userIds, int personId)
        {
            // One empty body instance is shared by both calls.
            var emailBody = new HtmlTextModel("", null);
            // The approver id is nonzero here, because CreateTickets returns early when userIds is
            // empty.
            enterApprovalService.EnterByPerson(ticketIds[1], userIds.ElementAtOrDefault(0), 24, personId, emailBody, isSystemUpdated: true);
            // The acting user serves as both approver and actor for this ticket.
            enterApprovalService.EnterByPerson(ticketIds[6], personId, 25, personId, emailBody, isSystemUpdated: true);
        }

        /// <summary>
        /// Links tickets by position. The first and third tickets each get a Parent relation with
        /// the fourth, and the sixth a Sub relation with the second.
        /// </summary>
        private void AddTicketRelations(List<int> ticketIds, int personId)
        {
            // Six ids cover the highest index used here, 5; with fewer ids no relation is created.
            if (ticketIds.Count < 6) return;

            // Argument order decides which ticket is on which side of the relation; the fourth
            // ticket is the second argument in both Parent calls.
            this.ticketRelationService.Create(ticketIds[0], ticketIds[3], (int)TicketRelationTypeEnum.Parent, personId); //relation with other ticket
            this.ticketRelationService.Create(ticketIds[2], ticketIds[3], (int)TicketRelationTypeEnum.Parent, personId); //relation with other ticket
            // The only Sub relation, created from the sixth ticket toward the second.
            this.ticketRelationService.Create(ticketIds[5], ticketIds[1], (int)TicketRelationTypeEnum.Sub, personId); //relation with other ticket
        }

        /// <summary>
        /// Links tickets to objects through the id fields. The first ticket gets two objects, the
        /// third both servers, the fourth the CRM service object, and the eighth the first printer.
        /// </summary>
        private void AddTicketObjectRelations(List<int> ticketIds, int personId)
        {
            // The last call reads index 7, so a complete run needs all eight ticket ids, not just
            // six.
            if (ticketIds.Count < 6) return;

            // The fields are nonzero only because CreateObjects ran earlier in the same call.
            this.ticketRelationService.CreateWithObject(ticketIds[0], this.MicrosoftDynamicsCrmObjectId, personId); //relation with object structure cmdb
            this.ticketRelationService.CreateWithObject(ticketIds[0], this.Ntb2ObjectId, personId); //relation with object structure cmdb             
            // Both servers are attached to the third ticket, the one whose description also
            // formats Server1ObjectId.
            this.ticketRelationService.CreateWithObject(ticketIds[2], this.Server1ObjectId, personId); //relation with object structure cmdb
            this.ticketRelationService.CreateWithObject(ticketIds[2], this.Server2ObjectId, personId); //relation with object structure cmdb
            this.ticketRelationService.CreateWithObject(ticketIds[3], this.MicrosoftDynamicsCrmObjectId, personId); //relation with object structure cmdb
            // The eighth ticket is the only one tied to a printer.
            this.ticketRelationService.CreateWithObject(ticketIds[7], this.P1ObjectId, personId); //relation with object structure cmdb
        }
        #endregion Tickets

        #region Object & Software
        /// <summary>
        /// Builds a tree of configuration objects under a new organization object, fills their
        /// properties and relations, assigns licenses and installs products. The ids that tickets
        /// need are stored in the five fields. licenseIds and productIds are used by position, and
        /// installations run only when licenses are present as well as products.
        /// </summary>
        private void CreateObjects(int userId, List<int> licenseIds, List<int> productIds)
        {
            // .Value on the nullable template id throws InvalidOperationException when an object
            // type has no default template, which aborts the run before commit; every lookup below
            // behaves the same way.
            var personTemplateId = this.objectTypeService.GetDefaultTemplateId(7).Value;
            // A result of 0 means the acting user has no object yet.
            var nodeId = personService.GetUserNodeIdByPersonId(userId);
            if (nodeId == 0)  // add personal object for active user
            {
                // The person record supplies the name and login copied onto the new object.
                var person = personService.GetById(userId);
                // This two-argument overload, unlike the tree calls below, passes no earlier
                // object id, so the new object stands outside the sample hierarchy.
                nodeId = objectService.Create(userId, personTemplateId);
                objectPropertyService.UpdateValue(nodeId, tblKind.KindCode.User, person.sPerson);
                objectPropertyService.UpdateValue(nodeId, tblKind.KindCode.LoginName, person.sPersonLogin);
            }

            // organization hierarchy
            var serverTemplateId = this.objectTypeService.GetDefaultTemplateId(50).Value;
            // Template ids are looked up by numeric object type, and the literals are used as
            // given; a few more types are looked up inline further down.
            var computerTemplateId = this.objectTypeService.GetDefaultTemplateId(5).Value;
            var storageTemplateId = this.objectTypeService.GetDefaultTemplateId(80).Value;
            var folderTemplateId = this.objectTypeService.GetDefaultTemplateId(30).Value;
            var networkDeviceTemplateId = this.objectTypeService.GetDefaultTemplateId(59).Value;
            var sqlDatabaseTemplateId = this.objectTypeService.GetDefaultTemplateId(65).Value;
            var organizationTemplateId = this.objectTypeService.GetDefaultTemplateId(51).Value;
            var notebookTemplateId = this.objectTypeService.GetDefaultTemplateId(47).Value;
            var departmentTemplateId = this.objectTypeService.GetDefaultTemplateId(37).Value;
            var mobilePhoneTemplateId = this.objectTypeService.GetDefaultTemplateId(58).Value;
            var printerTemplateId = this.objectTypeService.GetDefaultTemplateId(21).Value;
            var roomTemplateId = this.objectTypeService.GetDefaultTemplateId(5039).Value;

            // Each call passes an earlier id as its third argument, building the hierarchy in
            // creation order, so a parent must be created before its children; the top
            // organization passes null.
            var contosoId = objectService.Create(userId, organizationTemplateId, null, null, true);
            // Departments hang under the organization, and each person object under its
            // department.
            var itDepartmentId = objectService.Create(userId, departmentTemplateId, contosoId, null, true);
            // Person objects are separate from the person records created in CreateUsers; names,
            // logins and emails are copied onto them below.
            var jamesId = objectService.Create(userId, personTemplateId, itDepartmentId, null, true);
            // Devices hang under the person object that holds them.
            var ntb3Id = objectService.Create(userId, notebookTemplateId, jamesId, null, true);
            var davidId = objectService.Create(userId, personTemplateId, itDepartmentId, null, true);
            var pc2Id = objectService.Create(userId, computerTemplateId, davidId, null, true);
            var fairphoneId = objectService.Create(userId, mobilePhoneTemplateId, davidId, null, true);
            var peterId = objectService.Create(userId, personTemplateId, itDepartmentId, null, true);
            var pc1Id = objectService.Create(userId, computerTemplateId, peterId, null, true);

            // Rooms, folders and the storage room sit under the IT department object.
            var roomA01Id = objectService.Create(userId, roomTemplateId, itDepartmentId, null, true);
            // Stored in a field because AddTicketObjectRelations links the eighth ticket to it.
            P1ObjectId = objectService.Create(userId, printerTemplateId, roomA01Id, null, true);

            var serverRoomId = objectService.Create(userId, roomTemplateId, itDepartmentId, null, true);
            // Both server ids go to fields, used by ticket relations, object relations, licenses
            // and installations.
            Server1ObjectId = objectService.Create(userId, serverTemplateId, serverRoomId, null, true);
            Server2ObjectId = objectService.Create(userId, serverTemplateId, serverRoomId, null, true);

            var servicesId = objectService.Create(userId, folderTemplateId, itDepartmentId, null, true);
            // The template for this object type is looked up inline, and the id is kept in a field
            // for ticket and object relations.
            MicrosoftDynamicsCrmObjectId = objectService.Create(userId, this.objectTypeService.GetDefaultTemplateId(79).Value, servicesId, null, true);
            // Three storage objects share one template and sit under the services folder.
            var customersStorageId = objectService.Create(userId, storageTemplateId, servicesId, null, true);
            var ordersStorageId = objectService.Create(userId, storageTemplateId, servicesId, null, true);
            var archiveStorageId = objectService.Create(userId, storageTemplateId, servicesId, null, true);

            var azureId = objectService.Create(userId, folderTemplateId, itDepartmentId, null, true);
            // Three more template types are looked up inline, each object nested under the one
            // created just before.
            var resourceGroupId = objectService.Create(userId, this.objectTypeService.GetDefaultTemplateId(63).Value, azureId, null, true);
            var appServiceId = objectService.Create(userId, this.objectTypeService.GetDefaultTemplateId(68).Value, resourceGroupId, null, true);
            var sqlServerId = objectService.Create(userId, this.objectTypeService.GetDefaultTemplateId(64).Value, resourceGroupId, null, true);
            // Both databases share one template and sit under the SQL server object.
            var customersDatabaseId = objectService.Create(userId, sqlDatabaseTemplateId, sqlServerId, null, true);
            var ordersDatabaseId = objectService.Create(userId, sqlDatabaseTemplateId, sqlServerId, null, true);

            var networkId = objectService.Create(userId, folderTemplateId, itDepartmentId, null, true);
            // The two network devices sit under the network folder and are related to each other
            // and to the servers below.
            var n1Id = objectService.Create(userId, networkDeviceTemplateId, networkId, null, true);
            var n2Id = objectService.Create(userId, networkDeviceTemplateId, networkId, null, true);

            var storageRoomId = objectService.Create(userId, this.objectTypeService.GetDefaultTemplateId(42).Value, itDepartmentId, null, true);
            // The fourth computer sits in the storage room and has no holder object.
            var pc4Id = objectService.Create(userId, computerTemplateId, storageRoomId, null, true);

            var hrDepartmentId = objectService.Create(userId, departmentTemplateId, contosoId, null, true);
            var samanthaId = objectService.Create(userId, personTemplateId, hrDepartmentId, null, true);
            // Stored in a field for the first ticket's object relation; it also appears in license
            // and installation lists.
            Ntb2ObjectId = objectService.Create(userId, notebookTemplateId, samanthaId, null, true);
            var pc3Id = objectService.Create(userId, computerTemplateId, samanthaId, null, true);
            var tabletId = objectService.Create(userId, this.objectTypeService.GetDefaultTemplateId(46).Value, samanthaId, null, true);
            var roomA02Id = objectService.Create(userId, roomTemplateId, hrDepartmentId, null, true);
            // The second printer is not stored in a field, so no ticket refers to it.
            var printer2Id = objectService.Create(userId, printerTemplateId, roomA02Id, null, true);

            var financeDepartmentId = objectService.Create(userId, departmentTemplateId, contosoId, null, true);
            var veronicaId = objectService.Create(userId, personTemplateId, financeDepartmentId, null, true);
            var galaxyId = objectService.Create(userId, mobilePhoneTemplateId, veronicaId, null, true);
            var ntb1Id = objectService.Create(userId, notebookTemplateId, veronicaId, null, true);

            var contractorsId = objectService.Create(userId, folderTemplateId, contosoId, null, true);
            // The second organization sits under the contractors folder, with its person object
            // under it.
            var bluegridId = objectService.Create(userId, organizationTemplateId, contractorsId, null, true);
            var liamId = objectService.Create(userId, personTemplateId, bluegridId, null, true);

            // Properties are written after every object exists; each call sets one kind on one
            // object.
            objectPropertyService.UpdateValue(contosoId, tblKind.KindCode.OrganizationName, $"Contoso ({Localization.Sample})");
            objectPropertyService.UpdateValue(itDepartmentId, tblKind.KindCode.Department, $"IT ({Localization.Sample})");
            objectPropertyService.UpdateValue(hrDepartmentId, tblKind.KindCode.Department, $"HR ({Localization.Sample})");
            objectPropertyService.UpdateValue(financeDepartmentId, tblKind.KindCode.Department, $"Finance ({Localization.Sample})");
            // The folder uses the Name kind, while the organization and departments use their own
            // kinds above.
            objectPropertyService.UpdateValue(contractorsId, tblKind.KindCode.Name, $"Contractors ({Localization.Sample})");

            // Display names match the person records created in CreateUsers, sample suffix
            // included.
            objectPropertyService.UpdateValue(jamesId, tblKind.KindCode.User, $"James Smith ({Localization.Sample})");
            objectPropertyService.UpdateValue(davidId, tblKind.KindCode.User, $"David Cooper ({Localization.Sample})");
            objectPropertyService.UpdateValue(peterId, tblKind.KindCode.User, $"Peter Jenkins ({Localization.Sample})");
            objectPropertyService.UpdateValue(samanthaId, tblKind.KindCode.User, $"Samantha Reed ({Localization.Sample})");
            objectPropertyService.UpdateValue(veronicaId, tblKind.KindCode.User, $"Veronica Palmer ({Localization.Sample})");
            objectPropertyService.UpdateValue(liamId, tblKind.KindCode.User, $"Liam Torres ({Localization.Sample})");

            // Logins match the person records, so each object corresponds to a record by login.
            objectPropertyService.UpdateValue(jamesId, tblKind.KindCode.LoginName, "james_sample");
            objectPropertyService.UpdateValue(davidId, tblKind.KindCode.LoginName, "david_sample");
            objectPropertyService.UpdateValue(peterId, tblKind.KindCode.LoginName, "peter_sample");
            objectPropertyService.UpdateValue(samanthaId, tblKind.KindCode.LoginName, "samantha_sample");
            objectPropertyService.UpdateValue(veronicaId, tblKind.KindCode.LoginName, "veronica_sample");
            objectPropertyService.UpdateValue(liamId, tblKind.KindCode.LoginName, "liam_sample");

            // Emails likewise repeat the values given to the person records.
            objectPropertyService.UpdateValue(jamesId, tblKind.KindCode.Email, "james.smith@contoso.com");
            objectPropertyService.UpdateValue(davidId, tblKind.KindCode.Email, "david.cooper@contoso.com");
            objectPropertyService.UpdateValue(peterId, tblKind.KindCode.Email, "peter.jenkins@contoso.com");
            objectPropertyService.UpdateValue(samanthaId, tblKind.KindCode.Email, "samantha.reed@contoso.com");
            objectPropertyService.UpdateValue(veronicaId, tblKind.KindCode.Email, "veronica.palmer@contoso.com");
            objectPropertyService.UpdateValue(liamId, tblKind.KindCode.Email, "liam.torres@bluegridsystems.com");

            objectPropertyService.UpdateValue(roomA01Id, tblKind.KindCode.Room, $"A01 ({Localization.Sample})");
            // Takes an object id, here the person object created above, not a person record id.
            objectPropertyService.UpdateValue(roomA01Id, tblKind.KindCode.PersonResponsibleForAsset, peterId);

            objectPropertyService.UpdateValue(serverRoomId, tblKind.KindCode.Room, $"Server room ({Localization.Sample})");
            // nodeId is the acting user's own object, either found or created at the top of this
            // method.
            objectPropertyService.UpdateValue(serverRoomId, tblKind.KindCode.PersonResponsibleForAsset, nodeId);

            objectPropertyService.UpdateValue(servicesId, tblKind.KindCode.Name, $"Services ({Localization.Sample})");
            objectPropertyService.UpdateValue(servicesId, tblKind.KindCode.PersonResponsibleForAsset, nodeId);

            // The fields keep the object ids, so names are written through them like any local id.
            objectPropertyService.UpdateValue(MicrosoftDynamicsCrmObjectId, tblKind.KindCode.Name, $"Microsoft Dynamics CRM ({Localization.Sample})");
            objectPropertyService.UpdateValue(customersStorageId, tblKind.KindCode.Name, $"Customers storage ({Localization.Sample})");
            objectPropertyService.UpdateValue(ordersStorageId, tblKind.KindCode.Name, $"Orders storage ({Localization.Sample})");
            objectPropertyService.UpdateValue(archiveStorageId, tblKind.KindCode.Name, $"Archive storage ({Localization.Sample})");

            // The ?? "" fallback stores an empty string when a localized description resource is
            // null.
            objectPropertyService.UpdateValue(MicrosoftDynamicsCrmObjectId, tblKind.KindCode.PCDescription, Localization.MicrosoftDynamicsCrmSampleDesc ?? "");
            objectPropertyService.UpdateValue(customersStorageId, tblKind.KindCode.PCDescription, Localization.CustomerStorageSampleDesc ?? "");
            objectPropertyService.UpdateValue(ordersStorageId, tblKind.KindCode.PCDescription, Localization.OrdersStorageSampleDesc ?? "");
            objectPropertyService.UpdateValue(archiveStorageId, tblKind.KindCode.PCDescription, Localization.ArchiveStorageSampleDesc ?? "");

            objectPropertyService.UpdateValue(azureId, tblKind.KindCode.Name, $"Azure ({Localization.Sample})");
            // The same person object is responsible for several objects; a responsibility is just
            // one property value per object.
            objectPropertyService.UpdateValue(azureId, tblKind.KindCode.PersonResponsibleForAsset, peterId);

            // These objects get their identifiers through type-specific kinds rather than Name.
            objectPropertyService.UpdateValue(resourceGroupId, tblKind.KindCode.ResourceGroup, $"crm-prod-weu-rg ({Localization.Sample})");
            objectPropertyService.UpdateValue(appServiceId, tblKind.KindCode.Name, $"crm-prod-weu-app ({Localization.Sample})");
            objectPropertyService.UpdateValue(sqlServerId, tblKind.KindCode.AzureSqlServer, $"crm-prod-weu-sqlsrv ({Localization.Sample})");
            objectPropertyService.UpdateValue(customersDatabaseId, tblKind.KindCode.AzureSqlDatabase, $"crm-prod-weu-sqldb-customers ({Localization.Sample})");
            objectPropertyService.UpdateValue(ordersDatabaseId, tblKind.KindCode.AzureSqlDatabase, $"crm-prod-weu-sqldb-orders ({Localization.Sample})");

            objectPropertyService.UpdateValue(networkId, tblKind.KindCode.Name, $"Network infrastructure ({Localization.Sample})");
            // The person object of the second organization is responsible for the network folder.
            objectPropertyService.UpdateValue(networkId, tblKind.KindCode.PersonResponsibleForAsset, liamId);

            objectPropertyService.UpdateValue(storageRoomId, tblKind.KindCode.Name, $"Storage room ({Localization.Sample})");
            // The first person object is made responsible for the storage room.
            objectPropertyService.UpdateValue(storageRoomId, tblKind.KindCode.PersonResponsibleForAsset, jamesId);

            objectPropertyService.UpdateValue(roomA02Id, tblKind.KindCode.Room, $"A02 ({Localization.Sample})");
            objectPropertyService.UpdateValue(roomA02Id, tblKind.KindCode.PersonResponsibleForAsset, peterId);

            // Written last among the organization names because the second organization object was
            // created late in the tree.
            objectPropertyService.UpdateValue(bluegridId, tblKind.KindCode.OrganizationName, $"Bluegrid Systems ({Localization.Sample})");

            //Dell Latitude 5430
            objectPropertyService.UpdateValue(ntb1Id, tblKind.KindCode.Manufacturer, "Dell");
            // Each hardware block writes the same eight kinds. Dates are relative to local
            // DateTime.Now at run time: this notebook was bought 400 days ago and its warranty
            // ends in 695 days, 1095 days after purchase.
            objectPropertyService.UpdateValue(ntb1Id, tblKind.KindCode.Model, "Latitude 5430");
            objectPropertyService.UpdateValue(ntb1Id, tblKind.KindCode.HostName, $"NTB1 ({Localization.Sample})");
            objectPropertyService.UpdateValue(ntb1Id, tblKind.KindCode.SerialNo, "DELL-L5430-001");
            objectPropertyService.UpdateValue(ntb1Id, tblKind.KindCode.WarrantyUntil, DateTime.Now.AddDays(695));
            objectPropertyService.UpdateValue(ntb1Id, tblKind.KindCode.Supplier, $"GlobalTech Supplies Ltd. ({Localization.Sample})");
            objectPropertyService.UpdateValue(ntb1Id, tblKind.KindCode.PurchaseDate, DateTime.Now.AddDays(-400));
            // Price is stored as a formatted string that includes the currency sign and thousands
            // separator, not as a number.
            objectPropertyService.UpdateValue(ntb1Id, tblKind.KindCode.Price, "€1,200");

            //MacBook Pro 14" M2
            objectPropertyService.UpdateValue(Ntb2ObjectId, tblKind.KindCode.Manufacturer, "Apple");
            // The escaped quote keeps the inch mark inside the model string.
            objectPropertyService.UpdateValue(Ntb2ObjectId, tblKind.KindCode.Model, "MacBook Pro 14\" M2");
            objectPropertyService.UpdateValue(Ntb2ObjectId, tblKind.KindCode.HostName, $"NTB2 ({Localization.Sample})");
            objectPropertyService.UpdateValue(Ntb2ObjectId, tblKind.KindCode.SerialNo, "APP-MBP14-005");
            // Warranty ends 795 days ahead of a purchase 300 days back, again 1095 days in total.
            objectPropertyService.UpdateValue(Ntb2ObjectId, tblKind.KindCode.WarrantyUntil, DateTime.Now.AddDays(795));
            objectPropertyService.UpdateValue(Ntb2ObjectId, tblKind.KindCode.Supplier, $"DigitalEdge International ({Localization.Sample})");
            objectPropertyService.UpdateValue(Ntb2ObjectId, tblKind.KindCode.PurchaseDate, DateTime.Now.AddDays(-300));
            objectPropertyService.UpdateValue(Ntb2ObjectId, tblKind.KindCode.Price, "€2,300");

            //Lenovo ThinkPad X1 Carbon
            objectPropertyService.UpdateValue(ntb3Id, tblKind.KindCode.Manufacturer, "Lenovo");
            objectPropertyService.UpdateValue(ntb3Id, tblKind.KindCode.Model, "ThinkPad X1 Carbon Gen 11");
            objectPropertyService.UpdateValue(ntb3Id, tblKind.KindCode.HostName, $"NTB3 ({Localization.Sample})");
            objectPropertyService.UpdateValue(ntb3Id, tblKind.KindCode.SerialNo, "LEN-X1C11-009");
            // Warranty ends 745 days after the run for a purchase 350 days back, 1095 days in
            // total.
            objectPropertyService.UpdateValue(ntb3Id, tblKind.KindCode.WarrantyUntil, DateTime.Now.AddDays(745));
            objectPropertyService.UpdateValue(ntb3Id, tblKind.KindCode.Supplier, $"Enterprise Hardware Solutions ({Localization.Sample})");
            objectPropertyService.UpdateValue(ntb3Id, tblKind.KindCode.PurchaseDate, DateTime.Now.AddDays(-350));
            objectPropertyService.UpdateValue(ntb3Id, tblKind.KindCode.Price, "€1,800");

            //HP EliteDesk 800 G6
            objectPropertyService.UpdateValue(pc1Id, tblKind.KindCode.Manufacturer, "HP");
            objectPropertyService.UpdateValue(pc1Id, tblKind.KindCode.Model, "EliteDesk 800 G6");
            objectPropertyService.UpdateValue(pc1Id, tblKind.KindCode.HostName, $"PC1 ({Localization.Sample})");
            objectPropertyService.UpdateValue(pc1Id, tblKind.KindCode.SerialNo, "HP-ED800-002");
            // Warranty ends 130 days after the run for a purchase 600 days back, 730 days in
            // total.
            objectPropertyService.UpdateValue(pc1Id, tblKind.KindCode.WarrantyUntil, DateTime.Now.AddDays(130));
            objectPropertyService.UpdateValue(pc1Id, tblKind.KindCode.Supplier, $"Vesna IT Distribution ({Localization.Sample})");
            objectPropertyService.UpdateValue(pc1Id, tblKind.KindCode.PurchaseDate, DateTime.Now.AddDays(-600));
            objectPropertyService.UpdateValue(pc1Id, tblKind.KindCode.Price, "€950");

            //Dell OptiPlex 7000
            objectPropertyService.UpdateValue(pc2Id, tblKind.KindCode.Manufacturer, "Dell");
            objectPropertyService.UpdateValue(pc2Id, tblKind.KindCode.Model, "OptiPlex 7000");
            objectPropertyService.UpdateValue(pc2Id, tblKind.KindCode.HostName, $"PC2 ({Localization.Sample})");
            objectPropertyService.UpdateValue(pc2Id, tblKind.KindCode.SerialNo, "DELL-OP7000-006");
            // Same dates as the first notebook: 400 days back, 695 ahead.
            objectPropertyService.UpdateValue(pc2Id, tblKind.KindCode.WarrantyUntil, DateTime.Now.AddDays(695));
            objectPropertyService.UpdateValue(pc2Id, tblKind.KindCode.Supplier, $"GlobalTech Supplies Ltd. ({Localization.Sample})");
            objectPropertyService.UpdateValue(pc2Id, tblKind.KindCode.PurchaseDate, DateTime.Now.AddDays(-400));
            objectPropertyService.UpdateValue(pc2Id, tblKind.KindCode.Price, "€980");

            //iMac 24" M1
            objectPropertyService.UpdateValue(pc3Id, tblKind.KindCode.Manufacturer, "Apple");
            objectPropertyService.UpdateValue(pc3Id, tblKind.KindCode.Model, "iMac 24\" M1");
            objectPropertyService.UpdateValue(pc3Id, tblKind.KindCode.HostName, $"PC3 ({Localization.Sample})");
            objectPropertyService.UpdateValue(pc3Id, tblKind.KindCode.SerialNo, "APP-IMAC24-010");
            // The third and fourth computers share model, supplier, dates and price and differ
            // only in host name and serial number.
            objectPropertyService.UpdateValue(pc3Id, tblKind.KindCode.WarrantyUntil, DateTime.Now.AddDays(795));
            objectPropertyService.UpdateValue(pc3Id, tblKind.KindCode.Supplier, $"DigitalEdge International ({Localization.Sample})");
            objectPropertyService.UpdateValue(pc3Id, tblKind.KindCode.PurchaseDate, DateTime.Now.AddDays(-300));
            objectPropertyService.UpdateValue(pc3Id, tblKind.KindCode.Price, "€1,600");

            //iMac 24" M1
            objectPropertyService.UpdateValue(pc4Id, tblKind.KindCode.Manufacturer, "Apple");
            objectPropertyService.UpdateValue(pc4Id, tblKind.KindCode.Model, "iMac 24\" M1");
            objectPropertyService.UpdateValue(pc4Id, tblKind.KindCode.HostName, $"PC4 ({Localization.Sample})");
            // Only the serial number distinguishes this computer from the third one.
            objectPropertyService.UpdateValue(pc4Id, tblKind.KindCode.SerialNo, "APP-IMAC24-198");
            objectPropertyService.UpdateValue(pc4Id, tblKind.KindCode.WarrantyUntil, DateTime.Now.AddDays(795));
            objectPropertyService.UpdateValue(pc4Id, tblKind.KindCode.Supplier, $"DigitalEdge International ({Localization.Sample})");
            objectPropertyService.UpdateValue(pc4Id, tblKind.KindCode.PurchaseDate, DateTime.Now.AddDays(-300));
            objectPropertyService.UpdateValue(pc4Id, tblKind.KindCode.Price, "€1,600");

            //Lenovo ThinkSystem SR650
            objectPropertyService.UpdateValue(Server1ObjectId, tblKind.KindCode.Manufacturer, "Lenovo");
            objectPropertyService.UpdateValue(Server1ObjectId, tblKind.KindCode.Model, "ThinkSystem SR650");
            objectPropertyService.UpdateValue(Server1ObjectId, tblKind.KindCode.HostName, $"Server1 ({Localization.Sample})");
            // The first server repeats the third notebook's dates and supplier.
            objectPropertyService.UpdateValue(Server1ObjectId, tblKind.KindCode.SerialNo, "LEN-SR650-003");
            objectPropertyService.UpdateValue(Server1ObjectId, tblKind.KindCode.WarrantyUntil, DateTime.Now.AddDays(745));
            objectPropertyService.UpdateValue(Server1ObjectId, tblKind.KindCode.Supplier, $"Enterprise Hardware Solutions ({Localization.Sample})");
            objectPropertyService.UpdateValue(Server1ObjectId, tblKind.KindCode.PurchaseDate, DateTime.Now.AddDays(-350));
            objectPropertyService.UpdateValue(Server1ObjectId, tblKind.KindCode.Price, "€4,500");

            //HPE ProLiant DL380 Gen10
            objectPropertyService.UpdateValue(Server2ObjectId, tblKind.KindCode.Manufacturer, "Hewlett Packard Enterprise");
            objectPropertyService.UpdateValue(Server2ObjectId, tblKind.KindCode.Model, "ProLiant DL380 Gen10");
            objectPropertyService.UpdateValue(Server2ObjectId, tblKind.KindCode.HostName, $"Server2 ({Localization.Sample})");
            objectPropertyService.UpdateValue(Server2ObjectId, tblKind.KindCode.SerialNo, "HPE-DL380-007");
            // The second server repeats the first computer's dates, 130 days ahead and 600 back.
            objectPropertyService.UpdateValue(Server2ObjectId, tblKind.KindCode.WarrantyUntil, DateTime.Now.AddDays(130));
            objectPropertyService.UpdateValue(Server2ObjectId, tblKind.KindCode.Supplier, $"Vesna IT Distribution ({Localization.Sample})");
            objectPropertyService.UpdateValue(Server2ObjectId, tblKind.KindCode.PurchaseDate, DateTime.Now.AddDays(-600));
            objectPropertyService.UpdateValue(Server2ObjectId, tblKind.KindCode.Price, "€5,200");

            //Brother HL-L5200DW
            objectPropertyService.UpdateValue(P1ObjectId, tblKind.KindCode.Manufacturer, "Brother");
            objectPropertyService.UpdateValue(P1ObjectId, tblKind.KindCode.Model, "HL-L5200DW");
            objectPropertyService.UpdateValue(P1ObjectId, tblKind.KindCode.HostName, $"P1 ({Localization.Sample})");
            objectPropertyService.UpdateValue(P1ObjectId, tblKind.KindCode.SerialNo, "BRO-HL5200-004");
            // Warranty ends 330 days ahead for a purchase 400 days back, 730 days in total.
            objectPropertyService.UpdateValue(P1ObjectId, tblKind.KindCode.WarrantyUntil, DateTime.Now.AddDays(330));
            objectPropertyService.UpdateValue(P1ObjectId, tblKind.KindCode.Supplier, $"PrintWorld Global ({Localization.Sample})");
            objectPropertyService.UpdateValue(P1ObjectId, tblKind.KindCode.PurchaseDate, DateTime.Now.AddDays(-400));
            objectPropertyService.UpdateValue(P1ObjectId, tblKind.KindCode.Price, "€250");

            //HP LaserJet Pro M404dn
            objectPropertyService.UpdateValue(printer2Id, tblKind.KindCode.Manufacturer, "HP");
            objectPropertyService.UpdateValue(printer2Id, tblKind.KindCode.Model, "LaserJet Pro M404dn");
            objectPropertyService.UpdateValue(printer2Id, tblKind.KindCode.HostName, $"P2 ({Localization.Sample})");
            objectPropertyService.UpdateValue(printer2Id, tblKind.KindCode.SerialNo, "HP-M404-008");
            // The second printer repeats the 600-day-old purchase and 130-day warranty pattern.
            objectPropertyService.UpdateValue(printer2Id, tblKind.KindCode.WarrantyUntil, DateTime.Now.AddDays(130));
            objectPropertyService.UpdateValue(printer2Id, tblKind.KindCode.Supplier, $"PrintWorld Global ({Localization.Sample})");
            objectPropertyService.UpdateValue(printer2Id, tblKind.KindCode.PurchaseDate, DateTime.Now.AddDays(-600));
            objectPropertyService.UpdateValue(printer2Id, tblKind.KindCode.Price, "€220");

            //Samsung Galaxy S23
            objectPropertyService.UpdateValue(galaxyId, tblKind.KindCode.Manufacturer, "Samsung");
            // Phones and the tablet get no host name; their model text carries the sample suffix
            // instead.
            objectPropertyService.UpdateValue(galaxyId, tblKind.KindCode.Model, $"Galaxy S23 ({Localization.Sample})");
            objectPropertyService.UpdateValue(galaxyId, tblKind.KindCode.SerialNo, "SAM-S23-011");
            // Warranty ends 680 days ahead of a purchase 50 days back, 730 days in total.
            objectPropertyService.UpdateValue(galaxyId, tblKind.KindCode.WarrantyUntil, DateTime.Now.AddDays(680));
            objectPropertyService.UpdateValue(galaxyId, tblKind.KindCode.Supplier, $"MobileOne Global ({Localization.Sample})");
            objectPropertyService.UpdateValue(galaxyId, tblKind.KindCode.PurchaseDate, DateTime.Now.AddDays(-50));
            objectPropertyService.UpdateValue(galaxyId, tblKind.KindCode.Price, "€850");

            //iPad Air 5
            objectPropertyService.UpdateValue(tabletId, tblKind.KindCode.Manufacturer, "Apple");
            objectPropertyService.UpdateValue(tabletId, tblKind.KindCode.Model, $"iPad Air 5 ({Localization.Sample})");
            objectPropertyService.UpdateValue(tabletId, tblKind.KindCode.SerialNo, "APP-IPAD5-012");
            objectPropertyService.UpdateValue(tabletId, tblKind.KindCode.WarrantyUntil, DateTime.Now.AddDays(795));
            objectPropertyService.UpdateValue(tabletId, tblKind.KindCode.Supplier, $"DigitalEdge International ({Localization.Sample})");
            objectPropertyService.UpdateValue(tabletId, tblKind.KindCode.PurchaseDate, DateTime.Now.AddDays(-300));
            objectPropertyService.UpdateValue(tabletId, tblKind.KindCode.Price, "€700");

            //Fairphone 5
            objectPropertyService.UpdateValue(fairphoneId, tblKind.KindCode.Manufacturer, "Fairphone");
            objectPropertyService.UpdateValue(fairphoneId, tblKind.KindCode.Model, $"Fairphone 5 ({Localization.Sample})");
            objectPropertyService.UpdateValue(fairphoneId, tblKind.KindCode.SerialNo, "FAIR-5-013");
            // Warranty ends 630 days ahead of a purchase 100 days back, 730 days in total.
            objectPropertyService.UpdateValue(fairphoneId, tblKind.KindCode.WarrantyUntil, DateTime.Now.AddDays(630));
            objectPropertyService.UpdateValue(fairphoneId, tblKind.KindCode.Supplier, $"EthicalTech Distribution ({Localization.Sample})");
            objectPropertyService.UpdateValue(fairphoneId, tblKind.KindCode.PurchaseDate, DateTime.Now.AddDays(-100));
            objectPropertyService.UpdateValue(fairphoneId, tblKind.KindCode.Price, "€650");

            //Ubiquiti EdgeRouter 4
            objectPropertyService.UpdateValue(n1Id, tblKind.KindCode.Manufacturer, "Ubiquiti");
            objectPropertyService.UpdateValue(n1Id, tblKind.KindCode.Model, "EdgeRouter 4");
            objectPropertyService.UpdateValue(n1Id, tblKind.KindCode.HostName, $"N1 ({Localization.Sample})");
            objectPropertyService.UpdateValue(n1Id, tblKind.KindCode.SerialNo, "UBI-ER4-014");
            // The first network device uses the 130-ahead, 600-back pattern.
            objectPropertyService.UpdateValue(n1Id, tblKind.KindCode.WarrantyUntil, DateTime.Now.AddDays(130));
            objectPropertyService.UpdateValue(n1Id, tblKind.KindCode.Supplier, $"NetCore Systems ({Localization.Sample})");
            objectPropertyService.UpdateValue(n1Id, tblKind.KindCode.PurchaseDate, DateTime.Now.AddDays(-600));
            objectPropertyService.UpdateValue(n1Id, tblKind.KindCode.Price, "€180");

            //Cisco Catalyst 1000
            objectPropertyService.UpdateValue(n2Id, tblKind.KindCode.Manufacturer, "Cisco");
            objectPropertyService.UpdateValue(n2Id, tblKind.KindCode.Model, "Catalyst 1000-24T-4G-L");
            objectPropertyService.UpdateValue(n2Id, tblKind.KindCode.HostName, $"N2 ({Localization.Sample})");
            objectPropertyService.UpdateValue(n2Id, tblKind.KindCode.SerialNo, "CIS-1000-015");
            // Warranty ends 430 days ahead of a purchase 300 days back, 730 days in total.
            objectPropertyService.UpdateValue(n2Id, tblKind.KindCode.WarrantyUntil, DateTime.Now.AddDays(430));
            objectPropertyService.UpdateValue(n2Id, tblKind.KindCode.Supplier, $"Vesna IT Distribution({Localization.Sample})");
            objectPropertyService.UpdateValue(n2Id, tblKind.KindCode.PurchaseDate, DateTime.Now.AddDays(-300));
            objectPropertyService.UpdateValue(n2Id, tblKind.KindCode.Price, "€1,100");

            // Each call relates two objects with a numeric relation type, passed as a literal, and
            // records the acting user. Only the relation created two lines below keeps its
            // returned id.
            objectRelationService.Create(Server1ObjectId, archiveStorageId, 4, userId);
            // Relation type 1 links the servers and printers to the network devices, and the two
            // network devices to each other.
            objectRelationService.Create(Server1ObjectId, n1Id, 1, userId);
            // The second argument is a literal object id rather than one created in this method;
            // the returned relation id receives a custom column value below.
            var nodeRelId = objectRelationService.Create(Server1ObjectId, 121, 7, userId);
            objectRelationService.Create(Server2ObjectId, MicrosoftDynamicsCrmObjectId, 4, userId);
            objectRelationService.Create(Server2ObjectId, n1Id, 1, userId);
            objectRelationService.Create(P1ObjectId, n2Id, 1, userId);
            objectRelationService.Create(printer2Id, n2Id, 1, userId);
            objectRelationService.Create(n1Id, n2Id, 1, userId);
            // Type 2 links the three storage objects and the app service object to their
            // counterparts.
            objectRelationService.Create(customersStorageId, MicrosoftDynamicsCrmObjectId, 2, userId);
            objectRelationService.Create(ordersStorageId, MicrosoftDynamicsCrmObjectId, 2, userId);
            objectRelationService.Create(archiveStorageId, MicrosoftDynamicsCrmObjectId, 2, userId);
            objectRelationService.Create(appServiceId, customersStorageId, 2, userId);
            objectRelationService.Create(appServiceId, ordersStorageId, 2, userId);
            // Type 4 links each SQL server and database to the next object in its chain.
            objectRelationService.Create(sqlServerId, customersDatabaseId, 4, userId);
            objectRelationService.Create(sqlServerId, ordersDatabaseId, 4, userId);
            objectRelationService.Create(customersDatabaseId, customersStorageId, 4, userId);
            objectRelationService.Create(ordersDatabaseId, ordersStorageId, 4, userId);

            // Writes one custom column on the relation created above, through the NodeRelationCust
            // table, with value 35 and the default data type.
            var customEntityModel = new CustomColumnsModel
            {
                EntityId = nodeRelId,
                CustomTableName = "NodeRelationCust",
                ColumnValues = new List<ColumnValue>
                {
                    new ()
                    {
                        ColumnName = "ProbabilityOfVulnerabilityBeingExploited",
                        Value = 35,
                        DataType = Database.ValueDataType.Default
                    }
                }
            };
            // Runs before, and independently of, the license block.
            this.customColumnsService.UpdateValues(customEntityModel, false, false, 0, userId);

            // A null or empty list skips license assignments and every installation, since the
            // installation code is nested here. The 33 assignments give one seat each by license
            // position: 0 and 4 to five person objects, 1 and 5 to six devices, 2 to five, 3 to
            // three, 6 to one server and 7 to both. A missing position becomes license id 0.
            if (licenseIds != null && licenseIds.Any())
            {
                //license for object
                foreach (var licenseHist in new List<tblLicHistItem>
                {
                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(0), NodeId = jamesId, LicensesCount = 1 },
                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(0), NodeId = davidId, LicensesCount = 1 },
                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(0), NodeId = peterId, LicensesCount = 1 },
                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(0), NodeId = samanthaId, LicensesCount = 1 },
                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(0), NodeId = veronicaId, LicensesCount = 1 },

                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(1), NodeId = ntb1Id, LicensesCount = 1 },
                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(1), NodeId = Ntb2ObjectId, LicensesCount = 1 },
                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(1), NodeId = ntb3Id, LicensesCount = 1 },
                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(1), NodeId = pc1Id, LicensesCount = 1 },
                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(1), NodeId = pc2Id, LicensesCount = 1 },
                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(1), NodeId = pc3Id, LicensesCount = 1 },

                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(2), NodeId = ntb1Id, LicensesCount = 1 },
                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(2), NodeId = Ntb2ObjectId, LicensesCount = 1 },
                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(2), NodeId = ntb3Id, LicensesCount = 1 },
                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(2), NodeId = pc1Id, LicensesCount = 1 },
                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(2), NodeId = Server2ObjectId, LicensesCount = 1 },

                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(3), NodeId = jamesId, LicensesCount = 1 },
                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(3), NodeId = davidId, LicensesCount = 1 },
                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(3), NodeId = peterId, LicensesCount = 1 },

                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(4), NodeId = jamesId, LicensesCount = 1 },
                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(4), NodeId = davidId, LicensesCount = 1 },
                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(4), NodeId = peterId, LicensesCount = 1 },
                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(4), NodeId = samanthaId, LicensesCount = 1 },
                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(4), NodeId = veronicaId, LicensesCount = 1 },

                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(5), NodeId = ntb1Id, LicensesCount = 1 },
                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(5), NodeId = Ntb2ObjectId, LicensesCount = 1 },
                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(5), NodeId = ntb3Id, LicensesCount = 1 },
                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(5), NodeId = pc1Id, LicensesCount = 1 },
                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(5), NodeId = pc2Id, LicensesCount = 1 },
                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(5), NodeId = pc3Id, LicensesCount = 1 },

                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(6), NodeId = Server2ObjectId, LicensesCount = 1 },

                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(7), NodeId = Server1ObjectId, LicensesCount = 1 },
                    new() { lintLicHistId = licenseIds.ElementAtOrDefault(7), NodeId = Server2ObjectId, LicensesCount = 1 }
                })
                {
                    //assign (check if exists) licenses to devices
                    this.licenseService.Assign(licenseHist, userId, true);
                }

                // The return leaves the whole method, so with no products only installations are
                // skipped; license assignments above have already run.
                if (productIds == null || !productIds.Any()) return;

                //installation for object (computer)
                this.installationService.Install(productIds.ElementAtOrDefault(0), ntb1Id, null, userId, true);
                // Installs products by position on each device; a missing position becomes product
                // id 0. The first notebook gets products 0, 1, 2, 4 and 5.
                this.installationService.Install(productIds.ElementAtOrDefault(1), ntb1Id, null, userId, true);
                this.installationService.Install(productIds.ElementAtOrDefault(2), ntb1Id, null, userId, true);
                this.installationService.Install(productIds.ElementAtOrDefault(4), ntb1Id, null, userId, true);
                this.installationService.Install(productIds.ElementAtOrDefault(5), ntb1Id, null, userId, true);

                // The second notebook gets the same five products as the first.
                this.installationService.Install(productIds.ElementAtOrDefault(0), Ntb2ObjectId, null, userId, true);
                this.installationService.Install(productIds.ElementAtOrDefault(1), Ntb2ObjectId, null, userId, true);
                this.installationService.Install(productIds.ElementAtOrDefault(2), Ntb2ObjectId, null, userId, true);
                this.installationService.Install(productIds.ElementAtOrDefault(4), Ntb2ObjectId, null, userId, true);
                this.installationService.Install(productIds.ElementAtOrDefault(5), Ntb2ObjectId, null, userId, true);

                // The third notebook gets all six products, 0 to 5.
                this.installationService.Install(productIds.ElementAtOrDefault(0), ntb3Id, null, userId, true);
                this.installationService.Install(productIds.ElementAtOrDefault(1), ntb3Id, null, userId, true);
                this.installationService.Install(productIds.ElementAtOrDefault(2), ntb3Id, null, userId, true);
                this.installationService.Install(productIds.ElementAtOrDefault(3), ntb3Id, null, userId, true);
                this.installationService.Install(productIds.ElementAtOrDefault(4), ntb3Id, null, userId, true);
                this.installationService.Install(productIds.ElementAtOrDefault(5), ntb3Id, null, userId, true);

                // The first computer gets every product except 4.
                this.installationService.Install(productIds.ElementAtOrDefault(0), pc1Id, null, userId, true);
                this.installationService.Install(productIds.ElementAtOrDefault(1), pc1Id, null, userId, true);
                this.installationService.Install(productIds.ElementAtOrDefault(2), pc1Id, null, userId, true);
                this.installationService.Install(productIds.ElementAtOrDefault(3), pc1Id, null, userId, true);
                this.installationService.Install(productIds.ElementAtOrDefault(5), pc1Id, null, userId, true);

                // The second computer gets all six products, 0 to 5.
                this.installationService.Install(productIds.ElementAtOrDefault(0), pc2Id, null, userId, true);
                this.installationService.Install(productIds.ElementAtOrDefault(1), pc2Id, null, userId, true);
                this.installationService.Install(productIds.ElementAtOrDefault(2), pc2Id, null, userId, true);
                this.installationService.Install(productIds.ElementAtOrDefault(3), pc2Id, null, userId, true);
                this.installationService.Install(productIds.ElementAtOrDefault(4), pc2Id, null, userId, true);
                this.installationService.Install(productIds.ElementAtOrDefault(5), pc2Id, null, userId, true);

                // The third computer gets every product except 5.
                this.installationService.Install(productIds.ElementAtOrDefault(0), pc3Id, null, userId, true);
                this.installationService.Install(productIds.ElementAtOrDefault(1), pc3Id, null, userId, true);
                this.installationService.Install(productIds.ElementAtOrDefault(2), pc3Id, null, userId, true);
                this.installationService.Install(productIds.ElementAtOrDefault(3), pc3Id, null, userId, true);
                this.installationService.Install(productIds.ElementAtOrDefault(4), pc3Id, null, userId, true);

                // The fourth computer gets every product except 3.
                this.installationService.Install(productIds.ElementAtOrDefault(0), pc4Id, null, userId, true);
                this.installationService.Install(productIds.ElementAtOrDefault(1), pc4Id, null, userId, true);
                this.installationService.Install(productIds.ElementAtOrDefault(2), pc4Id, null, userId, true);
                this.installationService.Install(productIds.ElementAtOrDefault(4), pc4Id, null, userId, true);
                this.installationService.Install(productIds.ElementAtOrDefault(5), pc4Id, null, userId, true);

                //server
                this.installationService.Install(productIds.ElementAtOrDefault(2), Server1ObjectId, null, userId, true);
                // Installing product 7 needs at least eight product ids; with fewer,
                // ElementAtOrDefault passes 0.
                this.installationService.Install(productIds.ElementAtOrDefault(7), Server1ObjectId, null, userId, true);

                // The second server gets products 2, 6 and 7, matching license positions 2, 6 and
                // 7 assigned to it above.
                this.installationService.Install(productIds.ElementAtOrDefault(2), Server2ObjectId, null, userId, true);
                this.installationService.Install(productIds.ElementAtOrDefault(6), Server2ObjectId, null, userId, true);
                this.installationService.Install(productIds.ElementAtOrDefault(7), Server2ObjectId, null, userId, true);
            }
        }
        #endregion Object & Software
    }
}
