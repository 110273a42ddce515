/*
 * Writes tenant audit records through NLog loggers chosen by name. Each public LogAuditRecord
 * overload ends in the private one, which checks the keys, turns null values into empty strings
 * and masks password values. It then picks a logger and a fixed message text from the message type
 * and writes them at Info level together with the property pairs. Callers pass their own system
 * block, let CreateSystemBlock build one (the default), or skip the block. Sign-in types go to the
 * sign-in logger, other known types to the security-change logger, and unknown types throw before
 * anything is written.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Context.DB;
using Dapper.Contrib.Extensions;
using NLog;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace Mimerex.API.Common.Service
{
    internal class TenantLogService : ServiceBase, ITenantLogService
    {
        private IDbContext dbContext;
        private ICurrentPersonService currentPersonService;
        private IApplicationContextService applicationContextService;
        private IDbRepository dbRepository;
        private IPersonRepository personRepository;

        /// <summary>
        /// Logger names passed to LogManager.GetLogger; the NLog rules that match these names
        /// decide where each kind of record ends up.
        /// </summary>
        private const string TenantSigninLog = "TenantSigninLog";
        private const string TenantSecurityChangeLog = "TenantSecurityChangeLog";
        /// <summary>
        /// Internal rather than private so other code in the assembly can use the diagnostics
        /// logger name; GetTenantDiagnosticsLoggerName returns the same value.
        /// </summary>
        internal const string TenantDiagnosticsLog = "TenantDiagnosticsLog";

        public TenantLogService(IDbContext dbContext, ICurrentPersonService currentPersonService,
            IApplicationContextService applicationContextService, IDbRepository dbRepository,
            IPersonRepository personRepository)
        {
            this.dbContext = dbContext;
            this.currentPersonService = currentPersonService;
            this.applicationContextService = applicationContextService;
            this.dbRepository = dbRepository;
            this.personRepository = personRepository;
        }

        /// <summary>
        /// A null block throws ArgumentNullException. Otherwise the sequence returned by the
        /// block's AddToProperties replaces the caller's pairs and goes through validation,
        /// sanitizing and logging in the private overload.
        /// </summary>
        public void LogAuditRecord(AuditLog.MessageType messageType, IEnumerable<KeyValuePair<string, string>> properties,
            AuditSystemBlockModel systemBlock)
        {
            ArgumentNullException.ThrowIfNull(systemBlock, nameof(systemBlock));

            var finalProperties = systemBlock.AddToProperties(properties);

            LogAuditRecord(messageType, finalProperties);
        }

        /// <summary>
        /// By default the block comes from CreateSystemBlock, which opens a database scope and
        /// reads the current person. Passing false logs the caller's pairs as given and skips that
        /// work.
        /// </summary>
        public void LogAuditRecord(AuditLog.MessageType messageType, IEnumerable<KeyValuePair<string, string>> properties,
            bool appendSystemBlock=true)
        {
            // Overload resolution keeps this from recursing. The three-argument call with a block
            // binds to the public block overload. The two-argument call binds to the private
            // overload, because it needs no default value for the optional bool.
            if (appendSystemBlock)
                LogAuditRecord(messageType, properties, CreateSystemBlock());
            else
                LogAuditRecord(messageType, properties);
        }

        /// <summary>
        /// The caller's sequence is enumerated several times: by the key check, by the password
        /// test, and again whenever the returned query is read. It must therefore yield the same
        /// pairs on every pass.
        /// </summary>
        private void LogAuditRecord(AuditLog.MessageType messageType, IEnumerable<KeyValuePair<string, string>> properties)
        {
            Log.Trace("{MessageType}", messageType);
            // Runs before SanitizeProperty, so a null sequence or a blank key fails here, not
            // later inside the lazy query.
            CheckPropertiesIntegrity(properties);

            var finalProperties = SanitizeProperty(properties);

            // The security-change logger is the default; only the three sign-in cases below
            // replace it with the sign-in logger.
            var logger = GetLogger(TenantSecurityChangeLog);

            string logText;
            
            // Every message type needs its own case. A type with no case reaches the default and
            // throws ArgumentException, so nothing is logged for it. The throw also keeps logText
            // definitely assigned for the compiler.
            switch (messageType)
            {
                case AuditLog.MessageType.UserLoginSuccessful:
                    logger = GetLogger(TenantSigninLog);
                    logText = "User signed in successfully";
                    break;

                case AuditLog.MessageType.UserLogout:
                    logger = GetLogger(TenantSigninLog);
                    logText = "User signed out";
                    break;

                case AuditLog.MessageType.UserLoginUnsuccessful:
                    logger = GetLogger(TenantSigninLog);
                    logText = "Unsuccessful attempt to sign in";
                    break;

                // From here on, every case keeps the security-change logger and only sets the
                // message text.
                case AuditLog.MessageType.PersonCreate:
                    logText = "User created";
                    break;

                case AuditLog.MessageType.PersonDelete:
                    logText = "User deleted";
                    break;

                case AuditLog.MessageType.PersonChange:
                    logText = "User property changed";
                    break;

                case AuditLog.MessageType.PersonRecovered:
                    logText = "User recovered";
                    break;

                case AuditLog.MessageType.ServicePermissionAdded:
                    logText = "Service team permission added";
                    break;

                case AuditLog.MessageType.ServicePermissionChanged:
                    logText = "Service team permission changed";
                    break;

                case AuditLog.MessageType.ServicePermissionRemoved:
                    logText = "Service team permission removed";
                    break;

                case AuditLog.MessageType.SlaPermissionAdded:
                    logText = "Service requesters permission added";
                    break;

                case AuditLog.MessageType.SlaPermissionChanged:
                    logText = "Service requesters permission changed";
                    break;

                case AuditLog.MessageType.SlaPermissionRemoved:
                    logText = "Service requesters permission removed";
                    break;

                case AuditLog.MessageType.PropertyPermissionAdd:
                    logText = "Object property permission added";
                    break;

                case AuditLog.MessageType.PropertyPermissionRemove:
                    logText = "Object property permission removed";
                    break;

                case AuditLog.MessageType.PropertyPermissionChange:
                    logText = "Object property permission changed";
                    break;

                case AuditLog.MessageType.ObjectPermissionAdded:
                    logText = "Object permission added";
                    break;

                case AuditLog.MessageType.ObjectPermissionChanged:
                    logText = "Object permission changed";
                    break;

                case AuditLog.MessageType.ObjectPermissionRemoved:
                    logText = "Object permission removed";
                    break;

                case AuditLog.MessageType.MemberAddToGroup:
                    logText = "Group member added";
                    break;

                case AuditLog.MessageType.MemberRemoveFromGroup:
                    logText = "Group member removed";
                    break;

                case AuditLog.MessageType.ServicesImportedFromFile:
                    logText = "Service Desk services imported from file";
                    break;

                case AuditLog.MessageType.SoftwareLicensePermissionAdded:
                    logText = "Software license permission added";
                    break;

                case AuditLog.MessageType.SoftwareLicensePermissionChanged:
                    logText = "Software license permission changed";
                    break;

                case AuditLog.MessageType.SoftwareLicensePermissionRemoved:
                    logText = "Software license permission removed";
                    break;

                case AuditLog.MessageType.InvalidAuthenticationWhenSigningADocument:
                    logText = "Incorrect password entered when signing document";
                    break;

                case AuditLog.MessageType.DocumentFolderPermissionAdded:
                    logText = "Document folder permission added";
                    break;

                case AuditLog.MessageType.DocumentFolderPermissionChanged:
                    logText = "Document folder permission changed";
                    break;

                case AuditLog.MessageType.DocumentFolderPermissionRemoved:
                    logText = "Document folder permission removed";
                    break;

                case AuditLog.MessageType.QueryCreated:
                    logText = "Data query created";
                    break;

                case AuditLog.MessageType.QueryEdited:
                    logText = "Data query SQL changed";
                    break;

                case AuditLog.MessageType.QueryDeleted:
                    logText = "Data query deleted";
                    break;

                case AuditLog.MessageType.QueryPermissionAdded:
                    logText = "Data query permission added";
                    break;

                case AuditLog.MessageType.QueryPermissionDeleted:
                    logText = "Data query permission removed";
                    break;

                case AuditLog.MessageType.ServiceInheritanceEnabled:
                    logText = "Inheritance on service enabled";
                    break;

                case AuditLog.MessageType.ServiceInheritanceDisabled:
                    logText = "Inheritance on service disabled";
                    break;

                case AuditLog.MessageType.GroupCreated:
                    logText = "Group created";
                    break;

                case AuditLog.MessageType.GroupDeleted:
                    logText = "Group deleted";
                    break;

                case AuditLog.MessageType.GroupChanged:
                    logText = "Group changed";
                    break;

                case AuditLog.MessageType.EntraTenantAdded:
                    logText = "MS Entra ID tenant added";
                    break;

                case AuditLog.MessageType.EntraTenantSecretTokenGenerated:
                    logText = "MS Entra ID tenant secret token generated";
                    break;

                case AuditLog.MessageType.EntraTenantRemoved:
                    logText = "MS Entra ID tenant removed";
                    break;

                case AuditLog.MessageType.OrganizationCreated:
                    logText = "Organization created";
                    break;

                case AuditLog.MessageType.OrganizationDeleted:
                    logText = "Organization deleted";
                    break;

                case AuditLog.MessageType.OrganizationEdited:
                    logText = "Organization changed";
                    break;

                case AuditLog.MessageType.OrganizationRecovered:
                    logText = "Organization recovered";
                    break;

                case AuditLog.MessageType.ObjectRuleCreated:
                    logText = "Object rule created";
                    break;

                case AuditLog.MessageType.ObjectRuleDeleted:
                    logText = "Object rule removed";
                    break;

                case AuditLog.MessageType.ObjectRuleEdited:
                    logText = "Object rule edited";
                    break;

                case AuditLog.MessageType.ObjectRuleEnabled:
                    logText = "Object rule enabled";
                    break;

                case AuditLog.MessageType.ObjectRuleDisabled:
                    logText = "Object rule disabled";
                    break;

                case AuditLog.MessageType.NewsPostEdited:
                    logText = "News post edited";
                    break;

                default:
                    throw new ArgumentException($"Unexpected message type {messageType}", nameof(messageType));
            }

            // Info is the only level used. The fixed text is the message, and the sanitized
            // sequence is the argument passed with it.
            logger.Info(logText, finalProperties);
        }

        /// <summary>
        /// Collects the context that goes into an audit record. The database name is read from the
        /// scope's open connection, so it is taken inside the using block before the scope is
        /// disposed. CurrentUserLogin uses the signed-in person's login; when Get returns null, it
        /// falls back to the sPerson value of the person from GetSystem.
        /// </summary>
        public AuditSystemBlockModel CreateSystemBlock()
        {
            Log.Trace("");

            using (var scope = dbContext.GetScope())
            {
                var systemBlock = new AuditSystemBlockModel()
                {
                    DatabaseName = scope.Connection.Database,
                    DatabaseServer = dbRepository.GetServerName(),
                    Application = applicationContextService.GetApplicationName(),
                    CurrentUserLogin = currentPersonService.Get()?.sPersonLogin ?? personRepository.GetSystem().sPerson,
                    ComputerName = applicationContextService.GetUserComputerName(),
                    IPaddress = applicationContextService.GetUserIPAddress()
                };

                return systemBlock;
            }
        }

        /// <summary>
        /// A null sequence throws ArgumentNullException. Any key that is null, empty or only
        /// whitespace throws ArgumentException. Values are not checked here, and duplicate keys are
        /// allowed.
        /// </summary>
        private void CheckPropertiesIntegrity(IEnumerable<KeyValuePair<string, string>> properties)
        {
            ArgumentNullException.ThrowIfNull(properties, nameof(properties));

            foreach (var property in properties)
            {
                if (String.IsNullOrWhiteSpace(property.Key))
                    throw new ArgumentException("Key cannot be empty", nameof(properties));
            }
        }

        /// <summary>
        /// Returns deferred LINQ queries rather than a copied list, so the replacements are applied
        /// each time the result is enumerated.
        /// </summary>
        private IEnumerable<KeyValuePair<string, string>> SanitizeProperty(IEnumerable<KeyValuePair<string, string>> properties)
        {
            // A null value becomes String.Empty, so each value read downstream is non-null.
            var propertiesWithValue = properties.Select(item =>
            {
                if (item.Value == null)
                    return new KeyValuePair<string, string>(item.Key, String.Empty);

                return item;
            });

            // A record counts as a password change when any pair has the key "Property name" and
            // the value "sPersonPswd" (taken via nameof, so renaming that member changes the
            // match).
            var anyPasswordProperty = propertiesWithValue.Any(item => item.Key == "Property name" && item.Value == nameof(tPerson.sPersonPswd));

            if (anyPasswordProperty)
            {
                // Every pair keyed "Original value" or "New value" is masked, not just the first.
                // For example, [("Property name","sPersonPswd"), ("Original value","abc"), ("New
                // value",null)] gives both values as "*****". The null was first turned into an
                // empty string and then masked.
                return propertiesWithValue.Select(item =>
                {
                    if (item.Key == "Original value" || item.Key == "New value")
                        return new KeyValuePair<string, string>(item.Key, "*****");

                    return item;
                });
            }

            // For any other record, only the null-to-empty replacement applies; all values stay
            // visible.
            return propertiesWithValue;
        }

        /// <summary>
        /// Exposes the diagnostics logger so other code can write through it under the same logger
        /// name.
        /// </summary>
        public NLog.ILogger GetDiagnosticsLogger()
        {
            return GetLogger(TenantDiagnosticsLog);
        }

        private ILogger GetLogger(string name)
        {
            return LogManager.GetLogger(name);
        }

        public string GetTenantDiagnosticsLoggerName()
        {
            return TenantDiagnosticsLog;
        }
    }
}
