/*
 * Represents the signed-in user as an IIdentity (Person) and exposes the current request's user
 * through PersonPrincipal. Person.Authenticate resolves a person id from the login, trying the
 * domain-qualified name before the bare name. Unless the caller says the user is already verified,
 * it checks the password against AD or the stored password, then loads the person record, resolves
 * the user node and writes an audit record. The static lookups map a person to a user node through
 * a chain of sources tried in a fixed order. PersonPrincipal builds the current principal from
 * ICurrentPersonService, enforces the password policy, stores new password hashes with trimmed
 * history, and offers an IP-range test for integrated sign-in.
 */
using System.Security.Principal;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Mimerex.API.Common;
using Mimerex.Global;
using Mimerex.PortalLibs;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Resources;
using Dapper;
using Microsoft.AspNetCore.Http;
using System.Net;
using Microsoft.Extensions.Configuration;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;

namespace Mimerex.WebApp.Infrastructure;

public partial class Person : IIdentity
{
    private string _name;
    private IAuthenticationService.AuthenticationType _authenticationType;
    private string _domain;
    private bool _authenticated;
    private Guid _ticketGuid;
    private tPerson _personDetails;
    /// <summary>
    /// Together with _cacheComputerID this is a one-entry cache for IsComputerSwManager; only the
    /// last computer id asked about is remembered.
    /// </summary>
    private bool _cacheIsComputerSwManager;
    /// <summary>
    /// Starts at -1, so the first IsComputerSwManager call for any other id goes to the database.
    /// </summary>
    private int _cacheComputerID = -1;

    /// <summary>
    /// The constructors without person details seed this with 0. The tPerson constructor defers the
    /// node lookup until UserNodeId is first read, and a successful Authenticate replaces it with
    /// an eagerly computed value.
    /// </summary>
    private Lazy<int> _userNodeId;
    /// <summary>
    /// Overwritten on every read of JSLocalizationCacheId and never read elsewhere.
    /// </summary>
    private int _jsLocalizationCacheId;

    /// <summary>
    /// Builds an unauthenticated Forms identity and stores name and domain exactly as given,
    /// without splitting a backslash out of the name.
    /// </summary>
    public Person(string username, string domain)
    {
        _name = username;
        _domain = domain;
        _ticketGuid = Guid.Empty;
        _authenticated = false;
        _authenticationType = IAuthenticationService.AuthenticationType.Forms;

        _userNodeId = new Lazy<int>(0);
    }

    public Person(string username)
    {
        string[] usernameParts = username.Split('\\');

        if (usernameParts.Length == 2)
        {
            _domain = usernameParts[0];
            _name = usernameParts[1];
        }
        else
        {
            _name = username;
        }

        _userNodeId = new Lazy<int>(0);
    }

    public Person(tPerson person, IAuthenticationService.AuthenticationType authenticationType)
    {
        // A non-empty login wins over SamAccountName; either may carry a "DOMAIN\" prefix that is
        // split off below.
        string username = String.IsNullOrEmpty(person.sPersonLogin) ? person.SamAccountName : person.sPersonLogin;

        string[] usernameParts = username.Split('\\');

        if (usernameParts.Length == 2)
        {
            _domain = usernameParts[0];
            _name = usernameParts[1];
        }
        else
        {
            _name = username;
        }

        _ticketGuid = Guid.Empty;
        _authenticated = true;
        _authenticationType = authenticationType;
        _personDetails = person;
        // ExecutionAndPublication makes concurrent first reads of UserNodeId run the node lookup
        // only once.
        _userNodeId = new Lazy<int>(() => GetNodePerson(Details)?.NodeId ?? 0, LazyThreadSafetyMode.ExecutionAndPublication);
    }

    /// <summary>
    /// Never returns null. When no record is loaded it returns a new empty tPerson on each call, so
    /// changes made to that object are not kept.
    /// </summary>
    public tPerson Details
    {
        get
        {
            if (_personDetails == null)
            {
                return new tPerson();
            }
            else
            {
                return _personDetails;
            }
        }
    }

    public void RefreshPersonDetails()
    {
        // With no record loaded the id is null, and LoadPersonDetails falls back to the current
        // request's person id.
        LoadPersonDetails(_personDetails?.iPersonId);
    }

    public string Domain
    {
        get { return _domain; }
    }

    public int JSLocalizationCacheId
    {
        get
        {
            // Recomputed on every read. String.GetHashCode is randomized per process in .NET Core,
            // so the value is stable only within one process run. Example: person 42 with locale 5
            // hashes the string "42_5".
            int iPersonId = Details.iPersonId;
            int localeId = Details.LocaleId();
            _jsLocalizationCacheId = $"{iPersonId}_{localeId}".GetHashCode();
            return _jsLocalizationCacheId;
        }
    }

    public string AuthenticationType
    {
        get { return _authenticationType.ToString(); }
    }

    public bool IsAuthenticated
    {
        get { return _authenticated; }
    }

    public string Name
    {
        get { return _name; }
    }

    public int UserNodeId
    {
        get { return _userNodeId.Value; }
    }

    public bool Authenticate(bool isAuthenticated) // bez kontroly hesla
    {
        // Passing false still runs the password check, but with a null password.
        return Authenticate(isAuthenticated, null);
    }

    public bool Authenticate(string password)       // s kontrolou hesla
    {
        // Always runs the AD or stored-password check.
        return Authenticate(false, password);
    }

    public bool Authenticate(bool isAuthenticated, string password, bool logEnabled = true)
    {
        int personId = 0;
        bool ADUser;

        using (ScopeInfo scope = ConnectionScope.Get())
        {
            // The domain-qualified name is tried first and the bare name second; ADUser, set by
            // the successful lookup, selects which password check applies below.
            personId = WebPerson.AuthorizeUser(scope.LegacyConnection, scope.LegacyTransaction, UsernameWithDomain(_name, _domain), out ADUser);
            if (personId == 0)
                personId = WebPerson.AuthorizeUser(scope.LegacyConnection, scope.LegacyTransaction, _name, out ADUser);

            // An unknown user only logs the failure (when logEnabled) and returns false; no field
            // of this identity changes.
            if (personId == 0)
            {
                if (logEnabled)
                    LogUnsuccessfulLogin();

                return false;
            }

            // isAuthenticated true skips both password checks, so the caller must already have
            // verified the user.
            if (!isAuthenticated)
            {
                if (ADUser)
                {
                    if (!WebPerson.AuthenticateWithAD(personId, password, scope.LegacyConnection, scope.LegacyTransaction))
                    {
                        if (logEnabled)
                            LogUnsuccessfulLogin();

                        return false;
                    }
                }
                else
                {
                    if (!WebPerson.CheckPassword(personId, password, scope.LegacyConnection, scope.LegacyTransaction))
                    {
                        if (logEnabled)
                            LogUnsuccessfulLogin();

                        return false;
                    }
                }
            }
        }


        // Must run before the node lookup, because GetNodePerson reads Details. Lazy constructed
        // from a value runs GetNodePerson immediately, not on first read.
        LoadPersonDetails(personId);
        _userNodeId = new Lazy<int>(GetNodePerson(Details)?.NodeId ?? 0);
        _authenticated = true;

        if (logEnabled)
            LogSuccessfulLogin();

        return true;
    }

    /// <summary>
    /// Tries the sources in a fixed order and returns the first non-null node: AD GUID, personal
    /// number, login, SAM account name, then email. Each step runs only when its field is non-null.
    /// An empty string falls through, because the property and login lookups return null on empty
    /// input. Returns null when nothing matches.
    /// </summary>
    public static NodePersonObject GetNodePerson(tPerson details)
    {
        NodePersonObject user;

        if (details.sPersonAdGuid != null)
        {
            // Passes the person id, not the GUID itself; the query joins back through tPerson to
            // read the stored GUID.
            user = GetNodePersonFromADGuid(details.iPersonId);
            if (user != null)
                return user;
        }

        if (details.sPersonPersonalNumber != null)
        {
            user = FindNodeUserByProperty(details.sPersonPersonalNumber, Mimerex.API.Common.Model.Database.tblKind.KindCode.PersonalNumber);
            if (user != null)
                return user;
        }

        if (details.sPersonLogin != null)
        {
            user = GetNodePersonFromLogin(details.sPersonLogin);
            if (user != null)
                return user;
        }

        if (details.SamAccountName != null)
        {
            user = GetNodePersonFromLogin(details.SamAccountName);
            if (user != null)
                return user;
        }

        if (details.sPersonEmail != null)
        {
            user = FindNodeUserByProperty(details.sPersonEmail, Mimerex.API.Common.Model.Database.tblKind.KindCode.Email);
            if (user != null)
                return user;
        }

        return null;
    }

    public static NodePersonObject GetNodePersonFromADGuid(int personId)
    {
        using ScopeInfo scope = ConnectionScope.Get();

        // The GUID match uses an accent- and case-insensitive collation. The node must be of the
        // user class, and that class must have the Username kind attached through ClassKind; TOP 1
        // picks one node when several match.
        var query = $@"
SELECT TOP 1 N.intNodeId as NodeId, nc.[User] as NodeUser
FROM tblNode AS N 
    JOIN NodeCust nc on nc.NodeId = N.intNodeId
    JOIN tPerson AS P ON P.sPersonAdGuid = nc.AdGuid COLLATE Latin1_General_CI_AI
    JOIN tblKind k on k.intKindCode=@code
    JOIN ClassKind ck on ck.ClassId=N.lintClassId and ck.KindId=k.intKindId
WHERE P.iPersonId = @id
    and N.lintClassId={(int)Mimerex.API.Common.Model.Database.AO_NodeClass.AOIM_UserClass}";

        NodePersonObject user = scope.Connection.QueryFirstOrDefault<NodePersonObject>(query,
            new { id = personId, code = (int)Mimerex.API.Common.Model.Database.tblKind.KindCode.Username },
            scope.Transaction);
        return user;
    }

    public static NodePersonObject FindNodeUserByProperty(string value, Mimerex.API.Common.Model.Database.tblKind.KindCode kindCode)
    {
        if (string.IsNullOrEmpty(value))
            return null;

        using ScopeInfo scope = ConnectionScope.Get();

        // The column name is the enum member name, so KindCode.Email compares nc.[Email]. The
        // comparison is case-insensitive through lower() on both sides.
        var query = $@"SELECT
    n.intNodeId AS NodeId,
    nc.[User] AS NodeUser
FROM tblNode n        
    JOIN NodeCust nc ON nc.NodeId = n.intNodeId
    JOIN tblKind k on k.intKindCode=@kindCode
    JOIN ClassKind ck on ck.ClassId=n.lintClassId and ck.KindId = k.intKindId
WHERE n.lintClassId={(int)Mimerex.API.Common.Model.Database.AO_NodeClass.AOIM_UserClass}
    and lower(nc.[{kindCode}])=lower(@value)";

        IEnumerable<NodePersonObject> users = scope.Connection.Query<NodePersonObject>(query,
            new { value, kindCode = (int)kindCode }, scope.Transaction);

        // Returns a node only when exactly one matches. Two user nodes sharing an email give null,
        // and GetNodePerson moves on to the next source.
        return users.Count() == 1 ? users.FirstOrDefault() : null;
    }

    public static NodePersonObject GetNodePersonFromLogin(string username)
    {
        if (string.IsNullOrEmpty(username))
            return null;

        // get from cache
        return CacheUtil.GetOrCreateCachedItem("GetNodePersonFromLoginCache_" + username, () =>
        {
            using ScopeInfo scope = ConnectionScope.Get();

            return scope.Connection.QueryFirstOrDefault<NodePersonObject>(
                "Internal.spNodePersonFromLogin",
                new { username = username?.ToLower() },
                scope.Transaction, commandType: System.Data.CommandType.StoredProcedure);
        }, TimeSpan.FromSeconds(10), CacheUtil.SpecialCacheFlags.CacheRequest);
    }

    /// <summary>
    /// Returns 0 without a query for ids of zero or below, and 0 when the view has no row, since
    /// QueryFirstOrDefault&lt;int&gt; yields default(int).
    /// </summary>
    public static int GetUserNodeId(int personId)
    {
        int result = 0;
        if (personId > 0)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                string query = "select NodeId from vAssetUserPerson where PersonId = @personId";
                result = scope.Connection.QueryFirstOrDefault<int>(query, new { personId = personId }, scope.Transaction);
            }
        }
        return result;
    }

    private static string UsernameWithDomain(string username, string domain)
    {
        // Example: ("jan", "CORP") gives "CORP\jan", while "CORP\jan" or an empty domain returns
        // the name unchanged.
        if (username.IndexOf('\\') != -1 || String.IsNullOrEmpty(domain))
        {
            return username;
        }
        else
        {
            return domain + "\\" + username;
        }
    }

    /// <summary>
    /// Any parse failure, such as null, malformed text or a non-IPv4 result, returns false.
    /// Otherwise the result is true when some IntegratedAuthIpRange row spans the number; BETWEEN
    /// includes both ends.
    /// </summary>
    public static bool IntegratedIpRangeContains(string clientIp)
    {
        var numIp = 0L;
        try
        {
            numIp = IPStringToLong(clientIp);
        }
        catch (Exception)
        {
            return false;
        }

        using (ScopeInfo scope = ConnectionScope.Get())
        {
            dynamic q = scope.Connection.Query("select 1 from IntegratedAuthIpRange where @Ip between FromIP and ToIP", new { Ip = numIp }, scope.Transaction).FirstOrDefault();
            return q != null;
        }
    }

    public static long IPStringToLong(string ipAddress)
    {
        var ip = IPAddress.Parse(ipAddress);
        var ipv4 = ip.MapToIPv4();
        var bytes = ipv4.GetAddressBytes();
        if (bytes.Length != 4)
            throw new FormatException("IP Address (" + ipAddress + ") must be an IPv4 address");
        return (long)bytes[0] * 256 * 256 * 256 + (long)bytes[1] * 256 * 256 + (long)bytes[2] * 256 + (long)bytes[3];
    }

    private void LoadPersonDetails(int? personId)
    {
        if (personId == null)
        {
            // Falls back to the current request's person; .Value below relies on that property
            // returning an id.
            personId = PersonPrincipal.CurrentPersonId;
        }

        _personDetails = tPerson.Get(personId.Value);
    }

    /// <summary>
    /// The result is true when the table function lists this user as software manager of the
    /// computer, matched either by user node id or by person id. Reading UserNodeId here may
    /// trigger the deferred node lookup.
    /// </summary>
    public bool IsComputerSwManager(int computerId)
    {
        if (computerId == _cacheComputerID)
            return _cacheIsComputerSwManager;

        using (ScopeInfo scope = ConnectionScope.Get())
        {
            string query = @"select 1
from dbo.ftComputerSwManager(@ComputerId)
where 
    SwManagerNodeId=@UserNodeId
    or SwManagerPersonId=@PersonId";

            _cacheIsComputerSwManager = scope.Connection.Query(query, new { ComputerId = computerId, UserNodeId = this.UserNodeId, PersonId = Details.iPersonId }, scope.Transaction)
                .FirstOrDefault() != null;

            _cacheComputerID = computerId;

            return _cacheIsComputerSwManager;
        }
    }

    private SortedDictionary<string, string> PrepareLogProperties()
    {
        SortedDictionary<string, string> propertiesAdded = new SortedDictionary<string, string>();

        // The SortedDictionary orders keys alphabetically; the authentication method is currently
        // the only entry.
        propertiesAdded.Add("Authentication method", _authenticationType.ToString());

        return propertiesAdded;
    }

    private void LogSuccessfulLogin()
    {
        var systemBlockModel = AuditLog.CreateSystemBlockModel();
        // Records the bare name without the domain, as split by the constructors.
        systemBlockModel.CurrentUserLogin = _name;

        AuditLog.LogAuditRecord(AuditLog.MessageType.Log_PersonLogin, PrepareLogProperties(), systemBlockModel);
    }
    private void LogUnsuccessfulLogin()
    {
        var systemBlockModel = AuditLog.CreateSystemBlockModel();
        systemBlockModel.CurrentUserLogin = _name;

        AuditLog.LogAuditRecord(AuditLog.MessageType.Log_PersonLoginUnsuccessful, PrepareLogProperties(), systemBlockModel);
    }
}

/// <summary>
/// Wraps one Person for instance members; the static members act on the current request's person,
/// resolved through the DI container.
/// </summary>
public class PersonPrincipal
{
    private Person person;

    public PersonPrincipal(Person person)
    {
        this.person = person;
    }

    public IIdentity Identity
    {
        get { return person; }
    }

    public static void ClearAuthentication()
    {
        var context = new HttpContextAccessor().HttpContext;
        // Removes the cookie-scheme sign-in for the request reached through a new
        // HttpContextAccessor.
        context.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);
    }

    public static bool PasswordExpired(int personId)
    {
        using (ScopeInfo scope = ConnectionScope.Get())
        {
            return WebPerson.IsPasswordExpired(personId, scope.LegacyConnection, scope.LegacyTransaction);
        }
    }

    /// <summary>
    /// Reads the policy from DbProperty and adds one model error per failed rule. A minimum-age
    /// failure returns at once, so the other rules are not reported; length, character-group, name
    /// and history failures accumulate.
    /// </summary>
    public static bool ValidateNewPassword(ModelStateDictionary ModelState, int personId, string NewPassword)
    {
        bool validated = true;

        var passwordMinAge = DbProperty.PasswordMinimumAgeDays;
        int passwordMinLength = DbProperty.PasswordMinimumLength;
        bool passwordComplexity = DbProperty.PasswordComplexity;
        var passwordHistory = DbProperty.PasswordHistoryCount;

        using ScopeInfo scope = ConnectionScope.Get();

        if (passwordMinAge > 0)
        {
            // With no history row, DateTime.MinValue makes the elapsed time huge and the age rule
            // passes. Comparing with UtcNow matches the GETUTCDATE values that ChangePassword
            // writes.
            DateTime lastChange = scope.Connection.Query<DateTime?>("select top 1 SinceDate from PersonPasswordHistory where PersonId = @PersonId order by SinceDate desc", new { personId }, scope.Transaction).FirstOrDefault() ?? DateTime.MinValue;
            TimeSpan sinceLast = DateTime.UtcNow - lastChange;
            TimeSpan minAge = TimeSpan.FromDays(passwordMinAge);
            if (sinceLast < minAge)
            {
                // Example: minimum age 2 days with the last change 1.5 days ago leaves 0.5 days,
                // which rounds up to 1.
                int remainingDays = (int)Math.Ceiling((minAge - sinceLast).TotalDays);
                validated = false;
                ModelState.AddModelError("", string.Format(Localization.CantSetPasswordYet, remainingDays));
                return false;
            }
        }

        // Complexity raises the floor to 8 characters, and the message shows the effective
        // minimum. A minimum of 6 with complexity reports 8; a minimum of 0 without complexity
        // reports Math.Max(0, 1) = 1.
        if (NewPassword.Length < passwordMinLength || passwordComplexity && NewPassword.Length < 8)
        {
            validated = false;
            ModelState.AddModelError("", string.Format(Localization.CantSetPassword_Length, Math.Max(passwordMinLength, passwordComplexity ? 8 : 1)));
        }

        if (passwordComplexity)
        {
            int charGroups = 0;
            if (NewPassword.Any(char.IsUpper)) charGroups++;
            if (NewPassword.Any(char.IsLower)) charGroups++;
            if (NewPassword.Any(char.IsDigit)) charGroups++;
            if (NewPassword.Any(static ch => !char.IsLetterOrDigit(ch))) charGroups++;
            // All four groups are required: uppercase, lowercase, digit and any non-alphanumeric
            // character.
            if (charGroups != 4)
            {
                validated = false;
                ModelState.AddModelError("", Localization.CantSetPassword_CharGroup);
            }
            var person = tPerson.Get(personId);
            // A null separator array splits the full name on whitespace. The login contributes its
            // part after the last backslash: "CORP\jan" gives "jan", and without a backslash
            // LastIndexOf returns -1, so the whole login is used.
            List<string> names = new List<string>(person.sPerson.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            if (!String.IsNullOrEmpty(person.sPersonLogin))
                names.Add(person.sPersonLogin.Substring(person.sPersonLogin.LastIndexOf("\\") + 1));
            foreach(var name in names)
            {
                // Each name is tested both as written and with diacritics stripped, ignoring case;
                // the break keeps this to a single error. The name rule applies only when
                // complexity is on.
                if (NewPassword.Contains(name, StringComparison.CurrentCultureIgnoreCase) || NewPassword.Contains(StringLib.StripDiacritics(name), StringComparison.CurrentCultureIgnoreCase))
                {
                    validated = false;
                    ModelState.AddModelError("", Localization.CantSetPassword_Name);
                    break;
                }
            }
        }

        if (passwordHistory > 0)
        {
            // Only the newest N history hashes are checked, where N is PasswordHistoryCount.
            var q = @"select TOP (@histCount) Password from PersonPasswordHistory where PersonId = @personId order by SinceDate desc";
            var passwords = scope.Connection.Query<string>(q, new { personId, histCount = passwordHistory }, scope.Transaction);

            foreach (string password in passwords)
            {
                // Compares hashes, because history rows hold the same SHA-1 value that
                // ChangePassword stores.
                if (WebPerson.CalculateSha1(NewPassword) == password)
                {
                    validated = false;
                    ModelState.AddModelError("", Localization.CantSetPassword_History);
                    break;
                }
            }
        }

        return validated;
    }

    public static void ChangePassword(int personId, string newPassword)
    {
        using (ScopeInfo scope = ConnectionScope.Get())
        {
            string passwordHash = WebPerson.CalculateSha1(newPassword);
            // Order matters: first the current hash is updated, then a history row is inserted,
            // then the history is trimmed, so the row just inserted always survives.
            scope.Connection.Execute(@"
                    UPDATE tPerson SET sPersonPswd = @Password WHERE iPersonId = @PersonId",
                new { PersonId = personId, Password = passwordHash },
                transaction: scope.Transaction);

            scope.Connection.Execute(@"
                    INSERT INTO PersonPasswordHistory (SinceDate, PersonId, [Password]) VALUES (GETUTCDATE(), @PersonId, @Password)",
                new { PersonId = personId, Password = passwordHash },
                transaction: scope.Transaction);

            int passwordHistory = DbProperty.PasswordHistoryCount;
            // Keeps at least one history row even when the policy count is zero or negative.
            if (passwordHistory < 1)
                passwordHistory = 1;

            // Deletes every row of this person outside the newest histCount entries by SinceDate.
            scope.Connection.Execute(@"DELETE FROM PersonPasswordHistory 
                    WHERE id not in (select TOP (@histCount) id from PersonPasswordHistory where PersonId = @personId order by SinceDate desc)
                        AND PersonId = @personId", new { personId, histCount = passwordHistory }, scope.Transaction);

            // The audit record leaves the original and new values empty. Any failure here is
            // swallowed, so the stored password change stands even if auditing fails.
            try
            {
                var person = tPerson.Get(personId);
                List<KeyValuePair<string, string>> propertiesAdded = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("Name", person.sPerson),
                    new KeyValuePair<string, string>("ID", person.iPersonId.ToString()),
                    new KeyValuePair<string, string>("Property name", nameof(person.sPersonPswd)),
                    new KeyValuePair<string, string>("Original value", ""), //nevíme
                    new KeyValuePair<string, string>("New value", "")
                };
                AuditLog.LogAuditRecord(AuditLog.MessageType.Ctl_PersonEdited, propertiesAdded, true);
            }
            catch (Exception)
            {
                // ignorovat
            }
        }
    }

    public Person LocalIdentity
    {
        get { return person; }
    }

    public static PersonPrincipal Current
    {
        // Builds a new principal on every read. Without a current person it wraps
        // Person(string.Empty), which is not authenticated; a missing authentication type defaults
        // to Forms.
        get
        {
            var s = DIContainerAccessor.Get<ICurrentPersonService>();
            var personDetails = s.GetCurrentPerson();
            if (personDetails == null)
            {
                return new PersonPrincipal(new Person(string.Empty));
            }
            else
            {
                var authenticationType = s.GetCurrentPersonAuthenticationType() ?? IAuthenticationService.AuthenticationType.Forms;
                return new PersonPrincipal(new Person(personDetails, authenticationType));
            }
        }
    }

    public static tPerson CurrentPerson
    {
        get
        {
            var s = DIContainerAccessor.Get<ICurrentPersonService>();
            var personDetails = s.GetCurrentPerson();

            // Never returns null; an empty tPerson stands for no current person.
            return personDetails ?? new tPerson();
        }
    }

    public static int CurrentPersonId
    {
        get
        {
            var s = DIContainerAccessor.Get<ICurrentPersonService>();
            return s.GetCurrentPersonId();
        }
    }

    public bool InsiderPreview
    {
        get
        {
            // Requires both the global InsiderPreview property and the global role on the current
            // request's person, not on the wrapped Person.
            return DbProperty.InsiderPreview
                && CurrentPerson.HaveGlobalRole(RoleBehavior.BehaviorId.MIMEREX_InsiderPreview, false);
        }
    }

    public bool IsShared
    {
        get
        {
            return LocalIdentity.Details.bPersonShared;
        }
    }

    public bool IsTeamManager
    {
        get { return LocalIdentity.Details.IsTeamManager(); }
    }

    public int UserNodeId => LocalIdentity.UserNodeId;

    public string ApplicationName
    {
        get
        {
            var configuration = DIContainerAccessor.Get<IConfiguration>();
            // A non-empty AppName setting overrides the localized default; an empty value counts
            // as unset.
            string appName = configuration.GetValue<string>("AppName");
            if (!string.IsNullOrEmpty(appName))
            {
                return appName;
            }
            return Localization.MIMEREX;
        }
    }
}
