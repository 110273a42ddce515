/*
 * Routes audit events to named NLog loggers, each record carrying a fixed message and a set of
 * key/value properties. The public overloads can first merge in a block of system details, built
 * by CreateSystemBlock from a database scope and the application and person services. Every path
 * ends in the private two-argument overload. That overload validates keys, replaces null values,
 * masks password change values, picks the logger and message for the type and writes at Info
 * level. No state is kept between calls apart from the injected services, and those are read only
 * when a system block is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;
using NLog;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.API.Common.Service
{
    /// <summary>
    /// Writes audit records through named NLog loggers, with an optional block of system details
    /// and password values masked.
    /// </summary>
    internal class AuditLogService : ServiceBase, IAuditLogService
    {
        /// <summary>
        /// Opens the connection scope whose database name goes into the system block.
        /// </summary>
        private readonly IDbContext dbContext;
        /// <summary>
        /// Supplies the login of the current person, which may be absent.
        /// </summary>
        private readonly ICurrentPersonService currentPersonService;
        /// <summary>
        /// Supplies the application name, client computer name and client IP address for the system
        /// block.
        /// </summary>
        private readonly IApplicationContextService applicationContextService;
        /// <summary>
        /// Supplies the database server name for the system block.
        /// </summary>
        private readonly IDbRepository dbRepository;

        /// <summary>
        /// Only stores the four services; none of them is used until CreateSystemBlock runs, so
        /// calls with appendSystemBlock false never touch them.
        /// </summary>
        public AuditLogService(IDbContext dbContext, ICurrentPersonService currentPersonService, IApplicationContextService applicationContextService, IDbRepository dbRepository)
        {
            this.dbContext = dbContext;
            this.currentPersonService = currentPersonService;
            this.applicationContextService = applicationContextService;
            this.dbRepository = dbRepository;
        }
        
        /// <summary>
        /// The system block is merged into the properties before logging; a null block throws.
        /// </summary>
        public void LogAuditRecord(AuditLog.MessageType messageType, IEnumerable<KeyValuePair<string, string>> properties, AuditSystemBlockModel systemBlock)
        {
            // This check runs before any property validation, so a null block fails even when the
            // properties are also invalid.
            if (systemBlock == null)
            {
                throw new ArgumentNullException(nameof(systemBlock));
            }
            // The merged sequence, not the caller's original one, is what gets validated,
            // sanitized and logged.
            IEnumerable<KeyValuePair<string, string>> propWithSystemBlock = systemBlock.AddToProperties(properties);
            // With two arguments, overload resolution picks the private method, because C# prefers
            // a candidate that needs no default for an optional parameter.
            this.LogAuditRecord(messageType, propWithSystemBlock);
        }

        /// <summary>
        /// By default a fresh system block is built, which opens a database scope for each record.
        /// </summary>
        public void LogAuditRecord(AuditLog.MessageType messageType, IEnumerable<KeyValuePair<string, string>> properties, bool appendSystemBlock = true)
        {
            // When true, the database scope and the service lookups happen before the properties
            // are validated, so invalid keys still cost a round of system lookups.
            if (appendSystemBlock)
            {
                // The third argument is an AuditSystemBlockModel, so this binds to the public
                // overload above, not back to this one.
                LogAuditRecord(messageType, properties, this.CreateSystemBlock());
            } else
            {
                // This binds to the private two-argument overload, so properties are logged
                // without any system details.
                LogAuditRecord(messageType, properties);
            }
        }

        /// <summary>
        /// Checks keys, masks passwords, then picks the logger name and message for the type; an
        /// unknown type throws before anything is logged.
        /// </summary>
        private void LogAuditRecord(AuditLog.MessageType messageType, IEnumerable<KeyValuePair<string, string>> properties)
        {
            // Only the type is traced; property values, which may hold passwords before masking,
            // are not written here.
            Log.Trace($"{nameof(LogAuditRecord)} - {nameof(messageType)}={messageType}");

            // Validation enumerates the properties once here, and sanitizing enumerates them again
            // later, so the sequence must be re-enumerable.
            this.CheckPropertiesIntegrity(properties);
            // The returned sequence is a deferred LINQ query, so null replacement and masking are
            // applied when it is enumerated rather than here.
            IEnumerable<KeyValuePair<string, string>> props = this.SanitizeProperty(properties);

            // Both locals start unassigned; every case assigns both, and the default throws, which
            // satisfies definite assignment for the call after the switch.
            ILogger logger;
            string message;
            // Every type is logged at Info, including failed logins, so severity cannot separate
            // them; only the logger name and message differ.
            switch (messageType)
            {
                // For example, PersonCreate is written to the logger named Audit.Person.Created
                // with the text The new user was created.
                case AuditLog.MessageType.PersonCreate:
                    logger = GetLogger("Audit.Person.Created");
                    message = "The new user was created.";
                    break;
                case AuditLog.MessageType.PersonDelete:
                    logger = GetLogger("Audit.Person.Removed");
                    message = "The user was removed.";
                    break;
                case AuditLog.MessageType.PersonChange:
                    logger = GetLogger("Audit.Person.Change");
                    message = "The user property was changed.";
                    break;
                // The three login types use the UserLogin prefix instead of Audit, so NLog rules
                // matching the Audit prefix do not catch them.
                case AuditLog.MessageType.UserLoginSuccessful:
                    logger = GetLogger("UserLogin.LoginSuccessful");
                    message = "The user successfully logged in.";
                    break;
                case AuditLog.MessageType.UserLogout:
                    logger = GetLogger("UserLogin.Logout");
                    message = "The user logged out.";
                    break;
                case AuditLog.MessageType.UserLoginUnsuccessful:
                    logger = GetLogger("UserLogin.LoginUnsuccessful");
                    message = "Unsuccessfull attempt to log in.";
                    break;
                case AuditLog.MessageType.ServicePermissionAdded:
                    logger = GetLogger("Audit.Service.PermissionAdded");
                    message = "The service permission was added.";
                    break;
                case AuditLog.MessageType.ServicePermissionChanged:
                    logger = GetLogger("Audit.Service.PermissionChanged");
                    message = "The service permission was changed.";
                    break;
                case AuditLog.MessageType.ServicePermissionRemoved:
                    logger = GetLogger("Audit.Service.PermissionRemoved");
                    message = "The service permission was removed.";
                    break;
                case AuditLog.MessageType.SlaPermissionAdded:
                    logger = GetLogger("Audit.SLA.PermissionAdded");
                    message = "SLA permission on service was created.";
                    break;
                case AuditLog.MessageType.SlaPermissionChanged:
                    logger = GetLogger("Audit.SLA.PermissionChanged");
                    message = "SLA permission on service was changed.";
                    break;
                case AuditLog.MessageType.SlaPermissionRemoved:
                    logger = GetLogger("Audit.SLA.PermissionRemoved");
                    message = "SLA permission on service was deleted.";
                    break;
                case AuditLog.MessageType.PropertyPermissionAdd:
                    logger = GetLogger("Audit.SLA.PropertyPermissionAdd");
                    message = "The object property permission was added.";
                    break;
                case AuditLog.MessageType.PropertyPermissionRemove:
                    logger = GetLogger("Audit.Member.PropertyPermissionRemove");
                    message = "The object property permission was removed.";
                    break;
                case AuditLog.MessageType.PropertyPermissionChange:
                    logger = GetLogger("Audit.Member.PropertyPermissionChange");
                    message = "The object property permission was changed.";
                    break;
                case AuditLog.MessageType.ObjectPermissionAdded:
                    logger = GetLogger("Audit.Object.PermissionAdded");
                    message = "The object permission was added.";
                    break;
                case AuditLog.MessageType.ObjectPermissionChanged:
                    logger = GetLogger("Audit.Object.PermissionChanged");
                    message = "The object permission was changed.";
                    break;
                case AuditLog.MessageType.ObjectPermissionRemoved:
                    logger = GetLogger("Audit.Object.PermissionRemoved");
                    message = "The object permission was removed.";
                    break;
                case AuditLog.MessageType.MemberAddToGroup:
                    logger = GetLogger("Audit.Member.MemberAddToGroup");
                    message = "New member was added to group.";
                    break;
                case AuditLog.MessageType.MemberRemoveFromGroup:
                    logger = GetLogger("Audit.Member.MemberRemoveFromGroup");
                    message = "The member was removed from group.";
                    break;
                // This is the only service-related type that records a bulk action rather than a
                // permission change.
                case AuditLog.MessageType.ServicesImportedFromFile:
                    logger = GetLogger("Audit.Service.ImportedFromFile");
                    message = "Service Desk services imported from the file.";
                    break;
                case AuditLog.MessageType.SoftwareLicensePermissionAdded:
                    logger = GetLogger("Audit.SoftwareLicense.PermissionAdded");
                    message = "The software license permission was added.";
                    break;
                case AuditLog.MessageType.SoftwareLicensePermissionChanged:
                    logger = GetLogger("Audit.SoftwareLicense.PermissionChanged");
                    message = "The software license permission was changed.";
                    break;
                case AuditLog.MessageType.SoftwareLicensePermissionRemoved:
                    logger = GetLogger("Audit.SoftwareLicense.PermissionRemoved");
                    message = "The software license permission was removed.";
                    break;
                // This logger sits under Audit.MyDocuments, while its enum name speaks of signing
                // a document.
                case AuditLog.MessageType.InvalidAuthenticationWhenSigningADocument:
                    logger = GetLogger("Audit.MyDocuments.InvalidAuthentication");
                    message = "User submited incorrect password when signing a document.";
                    break;
                case AuditLog.MessageType.DocumentFolderPermissionAdded:
                    logger = GetLogger("Audit.DocumentFolder.PermissionAdded");
                    message = "Permission for document folder was added.";
                    break;
                case AuditLog.MessageType.DocumentFolderPermissionChanged:
                    logger = GetLogger("Audit.DocumentFolder.PermissionChanged");
                    message = "Permission for document folder was changed.";
                    break;
                case AuditLog.MessageType.DocumentFolderPermissionRemoved:
                    logger = GetLogger("Audit.DocumentFolder.PermissionRemoved");
                    message = "Permission for document folder was removed.";
                    break;
                // The five query types share the Audit.Data.Query prefix, and the permission ones
                // add a further Permission segment.
                case AuditLog.MessageType.QueryCreated:
                    logger = GetLogger("Audit.Data.Query.Created");
                    message = "Data query was created.";
                    break;
                case AuditLog.MessageType.QueryEdited:
                    logger = GetLogger("Audit.Data.Query.Edited");
                    message = "Data query SQL was edited.";
                    break;
                case AuditLog.MessageType.QueryDeleted:
                    logger = GetLogger("Audit.Data.Query.Deleted");
                    message = "Data query was deleted.";
                    break;
                case AuditLog.MessageType.QueryPermissionAdded:
                    logger = GetLogger("Audit.Data.Query.Permission.Added");
                    message = "Permission for data query was added.";
                    break;
                case AuditLog.MessageType.QueryPermissionDeleted:
                    logger = GetLogger("Audit.Data.Query.Permission.Deleted");
                    message = "Permission for data query was deleted.";
                    break;
                // An enum value with no case reaches this branch, so a new message type needs a
                // case here before it can be logged.
                default:
                    throw new ArgumentException("Unexpected message type", nameof(messageType));
            }

            // The logger name sets where NLog routes the record, so renaming one changes the audit
            // targets.
            logger.Info(message, props);
        }

        /// <summary>
        /// Collects database, application, user and client details; the login is null when no
        /// current person is known.
        /// </summary>
        public AuditSystemBlockModel CreateSystemBlock()
        {
            // Building the block is traced by name only; the collected values are not written to
            // the trace.
            Log.Trace(nameof(CreateSystemBlock));

            // The scope is disposed when the block has been built, so the database name must be
            // read from the connection inside it.
            using (IConnectionScope scope = this.dbContext.GetScope())
            {
                // Five of the six values come from the services, so each block costs one scope
                // plus whatever lookups those services make.
                return new AuditSystemBlockModel()
                {
                    DatabaseName = scope.Connection.Database,
                    DatabaseServer = this.dbRepository.GetServerName(),
                    Application = this.applicationContextService.GetApplicationName(),
                    CurrentUserLogin = this.currentPersonService.Get()?.sPersonLogin,
                    ComputerName = this.applicationContextService.GetUserComputerName(),
                    IPaddress = this.applicationContextService.GetUserIPAddress()
                };
            }
        }

        /// <summary>
        /// Null properties or any blank key throw, so no record is written with a nameless field.
        /// </summary>
        private void CheckPropertiesIntegrity(IEnumerable<KeyValuePair<string, string>> properties)
        {
            // Checking for null first gives an ArgumentNullException instead of a
            // NullReferenceException from the foreach.
            if (properties is null) { throw new ArgumentNullException(nameof(properties)); }

            // The loop reads the whole sequence, so one bad key anywhere stops the record before
            // masking or logging.
            foreach (var item in properties)
            {
                // For example, a key of " " or "" throws, while a key of "Note" with a null value
                // passes and is fixed later.
                if (string.IsNullOrWhiteSpace(item.Key)) { throw new ArgumentException($"Key cannot be empty", nameof(properties)); }
            }
        }

        /// <summary>
        /// Null values become empty strings so every property has a value in the log.
        /// </summary>
        private IEnumerable<KeyValuePair<string, string>> SanitizeProperty(IEnumerable<KeyValuePair<string, string>> properties)
        {
            // For example, ("Note", null) becomes ("Note", ""), while ("Note", "x") passes through
            // unchanged.
            IEnumerable<KeyValuePair<string, string>> props = properties
                .Select(item => item.Value == null ? new KeyValuePair<string, string>(item.Key, string.Empty) : item);

            // When the changed property is the password column, both the old and new values are
            // replaced with asterisks.
            if (props.Any(item => item.Key == "Property name" && item.Value == "sPersonPswd"))
            {
                // For example, with ("Property name", "sPersonPswd"), ("Original value", "a") and
                // ("New value", "b"), both values become "*****" and every other pair is kept. The
                // key and value matches are exact and case-sensitive.
                return props.Select(item => (item.Key == "Original value" || item.Key == "New value") ? new KeyValuePair<string, string>(item.Key, "*****") : item);
            }

            // With no password marker, only the null replacement applies, so old and new values of
            // other properties are logged as given.
            return props;
        }

        /// <summary>
        /// Wraps the static NLog lookup, so each switch case names its logger in one place.
        /// </summary>
        private NLog.ILogger GetLogger(string name)
        {
            // The name passed here is the one NLog rules match on when routing the record.
            return LogManager.GetLogger(name);
        }
    }
}
