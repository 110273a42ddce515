/*
 * Manages stored custom applications and their scripts, and synchronizes certified applications
 * with a remote add-in web service. A sync first posts the installed certified apps to a status
 * endpoint. For each returned entry it then either deletes the local app or downloads its XML
 * package and imports it. Import compares versions with any existing app found by unique id or
 * name, clears its old scripts, saves the app through UpdateOrCreate in import mode, reinserts the
 * scripts and registers advanced settings as custom properties. Failures of the HTTP calls and of
 * parsing their responses are logged and turned into empty or null results.
 */
namespace Mimerex.API.Common.Service
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Xml.Serialization;

    using Mimerex.API.Common.Exceptions;
    using Mimerex.API.Common.Model.CustomApps;
    using Mimerex.API.Common.Model.Database;
    using Mimerex.API.Common.Model.CustomApps.XmlModels;
    using Mimerex.API.Common.Repository.Interfaces;
    using Mimerex.API.Common.Service.Interfaces;
    using Mimerex.Global;

    using Newtonsoft.Json;

    internal class ApplicationService : ServiceBase, IApplicationService
    {
        private IApplicationRepository applicationRepository;
        private IScriptRepository scriptRepository;
        private readonly IPropertyRepository propertyRepository;
        private readonly IHttpClientFactory httpClientFactory;

        public ApplicationService(IApplicationRepository applicationRepository, IScriptRepository scriptRepository,
            IPropertyRepository propertyRepository, IHttpClientFactory httpClientFactory)
        {
            this.applicationRepository = applicationRepository;
            this.scriptRepository = scriptRepository;
            this.propertyRepository = propertyRepository;
            this.httpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// Inserts when no app matches and the model has id 0, otherwise updates. Outside import
        /// mode a new app gets a fresh GUID and version 1, and an update bumps the stored version
        /// and keeps the stored unique id and advanced settings. This means callers cannot change
        /// those three values through this path.
        /// </summary>
        public void UpdateOrCreate(App appModel, bool isImport = false)
        {
            if (appModel == null)
            {
                throw new ArgumentNullException(nameof(appModel));
            }

            // Passes no id, so the lookup relies on the model's unique id and name.
            var existingApp = this.applicationRepository.GetExistingApp(null, appModel.UniqueId, appModel.Name);

            // A match carrying another id means the unique id or name already belongs to a
            // different record.
            if (existingApp != null && existingApp.id != appModel.id)
            {
                throw new InvalidOperationException($"Application with name {appModel.Name} already exists");
            }

            // Both conditions are needed: a model with a nonzero id and no match falls through to
            // the update path instead.
            if (existingApp == null && appModel.id == 0)
            {
                // Imports keep the unique id and version from the package, which Import's later
                // version comparisons depend on.
                if (!isImport)
                {
                    appModel.UniqueId = Guid.NewGuid();
                    appModel.Version = 1;
                }

                this.applicationRepository.Insert(appModel);
                Log.Trace("Application {Name}/{UniqueId} (v. {Version}) was updated.", appModel.Name, appModel.UniqueId, appModel.Version);
                return;
            }

            // Version is derived from the stored row: a stored version 3 is saved as 4.
            if (!isImport)
            {
                var app = this.applicationRepository.GetById(appModel.id);
                appModel.Version = app.Version + 1;
                appModel.AdvancedSettings = app.AdvancedSettings;
                appModel.UniqueId = app.UniqueId;
            }
            
            this.applicationRepository.Update(appModel);
            Log.Trace("Application {Name}/{UniqueId} (v. {Version}) was updated.", appModel.Name, appModel.UniqueId, appModel.Version);
        }

        /// <summary>
        /// Returns only the entries that were downloaded and imported, each with Id set to the
        /// local app id; delete entries and failed entries are left out. Each entry has its own try
        /// block, so one failing app does not stop the rest.
        /// </summary>
        public async Task<List<RemoteApplication>> SyncCertifiedAppsAsync(
            CancellationToken cancellationToken = default)
        {
            // ask server for changes
            List<RemoteApplication> remoteApplications = await this.GetCertifiedAppsStatusAsync(cancellationToken);

            var result = new List<RemoteApplication>();

            if (remoteApplications != null)
            {
                foreach (var app in remoteApplications)
                {
                    if (app.Delete)
                    {
                        try
                        {
                            // An empty Guid is passed as no unique id, leaving the name as the
                            // lookup key.
                            Guid? uniqueId = app.UniqueId != Guid.Empty ? app.UniqueId : null;
                            App modelApp =
                                this.applicationRepository.GetExistingApp(null, uniqueId, app.Name);
                            if (modelApp != null)
                            {
                                // Delete removes the app's scripts before the app row.
                                this.Delete(modelApp.id);
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Error($"Application delete error {e}");
                        }

                        continue;
                    }

                    try
                    {
                        // A null result means the download or parse failed and was already logged,
                        // so the entry is skipped silently here.
                        var model = await this.DownloadFromServer(app.UniqueId, app.FileName);
                        if (model != null)
                        {
                            // Import throws when the local copy has the same or a newer version;
                            // that lands in the catch below and is logged as an install or update
                            // error.
                            app.Id = this.Import(model.App, model.Scripts).GetValueOrDefault();
                            result.Add(app);
                        }
                    }
                    catch (Exception e)
                    {
                        if (app.Install)
                        {
                            Log.Error($"Application install error {e}");
                        }
                        else
                        {
                            Log.Error($"Application update error {e}");
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Fetches one application package as XML and maps its application and scripts to database
        /// models. It returns null on a non-success status or on any exception during the request
        /// or parsing.
        /// </summary>
        private async Task<DownloadedApplication> DownloadFromServer(
            Guid? uniqueId, string fileName, CancellationToken cancellationToken = default)
        {
            var baseUrl = this.propertyRepository.AddinWebUrl.Value.TrimEnd('/');
            // Trailing slashes were trimmed so the path joins with exactly one slash, so a base
            // ending in "/addin/" becomes "/addin/api/...". The file name is escaped, and the
            // Guid's string form needs no escaping.
            var endpoint = baseUrl + $"/api/applications/Application?uniqueId={uniqueId}&fileName={Uri.EscapeDataString(fileName)}";

            Log.Trace(@"Calling: {Endpoint}", endpoint);

            using (var httpClient = this.httpClientFactory.CreateClient())
            {
                var scripts = new List<Script>();
                var appModel = new App();

                HttpResponseMessage response;

                try
                {
                    response = await httpClient.GetAsync(endpoint, cancellationToken);

                    if (!response.IsSuccessStatusCode)
                    {
                        Log.Error(
                            $"Remote responded with {(int)response.StatusCode} {response.ReasonPhrase} for application {uniqueId} / {fileName}.");
                        return null;
                    }

                    var apiResponse = await response.Content.ReadAsStringAsync(cancellationToken);

                    using (var stringReader = new StringReader(apiResponse))
                    {
                        var xmlDataModel = new XmlSerializer(typeof(MimerexApplicationXmlModel));
                        MimerexApplicationXmlModel xmlModel = xmlDataModel.Deserialize(stringReader) as MimerexApplicationXmlModel;
                        if (xmlModel?.Applications != null || xmlModel.Applications.Any())
                        {
                            // Prefers the application whose unique id equals the requested one; if
                            // none matches, it takes the first entry.
                            var app = xmlModel.Applications.FirstOrDefault(a => a.UniqueId.HasValue && a.UniqueId == uniqueId) ?? xmlModel.Applications.First();
                            // The advanced settings array is stored as JSON text, or null when
                            // missing or empty; Import later deserializes this text into settings.
                            appModel = new App
                            {
                                UniqueId = app.UniqueId,
                                Version = app.Version,
                                Name = app.Name,
                                Description = app.Description,
                                AdvancedSettings = app.AdvancedSettings != null && app.AdvancedSettings.Length > 0
                                    ? JsonConvert.SerializeObject(app.AdvancedSettings)
                                    : null,
                            };
                            if (app.Scripts != null && app.Scripts.Length > 0)
                            {
                                foreach (var script in app.Scripts)
                                {
                                    // Null script code becomes an empty string before its line
                                    // endings are normalized.
                                    scripts.Add(new Script
                                    {
                                        Code = StringLib.NormalizeLineEndings(script.Code ?? string.Empty),
                                        Name = script.Name,
                                        IsLibCode = script.IsLibCode,
                                        Codesign = script.Codesign,
                                    });
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error($"Error getting remote application: {e}");
                    return null;
                }

                // The scripts carry no app id yet; Import assigns it when inserting them.
                return new DownloadedApplication(appModel, scripts);
            }
        }

        public async Task<IEnumerable<App>> GetInstalledCertifiedAppsAsync(
            CancellationToken cancellationToken = default)
        {
            return await this.applicationRepository.GetInstalledCertifiedAppsAsync(cancellationToken);
        }

        /// <summary>
        /// Posts the locally installed certified apps, with this assembly's version and a null
        /// tenant, as JSON to the status endpoint, and returns the deserialized list of changes. It
        /// returns an empty list when the add-in URL is blank, the call throws, the status is not
        /// success, or the body is empty or unparsable. A body of JSON null yields null, which
        /// SyncCertifiedAppsAsync checks for.
        /// </summary>
        public async Task<List<RemoteApplication>> GetCertifiedAppsStatusAsync(
            CancellationToken cancellationToken = default)
        {
            var changes = new List<RemoteApplication>();

            Log.Trace("Called.");

            // Get installed certified apps from DB
            var installedQuery = await this.applicationRepository.GetInstalledCertifiedAppsAsync(cancellationToken);

            // Get remote configuration
            var urlFileString = this.propertyRepository.AddinWebUrl.Value;
            if (string.IsNullOrWhiteSpace(urlFileString))
            {
                Log.Trace("AddinWebUrl property is empty. Aborting sync.");
                return changes;
            }

            urlFileString = urlFileString.TrimEnd('/');
            var endpoint = urlFileString + "/api/applications/ApplicationsStatus";

            // Build request object
            Version mimerexVersion = Assembly.GetExecutingAssembly().GetName().Version;
            // Apps without a unique id are reported with Guid.Empty.
            var requestModel = new UsedApplications
            {
                MimerexVersion = mimerexVersion,
                TenantId = null,
                Installed = installedQuery.Select(a => new RemoteApplication
                    {
                        UniqueId = a.UniqueId ?? Guid.Empty,
                        Name = a.Name,
                        Version = a.Version,
                    })
                    .ToList(),
            };

            // POST and deserialize response
            using (var httpClient = this.httpClientFactory.CreateClient())
            {
                HttpResponseMessage response;
                // Only sending the request is guarded here; reading and parsing the body have
                // their own guard below, so each failure gets its own log message.
                try {
                    var jsonBody = JsonConvert.SerializeObject(requestModel);

                    using (var content = new StringContent(jsonBody, Encoding.UTF8, "application/json"))
                    {
                        response = await httpClient.PostAsync(endpoint, content, cancellationToken);
                    }
                }
                catch (Exception e) {
                    Log.Error($"Error calling remote applications info endpoint: {e}");
                    return changes;
                }

                if (!response.IsSuccessStatusCode)
                {
                    Log.Error($"Remote responded with {(int)response.StatusCode} {response.ReasonPhrase}.");
                    return changes;
                }

                try
                {
                    var responseString = await response.Content.ReadAsStringAsync(cancellationToken);
                    if (string.IsNullOrWhiteSpace(responseString))
                    {
                        Log.Trace("Empty response body for ApplicationsInfo.");
                        return changes;
                    }

                    changes = JsonConvert.DeserializeObject<List<RemoteApplication>>(responseString);
                }
                catch (Exception e)
                {
                    Log.Error($"Failed to deserialize ApplicationsInfo response: {e}");
                    return changes;
                }
            }

            return changes;
        }

        /// <summary>
        /// Throws rather than returning null, so callers can use the result directly.
        /// </summary>
        public App GetById(int appId)
        {
            var app = this.applicationRepository.GetById(appId);

            if (app == null)
            {
                throw new InvalidOperationException($"Application with {nameof(appId)}: {appId} not found.");
            }

            return app;
        }
        
        /// <summary>
        /// Requires a unique id or a non-empty name; an id alone is rejected before the repository
        /// is asked.
        /// </summary>
        public App GetExistingApp(int? id, Guid? uniqueId, string name)
        {
            if (!uniqueId.HasValue && string.IsNullOrEmpty(name))
            {
                throw new ArgumentException($"Either uniqueId or name must be provided.");
            }

            return this.applicationRepository.GetExistingApp(id, uniqueId, name);
        }

        /// <summary>
        /// Writes only when the enabled flag actually changes, so a repeated call with the same
        /// value causes no update.
        /// </summary>
        public void AllowOrBlock(int appId, bool allow)
        {
            Log.Trace("{AppId} {Allow}", appId, allow);

            var app = this.applicationRepository.GetById(appId);

            if (app == null)
            {
                throw new InvalidOperationException($"Application with {nameof(appId)}: {appId} not found.");
            }

            if (app.IsEnabled != allow)
            {
                app.IsEnabled = allow;
                this.applicationRepository.Update(app);
            }
        }

        /// <summary>
        /// Scripts are deleted first, so no script remains tied to the removed app id.
        /// </summary>
        public void Delete(int appId)
        {
            var app = this.applicationRepository.GetById(appId);

            if (app == null)
            {
                throw new InvalidOperationException($"Application with {nameof(appId)}: {appId} not found.");
            }

            this.scriptRepository.DeleteScriptsByAppId(appId);
            this.applicationRepository.Delete(app);

            Log.Trace("Application {Name}/{UniqueId} (v. {Version}) was deleted.", app.Name, app.UniqueId, app.Version);
        }

        public void UpdateVersionByScriptId(int scriptId)
        {
            Log.Trace("{ScriptId}", scriptId);

            this.applicationRepository.UpdateVersionByScriptId(scriptId);
        }

        /// <summary>
        /// Version rule: a stored version higher than the incoming one raises
        /// ApplicationNewerVersionException, an equal one raises ApplicationSameVersionException,
        /// and only a lower one is replaced. For example, stored 2 and incoming 3 deletes the
        /// stored scripts and saves the app as version 3, while stored 3 and incoming 3 throws.
        /// Returns model.id as left by UpdateOrCreate.
        /// </summary>
        public int? Import(App model, IEnumerable<Script> scripts)
        {
            if (model == null)
            {
                throw new InvalidOperationException("Error during application import");
            }

            var existApp = this.applicationRepository.GetExistingApp(null, model.UniqueId, model.Name);
            
            if (existApp != null)
            {
                // Taking the existing id lets UpdateOrCreate's own lookup match this same record,
                // so its conflict check passes and it takes the update path.
                model.id = existApp.id;

                if (existApp.Version > model.Version)
                {
                    throw new ApplicationNewerVersionException();
                }

                if (existApp.Version == model.Version)
                {
                    throw new ApplicationSameVersionException();
                }

                // The imported script set replaces the old one entirely.
                this.scriptRepository.DeleteScriptsByAppId(existApp.id);
            }
            else
            {
                // Forces UpdateOrCreate's insert path, whatever id the model arrived with.
                model.id = 0;
            }

            // Import mode keeps the model's unique id, version and advanced settings instead of
            // taking them from the stored row.
            this.UpdateOrCreate(model, true);

            foreach (var script in scripts)
            {
                // Resetting the id and setting the new owner makes each script insert as a new row
                // belonging to this app.
                script.id = 0;
                script.AppId = model.id;
                script.Code = StringLib.NormalizeLineEndings(script.Code);

                this.scriptRepository.Insert(script);
            }

            // Each setting name not yet in AdditionalEditableProperties is appended with a leading
            // semicolon, and its value is stored only when no custom property of that name exists,
            // so an import never overwrites a value already set. For example, an existing list "A"
            // with settings A and B ends as "A;B".
            if (!string.IsNullOrEmpty(model.AdvancedSettings))
            {
                var settings = JsonConvert.DeserializeObject<List<global::Mimerex.API.Common.Model.AdvancedSetting>>(model.AdvancedSettings);
                if (settings != null && settings.Any())
                {
                    var strAdditionalEditableProperties = string.Empty;
                    
                    var additionalEditableProperties = this.propertyRepository.AdditionalEditableProperties.Value;

                    foreach (var setting in settings)
                    {
                        if (!additionalEditableProperties.Contains(setting.Name))
                        {
                            strAdditionalEditableProperties += ";" + setting.Name;
                        }

                        if (!this.propertyRepository.GetCustomPropertyValue(setting.Name).Exists)
                        {
                            this.propertyRepository.InsertOrUpdateCustomProperty<string>(setting.Name, setting.Value);
                        }
                    }

                    if (!string.IsNullOrEmpty(strAdditionalEditableProperties))
                        this.propertyRepository.AdditionalEditableProperties.Value += strAdditionalEditableProperties;
                }
            }

            return model.id;
        }
    }
}
