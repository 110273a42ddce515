/*
 * Decides which feedback form, if any, the widget shows for a request, and stores the answers.
 * Form definitions come from the repository, are turned into FeedbackFormDefinition objects and
 * are cached as one list. SelectForm filters that list through IsFormVisible, which checks
 * per-person form state, the date window, the URL pattern, the minimum app version, activated
 * modules and audience. The earliest-ending visible form is then mapped by MapToConfig into the
 * config sent to the client. Per-person form state and role info are held in separate keyed cache
 * dictionaries with shorter lifetimes. InvalidateUserFormState removes one person's state entry so
 * that the next lookup reads it again.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model.Feedback;
using Mimerex.API.Utils;
using Mimerex.WebApp.Shared.Enums;
using Mimerex.WebApp.Models.Feedback;
using Mimerex.WebApp.Repository.Common.FeedbackFormWidget.Interfaces;
using Mimerex.WebApp.Service.Common.FeedbackForm.Interfaces;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using Mimerex.Global;

namespace Mimerex.WebApp.Service.Common.FeedbackForm
{
    /// <summary>
    /// Provides services for managing and evaluating the display, caching, and submission of feedback forms in the WebApp widget.
    /// </summary>
    public class FeedbackFormWidgetService : IFeedbackFormWidgetService
    {
        #region Constants

        /// <summary>
        /// Lifetime of the cached definition list; edits to forms in the database are not picked up
        /// by GetCachedDefinitions until the cached entry is replaced.
        /// </summary>
        private static readonly TimeSpan CacheTtl = TimeSpan.FromHours(24);
        /// <summary>
        /// The entry assembly version is resolved once per process on first use;
        /// ExecutionAndPublication lets only one thread run ResolveAppVersion.
        /// </summary>
        private static readonly Lazy<Version> AppVersion = new(ResolveAppVersion, LazyThreadSafetyMode.ExecutionAndPublication);
        private const string CacheKey = "FeedbackFormDefinitions";
        /// <summary>
        /// Names the cache dictionary holding per-person, per-form state, keyed by
        /// BuildUserStateKey; the role dictionary below is keyed by the person id as a string.
        /// </summary>
        private const string UserStateCacheKey = "FeedbackUserState";
        private const string UserRoleCacheKey = "FeedbackUserRole";
        private static readonly TimeSpan UserStateCacheTtl = TimeSpan.FromMinutes(10);
        private static readonly TimeSpan UserRoleCacheTtl = TimeSpan.FromMinutes(5);

        #endregion

        #region Fields

        private readonly API.Common.Repository.Interfaces.IRoleRepository _roleRepository;
        private readonly API.Common.Repository.Interfaces.IPersonRightsRepository _personRightsRepository;
        private readonly API.Common.Repository.Interfaces.IProfileValueRepository _profileValueRepository;
        private readonly API.Common.Service.Interfaces.IActivationKeyService _activationKeyService;
        private readonly IFeedbackFormWidgetRepository _feedbackFormWidgetRepository;
        private readonly ILogger<FeedbackFormWidgetService> _logger;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FeedbackFormWidgetService"/> class.
        /// </summary>
        /// <param name="roleRepository">Role repository.</param>
        /// <param name="personRightsRepository">Person rights repository.</param>
        /// <param name="profileValueRepository">Profile value repository.</param>
        /// <param name="activationKeyService">Activation key service.</param>
        /// <param name="feedbackFormWidgetRepository">Feedback form widget repository.</param>
        /// <param name="logger">Logger instance.</param>
        public FeedbackFormWidgetService(API.Common.Repository.Interfaces.IRoleRepository roleRepository, API.Common.Repository.Interfaces.IPersonRightsRepository personRightsRepository,
            API.Common.Repository.Interfaces.IProfileValueRepository profileValueRepository, API.Common.Service.Interfaces.IActivationKeyService activationKeyService,
            IFeedbackFormWidgetRepository feedbackFormWidgetRepository, ILogger<FeedbackFormWidgetService> logger)
        {
            _roleRepository = roleRepository;
            _personRightsRepository = personRightsRepository;
            _profileValueRepository = profileValueRepository;
            _activationKeyService = activationKeyService;
            _feedbackFormWidgetRepository = feedbackFormWidgetRepository;
            _logger = logger;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the cached feedback form definitions.
        /// </summary>
        /// <returns>List of feedback form definitions.</returns>
        public List<FeedbackFormDefinition> GetCachedDefinitions()
        {
            // Loads through LoadDefinitionsFromDb only when no cached list exists, and falls back
            // to an empty list so callers can enumerate without a null check.
            return CacheUtil.GetOrCreateCachedItem(CacheKey, LoadDefinitionsFromDb, CacheTtl) ?? new List<FeedbackFormDefinition>();
        }

        /// <summary>
        /// Selects the appropriate feedback form for the current request and user.
        /// </summary>
        /// <param name="requestPath">Request path.</param>
        /// <param name="personId">Person identifier.</param>
        /// <param name="userRole">User role information.</param>
        /// <returns>FeedbackFormConfig or null if no form is visible.</returns>
        public FeedbackFormConfig SelectForm(string requestPath, int personId, UserRoleInfo userRole)
        {
            // One timestamp is taken for the whole selection, so every definition is checked
            // against the same instant.
            DateTime now = DateTime.UtcNow;
            var currentVersion = GetCurrentAppVersion();

            // IsFormVisible runs for each cached definition and looks up that person's state for
            // each form id, so the work grows with the number of definitions.
            var visibleForms = GetCachedDefinitions()
                .Where(def => IsFormVisible(def, now, requestPath, userRole, currentVersion, personId))
                .OrderBy(def => def.ToUtc);

            // Ascending ToUtc means the visible form that closes soonest wins; for example, a form
            // ending in two days is picked over one ending in ten.
            FeedbackFormDefinition def = visibleForms.FirstOrDefault();
            if (def == null)
            {
                return null;
            }

            return MapToConfig(def);
        }

        /// <summary>
        /// Determines if a form is visible for the current request and user.
        /// </summary>
        /// <param name="def">Feedback form definition.</param>
        /// <param name="now">Current UTC time.</param>
        /// <param name="requestPath">Request path.</param>
        /// <param name="userRole">User role information.</param>
        /// <param name="currentVersion">Current app version.</param>
        /// <param name="personId">Person identifier.</param>
        /// <returns>True if form is visible; otherwise, false.</returns>
        private bool IsFormVisible(FeedbackFormDefinition def, DateTime now, string requestPath, UserRoleInfo userRole, Version currentVersion, int personId)
        {
            // A null state, meaning no stored profile value, passes this check; only the values 1
            // and 2 hide the form.
            var userState = GetCachedUserFormState(personId, def.Id);
            if (userState == 1 || userState == 2)
            {
                return false;
            }
            // Both bounds are inclusive: a form is visible at exactly FromUtc and exactly ToUtc.
            if (now < def.FromUtc || now > def.ToUtc)
            {
                return false;
            }
            // An empty or missing pattern places no restriction on the path.
            var urlPattern = def.Url?.Pattern;
            if (!string.IsNullOrEmpty(urlPattern))
            {
                try
                {
                    // Matching is case-insensitive and limited to 100 ms. A pattern that does not
                    // match anywhere in the path hides the form, as does a timeout or an invalid
                    // pattern (the ArgumentException case).
                    if (!Regex.IsMatch(requestPath, urlPattern, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(100)))
                        return false;
                }
                catch (RegexMatchTimeoutException)
                {
                    return false;
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }
            if (!string.IsNullOrEmpty(def.FromMimerexVersion) && Version.TryParse(def.FromMimerexVersion, out var minVersion))
            {
                if (currentVersion < minVersion)
                {
                    return false;
                }
            }
            var requiredModules = def.Audience?.RequiredModules;
            if (requiredModules != null && requiredModules.Count > 0)
            {
                // Every listed module must be active; the first one that fails hides the form.
                foreach (var moduleName in requiredModules)
                {
                    // These two names are checked outside the enum: either BaseSD or ServiceDesk
                    // being activated satisfies them.
                    if (moduleName == "SD" || moduleName == "SDCombined")
                    {
                        if (!_activationKeyService.IsModuleActivated(ModuleInfo.ModuleId.BaseSD) && !_activationKeyService.IsModuleActivated(ModuleInfo.ModuleId.ServiceDesk))
                            return false;
                        continue;
                    }
                    // Other names must parse, ignoring case, to a ModuleInfo.ModuleId member; an
                    // unknown name hides the form.
                    if (!Enum.TryParse<ModuleInfo.ModuleId>(moduleName, true, out var parsed))
                        return false;
                    if (!_activationKeyService.IsModuleActivated(parsed))
                        return false;
                }
            }
            var audience = def.Audience;
            if (audience != null)
            {
                bool onlyRequester = audience.OnlyRequester != 0;
                bool solverOnAnyService = audience.SolverOnAnyService != 0;

                // The three audience rules are exclusive and checked in order: OnlyRequester takes
                // precedence over SolverOnAnyService, and role behavior ids are consulted only
                // when neither flag is set.
                if (onlyRequester)
                {
                    if (!userRole.IsRequester) return false;
                }
                else if (solverOnAnyService)
                {
                    if (!userRole.IsSolverOnAnySection) return false;
                }
                else
                {
                    var ids = audience.RoleBehaviorIds;
                    // An empty id list means no role restriction. Otherwise one shared id is
                    // enough; for example, user ids {3, 9} against form ids {9, 12} match on 9.
                    if (ids != null && ids.Count > 0)
                    {
                        bool hasRole = userRole.RoleBehaviorIds.Any(id => ids.Contains(id));
                        if (!hasRole)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Maps a feedback form definition to a widget config.
        /// </summary>
        /// <param name="def">Feedback form definition.</param>
        /// <returns>FeedbackFormConfig instance.</returns>
        public FeedbackFormConfig MapToConfig(FeedbackFormDefinition def)
        {
            // Field names are deduplicated ignoring case, and the first occurrence wins; for
            // example, "Rating" followed by "rating" keeps only the first. Fields with empty names
            // are dropped.
            var fields = new List<FeedbackField>();
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (def.Ui != null && def.Ui.Fields != null)
            {
                foreach (var f in def.Ui.Fields)
                {
                    if (string.IsNullOrEmpty(f.Name)) continue;
                    if (!seen.Add(f.Name)) continue;
                    FeedbackFieldType fieldType = ParseFieldType(f.Type);
                    fields.Add(new FeedbackField
                    {
                        Name = f.Name,
                        Label = f.Label ?? string.Empty,
                        Type = fieldType,
                        Required = f.Required,
                        Options = f.Options
                    });
                }
            }

            // Title falls back to an empty string, while description, button texts and URL pattern
            // stay null when absent.
            string title = def.Ui?.Title ?? string.Empty;
            string? description = def.Ui?.Description;
            string? submitText = def.Ui?.SubmitText;
            string? cancelText = def.Ui?.CancelText;
            string? urlRegex = def.Url?.Pattern;

            return new FeedbackFormConfig
            {
                FormId = def.Id,
                From = def.FromUtc,
                To = def.ToUtc,
                UrlRegex = urlRegex,
                Title = title,
                Description = description,
                SubmitText = submitText,
                CancelText = cancelText,
                Fields = fields
            };
        }

        /// <summary>
        /// Parses a string type to FeedbackFieldType enum.
        /// </summary>
        /// <param name="type">String type.</param>
        /// <returns>FeedbackFieldType value.</returns>
        private static FeedbackFieldType ParseFieldType(string? type)
        {
            // A missing type and any unrecognised name both become TextInput. Matching ignores
            // case, so "TextArea" and "textarea" both map to TextArea.
            if (string.IsNullOrEmpty(type)) return FeedbackFieldType.TextInput;
            switch (type.ToLowerInvariant())
            {
                case "textinput": return FeedbackFieldType.TextInput;
                case "textarea": return FeedbackFieldType.TextArea;
                case "rating5": return FeedbackFieldType.Rating5;
                case "dropdown": return FeedbackFieldType.Dropdown;
                case "checkbox": return FeedbackFieldType.Checkbox;
                default: return FeedbackFieldType.TextInput;
            }
        }

        /// <summary>
        /// Gets the current application version.
        /// </summary>
        /// <returns>Version instance.</returns>
        private static Version GetCurrentAppVersion()
        {
            return AppVersion.Value;
        }

        /// <summary>
        /// Any failure while reading the entry assembly, or a missing assembly or version, yields
        /// 0.0.0.0.
        /// </summary>
        private static Version ResolveAppVersion()
        {
            try
            {
                return Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0, 0, 0);
            }
            catch
            {
                return new Version(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Gets a cached user form state.
        /// </summary>
        /// <param name="personId">Person identifier.</param>
        /// <param name="formId">Form identifier.</param>
        /// <returns>Nullable int state.</returns>
        public int? GetCachedUserFormState(int personId, Guid formId)
        {
            string cacheKey = BuildUserStateKey(personId, formId);
            // On a miss, LoadUserFormState reads the profile value; the entry then lives for
            // UserStateCacheTtl, ten minutes.
            return CacheUtil.GetOrCreateCachedDictionaryItem(UserStateCacheKey, cacheKey, _ => LoadUserFormState(personId, formId), UserStateCacheTtl);
        }

        /// <summary>
        /// Gets a cached user role info.
        /// </summary>
        /// <param name="personId">Person identifier.</param>
        /// <returns>UserRoleInfo instance.</returns>
        public UserRoleInfo? GetCachedUserRole(int personId)
        {
            string cacheKey = personId.ToString();
            // Cached for five minutes per person, with the CacheUtil flag
            // FlushingDialogs_AfterLogon attached to the entry.
            return CacheUtil.GetOrCreateCachedDictionaryItem(UserRoleCacheKey, cacheKey, _ => LoadUserRole(personId), UserRoleCacheTtl, CacheUtil.SpecialCacheFlags.FlushingDialogs_AfterLogon);
        }

        /// <summary>
        /// Loads user role info from the database.
        /// </summary>
        /// <param name="personId">Person identifier.</param>
        /// <returns>UserRoleInfo instance.</returns>
        private UserRoleInfo LoadUserRole(int personId)
        {
            // Solver on a service means having either the delegated or the assigned service
            // section role, which takes two database checks.
            bool isSolverOnAnyService =
                _personRightsRepository.HaveAnySectionRoleDBFetch(personId, API.Common.PersonRights.SectionRoles.delegatedService) ||
                _personRightsRepository.HaveAnySectionRoleDBFetch(personId, API.Common.PersonRights.SectionRoles.assignedService);
            
            bool isSolverOnAnyProject = _personRightsRepository.HaveAnySectionRoleDBFetch(
                personId, API.Common.PersonRights.SectionRoles.pRojectManager);

            // A requester is anyone with none of the three section roles. IsSolverOnAnySection
            // reflects only the service roles, so a project manager with no service role is
            // neither a requester nor a service solver.
            bool isRequester = !isSolverOnAnyService && !isSolverOnAnyProject;

            var roleBehaviorIds = _roleRepository.GetPersonRoleBehaviorIds(personId).ToList();

            return new UserRoleInfo
            {
                IsRequester = isRequester,
                IsSolverOnAnySection = isSolverOnAnyService,
                RoleBehaviorIds = roleBehaviorIds
            };
        }

        /// <summary>
        /// Invalidates the cached user form state.
        /// </summary>
        /// <param name="personId">Person identifier.</param>
        /// <param name="formId">Form identifier.</param>
        public void InvalidateUserFormState(int personId, Guid formId)
        {
            string cacheKey = BuildUserStateKey(personId, formId);
            // Removes only this person-form entry, so the next GetCachedUserFormState call reloads
            // from profile values instead of returning the cached state.
            CacheUtil.RemoveCachedDictionaryItem<string, int?>(UserStateCacheKey, cacheKey, UserStateCacheTtl);
        }

        /// <summary>
        /// Saves a feedback response to the database.
        /// </summary>
        /// <param name="formId">Form identifier.</param>
        /// <param name="personId">Person identifier.</param>
        /// <param name="answers">Answers dictionary.</param>
        public void SaveResponse(Guid formId, int personId, IReadOnlyDictionary<string, string> answers)
        {
            // The answers dictionary is serialized as a JSON object of name-to-value strings, and
            // the repository receives that string.
            string answersJson = JsonSerializer.Serialize(answers);
            _feedbackFormWidgetRepository.SaveResponse(formId, personId, answersJson);
        }

        /// <summary>
        /// Builds a cache key for user state.
        /// </summary>
        /// <param name="personId">Person identifier.</param>
        /// <param name="formId">Form identifier.</param>
        /// <returns>Cache key string.</returns>
        private static string BuildUserStateKey(int personId, Guid formId)
        {
            // Includes the person id because all people share one cache dictionary; the profile
            // key in LoadUserFormState omits it because profile values are already per person.
            return $"FeedbackFormState_{personId}_{formId}";
        }

        /// <summary>
        /// Loads user form state from profile values.
        /// </summary>
        /// <param name="personId">Person identifier.</param>
        /// <param name="formId">Form identifier.</param>
        /// <returns>Nullable int state.</returns>
        private int? LoadUserFormState(int personId, Guid formId)
        {
            string profileKey = $"FeedbackFormState_{formId}";
            ProfileValue profileValue = _profileValueRepository.Get(personId, profileKey, false);
            // Yields null when the person has no stored value for this form, which IsFormVisible
            // treats as "show".
            return profileValue?.IntValue;
        }

        /// <summary>
        /// Loads feedback form definitions from the database.
        /// </summary>
        /// <returns>List of feedback form definitions.</returns>
        private List<FeedbackFormDefinition> LoadDefinitionsFromDb()
        {
            try
            {
                // Any exception from reading or mapping is logged and the method returns an empty
                // list, so callers then see no forms.
                var rows = _feedbackFormWidgetRepository.LoadFormDefinitionsFromDb();

                var result = new List<FeedbackFormDefinition>();
                foreach (var row in rows)
                {
                    var def = MapDbRowToDefinition(row);
                    if (def != null)
                        result.Add(def);
                }
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to load feedback form definitions from database.");
                return new List<FeedbackFormDefinition>();
            }
        }

        /// <summary>
        /// Maps a database row to a feedback form definition.
        /// </summary>
        /// <param name="row">FeedbackForm database row.</param>
        /// <returns>FeedbackFormDefinition instance.</returns>
        private static FeedbackFormDefinition? MapDbRowToDefinition(Mimerex.API.Common.Model.Database.FeedbackForm row)
        {
            List<FeedbackFormField> fields = new List<FeedbackFormField>();
            // Missing or malformed field JSON leaves the form with no fields; deserialization
            // errors are swallowed.
            if (!string.IsNullOrEmpty(row.FieldsJson))
            {
                try
                {
                    fields = JsonSerializer.Deserialize<List<FeedbackFormField>>(row.FieldsJson) ?? fields;
                }
                catch { }
            }

            var roleBehaviorIds = ParseIntList(row.RoleBehaviorIds);
            var requiredModules = ParseStringList(row.RequiredModules);

            var def = new FeedbackFormDefinition
            {
                Id = row.Guid,
                FromUtc = row.FromDate,
                ToUtc = row.ToDate,
                Url = (!string.IsNullOrEmpty(row.UrlPattern)) ? new FeedbackFormUrl { Pattern = row.UrlPattern } : null,
                Audience = new FeedbackFormAudience
                {
                    RoleBehaviorIds = roleBehaviorIds,
                    OnlyRequester = (row.ShowOnlyToRequester != false) ? 1 : 0,
                    SolverOnAnyService = (row.ShowToAllSolvers != false) ? 1 : 0,
                    RequiredModules = requiredModules
                },
                Ui = new FeedbackFormUi
                {
                    Title = row.Title,
                    Description = row.Description,
                    SubmitText = row.SubmitButtonText,
                    CancelText = row.CancelButtonText,
                    Fields = fields
                }
            };
            return def;
        }

        /// <summary>
        /// Parses a comma-separated string into a list of strings.
        /// </summary>
        /// <param name="value">Comma-separated string.</param>
        /// <returns>List of strings.</returns>
        private static List<string> ParseStringList(string? value)
        {
            if (string.IsNullOrEmpty(value)) return new List<string>();
            // Splits on commas, trims each part and drops empty ones; for example, " A, ,B "
            // becomes ["A", "B"].
            return value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
        }

        /// <summary>
        /// Parses a comma-separated string into a list of integers.
        /// </summary>
        /// <param name="value">Comma-separated string.</param>
        /// <returns>List of integers.</returns>
        private static List<int> ParseIntList(string? value)
        {
            var list = new List<int>();
            foreach (var part in ParseStringList(value))
            {
                // Parts that are not integers are skipped silently; for example, "3,x,7" gives [3,
                // 7].
                if (int.TryParse(part, out int id)) list.Add(id);
            }
            return list;
        }

        #endregion
    }
}
