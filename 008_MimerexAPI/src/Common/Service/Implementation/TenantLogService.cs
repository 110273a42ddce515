/*
 * Writes tenant audit records through NLog named loggers. Callers use the public LogAuditRecord
 * overloads. These either attach a caller-supplied system block or build one with
 * CreateSystemBlock, then merge it into the properties. The private overload then validates the
 * keys, masks password values, picks a logger and message text by message type, and writes one
 * Info entry. Sign-in, sign-out and failed sign-in events go to the TenantSigninLog logger, every
 * other handled type goes to TenantSecurityChangeLog, and an unhandled type throws. The class also
 * hands out the diagnostics logger and its name, which TranslationsService uses to report quota
 * and service errors.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;
using NLog;
using static Mimerex.API.Common.Service.Implementation.ServiceBase;
using ILogger = NLog.ILogger;


namespace Mimerex.API.Common.Service.Implementation
{
    /// <summary>
    /// Uses a primary constructor, and the private fields below capture its parameters so the
    /// members can refer to them by field name.
    /// </summary>
    internal class TenantLogService(IDbContext dbContext,
                                     ICurrentPersonService currentPersonService,
                                     IApplicationContextService applicationContextService,
                                     IDbRepository dbRepository,
                                     IPersonRepository personRepository) : ServiceBase, ITenantLogService
    {
        private IDbContext dbContext = dbContext;
        private ICurrentPersonService currentPersonService = currentPersonService;
        private IApplicationContextService applicationContextService = applicationContextService;
        private IDbRepository dbRepository = dbRepository;
        private IPersonRepository personRepository = personRepository;

        /// <summary>
        /// Logger names passed to LogManager.GetLogger; the NLog configuration decides where each
        /// named logger writes.
        /// </summary>
        private const string TenantSigninLog = "TenantSigninLog";
        /// <summary>
        /// Default target for every audit message type except the three session events.
        /// </summary>
        private const string TenantSecurityChangeLog = "TenantSecurityChangeLog";

        /// <summary>
        /// Internal rather than private so other types in the assembly can refer to the diagnostics
        /// logger name; GetTenantDiagnosticsLoggerName returns the same value.
        /// </summary>
        internal const string TenantDiagnosticsLog = "TenantDiagnosticsLog";

        /// <summary>
        /// Merges the given block into the properties through AddToProperties and logs the result
        /// without building another block. A null block throws ArgumentNullException before
        /// anything is merged or written.
        /// </summary>
        public void LogAuditRecord(AuditLog.MessageType messageType, IEnumerable<KeyValuePair<string, string>> properties, AuditSystemBlockModel systemBlock)
        {
            ArgumentNullException.ThrowIfNull(systemBlock);
            
            // The merged sequence, not the original properties, is what gets validated and
            // sanitized, so system-block entries must also have non-empty keys.
            IEnumerable<KeyValuePair<string, string>> extendedProperties = systemBlock.AddToProperties(properties);
            LogAuditRecord(messageType, extendedProperties);
        }

        /// <summary>
        /// By default builds a fresh system block for each call, which opens one database
        /// connection scope, and delegates to the block overload. With appendSystemBlock false the
        /// properties are logged exactly as given, with no context entries added.
        /// </summary>
        public void LogAuditRecord(AuditLog.MessageType messageType, IEnumerable<KeyValuePair<string, string>> properties, bool appendSystemBlock = true)
        {
            if (appendSystemBlock)
            {
                LogAuditRecord(messageType, properties, CreateSystemBlock());
                return;
            }

            LogAuditRecord(messageType, properties);
        }

        /// <summary>
        /// Core writer shared by both public overloads. Validation runs first, so a null collection
        /// or an empty key throws before anything is written. Sanitizing happens before the write,
        /// so a password change never reaches the log in clear text.
        /// </summary>
        private void LogAuditRecord(AuditLog.MessageType messageType, IEnumerable<KeyValuePair<string, string>> properties)
        {
            Log.Trace("{MessageType}", messageType);
            CheckPropertiesIntegrity(properties);

            // SanitizeProperty returns a deferred LINQ sequence, so its projections run only when
            // the sequence is enumerated.
            IEnumerable<KeyValuePair<string, string>> sanitizedProperties = SanitizeProperty(properties);

            // Starts with the security-change logger so that only the sign-in cases below need to
            // replace it.
            ILogger targetLogger = GetLogger(TenantSecurityChangeLog);
            string text;

            switch (messageType)
            {
                // The three session events are routed to the sign-in log instead of the
                // security-change log.
                case AuditLog.MessageType.UserLoginSuccessful:
                    targetLogger = GetLogger(TenantSigninLog);
                    text = "User signed in successfully";
                    break;
                case AuditLog.MessageType.UserLogout:
                    targetLogger = GetLogger(TenantSigninLog);
                    text = "User signed out";
                    break;
                case AuditLog.MessageType.UserLoginUnsuccessful:
                    targetLogger = GetLogger(TenantSigninLog);
                    text = "Unsuccessful attempt to sign in";
                    break;
                // From here on each case only sets the message text and keeps the default
                // security-change logger.
                case AuditLog.MessageType.PersonCreate:
                    text = "User created";
                    break;
                case AuditLog.MessageType.PersonDelete:
                    text = "User deleted";
                    break;


                case AuditLog.MessageType.PersonChange:
                    text = "User property changed";
                    break;

                case AuditLog.MessageType.PersonRecovered:
                    text = "User recovered";
                    break;

                case AuditLog.MessageType.ServicePermissionAdded:
                    text = "Service team permission added";
                    break;

                case AuditLog.MessageType.ServicePermissionChanged:
                    text = "Service team permission changed";
                    break;

                case AuditLog.MessageType.ServicePermissionRemoved:
                    text = "Service team permission removed";
                    break;

                case AuditLog.MessageType.SlaPermissionAdded:
                    text = "Service requesters permission added";
                    break;

                case AuditLog.MessageType.SlaPermissionChanged:
                    text = "Service requesters permission changed";
                    break;

                case AuditLog.MessageType.SlaPermissionRemoved:
                    text = "Service requesters permission removed";
                    break;

                case AuditLog.MessageType.PropertyPermissionAdd:
                    text = "Object property permission added";
                    break;

                case AuditLog.MessageType.PropertyPermissionRemove:
                    text = "Object property permission removed";
                    break;

                case AuditLog.MessageType.PropertyPermissionChange:
                    text = "Object property permission changed";
                    break;

                case AuditLog.MessageType.ObjectPermissionAdded:
                    text = "Object permission added";
                    break;

                case AuditLog.MessageType.ObjectPermissionChanged:
                    text = "Object permission changed";
                    break;

                case AuditLog.MessageType.ObjectPermissionRemoved:
                    text = "Object permission removed";
                    break;
                case AuditLog.MessageType.MemberAddToGroup:
                    text = "Group member added";
                    break;

                case AuditLog.MessageType.MemberRemoveFromGroup:
                    text = "Group member removed";
                    break;

                case AuditLog.MessageType.ServicesImportedFromFile:
                    text = "Service Desk services imported from file";
                    break;

                case AuditLog.MessageType.SoftwareLicensePermissionAdded:
                    text = "Software license permission added";
                    break;

                case AuditLog.MessageType.SoftwareLicensePermissionChanged:
                    text = "Software license permission changed";
                    break;

                case AuditLog.MessageType.SoftwareLicensePermissionRemoved:
                    text = "Software license permission removed";
                    break;

                case AuditLog.MessageType.InvalidAuthenticationWhenSigningADocument:
                    text = "Incorrect password entered when signing document";
                    break;

                case AuditLog.MessageType.DocumentFolderPermissionAdded:
                    text = "Document folder permission added";
                    break;

                case AuditLog.MessageType.DocumentFolderPermissionChanged:
                    text = "Document folder permission changed";
                    break;

                case AuditLog.MessageType.DocumentFolderPermissionRemoved:
                    text = "Document folder permission removed";
                    break;


                case AuditLog.MessageType.QueryCreated:
                    text = "Data query created";
                    break;

                case AuditLog.MessageType.QueryEdited:
                    text = "Data query SQL changed";
                    break;

                case AuditLog.MessageType.QueryDeleted:
                    text = "Data query deleted";
                    break;

                case AuditLog.MessageType.QueryPermissionAdded:
                    text = "Data query permission added";
                    break;

                case AuditLog.MessageType.QueryPermissionDeleted:
                    text = "Data query permission removed";
                    break;

                case AuditLog.MessageType.ServiceInheritanceEnabled:
                    text = "Inheritance on service enabled";
                    break;

                case AuditLog.MessageType.ServiceInheritanceDisabled:
                    text = "Inheritance on service disabled";
                    break;

                case AuditLog.MessageType.GroupCreated:
                    text = "Group created";
                    break;

                case AuditLog.MessageType.GroupDeleted:
                    text = "Group deleted";
                    break;

                case AuditLog.MessageType.GroupChanged:
                    text = "Group changed";
                    break;

                case AuditLog.MessageType.EntraTenantAdded:
                    text = "MS Entra ID tenant added";
                    break;

                case AuditLog.MessageType.EntraTenantSecretTokenGenerated:
                    text = "MS Entra ID tenant secret token generated";
                    break;

                case AuditLog.MessageType.EntraTenantRemoved:
                    text = "MS Entra ID tenant removed";
                    break;

                case AuditLog.MessageType.OrganizationCreated:
                    text = "Organization created";
                    break;

                case AuditLog.MessageType.OrganizationDeleted:
                    text = "Organization deleted";
                    break;

                case AuditLog.MessageType.OrganizationEdited:
                    text = "Organization changed";
                    break;

                case AuditLog.MessageType.OrganizationRecovered:
                    text = "Organization recovered";
                    break;

                case AuditLog.MessageType.ObjectRuleCreated:
                    text = "Object rule created";
                    break;

                case AuditLog.MessageType.ObjectRuleDeleted:
                    text = "Object rule removed";
                    break;

                case AuditLog.MessageType.ObjectRuleEdited:
                    text = "Object rule edited";
                    break;

                case AuditLog.MessageType.ObjectRuleEnabled:
                    text = "Object rule enabled";
                    break;

                case AuditLog.MessageType.ObjectRuleDisabled:
                    text = "Object rule disabled";
                    break;

                case AuditLog.MessageType.NewsPostEdited:
                    text = "News post edited";
                    break;



                // Any message type without a case here throws ArgumentException, so a type must be
                // given a case before it can be logged.
                default:
                    throw new ArgumentException($"Unexpected message type {messageType}", nameof(messageType));
            }

            // One Info entry per call, with the fixed text as the message and the sanitized
            // properties passed alongside it.
            targetLogger.Info(text, sanitizedProperties);
        }

        /// <summary>
        /// Gathers the who-and-where context for an audit record. A connection scope is opened only
        /// to read the connection's database name and is disposed when the method returns. The
        /// server name, application, computer name and IP come from the repository and the
        /// application context. When there is no current person, the login falls back to the system
        /// person's sPerson value.
        /// </summary>
        public AuditSystemBlockModel CreateSystemBlock()
        {
            Log.Trace("");

            using IConnectionScope connectionScope = dbContext.GetScope();

            return new AuditSystemBlockModel
            {
                DatabaseName = connectionScope.Connection.Database,
                DatabaseServer = dbRepository.GetServerName(),
                Application = applicationContextService.GetApplicationName(),
                CurrentUserLogin = currentPersonService.Get()?.sPersonLogin ?? personRepository.GetSystem().sPerson,
                ComputerName = applicationContextService.GetUserComputerName(),
                IPaddress = applicationContextService.GetUserIPAddress()
            };
        }

        /// <summary>
        /// Throws ArgumentNullException for a null collection and ArgumentException for any entry
        /// whose key is null, empty or whitespace. The loop body throws on the first such entry, so
        /// it never runs a second time. Values are not checked here; SanitizeProperty replaces null
        /// values.
        /// </summary>
        private void CheckPropertiesIntegrity(IEnumerable<KeyValuePair<string, string>> properties)
        {
            ArgumentNullException.ThrowIfNull(properties);

            foreach (KeyValuePair<string, string> item in properties.Where(it => string.IsNullOrWhiteSpace(it.Key)))
            {
                throw new ArgumentException("Key cannot be empty", nameof(properties));
            }
        }

        /// <summary>
        /// Replaces null values with empty strings, then masks password changes. If any entry has
        /// key "Property name" and value "sPersonPswd", every entry keyed "Original value" or "New
        /// value" gets "*****". Example: [Property name=sPersonPswd, Original value=abc, New
        /// value=xyz] becomes [Property name=sPersonPswd, Original value=*****, New value=*****].
        /// The mask applies to all such entries in the record, not to a single pair.
        /// </summary>
        private IEnumerable<KeyValuePair<string, string>> SanitizeProperty(IEnumerable<KeyValuePair<string, string>> properties)
        {
            IEnumerable<KeyValuePair<string, string>> resultData = properties.Select(item => item.Value is not null ? item : new KeyValuePair<string, string>(item.Key, string.Empty));

            // Any enumerates the null-replaced sequence once here, and the returned sequence
            // enumerates the input again when it is consumed.
            if (resultData.Any(item => item.Key == "Property name" && item.Value == "sPersonPswd"))
            {
                resultData = resultData.Select(item => item.Key is "Original value" or "New value" ? new KeyValuePair<string, string>(item.Key, "*****") : item);
            }

            return resultData;
        }

        /// <summary>
        /// Diagnostics logger used for errors that are not audit events, such as translation quota
        /// and service failures.
        /// </summary>
        public ILogger GetDiagnosticsLogger()
        {
            return GetLogger(TenantDiagnosticsLog);
        }

        /// <summary>
        /// LogManager.GetLogger is called on each use instead of being cached in a field.
        /// </summary>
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
