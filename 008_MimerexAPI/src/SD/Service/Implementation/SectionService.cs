using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.Resources;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository;
using Mimerex.Context.DB;
using Hangfire;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.SD.Service.Implementation
{
    class SectionService : ServiceBase, ISectionService
    {
        /// <summary>
        /// Constant for max recursion level re-calculating inheritance
        /// </summary>
        private const int MaxInheritanceRecursionCount = 121;

        private readonly IDbContext dbContext;
        private readonly ISectionRepository sectionRepository;
        private readonly IDbRepository tdbRepository;
        private readonly IPropertyRepository propertyRepository;
        private readonly ISectionRightRepository sectionRightRepository;
        private readonly IRightsChangeLoggerService logService;
        private readonly ISlaRightsRepository slaRightsRepository;
        private readonly IPersonRepository personRepository;
        private readonly IRoleRepository roleRepository;
        private readonly ITicketRepository ticketRepository;
        private readonly IBackgroundJobService backgroundJobService;
        private readonly ICurrentPersonService currentPersonService;
        private readonly IGraphSubscriptionSectionSettingsService graphSubscriptionSectionSettingsService;

        public SectionService(
            IDbContext dbContext,
            ISectionRepository sectionRepository,
            IDbRepository tdbRepository,
            IPropertyRepository propertyRepository,
            ISectionRightRepository sectionRightRepository,
            IRightsChangeLoggerService logService,
            ISlaRightsRepository slaRightsRepository,
            IPersonRepository personRepository,
            IRoleRepository roleRepository,
            ITicketRepository ticketRepository,
            IBackgroundJobService backgroundJobService,
            ICurrentPersonService currentPersonService,
            IGraphSubscriptionSectionSettingsService graphSubscriptionSectionSettingsService)
        {
            this.dbContext = dbContext;
            this.sectionRepository = sectionRepository;
            this.tdbRepository = tdbRepository;
            this.propertyRepository = propertyRepository;
            this.sectionRightRepository = sectionRightRepository;
            this.logService = logService;
            this.slaRightsRepository = slaRightsRepository;
            this.personRepository = personRepository;
            this.roleRepository = roleRepository;
            this.ticketRepository = ticketRepository;
            this.backgroundJobService = backgroundJobService;
            this.currentPersonService = currentPersonService;
            this.graphSubscriptionSectionSettingsService = graphSubscriptionSectionSettingsService;
        }

        /// <summary>
        /// Moving sections.
        /// </summary>
        /// <param name="sectionId">Section ID</param>
        /// <param name="newParentSectionId">Section new parent ID or NULL</param>
        /// <exception cref="ArgumentException">Section ID is invalid.</exception>
        public void Move(int sectionId, int? newParentSectionId)
        {
            Log.Trace("Move SectionId={0}, NewParentSectionId={1}", sectionId, newParentSectionId);
            if (sectionId <= 0)
            {
                Log.Debug("SectionId is invalid.");
                throw new ArgumentException("SectionId is invalid.", nameof(sectionId));
            }

            using (var connectionScope = dbContext.GetScope())
            {
                // The section is read before the move. This keeps its old parent id, which is
                // needed for the final recalculation of the old parent.
                connectionScope.BeginTransaction();

                // Get section for later use.
                var movedSection = sectionRepository.GetById(sectionId);
                // A null newParentSectionId means the section moves to the top level. In that case
                // there is no deleted-parent check.
                if (newParentSectionId != null)
                {
                    // Prevent move section to deleted section 
                    if (sectionRepository.GetById(newParentSectionId.Value).dHdSectionRemoved != null)
                    {
                        Log.Debug("Can not move section under deleted section.");
                        throw new InvalidOperationException("Can not move section under deleted section.");
                    }
                }

                // Move section and repair name.
                if (sectionRepository.Move(sectionId, newParentSectionId))
                {
                    // The name is repaired only when the repository reports that the move took
                    // place. Inheritance is recalculated either way.
                    sectionRepository.RepairName(sectionId);
                }

                // Recalculate inheritance for moved section.
                if (newParentSectionId != null)    // Moved somewhere
                    RecalculateInheritance(movedSection.iHdSectionId);
                else
                    DisableInheritance(movedSection.iHdSectionId, false);  // Moved to top, cannot inherit anymore

                // Recalculate inheritance for old parent section
                if (movedSection.liHdSectionParentHdSectionId != null)
                    RecalculateInheritance((int) movedSection.liHdSectionParentHdSectionId);

                // The move, name repair and both recalculations commit together. If any of them
                // throws, nothing is committed.
                connectionScope.CommitTransaction();
            }
        }

        /// <summary>
        /// Copying sections 
        /// </summary>
        /// <param name="sourceSectionId">Source section ID</param>
        /// <param name="destinationSectionId">Destination section ID</param>
        /// <param name="copyWithSubtree">Copy with subtree</param>
        /// <exception cref="ArgumentException">Source or destination service ID is invalid. -or- Source service does not exist.</exception>
        /// <exception cref="InvalidOperationException">Can not copy deleted section. -or- Can not copy section under deleted section.</exception>
        public void Copy(int sourceSectionId, int? destinationSectionId, bool copyWithSubtree, int authorId)
        {
            Log.Trace("{SourceSectionId} {DestinationSectionId} {CopyWithSubtree} {AuthorId}", sourceSectionId, destinationSectionId, copyWithSubtree, authorId);
            if (sourceSectionId <= 0)
            {
                Log.Debug("Source service ID is invalid.");
                throw new ArgumentException("Source service ID is invalid.", nameof(sourceSectionId));
            }
            if (destinationSectionId != null && destinationSectionId <= 0)
            {
                Log.Debug("Destination service ID is invalid.");
                throw new ArgumentException("Destination service ID is invalid.", nameof(destinationSectionId));
            }

            // The source is loaded before the transaction opens. A missing source fails with
            // ArgumentException before any scope is created.
            var sourceSection = sectionRepository.GetById(sourceSectionId) ?? throw new ArgumentException($"Source service does not exist.", nameof(sourceSectionId));

            using (var connectionScope = dbContext.GetScope())
            {
                connectionScope.BeginTransaction();

                //Prevent copy deleted service
                if (sourceSection.dHdSectionRemoved != null)
                {
                    Log.Debug("Can not copy deleted service.");
                    throw new InvalidOperationException("Can not copy deleted service.");
                }

                if (destinationSectionId != null)
                {
                    var s = sectionRepository.GetById(destinationSectionId.Value);

                    //Prevent copy section under deleted section.
                    if (s.dHdSectionRemoved != null)
                    {
                        Log.Debug("Can not copy service under deleted service.");
                        throw new InvalidOperationException("Can not copy service under deleted service.");
                    }
                }

                // Copy section and get ID of top copied section.
                int copyTopSectionId = sectionRepository.Copy(sourceSectionId, destinationSectionId, copyWithSubtree);

                // Get all copied section IDs.
                var AllCopiedSectionIds = sectionRepository.GetChildTreeIdsWithRoot(copyTopSectionId);

                // Recalculate inheritance of new top section.
                var copyTopSection = sectionRepository.GetById(copyTopSectionId);
                if (copyTopSection.liHdSectionParentHdSectionId != null)
                {
                    // When the copied top is a target section, its parent is recalculated, which
                    // also walks its targets. Otherwise only the new copy and its subtree are
                    // recalculated.
                    if (copyTopSection.TargetHdSectionId != null)
                        RecalculateInheritance(copyTopSection.liHdSectionParentHdSectionId.Value); // Repair only parent
                    else
                        RecalculateInheritance(copyTopSection.iHdSectionId); // Repair only top copy
                }
                else
                {
                    // A copy placed at the top level has no parent, so it is made to own its
                    // rights.
                    DisableInheritance(copyTopSection.iHdSectionId, false);
                }

                // Audit of copied rights and sla rights.
                foreach (var id in AllCopiedSectionIds)
                {
                    // Every copied section, including the top one, gets Insert audit entries for
                    // both the plain rights and the SLA rights rows it received from the copy.
                    logService.SectionsRightsForSection(LogOperation.Operation.Insert, id, authorId);
                    logService.SlaRightsForSection(LogOperation.Operation.Insert, id, authorId);
                }

                // The rights cache is rebuilt inside the transaction, after all rows are written.
                sectionRightRepository.UpdateSectionRightsCache();

                connectionScope.CommitTransaction();
            }
        }

        /// <summary>
        /// Get ticket section language
        /// </summary>
        /// <param name="ticketId">Ticket ID</param>
        /// <returns>Section language</returns>
        public CultureInfo GetTicketSectionLanguage(int ticketId)
        {
            var section = sectionRepository.GetByTicketId(ticketId);
            if (section == null)
            {
                // A ticket with no section falls back to the system-wide culture from the
                // database.
                return tdbRepository.GetCultureInfo();
            }
            return GetLanguage(section);
        }

        /// <summary>
        /// Get section language
        /// </summary>
        /// <param name="section">Section</param>
        /// <returns>Section language</returns>
        public CultureInfo GetLanguage(tHdSection section)
        {
            if (section.DefaultLanguageId != null)
            {
                // DefaultLanguageId is used as a culture LCID. CultureInfo.GetCultureInfo throws
                // CultureNotFoundException for an unknown id.
                return CultureInfo.GetCultureInfo(section.DefaultLanguageId.Value);
            }

            return tdbRepository.GetCultureInfo();
        }

        /// <summary>
        /// Get section time zone
        /// </summary>
        /// <param name="section">Section</param>
        /// <returns>Section time zone</returns>
        public string GetTimeZoneWithFallback(tHdSection section)
        {
            // The section's zone is used only when it is non-empty and the host knows it as a
            // system time zone id. Otherwise the property default is used.
            if (!string.IsNullOrEmpty(section.DefaultTimeZone) && TimeZoneInfo.TryFindSystemTimeZoneById(section.DefaultTimeZone, out _))
            {
                return section.DefaultTimeZone;
            }

            return propertyRepository.DefaultTimeZone.Value;
        }

        /// <summary>
        /// Add access rights to service.
        /// </summary>
        /// <param name="model">Exactly one of liHdSectionRightsPersonId or liHdSectionRightsRoleId must be set.</param>
        public void AddRight(tHdSectionRights model, int authorId)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));

            AddRights(model, new[] { model.liHdSectionRightsHdSectionId }, authorId);
        }

        /// <summary>
        ///  Add access rights to services.
        /// </summary>
        /// <param name="model">Exactly one of liHdSectionRightsPersonId or liHdSectionRightsRoleId must be set.</param>
        /// <param name="sectionIds">Parameters indicating where new rights will be added</param>
        public void AddRights(tHdSectionRights model, IEnumerable<int> sectionIds, int authorId)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));
            if (sectionIds == null) throw new ArgumentException($"Parameter {nameof(sectionIds)} cannot be NULL");

            // The requester role must exist before any row is written.
            if (!roleRepository.Exists(model.RequesterRoleId))
            {
                throw new ArgumentException(nameof(model.RequesterRoleId));
            }
            // The two Exists results are compared for equality. Equal results mean either both ids
            // exist or neither does, and both cases are rejected. Example: a person id and a role
            // id that both exist give true == true, so the call throws.
            if (personRepository.Exists(model.liHdSectionRightsPersonId) == roleRepository.Exists(model.liHdSectionRightsRoleId))
            {
                throw new ArgumentException($"Exactly one of ({nameof(model.liHdSectionRightsPersonId)}, {nameof(model.liHdSectionRightsRoleId)}) must exists.");
            }

            using (var connectionScope = dbContext.GetScope())
            {
                connectionScope.BeginTransaction();

                foreach (var sectionId in sectionIds)
                {
                    // The first unknown section id throws inside the transaction, so rows added
                    // for earlier ids are not committed.
                    if (!sectionRepository.Exists(sectionId))
                    {
                        throw new ArgumentException($"Service with ID {sectionId} does not exist.");
                    }
                    // The same model instance is reused for every section. Its section id is
                    // overwritten on each pass, so after the call it holds the last id in
                    // sectionIds. An empty sectionIds writes nothing but still rebuilds the cache.
                    model.liHdSectionRightsHdSectionId = sectionId;
                    sectionRightRepository.Add(model);
                    logService.SectionRights(LogOperation.Operation.Insert, model, null, authorId);
                }

                sectionRightRepository.UpdateSectionRightsCache();

                connectionScope.CommitTransaction();
            }
        }

        /// <summary>
        /// Add multiple rights 
        /// </summary>
        /// <param name="model">Model</param>
        public void AddRights(tHdSectionRights model, IEnumerable<int> rolesIds, IEnumerable<int> personsIds, int authorId)
        {
            Log.Trace("{AuthorId}", authorId);
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            if (rolesIds == null)
            {
                throw new ArgumentNullException(nameof(rolesIds));
            }

            if (personsIds == null)
            {
                throw new ArgumentNullException(nameof(personsIds));
            }

            if (!sectionRepository.Exists(model.liHdSectionRightsHdSectionId))
            {
                throw new ArgumentException(nameof(model.liHdSectionRightsHdSectionId));
            }

            if (model.SolverGroup)
            {
                // A solver group needs exactly one of Solver and ExceptionalSolver. Both set, or
                // neither set, is rejected.
                if (model.Solver && model.ExceptionalSolver || !model.Solver && !model.ExceptionalSolver)
                {
                    throw new ArgumentException(Localization.RightsChangeSolverGroup);
                }
            }

            // Set both to null.
            model.liHdSectionRightsRoleId = null;
            // Both ids are cleared so that each row written below carries only a role or only a
            // person, never both.
            model.liHdSectionRightsPersonId = null;

            using (var connectionScope = dbContext.GetScope())
            {
                connectionScope.BeginTransaction();

                // Add all roles.
                if (rolesIds.Any())
                {
                    foreach (var id in rolesIds)
                    {
                        // Set role ID.
                        model.liHdSectionRightsRoleId = id;

                        // Existence is checked per id inside the loop. An unknown id aborts the
                        // whole batch before commit.
                        if (!roleRepository.Exists(model.liHdSectionRightsRoleId))
                        {
                            throw new ArgumentException(nameof(model.liHdSectionRightsRoleId));
                        }

                        // Add record.
                        sectionRightRepository.Add(model);

                        // Log changes.
                        logService.SectionRights(LogOperation.Operation.Insert, model, null, authorId);
                    }

                    // reset back to null
                    model.liHdSectionRightsRoleId = null;
                    // The role id is cleared before the person loop. Otherwise the person rows
                    // would also carry the last role id.
                    model.liHdSectionRightsPersonId = null;
                }

                // Add all persons.
                if (personsIds.Any())
                {
                    foreach (var id in personsIds)
                    {
                        // Set person ID.
                        model.liHdSectionRightsPersonId = id;

                        if (!personRepository.Exists(model.liHdSectionRightsPersonId))
                        {
                            throw new ArgumentException(nameof(model.liHdSectionRightsPersonId));
                        }

                        sectionRightRepository.Add(model);
                        logService.SectionRights(LogOperation.Operation.Insert, model, null, authorId);
                    }
                }

                sectionRightRepository.UpdateSectionRightsCache();

                connectionScope.CommitTransaction();
            }
        }

        /// <summary>
        /// Delete right
        /// </summary>
        /// <param name="rightId">Access rights ID</param>
        public void DeleteRight(int rightId, int authorId)
        {
            if (!sectionRightRepository.Exists(rightId))
            {
                throw new ArgumentException(nameof(rightId));
            }            

            // The removal is logged before the delete, while the right row still exists for the
            // logger to read.
            logService.SectionRights(LogOperation.Operation.Remove, null, rightId, authorId);
            sectionRightRepository.Delete(rightId);
            sectionRightRepository.UpdateSectionRightsCache();
        }

        /// <summary>
        /// Delete all right for sections
        /// </summary>
        /// <param name="sectionsId">Section IDs</param>
        public void DeleteAllRights(int[] sectionsId, int authorId)
        {
            if (sectionsId == null)
            {
                throw new ArgumentNullException(nameof(sectionsId));
            }

            foreach (var id in sectionsId)
            {
                // The audit entry is written before the section's rows are deleted, so the rows
                // can still be read. This method opens no transaction of its own.
                logService.SectionsRightsForSection(LogOperation.Operation.Remove, id, authorId);
                sectionRightRepository.DeleteBySectionId(id);
            }

            sectionRightRepository.UpdateSectionRightsCache();
        }

        /// <summary>
        /// Deleted section rights
        /// </summary>
        /// <param name="rightIds">Section right IDS</param>
        public void DeleteRights(int[] rightIds, int authorId)
        {
            if (rightIds == null)
            {
                throw new ArgumentNullException(nameof(rightIds));
            }

            using (var connectionScope = dbContext.GetScope())
            {
                connectionScope.BeginTransaction();

                foreach (var right in rightIds)
                {                    
                    if (!sectionRightRepository.Exists(right))
                    {
                        throw new ArgumentException("rightId");
                    }
                    // Every id is validated and logged before any row is deleted. A single unknown
                    // id throws, and nothing is deleted.
                    logService.SectionRights(LogOperation.Operation.Remove, null, right, authorId);
                }

                sectionRightRepository.DeleteByIds(rightIds);
                sectionRightRepository.UpdateSectionRightsCache();
                connectionScope.CommitTransaction();
            }
        }

        /// <summary>
        /// Replace section rights
        /// </summary>
        /// <param name="sourceSectionsIds">Source section IDs</param>
        /// <param name="destinationsSectionsId">Destination section IDs</param>
        public void ReplaceRights(int sourceSectionsIds, int[] destinationsSectionsId, int authorId)
        {
            if (destinationsSectionsId == null)
            {
                throw new ArgumentNullException(nameof(destinationsSectionsId));
            }

            using (var connectionScope = dbContext.GetScope())
            {
                connectionScope.BeginTransaction();

                foreach (var id in destinationsSectionsId)
                {
                    // The current rights are logged as removed, replaced with the source section's
                    // rights, then logged again as inserted. This gives the audit a before and
                    // after pair for each destination.
                    logService.SectionsRightsForSection(LogOperation.Operation.Remove, id, authorId);
                    sectionRightRepository.Replace(sourceSectionsIds, id);
                    logService.SectionsRightsForSection(LogOperation.Operation.Insert, id, authorId);
                }

                sectionRightRepository.UpdateSectionRightsCache();

                connectionScope.CommitTransaction();
            }
        }

        /// <summary>
        /// Update access rights to service.
        /// </summary>
        /// <param name="model">Right parameters</param>
        /// <exception cref="ArgumentNullException"><paramref name="model"/> is null.</exception>
        /// <exception cref="ArgumentException">Exactly one of <see cref="tHdSectionRights.liHdSectionRightsPersonId"/> or <see cref="tHdSectionRights.liHdSectionRightsRoleId"/> must exists.</exception>
        public void UpdateRight(tHdSectionRights model, int authorId)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            if (personRepository.Exists(model.liHdSectionRightsPersonId) == roleRepository.Exists(model.liHdSectionRightsRoleId))
            {
                throw new ArgumentException($"Exactly one of ({nameof(model.liHdSectionRightsPersonId)}, {nameof(model.liHdSectionRightsRoleId)}) must exists.");
            }

            if (!sectionRepository.Exists(model.liHdSectionRightsHdSectionId))
            {
                throw new ArgumentException(nameof(model.liHdSectionRightsHdSectionId));
            }

            if (!roleRepository.Exists(model.RequesterRoleId))
            {
                throw new ArgumentException(nameof(model.RequesterRoleId));
            }

            if (model.SolverGroup)
            {
                if (model.Solver && model.ExceptionalSolver || !model.Solver && !model.ExceptionalSolver)
                {
                    throw new ArgumentException(Localization.RightsChangeSolverGroup);
                }
            }

            using (var connectionScope = dbContext.GetScope())
            {
                connectionScope.BeginTransaction();
                // The edit is logged before Update, so the logger can still see the stored row
                // next to the new model.
                logService.SectionRights(LogOperation.Operation.Edit, model, model.iHdSectionRightsId, authorId);
                sectionRightRepository.Update(model);
                sectionRightRepository.UpdateSectionRightsCache();
                connectionScope.CommitTransaction();
            }
        }

        /// <summary>
        /// Add SLA access rights to service.
        /// </summary>
        /// <param name="model">Exactly one of liSlaRightsPersonId or liSlaRightsRoleId must be set.</param>
        public void AddSlaRight(tSlaRights model, int authorId)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));
            // An identical SLA right is silently accepted as a no-op, before any validation runs.
            if (slaRightsRepository.SameExists(model.liHdSectionId, model.liSlaRightsSlaId, model.liSlaRightsPersonId, model.liSlaRightsRoleId)) return;

            if (personRepository.Exists(model.liSlaRightsPersonId) == roleRepository.Exists(model.liSlaRightsRoleId))
            {
                throw new ArgumentException($"Exactly one of ({nameof(model.liSlaRightsPersonId)}, {nameof(model.liSlaRightsRoleId)}) must exists.");
            }
            if (!sectionRepository.Exists(model.liHdSectionId))
            {
                throw new ArgumentException(nameof(model.liHdSectionId));
            }

            using (var connectionScope = dbContext.GetScope())
            {
                connectionScope.BeginTransaction();
                // Unlike AddSlaRight's insert order elsewhere, the cache is rebuilt here before
                // the audit entry. Both happen inside the same transaction.
                slaRightsRepository.Add(model);
                sectionRightRepository.UpdateSectionRightsCache();
                logService.SlaRights(LogOperation.Operation.Insert, model, null, authorId);
                connectionScope.CommitTransaction();
            }
        }

        /// <summary>
        /// Add multiple SLA rights
        /// </summary>
        /// <param name="model">Model</param>
        public void AddSlaRights(tSlaRights model, IEnumerable<int> roles, IEnumerable<int> persons, int authorId)
        {
            Log.Trace("{AuthorId}", authorId);
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            if (roles == null)
            {
                throw new ArgumentNullException(nameof(roles));
            }

            if (persons == null)
            {
                throw new ArgumentNullException(nameof(persons));
            }

            // Both ids are cleared so each row holds only a role or only a person.
            model.liSlaRightsRoleId = null;
            model.liSlaRightsPersonId = null;

            using (var connectionScope = dbContext.GetScope())
            {
                connectionScope.BeginTransaction();

                //Add roles
                if (roles.Any())
                {
                    foreach (var roleId in roles)
                    {
                        model.liSlaRightsRoleId = roleId;
                        // Duplicates are skipped per id. Role and section checks run only for rows
                        // that will actually be inserted.
                        if (!slaRightsRepository.SameExists(model.liHdSectionId, model.liSlaRightsSlaId, null, model.liSlaRightsRoleId))
                        {
                            if (!roleRepository.Exists(model.liSlaRightsRoleId))
                            {
                                throw new ArgumentException(nameof(model.liSlaRightsRoleId));
                            }
                            if (!sectionRepository.Exists(model.liHdSectionId))
                            {
                                throw new ArgumentException(nameof(model.liHdSectionId));
                            }
                            slaRightsRepository.Add(model);
                            logService.SlaRights(LogOperation.Operation.Insert, model, null, authorId);
                        }
                    }

                    // The role id is cleared before the person loop so that person rows do not
                    // keep the last role id.
                    model.liSlaRightsRoleId = null;
                    model.liSlaRightsPersonId = null;
                }

                // Add person
                if (persons.Any())
                {
                    foreach (var personId in persons)
                    {
                        model.liSlaRightsPersonId = personId;

                        // Same duplicate skip as for roles, keyed on person only.
                        if (!slaRightsRepository.SameExists(model.liHdSectionId, model.liSlaRightsSlaId, model.liSlaRightsPersonId, null))
                        {
                            if (!personRepository.Exists(model.liSlaRightsPersonId))
                            {
                                throw new ArgumentException(nameof(model.liSlaRightsPersonId));
                            }
                            if (!sectionRepository.Exists(model.liHdSectionId))
                            {
                                throw new ArgumentException(nameof(model.liHdSectionId));
                            }
                            slaRightsRepository.Add(model);
                            logService.SlaRights(LogOperation.Operation.Insert, model, null, authorId);
                        }
                    }
                }

                sectionRightRepository.UpdateSectionRightsCache();
                connectionScope.CommitTransaction();
            }
        }

        /// <summary>
        /// Delete all SLA right for sections
        /// </summary>
        /// <param name="sectionsId">Section IDs</param>
        public void DeleteAllSlaRights(int[] sectionsId, int authorId)
        {
            if (sectionsId == null)
            {
                throw new ArgumentNullException(nameof(sectionsId));
            }

            using (var connectionScope = dbContext.GetScope())
            {
                connectionScope.BeginTransaction();



                foreach (var id in sectionsId)
                {
                    logService.SlaRightsForSection(LogOperation.Operation.Remove, id, authorId);
                    slaRightsRepository.DeleteBySectionId(id);
                    // Once its own SLA rows are gone, DisableInheritance makes the section own its
                    // (now empty) rights and repoints its inheriting children to it. It returns at
                    // once for sections that already own their rights or are targets.
                    DisableInheritance(id, true);
                }

                sectionRightRepository.UpdateSectionRightsCache();
                connectionScope.CommitTransaction();
            }
        }

        /// <summary>
        /// Delete SLA rights
        /// </summary>
        /// <param name="slaRightIds">Array of SLA right ID</param>
        public void DeleteSlaRights(int[] slaRightIds, int authorId)
        {
            if (slaRightIds == null)
            {
                throw new ArgumentNullException(nameof(slaRightIds));
            }

            using (var connectionScope = dbContext.GetScope())
            {
                connectionScope.BeginTransaction();

                foreach (var right in slaRightIds)
                {
                    if (!slaRightsRepository.Exists(right))
                    {
                        throw new ArgumentException(nameof(slaRightIds));
                    }
                    // All ids are checked and logged before the bulk delete. One unknown id aborts
                    // the whole call.
                    logService.SlaRights(LogOperation.Operation.Remove, null, right, authorId);
                }

                slaRightsRepository.DeleteByIds(slaRightIds);
                sectionRightRepository.UpdateSectionRightsCache();
                connectionScope.CommitTransaction();
            }
        }

        /// <summary>
        /// Replace sla rights
        /// </summary>
        /// <param name="sourceSectionsIds">Source section IDs</param>
        /// <param name="destinationsSectionsId">Destination section IDs</param>
        public void ReplaceSlaRights(int sourceSectionsIds, int[] destinationsSectionsId, int authorId)
        {
            if (destinationsSectionsId == null)
            {
                throw new ArgumentNullException(nameof(destinationsSectionsId));
            }

            // If user clicked to section that have target, use Target and not iHdSectionId 
            var sourceSection = sectionRepository.GetById(sourceSectionsIds);
            var sourceId = sourceSectionsIds;
            // A source that inherits copies from the section it inherits from. A source that owns
            // its rights but is a target copies from its target master. Otherwise the source's own
            // rows are used.
            if (sourceSection.iHdSectionId != sourceSection.SlaRightsSectionId)
            {
                sourceId = sourceSection.SlaRightsSectionId;
            }
            else if (sourceSection.TargetHdSectionId != null)
            {
                sourceId = (int) sourceSection.TargetHdSectionId;
            }

            var filteredSectionsIds = new List<int>();
            // Each destination is loaded here. A target destination is left out of the replace,
            // but it is still passed to DisableInheritance below.
            foreach (var destinationSectionId in destinationsSectionsId)
            {
                var destinationSection = sectionRepository.GetById(destinationSectionId);

                // Don't replace rights on target section
                if (destinationSection.TargetHdSectionId == null)
                    filteredSectionsIds.Add(destinationSectionId);
            }

            using (var connectionScope = dbContext.GetScope())
            {
                connectionScope.BeginTransaction();

                foreach (var id in filteredSectionsIds)
                {
                    logService.SlaRightsForSection(LogOperation.Operation.Remove, id, authorId);
                    slaRightsRepository.Replace(sourceId, id);
                    logService.SlaRightsForSection(LogOperation.Operation.Insert, id, authorId);
                }

                sectionRightRepository.UpdateSectionRightsCache();

                // Disable inheritance for destination sections
                foreach (var destinationSectionId in destinationsSectionsId)
                {
                    // Destinations are made to own the rights just copied in. DisableInheritance
                    // returns immediately for targets and for sections that already own their
                    // rights.
                    DisableInheritance(destinationSectionId, true);
                }

                connectionScope.CommitTransaction();
            }
        }

        /// <summary>
        /// Update SLA access rights to service.
        /// </summary>
        /// <param name="model">SLA right parameters</param>
        /// <exception cref="ArgumentNullException"><paramref name="model"/> is null.</exception>
        /// <exception cref="ArgumentException">Exactly one of <see cref="tSlaRights.liSlaRightsPersonId"/> or <see cref="tSlaRights.liSlaRightsRoleId"/> must exists.</exception>
        public void UpdateSlaRight(tSlaRights model, int authorId)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            if (personRepository.Exists(model.liSlaRightsPersonId) == roleRepository.Exists(model.liSlaRightsRoleId))
            {
                throw new ArgumentException($"Exactly one of ({nameof(model.liSlaRightsPersonId)}, {nameof(model.liSlaRightsRoleId)}) must exists.");
            }

            if (!sectionRepository.Exists(model.liHdSectionId))
            {
                throw new ArgumentException(nameof(model.liHdSectionId));
            }

            using (var connectionScope = dbContext.GetScope())
            {
                connectionScope.BeginTransaction();
                // The edit is logged before the update so the stored row and the new model can
                // both be seen.
                logService.SlaRights(LogOperation.Operation.Edit, model, model.iSlaRightsId, authorId);
                slaRightsRepository.Update(model);
                sectionRightRepository.UpdateSectionRightsCache();
                connectionScope.CommitTransaction();
            }
        }

        /// <summary>
        /// Gets ID of person, who can handle the exceptional ticket.
        /// </summary>
        /// <param name="ticketId">Ticket Id</param>
        /// <param name="sectionId">Section Id</param>
        /// <returns>Id of solver</returns>
        public int GetOnlySolverId(int ticketId, int sectionId)
        {
            return sectionRepository.GetOnlySolverId(ticketId, sectionId);
        }

        /// <summary>
        /// Get section by ID.
        /// </summary>
        /// <param name="sectionId">Section ID.</param>
        /// <returns>Section with sectionId</returns>
        /// <exception cref="ArgumentException">Section does not exist</exception>
        public tHdSection GetById(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);
            // Existence is checked first, so a missing id gives the localized ArgumentException
            // instead of a null return.
            if (!sectionRepository.Exists(sectionId))
            {
                throw new ArgumentException(Localization.SectionDoesNotExist);
            }
            return sectionRepository.GetById(sectionId);
        }

        /// <summary>
        /// Get section by ID.
        /// </summary>
        /// <param name="sectionId">Section ID.</param>
        /// <returns>Section with sectionId</returns>
        /// <exception cref="ArgumentException">Section does not exist</exception>
        public async Task<tHdSection> GetByIdAsync(int sectionId, CancellationToken cancellationToken)
        {
            Log.Trace("{SectionId}", sectionId);
            if (!sectionRepository.Exists(sectionId))
            {
                throw new ArgumentException(Localization.SectionDoesNotExist);
            }
            return await sectionRepository.GetByIdAsync(sectionId, cancellationToken);
        }

        public tHdSection GetByTicketId(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);
            // An unknown ticket throws. An existing ticket whose section lookup finds nothing is
            // returned as null.
            if (!ticketRepository.Exists(ticketId))
            {
                throw new ArgumentException(nameof(ticketId));
            }

            return sectionRepository.GetByTicketId(ticketId);
        }

        public bool IsSolverGroup(int sectionId, int roleId)
        {
            Log.Trace("{SectionId} {RoleId}", sectionId, roleId);
            if (sectionId <= 0)
            {
                throw new ArgumentException(nameof(sectionId));
            }
            if (roleId <= 0)
            {
                throw new ArgumentException(nameof(roleId));
            }
            return sectionRepository.IsSolverGroup(sectionId, roleId);
        }

        public bool IsSectionEmail(string email)
        {
            Log.Trace("{Email}", email);
            // An address matches if any section is returned for it.
            return sectionRepository.GetByEmail(email).Any();
        }

        public void RecountSolversAndRequesters()
        {
            Log.Trace("");
            // The force flag is set before the job is queued. The job clears it only when it
            // commits, so a failed or cancelled run leaves it set.
            propertyRepository.ServiceDesk_UserCount_ForceUpdate.Value = true;
            // Hangfire resolves ISectionService when the job runs and calls it with
            // CancellationToken.None.
            backgroundJobService.BackgroundJobClient.Enqueue<ISectionService>(s => s.RecountSolversAndRequestersAsyncJob(CancellationToken.None));
        }

        public async Task RecountSolversAndRequestersAsyncJob(CancellationToken cancellationToken)
        {
            Log.Trace("");
            using var connectionScope = dbContext.GetScope();
            connectionScope.BeginTransaction();

            await sectionRepository.CountSolversAsync(cancellationToken);
            await sectionRepository.CountRequestersAsync(cancellationToken);
            // Cancellation is checked after both counts and before the timestamps are written. A
            // cancelled run throws before commit, leaving LastUpdate and the force flag as they
            // were.
            cancellationToken.ThrowIfCancellationRequested();
            propertyRepository.ServiceDesk_UserCount_LastUpdate.Value = DateTime.UtcNow;
            propertyRepository.ServiceDesk_UserCount_ForceUpdate.Value = false;

            connectionScope.CommitTransaction();
        }

        /// <summary>
        /// Gets information whether inheritance is enabled on a service.
        /// </summary>
        /// <param name="sectionId">Service Id</param>
        /// <exception cref="ArgumentException">sectionId does not exist -or- sectionId is less then 1.</exception>
        /// <returns>Bool result. True if inheritance is enabled; otherwise, false.</returns>
        public bool IsInheritanceEnabled(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);
            if (sectionId <= 0) throw new ArgumentException(nameof(sectionId));
            return sectionRepository.IsInheritanceEnabled(sectionId);
        }

        /// <summary>
        /// Re-calculates inheritance for a service. Service's current inheritance rights are deleted and 
        /// new rights are inherited from top parent service or target service (only for target services).
        /// Inheritance features are also recalculated for all child services.
        /// </summary>
        /// <param name="sectionId">Service Id</param>
        /// <param name="auditLogChanges">True to log action in audit. False otherwise.</param>
        /// <exception cref="ArgumentException">sectionId does not exist -or- sectionId is less then 1.</exception>
        /// <exception cref="InheritanceException">Inheritance cannot be calculated from top parent service because service is top parent service itself.</exception>
        /// <exception cref="InheritanceException">Inheritance cannot be calculated because recursion has reached limited count in restructured DB.</exception>
        /// <exception cref="InheritanceException">Inheritance cannot be calculated because recursion has reached limited count. Services are probably connected in wrong way.</exception>
        public void RecalculateInheritance(int sectionId, bool auditLogChanges = false)
        {
            Log.Trace("{SectionId} {AuditLogChanges}", sectionId, auditLogChanges);
            // The parameter name is passed with a null message, so the exception carries only the
            // argument name.
            if (sectionId <= 0) throw new ArgumentException(null, nameof(sectionId));

            // When inheritance is off, the section's own pointer is kept, and only its dependants
            // are recalculated from it.
            bool skipRootSection = false; // Set to true if this service is not inheriting itself, it's just following the old inheritance
            if (!sectionRepository.IsInheritanceEnabled(sectionId))
                skipRootSection = true;

            UpdateInheritance(sectionId, auditLogChanges, skipRootSection);
        }

        /// <summary>
        /// Updates inheritance for a service. Inheritance rights are inherited from parent service and all child services are re-calculated from current service.
        /// </summary>
        /// <param name="sectionId">Service Id</param>
        /// <param name="auditLogChanges">True to log action in audit. False otherwise.</param>
        /// <param name="skipRootSection">True if the current section should not be updated</param>
        /// <param name="recursionCount">Private counter for recursive method. Never set.</param>
        /// <exception cref="ArgumentException">sectionId does not exist -or- sectionId is less then 1.</exception>
        /// <exception cref="InheritanceException">Inheritance cannot be calculated from top parent service because service is top parent service itself.</exception>
        /// <exception cref="InheritanceException">Inheritance cannot be calculated because recursion has reached limited count in restructured DB.</exception>
        /// <exception cref="InheritanceException">Inheritance cannot be calculated because recursion has reached limited count. Services are probably connected in wrong way.</exception>
        public void UpdateInheritance(int sectionId, bool auditLogChanges = true, bool skipRootSection = false, int recursionCount = -1)
        {
            Log.Trace("{SectionId} {AuditLogChanges} {SkipRootSection} {RecursionCount}", sectionId, auditLogChanges, skipRootSection, recursionCount);
            if (sectionId <= 0) throw new ArgumentException(null, nameof(sectionId));

            var section = sectionRepository.GetById(sectionId) ??
                          throw new ArgumentException(Localization.SectionDoesNotExist);

            recursionCount++;
            // recursionCount starts at -1 and is raised on every call, so the top call runs at 0
            // and each nested child or target call runs one higher. With
            // MaxInheritanceRecursionCount at 121, the call at depth 121 throws. This caps the
            // chain at 121 nested levels and stops a cyclic parent or target graph from recursing
            // forever.
            if (recursionCount == MaxInheritanceRecursionCount)
                throw new InheritanceException(Localization.InheritanceRecursionLimitException);

            // Unless skipRootSection is set, a section with neither a parent nor a target has
            // nothing to inherit from, so it is rejected.
            if (!skipRootSection && (section.liHdSectionParentHdSectionId == null && section.TargetHdSectionId == null))
                throw new InheritanceException(Localization.InheritanceIsTopParentServiceException);

            // Getting necessary properties to update
            IEnumerable<SectionInheritanceModel> inheritanceFromSections = Enumerable.Empty<SectionInheritanceModel>();
            IEnumerable<SectionInheritanceModel> childSections = sectionRepository.GetChildSectionsForInheritance(sectionId);
            IEnumerable<SectionInheritanceModel> targetSections = sectionRepository.GetTargetSectionsForInheritance(sectionId);
            try
            {
                // A target section takes its ancestor chain from its target master's position, not
                // from its own parent.
                if (section.TargetHdSectionId == null) // target sections will never inherit from target master section, they inherit previous master section
                    inheritanceFromSections = sectionRepository.GetAllParentSectionsForInheritance(sectionId);
                else
                    inheritanceFromSections = sectionRepository.GetAllParentSectionsForInheritance(section.TargetHdSectionId.Value);
            }
            catch (SqlException)
            {
                throw new InheritanceException(Localization.InheritanceInfiniteRecursionException);
            }

            // No parents where found meaning this service was moved to the top level or target is not valid
            if (!inheritanceFromSections.Any())
            {
                // Equal ids mean the section already owns its rights, so there is nothing to undo.
                // Otherwise a non-target section that inherits but has no parent chain is switched
                // back to owning its rights. Target sections are left as they are.
                if (section.iHdSectionId != section.SlaRightsSectionId) // If inheritance is True it the db there will be a section id at its location, skip it
                {
                    // No inheritance from parent, but inheritance is still on this service and it is not a target service
                    if (section.TargetHdSectionId == null)
                        DisableInheritance(sectionId, false, recursionCount); // Inheritance cannot exist anymore, there is no parent from which to inherit
                }
                return;
            }

            // This picks which ancestor's pointer to copy. For a target, it is the target master.
            // For a normal section being recalculated, it is the direct parent. When
            // skipRootSection is true, it is the section itself, whose pointer the caller has just
            // set.
            int lookForSectionId = section.iHdSectionId;
            if (section.TargetHdSectionId != null) lookForSectionId = section.TargetHdSectionId.Value; // For target sections, select only inheritance from target master
            else if (!skipRootSection) lookForSectionId = section.liHdSectionParentHdSectionId ?? section.iHdSectionId;

            SectionInheritanceModel inheritanceFromSection = inheritanceFromSections.Where(i => i.SectionId == lookForSectionId).FirstOrDefault();
            if (inheritanceFromSection == null)
                inheritanceFromSection = inheritanceFromSections.Where(i => i.SectionId == section.liHdSectionParentHdSectionId).FirstOrDefault(); // Fallback to parent (in case the sequence breaks for some reason)

            using (var connectionScope = dbContext.GetScope())
            {
                connectionScope.BeginTransaction();

                // Update service
                if (!skipRootSection)
                {
                    // An Insert is only audited when the section currently owns its rights, that
                    // is, when it is switching from own rights to inherited ones.
                    if (auditLogChanges && section.iHdSectionId == section.SlaRightsSectionId)
                        logService.InheritanceForSection(LogOperation.Operation.Insert, sectionId, currentPersonService.Get().iPersonId);

                    sectionRepository.UpdateInheritance(sectionId, inheritanceFromSection.SlaRightsSectionId);
                }

                // Update child services
                foreach (var child in childSections)
                {
                    // A service whose SlaRightsSectionId equals its own id keeps its own rights.
                    // Neither it nor its subtree is touched, so propagation stops at that node.
                    if (child.SectionId == child.SlaRightsSectionId)
                        continue;   // Services with existing rights will not inherit from anyone (they break the inheritance sequence)

                    sectionRepository.UpdateInheritance(child.SectionId, inheritanceFromSection.SlaRightsSectionId);
                    // The child's pointer was written on the line above, so the recursive call
                    // passes skipRootSection as true. That way it only walks the child's own
                    // children and targets, without auditing or rewriting the child again.
                    UpdateInheritance(child.SectionId, false, true, recursionCount);
                }
                // Update target services
                foreach (var target in targetSections)
                {
                    sectionRepository.UpdateInheritance(target.SectionId, inheritanceFromSection.SlaRightsSectionId);
                    // Target services follow the same rights pointer as this section and are then
                    // walked like children. They are never audited here.
                    UpdateInheritance(target.SectionId, false, true, recursionCount);
                }

                connectionScope.CommitTransaction();
            }
        }

        /// <summary>
        /// Disables inheritance for a service. Current SLA rights are copied to Id field.. ID field is updated to be equal with IdSectionId field.
        /// </summary>
        /// <param name="sectionId">Service Id</param>
        /// <param name="auditLogChanges">True to log action in audit. False otherwise.</param>
        public void DisableInheritance(int sectionId, bool auditLogChanges = true, int recursionCount = -1)
        {
            Log.Trace("{SectionId} {AuditLogChanges} {RecursionCount}", sectionId, auditLogChanges, recursionCount);
            if (sectionId <= 0) throw new ArgumentException(null, nameof(sectionId));

            var section = sectionRepository.GetById(sectionId) ??
                          throw new ArgumentException(Localization.SectionDoesNotExist);

            recursionCount++;
            if (recursionCount == MaxInheritanceRecursionCount)
                throw new InheritanceException(Localization.InheritanceInfiniteRecursionException);

            // The early return covers two cases: the section already owns its rights, or it is a
            // target section. Targets always keep following their master, so they are never
            // switched to owning rights here.
            if ((section.iHdSectionId == section.SlaRightsSectionId) || section.TargetHdSectionId != null)
                return; // Inheritance was already disabled on this service

            var childSections = sectionRepository.GetChildSectionsForInheritance(sectionId);
            var targetSections = sectionRepository.GetTargetSectionsForInheritance(sectionId);

            using (var connectionScope = dbContext.GetScope())
            {
                connectionScope.BeginTransaction();

                if (auditLogChanges)
                    logService.InheritanceForSection(LogOperation.Operation.Remove, sectionId, currentPersonService.Get().iPersonId);

                // After this call the section owns its rights, so every inheriting child and
                // target below is repointed to this section's id.
                sectionRepository.DisableInheritance(sectionId);

                // Update child services
                foreach (var child in childSections)
                {
                    // Children that own their rights are skipped, and so is their subtree.
                    if (child.SectionId == child.SlaRightsSectionId)
                        continue;   // Services with existing rights will not inherit from anyone (they break the inheritance sequence)

                    sectionRepository.UpdateInheritance(child.SectionId, section.iHdSectionId);
                    UpdateInheritance(child.SectionId, false, true, recursionCount);
                }
                // Update target services
                foreach (var target in targetSections)
                {
                    sectionRepository.UpdateInheritance(target.SectionId, section.iHdSectionId);
                    UpdateInheritance(target.SectionId, false, true, recursionCount);
                }

                connectionScope.CommitTransaction();
            }
        }

        /// <summary>
        /// Creates a new service. Service will be created with updated ID fields.
        /// </summary>
        /// <param name="model">Service model to add</param>
        /// <returns>Created service id</returns>
        /// <exception cref="ArgumentNullException">model is null</exception>
        /// <exception cref="ArgumentException">at least one person in not existing.</exception>
        /// <exception cref="InheritanceException">Inheritance cannot be calculated from top parent service because service is top parent service itself.</exception>
        /// <exception cref="InheritanceException">Inheritance cannot be calculated because recursion has reached limited count in restructured DB.</exception>
        /// <exception cref="InheritanceException">Inheritance cannot be calculated because recursion has reached limited count. Services are probably connected in wrong way.</exception>
        public int Create(tHdSection model)
        {
            Log.Trace("");
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            using (var connectionScope = dbContext.GetScope())
            {
                connectionScope.BeginTransaction();

                var id = sectionRepository.GetNextId();

                model.iHdSectionId = id;
                // A new section starts out owning its rights, with SlaRightsSectionId equal to its
                // own id. UpdateInheritance then repoints it when it has a parent or a target.
                model.SlaRightsSectionId = id;
                // Creation and the inheritance update share one transaction. If the update throws,
                // for example with InheritanceException, nothing is committed.
                sectionRepository.Create(model);

                // Update this service
                if ((model.liHdSectionParentHdSectionId != null) || (model.TargetHdSectionId != null))
                    UpdateInheritance(model.iHdSectionId, false);

                if (model.GraphChangeNotificationEnabled)
                {
                    // The subscription settings are created inside the same transaction, so a
                    // failure here rolls back the new section too.
                    graphSubscriptionSectionSettingsService.Create(model);
                }

                connectionScope.CommitTransaction();

                return id;
            }
        }

        /// <summary>
        /// Validates prefix and suffix compliance with allowed characters.
        /// </summary>
        /// <param name="input">Prefix or sufix.</param>
        /// <returns>True - Valid, False - non-valid.</returns>
        public bool ValidatePrefixSuffix(string input)
        {
            // Only ASCII letters and these punctuation marks are accepted. Digits, spaces and
            // non-ASCII letters are rejected. Example: "AB-1" fails because of '1'. An empty
            // string passes, since no character is checked.
            const string allowedChars = @"abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ#-/_:.$&@%§|()[]\+";
            foreach (var c in input)
            {
                if (!allowedChars.Contains(c))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Add message tags for create new subject
        /// </summary>
        public void AddMessageTags(string prefix, string suffix)
        {
            Log.Trace("{Prefix} {Suffix}", prefix, suffix);

            // Null, empty and whitespace-only values are rejected before the character check,
            // which would otherwise accept an empty string.
            if (string.IsNullOrWhiteSpace(prefix))
            {
                throw new ArgumentNullException(nameof(prefix));
            }
            if (string.IsNullOrWhiteSpace(suffix))
            {
                throw new ArgumentNullException(nameof(suffix));
            }
            if (!ValidatePrefixSuffix(prefix) || !ValidatePrefixSuffix(suffix))
            {
                throw new ValidationException(Localization.PrefixSuffixAllowedChars);
            }

            sectionRepository.AddMessageTags(prefix, suffix);
        }

        public async Task<IEnumerable<int>> GetServicesConnectedToExternalApplicationAsync(string name,
            CancellationToken cancellationToken)
        {
            var serviceExtAppSettings = await sectionRepository.GetServicesConnectorSettingsAsync(cancellationToken);
            // The Where runs lazily, so the JSON is parsed again each time the result is
            // enumerated.
            return serviceExtAppSettings.Where(setting => HasConnectorType(setting.JsonSettings, name))
                .Select(s => s.ServiceId);
        }

        private static bool HasConnectorType(string json, string name)
        {
            if (string.IsNullOrWhiteSpace(json)) return false;
            try
            {
                // The JSON must be an object at the top level. An array or a scalar throws
                // JsonException and counts as no match.
                var dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
                // The match is ordinal and case-sensitive. The value is compared through ToString,
                // so a JSON string "Foo" matches only the name "Foo", and a missing or null
                // ConnectorType never matches.
                return dict != null
                       && dict.TryGetValue("ConnectorType", out var val)
                       && string.Equals(val?.ToString(), name, StringComparison.Ordinal);
            }
            catch (JsonException)
            {
                return false;
            }
        }
    }
}
