/*
 * Writes audit records whenever rights change: service (section) rights, SLA rights, object (node)
 * rights, and whether a service inherits rights. Each per-right method first settles which record
 * to describe. A Remove call without values loads the stored record by id. It then collects
 * name/value pairs, lets the rights entity append its own attributes, picks a message type from
 * the operation, and sends one record to the tenant log service. The section-wide methods call the
 * per-right methods once for each right of a section, and only for Insert or Remove.
 */
using Mimerex.API.SD.Repository;
using Mimerex.API.AM.Model;
using Mimerex.API.Utils;
using Mimerex.Context;
using Mimerex.Global.Service.Implementation;
using TenantDataNLog;
using Mimerex.API.AM.Repository;
using Mimerex.API.SD.Model;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service.Abstraction;
using Mimerex.API.SD.Service.Abstraction;
using Mimerex.API.Common.Model.Rest;
using Mimerex.API.Common.Model.Entity.Person;
using Mimerex.API.Common.Model.Message;
using static Mimerex.API.Common.Model.LogOperation;
using Mimerex.API.Common.Model.Resource;
using Mimerex.API.Common.Model.Entity.Dictionary;
using Mimerex.API.Common.Model.Database;
namespace Mimerex.API.Common.Service.Implementation {
    /// <summary>
    /// The service is responsible for logging the audit messages about changes in rights.
    /// </summary>
    class RightsChangeAuditLoggerService : ServiceBase, IRightsChangeAuditLoggerService, IRightsChangeLoggerService {
        #region Binding services

        /// <summary>
        /// The repositories turn stored ids into readable names and load stored rights records;
        /// tenantLogService receives the finished audit records.
        /// </summary>
        private readonly ITenantLogService tenantLogService;
        private readonly ISectionRepository sectionRepository;
        private readonly IPersonRepository personRepository;
        private readonly IRoleRepository roleRepository;
        private readonly ICurrentPersonService currentPersonService;
        private readonly ISectionRightRepository sectionRightRepository;
        private readonly ISlaRightsRepository slaRightsRepository;
        private readonly ISlaRepository slaRepository;
        private readonly IObjectRightRepository userNodeRightRepository;
        private readonly IObjectRepository nodeRepository;
        private readonly IObjectClassRepository objectClassRepository;
        private readonly IDictRepository dictRepository;

        /// <summary>
        /// Only stores the injected dependencies; nothing is loaded or logged until a logger method
        /// is called.
        /// </summary>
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
            : base() {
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

        #endregion
        #region Logger methods
        /// <summary>
        /// Logs one service-right change. On Remove, newValues may be null, and the stored record
        /// is then loaded by rightId. On Edit, rightId must point to the stored record that the new
        /// values are compared with.
        /// </summary>
        public void SectionRights(Operation operation, tHdSectionRights newValues, int? rightId, int authorId) {
            AuditLog.MessageType msgType;

            var logAttributes = new List<KeyValuePair<string, string>>();

            // If we are removing the right, we need to load original values from the right id.
            if (operation == Operation.Remove && newValues == null) {
                // rightId must have a value here; calling .Value on a null int? throws
                // InvalidOperationException.
                newValues = sectionRightRepository.GetById(rightId.Value);
            }

            // The service name comes from the section id held on the right, so this pair is always
            // the first attribute of a service-right record.
            var serviceName = sectionRepository.GetById(newValues.liHdSectionRightsHdSectionId).sHdSection;
            logAttributes.Add(new KeyValuePair<string, string>("Service", serviceName));

            switch (operation) {
                case Operation.Insert:
                    // Insert and Remove both log the full set of values on the record, while Edit
                    // logs only what differs from the stored version.
                    newValues.AppendSetAttributesToLog(logAttributes, personRepository, roleRepository);
                    msgType = AuditLog.MessageType.ServicePermissionAdded;
                    break;
                case Operation.Edit:
                    // rightId must have a value for Edit; the record it loads is the baseline that
                    // AppendChangedAttributesToLog compares against.
                    tHdSectionRights originalValues = sectionRightRepository.GetById(rightId.Value);
                    newValues.AppendChangedAttributesToLog(logAttributes, originalValues, personRepository, roleRepository);
                    msgType = AuditLog.MessageType.ServicePermissionChanged;
                    break;
                case Operation.Remove:
                    newValues.AppendSetAttributesToLog(logAttributes, personRepository, roleRepository);
                    msgType = AuditLog.MessageType.ServicePermissionRemoved;
                    break;
                default:
                    // Any other operation throws before anything is logged, so no partial record
                    // is written.
                    throw new NotImplementedException($"Operation {operation} is not implemented.");
            }

            tenantLogService.LogAuditRecord(msgType, logAttributes, true);
        }

        /// <summary>
        /// For Insert or Remove, logs one service-right record per right of the section. For
        /// example, a section with three rights and Insert gives three ServicePermissionAdded
        /// records, while Edit gives none.
        /// </summary>
        public void SectionsRightsForSection(Operation operation, int sectionId, int authorId) {
            switch (operation) {
                case Operation.Insert:
                case Operation.Remove:
                    IEnumerable<tHdSectionRights> rightsForSection = sectionRightRepository.GetBySectionId(sectionId);
                    foreach (tHdSectionRights right in rightsForSection) {
                        // Passing a null rightId works because newValues is never null here, so
                        // SectionRights skips the Remove lookup and never reaches the Edit branch.
                        SectionRights(operation, right, null, authorId);
                    }
                    break;
                // Default is editation of service, insert and remove is covered by individual edit method.
                default:
                    break;
            }
        }

        /// <summary>
        /// Follows the same steps as SectionRights for SLA rights. slaId is the key passed to
        /// slaRightsRepository.GetById, both to load a removed record and to load the Edit
        /// baseline, so it must have a value in those cases.
        /// </summary>
        public void SlaRights(Operation operation, tSlaRights newValues, int? slaId, int authorId) {
            AuditLog.MessageType msgType;

            var logAttributes = new List<KeyValuePair<string, string>>();

            // if we are removing the right, we need to load original values from the right id.
            if (operation == Operation.Remove && newValues == null) {
                newValues = slaRightsRepository.GetById(slaId.Value);
            }
            // The service name comes from liHdSectionId on the SLA right record.
            var serviceName = sectionRepository.GetById(newValues.liHdSectionId).sHdSection;
            logAttributes.Add(new KeyValuePair<string, string>("Service", serviceName));
            switch (operation) {
                case Operation.Insert:
                    // slaRepository is passed as well, so the entity can resolve SLA references on
                    // top of person and role.
                    newValues.AppendSetAttributesToLog(logAttributes, personRepository, roleRepository, slaRepository);
                    msgType = AuditLog.MessageType.SlaPermissionAdded;
                    break;
                case Operation.Edit:
                    tSlaRights originalValues = slaRightsRepository.GetById(slaId.Value);
                    newValues.AppendChangedAttributesToLog(logAttributes, originalValues, personRepository, roleRepository, slaRepository);
                    msgType = AuditLog.MessageType.SlaPermissionChanged;
                    break;
                case Operation.Remove:
                    newValues.AppendSetAttributesToLog(logAttributes, personRepository, roleRepository, slaRepository);
                    msgType = AuditLog.MessageType.SlaPermissionRemoved;
                    break;
                default:
                    throw new NotImplementedException($"Operation {operation} is not implemented.");
            }

            tenantLogService.LogAuditRecord(msgType, logAttributes, true);

        }

        /// <summary>
        /// Same fan-out as SectionsRightsForSection, over the SLA rights of the section, and only
        /// for Insert or Remove.
        /// </summary>
        public void SlaRightsForSection(Operation operation, int sectionId, int authorId) {
            switch (operation) {
                case Operation.Insert:
                case Operation.Remove:
                    IEnumerable<tSlaRights> rightsForSection = slaRightsRepository.GetBySectionId(sectionId);
                    foreach (tSlaRights right in rightsForSection) {
                        SlaRights(operation, right, null, authorId);
                    }
                    break;
                // Default is editation of service, insert and remove is covered by individual edit method.
                default:
                    break;
            }
        }

        /// <summary>
        /// Logs one object-right change using the same Remove lookup and Edit comparison, but adds
        /// no Service attribute; every attribute comes from the entity, which resolves nodes and
        /// dictionary values through the extra repositories.
        /// </summary>
        public void UserSecurityRight(Operation operation, tblUserNodeRight newValues, int? rightId, int authorId) {
            AuditLog.MessageType msgType;
            var logAttributes = new List<KeyValuePair<string, string>>();
            // if we are removing the right, we need to load original values from the right id.
            if (operation == Operation.Remove && newValues == null) {
                // rightId must have a value when a Remove arrives without values.
                newValues = userNodeRightRepository.GetById(rightId.Value);
            }
            switch (operation) {
                case Operation.Insert:
                    newValues.AppendSetAttributesToLog(logAttributes, personRepository, roleRepository, nodeRepository, dictRepository);
                    msgType = AuditLog.MessageType.ObjectPermissionAdded;
                    break;
                case Operation.Edit:
                    // For Edit, rightId must identify the stored object right that is compared
                    // with newValues.
                    tblUserNodeRight originalValues = userNodeRightRepository.GetById(rightId.Value);
                    newValues.AppendChangedAttributesToLog(logAttributes, originalValues, personRepository, roleRepository, nodeRepository, dictRepository);
                    msgType = AuditLog.MessageType.ObjectPermissionChanged;
                    break;
                case Operation.Remove:
                    newValues.AppendSetAttributesToLog(logAttributes, personRepository, roleRepository, nodeRepository, dictRepository);
                    msgType = AuditLog.MessageType.ObjectPermissionRemoved;
                    break;
                default:
                    throw new NotImplementedException("Not implemented operation " + operation.ToString());
            }
            tenantLogService.LogAuditRecord(msgType, logAttributes, true);

        }
        /// <summary>
        /// Records turning inheritance on or off for a service: Insert means enabled and Remove
        /// means disabled. Other operations return without logging or touching any repository.
        /// </summary>
        public void InheritanceForSection(Operation operation, int sectionId, int authorId) {
            switch (operation) {
                case Operation.Insert:
                case Operation.Remove:
                    AuditLog.MessageType msgType;

                    var logAttributes = new List<KeyValuePair<string, string>>();

                    // The section is looked up only inside this branch, so sectionId is read only
                    // for Insert and Remove.
                    var serviceName = sectionRepository.GetById(sectionId).sHdSection;
                    logAttributes.Add(new KeyValuePair<string, string>("Service", serviceName));
                    switch (operation) {
                        case Operation.Insert:
                            // The record holds two pairs, the service name and a fixed Enabled or
                            // Disabled text, and nothing from a rights record.
                            logAttributes.Add(new KeyValuePair<string, string>("Inheritance", "Enabled"));
                            msgType = AuditLog.MessageType.ServiceInheritanceEnabled;
                            break;
                        case Operation.Remove:
                            logAttributes.Add(new KeyValuePair<string, string>("Inheritance", "Disabled"));
                            msgType = AuditLog.MessageType.ServiceInheritanceDisabled;
                            break;
                        default:
                            throw new NotImplementedException($"Operation {operation} is not implemented.");
                    }

                    // Exactly one record is written per Insert or Remove call, whatever rights the
                    // section holds.
                    tenantLogService.LogAuditRecord(msgType, logAttributes, true);

                    break;
                // Default is editation of service, insert and remove is covered by individual edit method.
                default:
                    break;
            }
        }
        #endregion
    }
}
