/*
 * Manages sections (messages call them services): moving and copying them in the tree, adding,
 * replacing, updating and deleting person and role rights and SLA rights, reading a section's
 * language and time zone, and keeping each section's rights-inheritance pointer consistent.
 * Inheritance is stored as SlaRightsSectionId: a value equal to the section's own id means it owns
 * its rights, and any other value names the section whose rights it uses. Most mutators validate
 * input, open a scope from dbContext, begin a transaction, write through the repositories, record
 * the change with the rights log service, refresh the section-rights cache and commit.
 * UpdateInheritance and DisableInheritance call each other and themselves down child and target
 * links, passing one depth counter that stops runaway recursion. Move, Copy and Create end by
 * calling these so the tree's inheritance matches its new shape.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Exceptions;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Resources;
using Mimerex.Context.DB;
using Hangfire;
using InheritanceException = Mimerex.API.SD.Exceptions.InheritanceException;
using ValidationException = Mimerex.API.SD.Exceptions.ValidationException;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;

namespace Mimerex.API.SD.Service
{
    /// <summary>
    /// Implementation of Section services.
    /// </summary>
    internal class SectionService : ServiceBase, ISectionService
    {
        /// <summary>
        /// Depth limit for the UpdateInheritance and DisableInheritance recursion. The counter
        /// starts at -1, the first call raises it to 0 and every nested call raises it by one, so
        /// an exception is thrown when a chain of nested calls reaches depth 121.
        /// </summary>
        private const int MaxInheritanceRecursionCount = 121;

        /// <summary>
        /// Source of scopes. Every write path here calls GetScope, BeginTransaction and
        /// CommitTransaction, and the inheritance helpers open their own scope even when called
        /// from inside another method's scope.
        /// </summary>
        private readonly IDbContext dbContext;
        private readonly ISectionRepository sectionRepository;
        /// <summary>
        /// Used only for the fallback CultureInfo when a section has no language or a ticket has no
        /// section.
        /// </summary>
        private readonly IDbRepository tdbRepository;
        /// <summary>
        /// Holds the default time zone and the user-count flags written by the recount job.
        /// </summary>
        private readonly IPropertyRepository propertyRepository;
        private readonly ISectionRightRepository sectionRightRepository;
        /// <summary>
        /// Audit log of rights and inheritance changes. In this class Remove and Edit entries are
        /// written before the repository change and Insert entries after it, except the inheritance
        /// Insert entry, which precedes UpdateInheritance.
        /// </summary>
        private readonly IRightsChangeLoggerService logService;
        private readonly ISlaRightsRepository slaRightsRepository;
        private readonly IPersonRepository personRepository;
        private readonly IRoleRepository roleRepository;
        private readonly ITicketRepository ticketRepository;
        /// <summary>
        /// Gives the Hangfire client used to queue the recount job.
        /// </summary>
        private readonly IBackgroundJobService backgroundJobService;
        /// <summary>
        /// Supplies the person id recorded with inheritance log entries, since the inheritance
        /// methods take no author id.
        /// </summary>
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

        public void Move(int sectionId, int? newParentSectionId)
        {
            Log.Trace("Move SectionId={0}, NewParentSectionId={1}", sectionId, newParentSectionId);
            
            // Only the moved section id is range-checked. A null newParentSectionId means the
            // section becomes a top-level section.
            if (sectionId <= 0)
            {
                Log.Debug("SectionId is invalid.");
                throw new ArgumentException("SectionId is invalid.", "sectionId");
            }

            using (var scope = dbContext.GetScope())
            {
                scope.BeginTransaction();
                // Loaded before the move, so liHdSectionParentHdSectionId still holds the old
                // parent. The final step uses it to recalculate the section that was left.
                var movedSection = sectionRepository.GetById(sectionId);
                if (newParentSectionId != null)
                {
                    var newParentSection = sectionRepository.GetById((int)newParentSectionId);
                    // A removed section has dHdSectionRemoved set. This check runs before any
                    // write, so the transaction holds no changes when it throws.
                    if (newParentSection.dHdSectionRemoved != null)
                    {
                        Log.Debug("Can not move section under deleted section.");
                        throw new InvalidOperationException("Can not move section under deleted section.");
                    }
                }

                //Repair name before update. If repair name breaks, no partial update goes through.
                if (sectionRepository.Move(sectionId, newParentSectionId))
                    sectionRepository.RepairName(sectionId);

                // When the moved section has inheritance switched off, RecalculateInheritance
                // keeps its own pointer and only updates its inheriting descendants and targets.
                if (newParentSectionId != null)
                {
                    RecalculateInheritance(movedSection.iHdSectionId);
                }
                else
                {
                    // A top-level section cannot inherit, because UpdateInheritance throws for a
                    // section with no parent and no target. Moving to the top therefore turns
                    // inheritance off instead, without an audit entry.
                    DisableInheritance(movedSection.iHdSectionId, false);
                }

                if (movedSection.liHdSectionParentHdSectionId != null)
                {
                    //Recalculate inheritance for parent of updated section, this solves case, where section was moved from one parent to another.
                    RecalculateInheritance((int)movedSection.liHdSectionParentHdSectionId);
                }
                scope.CommitTransaction();
            }
        }

        public void Copy(int sourceSectionId, int? destinationSectionId, bool copyWithSubtree, int authorId)
        {
            #region Prepare

            Log.Trace("{SourceSectionId} {DestinationSectionId} {CopyWithSubtree} {AuthorId}",
                sourceSectionId, destinationSectionId, copyWithSubtree, authorId);

            // Id checks and the source lookup run before the scope is opened. The removed-state
            // checks below run inside the transaction.
            if (sourceSectionId <= 0)
            {
                Log.Debug("Source service ID is invalid.");
                throw new ArgumentException("Source service ID is invalid.", "sourceSectionId");
            }

            if (destinationSectionId != null && destinationSectionId.Value <= 0)
            {
                Log.Debug("Destination service ID is invalid.");
                throw new ArgumentException("Destination service ID is invalid.", "destinationSectionId");
            }

            var section = sectionRepository.GetById(sourceSectionId);
            if (section == null)
            {
                throw new ArgumentException("Source service does not exist.", "sourceSectionId");
            }

            #endregion

            using (var scope = dbContext.GetScope())
            {
                scope.BeginTransaction();

                if (section.dHdSectionRemoved != null)
                {
                    Log.Debug("Can not copy deleted service.");
                    throw new InvalidOperationException("Can not copy deleted service.");
                }

                if (destinationSectionId != null)
                {
                    // From here on section holds the destination, and only its removed state is
                    // checked.
                    section = sectionRepository.GetById(destinationSectionId.Value);
                    if (section.dHdSectionRemoved != null)
                    {
                        Log.Debug("Can not copy service under deleted service.");
                        throw new InvalidOperationException("Can not copy service under deleted service.");
                    }
                }

                // copy record
                var copiedSectionId = sectionRepository.Copy(sourceSectionId, destinationSectionId, copyWithSubtree);
                // Ids of the new copy and of the tree under it, read right after the copy. Each of
                // them gets audit entries below.
                var copiedSectionTreeIds = sectionRepository.GetChildTreeIdsWithRoot(copiedSectionId);

                #region Recalculate inheritance

                // Reloaded because Copy returns only an id, and the parent and target of the new
                // record decide which inheritance path follows.
                var copiedSection = sectionRepository.GetById(copiedSectionId);

                // Example: a copy placed under destination 5 gets parent 5. With no target, the
                // copy itself is recalculated so it can take rights through 5.
                if (copiedSection.liHdSectionParentHdSectionId != null)
                {
                    if (copiedSection.TargetHdSectionId != null)
                    {
                        //Solves case, when section is copied to target with inherit (section is added automatically).
                        RecalculateInheritance((int)copiedSection.liHdSectionParentHdSectionId);
                    }
                    else
                    {
                        RecalculateInheritance(copiedSection.iHdSectionId);
                    }
                }
                else
                {
                    // A copy with no parent is top-level and cannot inherit, so its inheritance is
                    // turned off without an audit entry.
                    DisableInheritance(copiedSection.iHdSectionId, false);
                }

                #endregion

                // Both the section rights and the SLA rights of every copied section are logged as
                // inserts by the given author.
                foreach (var copiedChildSectionId in copiedSectionTreeIds)
                {
                    logService.SectionsRightsForSection(LogOperation.Operation.Insert, copiedChildSectionId, authorId);
                    logService.SlaRightsForSection(LogOperation.Operation.Insert, copiedChildSectionId, authorId);
                }
                // The cache refresh comes after all writes and before the commit, as in the other
                // rights methods.
                sectionRightRepository.UpdateSectionRightsCache();

                scope.CommitTransaction();
            }
        }

        public CultureInfo GetTicketSectionLanguage(int ticketId)
        {
            // A ticket with no section falls back to the global culture from tdbRepository rather
            // than throwing.
            var section = sectionRepository.GetByTicketId(ticketId);
            if (section == null)
                return tdbRepository.GetCultureInfo();

            return GetLanguage(section);
        }

        public CultureInfo GetLanguage(tHdSection section)
        {
            if (section.DefaultLanguageId != null)
            {
                // DefaultLanguageId is used as a culture identifier (LCID). GetCultureInfo throws
                // CultureNotFoundException for an id that maps to no culture.
                return CultureInfo.GetCultureInfo((int)section.DefaultLanguageId);
            }
            return tdbRepository.GetCultureInfo();
        }

        public string GetTimeZoneWithFallback(tHdSection section)
        {
            // we need to check, if TimeZone from section is valid (not null nor empty, etc.). If not, fallback timeZone from default is used.
            if (!string.IsNullOrEmpty(section.DefaultTimeZone)
                && TimeZoneInfo.TryFindSystemTimeZoneById(section.DefaultTimeZone, out var _))
            {
                // Only an id that the operating system resolves is returned. An unknown or
                // misspelled id falls through to the default.
                return section.DefaultTimeZone;
            }
            // The stored default is returned as is, without the same lookup.
            return propertyRepository.DefaultTimeZone.Value;
        }

        #region Rights

        public void AddRight(tHdSectionRights model, int authorId)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            // Delegates with a one-element list holding the model's own section id. The
            // single-right path therefore gets the same checks, logging and cache refresh as the
            // bulk path.
            AddRights(model, new int[] { model.liHdSectionRightsHdSectionId }, authorId);
        }

        public void AddRights(tHdSectionRights model, IEnumerable<int> sectionIds, int authorId)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            if (sectionIds == null)
                throw new ArgumentException("Parameter sectionIds cannot be NULL");

            // Every right must name an existing requester role.
            if (!roleRepository.Exists(model.RequesterRoleId))
                throw new ArgumentException("RequesterRoleId");

            // Exactly one of person and role must exist, because both existing or both missing
            // make the two Exists results equal. Example: person 12 exists and role 4 does not, so
            // true != false passes; if both exist, true == true throws.
            if (personRepository.Exists(model.liHdSectionRightsPersonId) == roleRepository.Exists(model.liHdSectionRightsRoleId))
                throw new ArgumentException(string.Format("Exactly one of ({0}, {1}) must exists.", "liHdSectionRightsPersonId", "liHdSectionRightsRoleId"));

            using (var scope = dbContext.GetScope())
            {
                scope.BeginTransaction();

                // The same model instance is reused: its section id is overwritten before each
                // Add, so after the call it holds the last id in sectionIds. An unknown id throws
                // mid-loop, before CommitTransaction is reached.
                foreach (var sectionId in sectionIds)
                {
                    if (!sectionRepository.Exists(sectionId))
                        throw new ArgumentException($"Service with ID {sectionId} does not exist.");

                    model.liHdSectionRightsHdSectionId = sectionId;

                    sectionRightRepository.Add(model);
                    logService.SectionRights(LogOperation.Operation.Insert, model, null, authorId);
                }
                sectionRightRepository.UpdateSectionRightsCache();
                scope.CommitTransaction();
            }
        }

        public void AddRights(tHdSectionRights model, IEnumerable<int> rolesIds, IEnumerable<int> personsIds, int authorId)
        {
            Log.Trace("{AuthorId}", authorId);

            if (model == null)
                throw new ArgumentNullException("model");

            if (rolesIds == null)
                throw new ArgumentNullException("rolesIds");

            if (personsIds == null)
                throw new ArgumentNullException("personsIds");

            // In this overload the section comes from the model, and only that one section
            // receives rights.
            if (!sectionRepository.Exists(model.liHdSectionRightsHdSectionId))
                throw new ArgumentException("liHdSectionRightsHdSectionId");

            // A solver-group right must be either a solver or an exceptional solver, not both and
            // not neither. For other rights both flags are kept as given.
            if (model.SolverGroup)
            {
                if ((model.Solver && model.ExceptionalSolver) || (!model.Solver && !model.ExceptionalSolver))
                    throw new ArgumentException(Localization.RightsChangeSolverGroup);
            }
            
            // Both ids are cleared so that each inserted right carries just one of them: a role in
            // the first loop and a person in the second.
            model.liHdSectionRightsRoleId = null;
            model.liHdSectionRightsPersonId = null;

            using (var scope = dbContext.GetScope())
            {
                scope.BeginTransaction();

                if (rolesIds.Any())
                {
                    foreach (var roleId in rolesIds)
                    {
                        // The role id is set before its existence check. A missing role therefore
                        // throws with earlier roles already added inside the uncommitted
                        // transaction.
                        model.liHdSectionRightsRoleId = roleId;
                        if (!roleRepository.Exists(model.liHdSectionRightsRoleId))
                            throw new ArgumentException("liHdSectionRightsRoleId");

                        sectionRightRepository.Add(model);
                        logService.SectionRights(LogOperation.Operation.Insert, model, null, authorId);
                    }
                    // Reset so the person loop starts from a model with no role id.
                    model.liHdSectionRightsRoleId = null;
                    model.liHdSectionRightsPersonId = null;
                }

                if (personsIds.Any())
                {
                    foreach (var personId in personsIds)
                    {
                        model.liHdSectionRightsPersonId = personId;
                        if (!personRepository.Exists(model.liHdSectionRightsPersonId))
                            throw new ArgumentException("liHdSectionRightsPersonId");

                        sectionRightRepository.Add(model);
                        logService.SectionRights(LogOperation.Operation.Insert, model, null, authorId);
                    }
                }
                sectionRightRepository.UpdateSectionRightsCache();
                scope.CommitTransaction();
            }
        }

        public void DeleteRight(int rightId, int authorId)
        {
            // No scope is opened here. The log entry, the delete and the cache refresh are three
            // separate calls.
            if (!sectionRightRepository.Exists(rightId))
                throw new ArgumentException("rightId");

            // The Remove entry is written while the right still exists, since Delete follows.
            logService.SectionRights(LogOperation.Operation.Remove, null, rightId, authorId);
            sectionRightRepository.Delete(rightId);
            sectionRightRepository.UpdateSectionRightsCache();
        }

        public void DeleteAllRights(int[] sectionsId, int authorId)
        {
            if (sectionsId == null)
                throw new ArgumentNullException("sectionsId");
            // Each section's rights are logged and then deleted before the next section is
            // handled. An empty array still refreshes the cache.
            foreach (var sectionId in sectionsId)
            {
                logService.SectionsRightsForSection(LogOperation.Operation.Remove, sectionId, authorId);
                sectionRightRepository.DeleteBySectionId(sectionId);
            }

            sectionRightRepository.UpdateSectionRightsCache();
        }

        public void DeleteRights(int[] rightIds, int authorId)
        {
            if (rightIds == null)
                throw new ArgumentNullException("rightIds");

            using (var scope = dbContext.GetScope())
            {
                scope.BeginTransaction();
                // All ids are checked and logged first, then removed in one DeleteByIds call. An
                // unknown id throws before anything is deleted.
                foreach (var rightId in rightIds)
                {
                    if (!sectionRightRepository.Exists(rightId))
                        throw new ArgumentException("rightId");

                    logService.SectionRights(LogOperation.Operation.Remove, null, rightId, authorId);
                }
                sectionRightRepository.DeleteByIds(rightIds);
                sectionRightRepository.UpdateSectionRightsCache();
                scope.CommitTransaction();
            }
        }


        public void ReplaceRights(int sourceSectionsIds, int[] destinationsSectionsId, int authorId)
        {
            if (destinationsSectionsId == null)
                throw new ArgumentNullException("destinationsSectionsId");
            using (var scope = dbContext.GetScope())
            {
                scope.BeginTransaction();
                // For each destination, its current rights are logged as removed, replaced with
                // the source's, and the new set is logged as inserted. The source id itself is not
                // checked.
                foreach (var destinationsSectionsIds in destinationsSectionsId)
                {
                    logService.SectionsRightsForSection(LogOperation.Operation.Remove, destinationsSectionsIds, authorId);
                    sectionRightRepository.Replace(sourceSectionsIds, destinationsSectionsIds);
                    logService.SectionsRightsForSection(LogOperation.Operation.Insert, destinationsSectionsIds, authorId);
                }
                sectionRightRepository.UpdateSectionRightsCache();
                scope.CommitTransaction();
            }
        }

        public void UpdateRight(tHdSectionRights model, int authorId)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            // Same exactly-one rule on person and role as in AddRights.
            if (personRepository.Exists(model.liHdSectionRightsPersonId) == roleRepository.Exists(model.liHdSectionRightsRoleId))
                throw new ArgumentException(string.Format("Exactly one of ({0}, {1}) must exists.", "liHdSectionRightsPersonId", "liHdSectionRightsRoleId"));

            if (!sectionRepository.Exists(model.liHdSectionRightsHdSectionId))
                throw new ArgumentException("liHdSectionRightsHdSectionId");

            if (!roleRepository.Exists(model.RequesterRoleId))
                throw new ArgumentException("RequesterRoleId");

            if (model.SolverGroup)
            {
                if ((model.Solver && model.ExceptionalSolver) || (!model.Solver && !model.ExceptionalSolver))
                    throw new ArgumentException(Localization.RightsChangeSolverGroup);
            }

            using (var scope = dbContext.GetScope())
            {
                scope.BeginTransaction();
                // The Edit entry receives both the new model and the stored right's id, and is
                // written before Update overwrites the row.
                logService.SectionRights(LogOperation.Operation.Edit, model, model.iHdSectionRightsId, authorId);
                sectionRightRepository.Update(model);
                sectionRightRepository.UpdateSectionRightsCache();
                scope.CommitTransaction();
            }
        }

        #endregion

        #region SlaRights

        public void AddSlaRight(tSlaRights model, int authorId)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            // An identical SLA right (same section, SLA, person and role) makes the call a silent
            // no-op, before any other check runs.
            if (slaRightsRepository.SameExists(model.liHdSectionId, model.liSlaRightsSlaId, model.liSlaRightsPersonId, model.liSlaRightsRoleId))
                return;

            // Same exactly-one rule on person and role as for section rights.
            if (personRepository.Exists(model.liSlaRightsPersonId) == roleRepository.Exists(model.liSlaRightsRoleId))
                throw new ArgumentException(string.Format("Exactly one of ({0}, {1}) must exists.", "liSlaRightsPersonId", "liSlaRightsRoleId"));

            if (!sectionRepository.Exists(model.liHdSectionId))
                throw new ArgumentException("liHdSectionId");

            using (var scope = dbContext.GetScope())
            {
                scope.BeginTransaction();
                slaRightsRepository.Add(model);
                // Here the cache is refreshed before the Insert entry is written, and both happen
                // inside the transaction.
                sectionRightRepository.UpdateSectionRightsCache();
                logService.SlaRights(LogOperation.Operation.Insert, model, null, authorId);
                scope.CommitTransaction();
            }

        }

        public void AddSlaRights(tSlaRights model, IEnumerable<int> roles, IEnumerable<int> persons, int authorId)
        {
            Log.Trace("{AuthorId}", authorId);

            if (model == null)
                throw new ArgumentNullException("model");

            if (roles == null)
                throw new ArgumentNullException("roles");

            if (persons == null)
                throw new ArgumentNullException("persons");

            // Both ids are cleared so that each added SLA right names only a role or only a
            // person.
            model.liSlaRightsRoleId = null;
            model.liSlaRightsPersonId = null;

            using (var scope = this.dbContext.GetScope())
            {
                scope.BeginTransaction();

                if (roles.Any())
                {
                    foreach (var roleId in roles)
                    {
                        model.liSlaRightsRoleId = roleId;
                        // Duplicates are skipped rather than rejected. The role and section checks
                        // run only for rights that will actually be added.
                        if (!slaRightsRepository.SameExists(model.liHdSectionId, model.liSlaRightsSlaId, null, model.liSlaRightsRoleId))
                        { 
                        if (!roleRepository.Exists(model.liSlaRightsRoleId))
                            throw new ArgumentException("liSlaRightsRoleId");

                        if (!sectionRepository.Exists(model.liHdSectionId))
                            throw new ArgumentException("liHdSectionId");

                            slaRightsRepository.Add(model);
                            logService.SlaRights(LogOperation.Operation.Insert, model, null, authorId);
                        }
                    }
                    // Reset so the person loop does not carry the last role id.
                    model.liSlaRightsRoleId = null;
                    model.liSlaRightsPersonId = null;
                }

                if (persons.Any())
                {
                    foreach (var personId in persons)
                    {
                        model.liSlaRightsPersonId = personId;
                        // Person duplicates are checked with a null role, mirroring the role loop.
                        if (!slaRightsRepository.SameExists(model.liHdSectionId, model.liSlaRightsSlaId, model.liSlaRightsPersonId, null))
                        {
                            if (!personRepository.Exists(model.liSlaRightsPersonId))
                                throw new ArgumentException("liSlaRightsPersonId");

                            if (!sectionRepository.Exists(model.liHdSectionId))
                                throw new ArgumentException("liHdSectionId");

                            slaRightsRepository.Add(model);
                            logService.SlaRights(LogOperation.Operation.Insert, model, null, authorId);
                        }
                    }
                }
                sectionRightRepository.UpdateSectionRightsCache();
                scope.CommitTransaction();
            }
        }

        public void DeleteAllSlaRights(int[] sectionsId, int authorId)
        {
            if (sectionsId == null)
                throw new ArgumentNullException("sectionsId");

            using (var scope = dbContext.GetScope())
            {
                scope.BeginTransaction();
                foreach (var sectionId in sectionsId)
                {
                    logService.SlaRightsForSection(LogOperation.Operation.Remove, sectionId, authorId);
                    slaRightsRepository.DeleteBySectionId(sectionId);
                    // After the SLA rights are removed, DisableInheritance with audit logging
                    // gives the section its own rights again. It returns at once for a section
                    // that already owns its rights or has a target.
                    DisableInheritance(sectionId);
                }
                sectionRightRepository.UpdateSectionRightsCache();
                scope.CommitTransaction();
            }
        }

        public void DeleteSlaRights(int[] slaRightIds, int authorId)
        {
            if (slaRightIds == null)
                throw new ArgumentNullException("slaRightIds");

            using (var scope = dbContext.GetScope())
            {
                scope.BeginTransaction();
                // All ids are checked and logged first, then removed in one DeleteByIds call. An
                // unknown id throws before anything is deleted.
                foreach (var slaRightId in slaRightIds)
                {
                    if (!slaRightsRepository.Exists(slaRightId))
                        throw new ArgumentException("slaRightIds");

                    logService.SlaRights(LogOperation.Operation.Remove, null, slaRightId, authorId);
                }
                slaRightsRepository.DeleteByIds(slaRightIds);
                sectionRightRepository.UpdateSectionRightsCache();
                scope.CommitTransaction();
            }
        }

        public void ReplaceSlaRights(int sourceSectionsIds, int[] destinationsSectionsId, int authorId)
        {
            if (destinationsSectionsId == null)
                throw new ArgumentNullException("destinationsSectionsId");

            // Despite its name, destinationSection is the section loaded from sourceSectionsIds.
            // Rights are read from the section that actually holds them.
            var destinationSection = sectionRepository.GetById(sourceSectionsIds);
            var finalSourceSectionId = sourceSectionsIds;
            // Example: source 10 with SlaRightsSectionId 4 inherits, so rights are copied from 4.
            // If 10 owns its rights and has TargetHdSectionId 6, they are copied from 6. Otherwise
            // they come from 10 itself.
            if (destinationSection.iHdSectionId != destinationSection.SlaRightsSectionId)
            {
                finalSourceSectionId = destinationSection.SlaRightsSectionId;
            }
            else if (destinationSection.TargetHdSectionId != null)
            {
                // In target we want to copy rights from target
                finalSourceSectionId = (int)destinationSection.TargetHdSectionId;
            }

            // Destinations that have a target are left out of the replacement, so their rights are
            // not copied here.
            var sectionIdsToBeReassigned = new List<int>();
            foreach (var destinationsSectionsIds in destinationsSectionsId)
            {
                if (sectionRepository.GetById(destinationsSectionsIds).TargetHdSectionId == null)
                {
                    sectionIdsToBeReassigned.Add(destinationsSectionsIds);
                }
            }

            using (var scope = dbContext.GetScope())
            {
                scope.BeginTransaction();
                foreach (var destinationsSectionsIds in sectionIdsToBeReassigned)
                {
                    logService.SlaRightsForSection(LogOperation.Operation.Remove, destinationsSectionsIds, authorId);

                    slaRightsRepository.Replace(finalSourceSectionId, destinationsSectionsIds);

                    logService.SlaRightsForSection(LogOperation.Operation.Insert, destinationsSectionsIds, authorId);
                }

                sectionRightRepository.UpdateSectionRightsCache();

                // Runs for all destinations, including those skipped above. DisableInheritance
                // returns at once for sections with a target or with their own rights.
                foreach (var destinationsSectionsIds in destinationsSectionsId)
                {
                    DisableInheritance(destinationsSectionsIds);
                }


                scope.CommitTransaction();
            }
        }

        public void UpdateSlaRight(tSlaRights model, int authorId)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            if (personRepository.Exists(model.liSlaRightsPersonId) == roleRepository.Exists(model.liSlaRightsRoleId))
                throw new ArgumentException(string.Format("Exactly one of ({0}, {1}) must exists.", "liSlaRightsPersonId", "liSlaRightsRoleId"));

            if (!sectionRepository.Exists(model.liHdSectionId))
                throw new ArgumentException("liHdSectionId");

            using (var scope = dbContext.GetScope())
            {
                scope.BeginTransaction();
                // The Edit entry is written before Update overwrites the stored SLA right.
                logService.SlaRights(LogOperation.Operation.Edit, model, model.iSlaRightsId, authorId);
                slaRightsRepository.Update(model);
                sectionRightRepository.UpdateSectionRightsCache();
                scope.CommitTransaction();
            }
        }

        public int GetOnlySolverId(int ticketId, int sectionId)
        {
            return sectionRepository.GetOnlySolverId(ticketId, sectionId);
        }

        #endregion

        public tHdSection GetById(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);

            // Existence is checked first so that a missing id gives the localized
            // ArgumentException. The record is then loaded in a second call.
            if (!sectionRepository.Exists(sectionId))
                throw new ArgumentException(Localization.SectionDoesNotExist);

            return sectionRepository.GetById(sectionId);
        }

        public async Task<tHdSection> GetByIdAsync(int sectionId, CancellationToken cancellationToken)
        {
            Log.Trace("{SectionId}", sectionId);

            if (!sectionRepository.Exists(sectionId))
                throw new ArgumentException(Localization.SectionDoesNotExist);

            return await sectionRepository.GetByIdAsync(sectionId, cancellationToken);
        }

        public tHdSection GetByTicketId(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);

            // Only the ticket's existence is checked. The section lookup itself may still return
            // null, which GetTicketSectionLanguage handles.
            if (!ticketRepository.Exists(ticketId))
                throw new ArgumentException("ticketId");

            return sectionRepository.GetByTicketId(ticketId);
        }

        public async Task<tHdSection> GetByTicketIdAsync(int ticketId, CancellationToken cancellationToken)
        {
            Log.Trace("{TicketId}", ticketId);

            if (!await ticketRepository.ExistsAsync(ticketId, cancellationToken))
                throw new ArgumentException("ticketId");

            return await sectionRepository.GetByTicketIdAsync(ticketId, cancellationToken);
        }

        public bool IsSolverGroup(int sectionId, int roleId)
        {
            Log.Trace("{SectionId} {RoleId}", sectionId, roleId);

            // Both ids must be positive before the repository is asked.
            if (sectionId <= 0)
                throw new ArgumentException("sectionId");

            if (roleId <= 0)
                throw new ArgumentException("roleId");

            return sectionRepository.IsSolverGroup(sectionId, roleId);
        }

        public bool IsSectionEmail(string email)
        {
            Log.Trace("{Email}", email);
            // True when any section is found for the address; the matching rules belong to
            // GetByEmail.
            return sectionRepository.GetByEmail(email).Any();
        }

        public void RecountSolversAndRequesters()
        {
            Log.Trace("");

            // The force flag is set before queuing, so it stays true until the job finishes and
            // clears it.
            propertyRepository.ServiceDesk_UserCount_ForceUpdate.Value = true;
            // The job is queued through Hangfire against ISectionService, so it runs later on a
            // resolved service instance rather than on this object.
            backgroundJobService.BackgroundJobClient.Enqueue<ISectionService>(s => s.RecountSolversAndRequestersAsyncJob(CancellationToken.None));
        }

        public async Task RecountSolversAndRequestersAsyncJob(CancellationToken cancellationToken)
        {
            Log.Trace("");

            using (var scope = dbContext.GetScope())
            {
                scope.BeginTransaction();
                // Solvers are counted before requesters, both inside one transaction.
                await sectionRepository.CountSolversAsync(cancellationToken);
                await sectionRepository.CountRequestersAsync(cancellationToken);
                // Checked after both counts. A cancelled run throws before the timestamp and flag
                // are written and before the commit, so ForceUpdate stays true.
                cancellationToken.ThrowIfCancellationRequested();
                propertyRepository.ServiceDesk_UserCount_LastUpdate.Value = DateTime.UtcNow;
                propertyRepository.ServiceDesk_UserCount_ForceUpdate.Value = false;
                scope.CommitTransaction();
            }
        }

        public bool IsInheritanceEnabled(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);

            if (sectionId <= 0)
                throw new ArgumentException("sectionId");

            return sectionRepository.IsInheritanceEnabled(sectionId);
        }

        /// <summary>
        /// Recalculates inheritance as when section parent is changed.
        /// </summary>
        /// <param name="sectionId"></param>
        /// <param name="auditLogChanges"></param>
        public void RecalculateInheritance(int sectionId, bool auditLogChanges = false)
        {
            Log.Trace("{SectionId} {AuditLogChanges}", sectionId, auditLogChanges);

            if (sectionId <= 0)
                throw new ArgumentException(null, "sectionId");

            //First look for servive that have inherit rights enable, if none is enabled, inhertiance will be removed, and auditLogChanges will never run.
            //There was no bug reported connected to this, but logically, there should be in audit change about removal of inheritance.
            var skipRootSection = false;
            // When the section's own inheritance is off, it keeps its rights pointer, and
            // UpdateInheritance only re-points its inheriting children and targets. Skipping the
            // root also bypasses the top-level check, so a top-level section can be recalculated.
            if (!sectionRepository.IsInheritanceEnabled(sectionId))
            {
                skipRootSection = true;
            }
            // Audit logging defaults to false on this path, unlike a direct UpdateInheritance
            // call.
            UpdateInheritance(sectionId, auditLogChanges, skipRootSection);
        }

        /// <summary>
        ///  Update inheritance for all child services in tree. Also update inheritance for synchronized section.
        /// </summary>
        /// <param name="sectionId"></param>
        /// <param name="auditLogChanges">True if changes must be logged.</param>
        /// <param name="skipRootSection">True, if function is called after change of inherit flag state, in this case root sections has been already updated.</param>
        /// <param name="recursionCount">Used for recursion, don't set for first level it is set to -1 by default.</param>
        public void UpdateInheritance(int sectionId, bool auditLogChanges = true, bool skipRootSection = false, int recursionCount = -1)
        {
            Log.Trace("{SectionId} {AuditLogChanges} {SkipRootSection} {RecursionCount}", sectionId, auditLogChanges, skipRootSection, recursionCount);

            if (sectionId <= 0)
                throw new ArgumentException(null, "sectionId");

            // A missing section throws the localized does-not-exist error before the depth counter
            // is touched.
            var section = sectionRepository.GetById(sectionId) ?? throw new ArgumentException(Localization.SectionDoesNotExist);

            //For preventing endless loops and crashing database due to infinite recursion
            recursionCount++;
            // recursionCount is the depth of this call and is passed unchanged to nested calls,
            // which raise it again. Example: the top call is at 0, a child at 1, a grandchild at
            // 2, and the call at depth 121 throws.
            if (recursionCount == MaxInheritanceRecursionCount)
            {
                throw new InheritanceException(Localization.InheritanceRecursionLimitException);
            }

            //First check parentheritance, and inheritance of target section if exists.
            // only not inheriting services (own rights) can be parent of base inheriting service
            if (skipRootSection == false &&
                section.liHdSectionParentHdSectionId == null &&
                section.TargetHdSectionId == null)
            {
                // This check does not apply to nested calls, or to RecalculateInheritance with
                // inheritance off, because both pass skipRootSection true.
                throw new InheritanceException(Localization.InheritanceIsTopParentServiceException);
            }

            IEnumerable<SectionInheritanceModel> parentSectionsForInheritance;
            // Children and targets are read before any update, so the loops below act on the state
            // as it was before this call's changes.
            IEnumerable<SectionInheritanceModel> childSectionsForInheritance = sectionRepository.GetChildSectionsForInheritance(sectionId);
            IEnumerable<SectionInheritanceModel> targetSectionsForInheritance = sectionRepository.GetTargetSectionsForInheritance(sectionId);

            try
            {
                // A section with a target takes its parent chain from the target rather than from
                // its own parent.
                if (section.TargetHdSectionId == null)
                {
                    parentSectionsForInheritance = sectionRepository.GetAllParentSectionsForInheritance(sectionId);
                }
                else
                {
                    parentSectionsForInheritance = sectionRepository.GetAllParentSectionsForInheritance((int)section.TargetHdSectionId);
                }
            }
            //This error should not occure in the production, because root node must have given inheritance settings enabled.
            catch (SqlException)
            {
                // A SQL error from the parent-chain query is reported as an inheritance
                // infinite-recursion error.
                throw new InheritanceException(Localization.InheritanceInfiniteRecursionException);
            }


            // no inhertance to rights
            if (!parentSectionsForInheritance.Any())
            {
                //If this section is not inherit rights to nowhere, and it doesn't have source (stops clearing rights for section in SLA (base inheriting) section, if inheritance rights turned on.)
                if (section.iHdSectionId != section.SlaRightsSectionId && section.TargetHdSectionId == null)
                {
                    // The depth counter is passed on, so this disable counts toward the same
                    // limit.
                    DisableInheritance(sectionId, false, recursionCount);
                }
                // Children and targets are not visited on this path.
                return;
            }

            // nearest parent that sets inheritance properties
            var lookForSectionId = section.iHdSectionId;
            // The section to match is its target when set. Otherwise it is its parent (or itself
            // if it has none) unless skipRootSection is set, in which case it is itself. Example:
            // section 7 with parent 3, no target and skipRootSection false looks for 3.
            if (section.TargetHdSectionId != null)
                lookForSectionId = (int)section.TargetHdSectionId;

            else if (!skipRootSection)
                lookForSectionId = section.liHdSectionParentHdSectionId ?? section.iHdSectionId;

            var slaRightsSection = parentSectionsForInheritance
                .Where(slaSection => slaSection.SectionId == lookForSectionId)
                .FirstOrDefault();
            // If no entry matches, the direct parent is tried. This fallback matters when
            // lookForSectionId was the section itself.
            if (slaRightsSection == null)
            {
                slaRightsSection = parentSectionsForInheritance
                                .Where(slaSection => slaSection.SectionId == section.liHdSectionParentHdSectionId)
                                .FirstOrDefault();
            }

            using (var scope = this.dbContext.GetScope())
            {
                scope.BeginTransaction();

                // With skipRootSection the section keeps its pointer. Callers that pass true
                // either re-pointed the section just before the call (the loops below and
                // DisableInheritance) or found its inheritance off (RecalculateInheritance).
                if (skipRootSection == false)
                {
                    // Log operation inheritance for rights
                    if (auditLogChanges == true &&
                        section.iHdSectionId == section.SlaRightsSectionId) // only sections with own rights can be logged
                    {
                        // Logged before the pointer changes, while the section still owns its
                        // rights.
                        logService.InheritanceForSection(LogOperation.Operation.Insert, sectionId, currentPersonService.Get().iPersonId);
                    }

                    // The section now uses the rights of the matched entry's SlaRightsSectionId.
                    // Example: entry {SectionId 3, SlaRightsSectionId 1} makes section 7 point at
                    // 1.
                    sectionRepository.UpdateInheritance(sectionId, slaRightsSection.SlaRightsSectionId);
                }

                // set and recalculate inheritance for child sections that inherit from this section
                foreach (var childSection in childSectionsForInheritance)
                {
                    // Only children that inherit, with a pointer different from their own id,
                    // follow. A child with its own rights is left as is, and the recursion does
                    // not descend through it.
                    if (childSection.SectionId != childSection.SlaRightsSectionId)
                    {
                        sectionRepository.UpdateInheritance(childSection.SectionId, slaRightsSection.SlaRightsSectionId);
                        // Recursion uses audit off and skipRootSection true, since the child was
                        // re-pointed on the line before.
                        UpdateInheritance(childSection.SectionId, false, true, recursionCount);
                    }
                }

                // set and recalculate inheritance for sync sections that inherit from this section
                foreach (var synchronizedSection in targetSectionsForInheritance)
                {
                    // Every target section follows, whether or not it owned its rights before.
                    sectionRepository.UpdateInheritance(synchronizedSection.SectionId, slaRightsSection.SlaRightsSectionId);

                    UpdateInheritance(synchronizedSection.SectionId, false, true, recursionCount);
                }

                scope.CommitTransaction();
            }
        }

        /// <summary>
        /// Disable inheritance for section, and update child sections.
        /// </summary>
        /// <param name="sectionId"></param>
        /// <param name="auditLogChanges"></param>
        /// <param name="recursionCount"></param>
        public void DisableInheritance(int sectionId, bool auditLogChanges = true, int recursionCount = -1)
        {
            Log.Trace("{SectionId} {AuditLogChanges} {RecursionCount}", sectionId, auditLogChanges, recursionCount);

            if (sectionId <= 0)
                throw new ArgumentException(null, "sectionId");

            var currentSection = sectionRepository.GetById(sectionId) ?? throw new ArgumentException(Localization.SectionDoesNotExist);
            //For preventing endless loops and crashing database due to infinite recursion
            recursionCount++;
            // The counter is shared with UpdateInheritance, so mixed chains of the two methods
            // count toward the same limit.
            if (recursionCount == MaxInheritanceRecursionCount)
            {
                throw new InheritanceException(Localization.InheritanceInfiniteRecursionException);
            }

            //Everything was already done.
            if (currentSection.iHdSectionId == currentSection.SlaRightsSectionId
                || currentSection.TargetHdSectionId != null) //if target disable inherit is not possible)
                return;

            // Read before the change, so the loops see which children still point at inherited
            // rights.
            IEnumerable<SectionInheritanceModel> childSectionsForInheritance = sectionRepository.GetChildSectionsForInheritance(sectionId);
            IEnumerable<SectionInheritanceModel> synchronizedSectionsForInheritance = sectionRepository.GetTargetSectionsForInheritance(sectionId);

            using (var scope = dbContext.GetScope())
            {
                scope.BeginTransaction();

                if (auditLogChanges) //Log before change
                    logService.InheritanceForSection(LogOperation.Operation.Remove, sectionId, currentPersonService.Get().iPersonId);

                // After this the section owns its rights again, so inheriting children and targets
                // are re-pointed to its id.
                sectionRepository.DisableInheritance(sectionId);

                // update child inherited right
                foreach (var childSection in childSectionsForInheritance)
                {
                    if (childSection.SectionId != childSection.SlaRightsSectionId)
                    {
                        // load back original settings from this section
                        sectionRepository.UpdateInheritance(childSection.SectionId, currentSection.iHdSectionId);
                        // Each re-pointed child is then recalculated with skipRootSection true, so
                        // its own inheriting descendants and targets follow.
                        UpdateInheritance(childSection.SectionId, false, true, recursionCount);
                    }
                }
                // update sync inherited right
                foreach (var synchronizedSection in synchronizedSectionsForInheritance)
                {
                    // load back original settings from this section
                    sectionRepository.UpdateInheritance(synchronizedSection.SectionId, currentSection.iHdSectionId);
                    UpdateInheritance(synchronizedSection.SectionId, false, true, recursionCount);
                }

                scope.CommitTransaction();
            }
        }

        /// <summary>
        /// Creates a new service. Also creates inheritance for aliases and child sections
        /// </summary>
        /// <param name="model">The service</param>
        /// <returns>Id of created section</returns>
        public int Create(tHdSection model)
        {
            Log.Trace("");

            if (model == null)
                throw new ArgumentNullException("model");

            using (var scope = this.dbContext.GetScope())
            {
                scope.BeginTransaction();

                // The id is taken before the insert and also used as SlaRightsSectionId, so a new
                // section starts out owning its rights.
                int sectionId = sectionRepository.GetNextId();
                model.iHdSectionId = sectionId;
                model.SlaRightsSectionId = sectionId;

                sectionRepository.Create(model);
                // Only a section with a parent or target is passed on, which keeps
                // UpdateInheritance from raising its top-level error. No audit entry is written
                // here.
                if (model.liHdSectionParentHdSectionId != null || model.TargetHdSectionId != null)
                {
                    UpdateInheritance(model.iHdSectionId, false);
                }

                if(model.GraphChangeNotificationEnabled == true) //Entity is new.
                {
                    // Subscription settings are created inside the same transaction, after the
                    // section row exists.
                    graphSubscriptionSectionSettingsService.Create(model); 
                }
                scope.CommitTransaction();
                // Returning inside using still disposes the scope after the commit.
                return sectionId;
            }
        }

        public bool ValidatePrefixSuffix(string input)
        {
            // Allowed characters are ASCII letters and the listed punctuation, so digits, spaces
            // and non-ASCII letters are rejected. Example: "[SD]" passes, while "SD-1" fails on
            // '1'.
            string allowedChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ#-/_:.$&@%§|()[]\\+";

            // An empty string passes, and null throws NullReferenceException in the foreach.
            // AddMessageTags rules out both through its blank checks.
            foreach (char c in input)
            {
                if (!allowedChars.Contains(c))
                    return false;
            }
            return true;
        }

        public void AddMessageTags(string prefix, string suffix)
        {
            Log.Trace("{Prefix} {Suffix}", prefix, suffix);

            // Blank values are rejected with ArgumentNullException even when they are not null.
            if (string.IsNullOrWhiteSpace(prefix))
                throw new ArgumentNullException("prefix");

            if (string.IsNullOrWhiteSpace(suffix))
                throw new ArgumentNullException("suffix");

            // Both tags are validated before either one is stored.
            if (!ValidatePrefixSuffix(prefix) || !ValidatePrefixSuffix(suffix))
                throw new ValidationException(Localization.PrefixSuffixAllowedChars);

            sectionRepository.AddMessageTags(prefix, suffix);
        }
        /// <summary>
        /// The filter is lazy: HasConnectorType runs when the caller enumerates the result, not
        /// when the task completes.
        /// </summary>
        public async Task<IEnumerable<int>> GetServicesConnectedToExternalApplicationAsync(string name, CancellationToken cancellationToken)
            => (await sectionRepository.GetServicesConnectorSettingsAsync(cancellationToken))
               .Where(setting => HasConnectorType(setting.JsonSettings, name))
               .Select(s => s.ServiceId);

        private static bool HasConnectorType(string json, string name)
        {
            // Null, empty or whitespace settings count as having no connector.
            if (string.IsNullOrWhiteSpace(json))
                return false;

            try
            {
                // Keys of the top-level JSON object are looked up with the dictionary's default
                // case-sensitive comparer, so only the exact key ConnectorType matches.
                var parsed = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
                // The value's string form is compared by ordinal, case-sensitive match, and a JSON
                // null value gives no match. Example: {"ConnectorType":"A"} matches name "A" but
                // not "a".
                return parsed != null
                       && parsed.TryGetValue("ConnectorType", out var value)
                       && string.Equals(value?.ToString(), name, StringComparison.Ordinal);
            }
            catch (JsonException)
            {
                // Malformed JSON, or JSON that is not an object, counts as no match instead of
                // failing the whole query.
                return false;
            }
        }
    }
}
