/*
 * Writes audit-log records for changes to permission records: service (section) rights, SLA
 * rights, object rights and a service's inheritance setting. Each per-record method maps the
 * operation to a message type and builds an ordered list of name/value pairs through the entity's
 * AppendSetAttributesToLog or AppendChangedAttributesToLog helper. It then passes that list to the
 * tenant log service. The ForSection methods call the per-record method once for each right of a
 * section, and they act only on Insert and Remove. For Edit, the stored record read by id serves
 * as the old state, so a difference shows only if the call comes before the new values are saved.
 */
using Mimerex.API;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.Model.LogOperation;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.API.Common.Service
{
    /// <summary>
    /// One set of methods serves both implemented interfaces. The injected repositories are used
    /// only to look up records and resolve the names that go into the log entries.
    /// </summary>
    class RightsChangeAuditLoggerService : ServiceBase, IRightsChangeAuditLoggerService, IRightsChangeLoggerService
    {
        /// <summary>
        /// Receives every finished record through LogAuditRecord, always with the flag set to true.
        /// </summary>
        ITenantLogService tenantLogService;
        ISectionRepository sectionRepository;
        IPersonRepository personRepository;
        IRoleRepository roleRepository;
        ICurrentPersonService currentPersonService;
        ISectionRightRepository sectionRightRepository;
        ISlaRightsRepository slaRightsRepository;
        ISlaRepository slaRepository;
        IObjectRightRepository userNodeRightRepository;
        IObjectRepository nodeRepository;
        IObjectClassRepository objectClassRepository;
        IDictRepository dictRepository;

        public RightsChangeAuditLoggerService(
            ITenantLogService tenantLogService,
            ISectionRepository sectionRepository,
            IPersonRepository personRepository,
            IRoleRepository roleRepository,
            ICurrentPersonService currentPersonService,
            ISectionRightRepository sectionRightRepository,
            ISlaRightsRepository slaRightsRepository,
            ISlaRepository slaRepository,
            IObjectRightRepository userNodeRightRepository,
            IObjectRepository nodeRepository,
            IObjectClassRepository objectClassRepository,
            IDictRepository dictRepository)
        {
            this.tenantLogService = tenantLogService;
            this.sectionRepository = sectionRepository;
            this.personRepository = personRepository;
            this.roleRepository = roleRepository;
            this.currentPersonService = currentPersonService;
            this.sectionRightRepository = sectionRightRepository;
            this.slaRightsRepository = slaRightsRepository;
            this.slaRepository = slaRepository;
            this.userNodeRightRepository = userNodeRightRepository;
            this.nodeRepository = nodeRepository;
            this.objectClassRepository = objectClassRepository;
            this.dictRepository = dictRepository;
        }

        /// <summary>
        /// SECTION RIGHTS
        /// </summary>
        /// <param name="newValues">For create and edit</param>
        /// <param name="rightId">Id of the edited or removed record</param>
        public void SectionRights(Operation operation, tHdSectionRights newValues, Int32? rightId, Int32 authorId)
        {
            // Callers may pass only the id on Remove, so the stored right is loaded to get its
            // section and names. For any other operation a null newValues fails at the section
            // lookup below. A null rightId fails at .Value here and in the Edit branch.
            if (operation == Operation.Remove && newValues == null)
            { // set newValues in case of remove, needed to get right name
                newValues = sectionRightRepository.GetById(rightId.Value);
            }

            AuditLog.MessageType messageType;
            List<KeyValuePair<string, string>> nameValues = new List<KeyValuePair<string, string>>();
            // The service name always comes first in the list, ahead of every attribute the
            // helpers append.
            string serviceName = sectionRepository.GetById(newValues.liHdSectionRightsHdSectionId).sHdSection;
            nameValues.Add(new KeyValuePair<string, string>("Service", serviceName));

            switch (operation)
            {
                case Operation.Insert:
                    // Insert and Remove log the same full set of attributes and differ only in
                    // message type.
                    newValues.AppendSetAttributesToLog(nameValues, personRepository, roleRepository);
                    messageType = AuditLog.MessageType.ServicePermissionAdded;
                    break;
                case Operation.Edit:
                    tHdSectionRights oldValues;
                    // The stored record is the old state that the new values are compared against,
                    // so only the changed attributes are appended.
                    oldValues = sectionRightRepository.GetById(rightId.Value);

                    newValues.AppendChangedAttributesToLog(nameValues, oldValues, personRepository, roleRepository);
                    messageType = AuditLog.MessageType.ServicePermissionChanged;
                    break;
                case Operation.Remove:
                    newValues.AppendSetAttributesToLog(nameValues, personRepository, roleRepository);
                    messageType = AuditLog.MessageType.ServicePermissionRemoved;
                    break;
                default:
                    // Any other Operation value throws, and nothing is logged.
                    throw new NotImplementedException($"Operation {operation} is not implemented.");
            }

            // Each call produces exactly one audit record, however many pairs were collected.
            tenantLogService.LogAuditRecord(messageType, nameValues, true);
        }

        /// <summary>
        /// Cascades a section-wide insert or removal into one record per section right. Edit and
        /// any other operation are silently ignored.
        /// </summary>
        public void SectionsRightsForSection(Operation operation, Int32 sectionId, Int32 authorId)
        {
            switch (operation)
            {
                case Operation.Insert:
                case Operation.Remove:
                    foreach (var item in sectionRightRepository.GetBySectionId(sectionId))
                    {
                        // The id is null here, but newValues is the loaded item, so SectionRights
                        // never needs the id.
                        SectionRights(operation, item, null, authorId);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// SLA RIGHTS
        /// </summary>
        /// <param name="newValues">For create and edit</param>
        /// <param name="slaId">Id of the edited or removed record</param>
        public void SlaRights(Operation operation, tSlaRights newValues, Int32? slaId, Int32 authorId)
        {
            // Follows the same remove-by-id rule as SectionRights: the record is loaded only when
            // the caller passed none. Its id then has to be present.
            if (operation == Operation.Remove && newValues == null)
            { // set newValues in case of remove, needed to get sla name
                newValues = slaRightsRepository.GetById(slaId.Value);
            }

            // prepare data for logging
            AuditLog.MessageType messageType;
            List<KeyValuePair<string, string>> nameValues = new List<KeyValuePair<string, string>>();

            // SLA rights carry their own section reference, which becomes the leading Service
            // pair.
            string serviceName = sectionRepository.GetById(newValues.liHdSectionId).sHdSection;
            nameValues.Add(new KeyValuePair<string, string>("Service", serviceName));

            switch (operation)
            {
                case Operation.Insert:
                    // Unlike section rights, the helpers here also receive slaRepository in
                    // addition to the person and role repositories.
                    newValues.AppendSetAttributesToLog(nameValues, personRepository, roleRepository, slaRepository);
                    messageType = AuditLog.MessageType.SlaPermissionAdded;
                    break;
                case Operation.Edit:
                    // The Edit case reads the stored SLA right by the same id and uses it as the
                    // old values.
                    tSlaRights oldValues = slaRightsRepository.GetById(slaId.Value);

                    newValues.AppendChangedAttributesToLog(nameValues, oldValues, personRepository, roleRepository, slaRepository);
                    messageType = AuditLog.MessageType.SlaPermissionChanged;
                    break;
                case Operation.Remove:
                    newValues.AppendSetAttributesToLog(nameValues, personRepository, roleRepository, slaRepository);
                    messageType = AuditLog.MessageType.SlaPermissionRemoved;
                    break;
                default:
                    // Unknown operations throw before anything is logged.
                    throw new NotImplementedException($"Operation {operation} is not implemented.");
            }

            tenantLogService.LogAuditRecord(messageType, nameValues, true);
        }

        /// <summary>
        /// Mirrors SectionsRightsForSection for SLA rights: each stored right of the section is
        /// logged with a null id. Operations other than Insert and Remove do nothing.
        /// </summary>
        public void SlaRightsForSection(Operation operation, Int32 sectionId, Int32 authorId)
        {
            switch (operation)
            {
                case Operation.Insert:
                case Operation.Remove:
                    foreach (var item in slaRightsRepository.GetBySectionId(sectionId))
                    {
                        SlaRights(operation, item, null, authorId);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Object rights have no section, so no Service pair is added and every entry comes from
        /// the helpers. The helpers get the object and dictionary repositories as well.
        /// </summary>
        public void UserSecurityRight(Operation operation, tblUserNodeRight newValues, Int32? rightId, Int32 authorId)
        {
            if (operation == Operation.Remove && newValues == null)
            { // newValues is null, it has to be loaded from the database
                // Same remove-by-id loading as the other per-record methods, and rightId must be
                // non-null.
                newValues = userNodeRightRepository.GetById(rightId.Value);
            }

            AuditLog.MessageType messageType;
            List<KeyValuePair<string, string>> nameValues = new List<KeyValuePair<string, string>>();

            switch (operation)
            {
                case Operation.Insert:
                    newValues.AppendSetAttributesToLog(nameValues, personRepository, roleRepository, nodeRepository, dictRepository);
                    messageType = AuditLog.MessageType.ObjectPermissionAdded;
                    break;
                case Operation.Edit:
                    // The old state is the stored object right loaded by rightId. It is compared
                    // with newValues so only differences are logged.
                    tblUserNodeRight oldValues = userNodeRightRepository.GetById(rightId.Value);

                    newValues.AppendChangedAttributesToLog(nameValues, oldValues, personRepository, roleRepository, nodeRepository, dictRepository);
                    messageType = AuditLog.MessageType.ObjectPermissionChanged;
                    break;
                case Operation.Remove:
                    newValues.AppendSetAttributesToLog(nameValues, personRepository, roleRepository, nodeRepository, dictRepository);
                    messageType = AuditLog.MessageType.ObjectPermissionRemoved;
                    break;
                default:
                    // This message is built with concatenation, so its wording differs from the
                    // other methods.
                    throw new NotImplementedException("Not implemented operation " + operation.ToString());
            }

            tenantLogService.LogAuditRecord(messageType, nameValues, true);
        }

        /// <summary>
        /// Logs no right record, only the service name and a fixed Inheritance value. Insert is
        /// reported as Enabled and Remove as Disabled.
        /// </summary>
        public void InheritanceForSection(Operation operation, Int32 sectionId, Int32 authorId)
        {
            switch (operation)
            {
                case Operation.Insert:
                case Operation.Remove:
                    AuditLog.MessageType messageType;
                    List<KeyValuePair<string, string>> nameValues = new List<KeyValuePair<string, string>>();

                    // The section is looked up by the given id, so a missing section fails before
                    // anything is logged.
                    string serviceName = sectionRepository.GetById(sectionId).sHdSection;
                    nameValues.Add(new KeyValuePair<string, string>("Service", serviceName));

                    // The outer switch already limits operation to Insert or Remove, so the inner
                    // default cannot be reached from here.
                    switch (operation)
                    {
                        case Operation.Insert:
                            nameValues.Add(new KeyValuePair<string, string>("Inheritance", "Enabled"));
                            messageType = AuditLog.MessageType.ServiceInheritanceEnabled;
                            break;
                        case Operation.Remove:
                            nameValues.Add(new KeyValuePair<string, string>("Inheritance", "Disabled"));
                            messageType = AuditLog.MessageType.ServiceInheritanceDisabled;
                            break;
                        default:
                            throw new NotImplementedException($"Operation {operation} is not implemented.");
                    }

                    // A single record is written for the section and no per-right records are
                    // produced.
                    tenantLogService.LogAuditRecord(messageType, nameValues, true);
                    break;
                default:
                    break;
            }
        }
    }
}
