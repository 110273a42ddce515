/*
 * Loads, compiles, exports and imports applications together with their scripts. GetById combines
 * the application record with its scripts. LoadApp wraps that result in a single-application XML
 * model for export. Import reverses the process: it maps the first application and its scripts,
 * imports them, then compiles each script. MapAdvancedSettings fills advanced-setting values from
 * the property repository, while the script repository, script service and compiler provider are
 * created in field initializers instead of being injected.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Internal;
using Mimerex.Apps;
using Mimerex.WebApp.Mappers.Common;
using Mimerex.WebApp.Models.Admin.Applications;
using Mimerex.WebApp.Models.Admin.Settings;
using Mimerex.WebApp.Repository.Common;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using Resource = Mimerex.WebApp.Resources.Localization;

namespace Mimerex.WebApp.Service.Common
{
    public class AppService : IAppService
    {
        private IPropertyRepository propertyRepository;
        public IScriptRepository scriptRepository = new ScriptRepository();
        public IScriptService scriptService = new ScriptService();
        public ICompilerProvider compilerProvider = new CompilerProvider();
        /// <summary>
        /// Asks the provider for a compiler on each access.
        /// </summary>
        private ICompiler Compiler => compilerProvider.GetCompiler();
        public AppService(IPropertyRepository propertyRepository)
        {
            this.propertyRepository = propertyRepository;
        }

        /// <summary>
        /// An unknown id does not return null. It returns a model whose Name holds the "record does
        /// not exist" text, with no scripts loaded.
        /// </summary>
        public AppModel GetById(int appId)
        {
            var app = Application.GetById(appId);

            if (app == null)
            {
                return new AppModel()
                {
                    Name = Resource.RecordDoesNotExist
                };
            }

            AppModel result = ApplicationMapper.ToAppModel(app);
            
            var scripts = scriptRepository.GetByAppId(appId);
            result.Scripts = scripts;

            return result;
        }

        public void Compile(int appId)
        {
            Compiler.CompileApp(appId);
        }

        public MimerexApplicationXmlModel LoadApp(int appId)
        {
            var appModel = GetById(appId);

            var application = MapToApplicationXmlModel(appModel, appId);
            var wrapper = new MimerexApplicationXmlModel()
            {
                Applications = new List<ApplicationXmlModel>(1) { application }
            };

            return wrapper;

        }

        /// <summary>
        /// Returns null when the wrapper has no applications. Only the first application is
        /// imported and any others are ignored. Scripts are compiled after the import has produced
        /// the new id.
        /// </summary>
        public int? Import(MimerexApplicationXmlModel xml)
        {
            if (xml.Applications is null || xml.Applications.Count == 0)
            {
                return null;
            }

            var first = xml.Applications.First();
            var app = ApplicationMapper.ToApp(first);
            var scripts = MapScripts(first.Scripts);

            var newAppId = Application.Import(app, scripts.ToList());
            foreach (var item in scripts)
            {
                scriptService.Compile(item);
            }

            return newAppId;
        }

        private static ApplicationXmlModel MapToApplicationXmlModel(AppModel app, int appId)
        {
            var application = new ApplicationXmlModel()
            {
                id = appId,
                Name = app.Name,
                Description = app.Description,
                Version = app.Version,
                UniqueId = app.UniqueId == System.Guid.Empty ? null : app.UniqueId,
                Scripts = app.Scripts.Select(item => new ScriptXmlModel()
                {
                    id = item.id,
                    Name = item.Name,
                    Code = item.Code,
                    IsLibCode = item.IsLibCode,
                    Codesign = item.Codesign,
                }).ToArray()
            };

            if (!string.IsNullOrEmpty(app.AdvancedSettings))
            {
                // AdvancedSettings holds JSON text, which is turned into an array of setting
                // entries for the XML model.
                application.AdvancedSettings = JsonConvert.DeserializeObject<List<SettingsXmlModel>>(app.AdvancedSettings).ToArray();
            }

            return application;
        }


        private static IList<Script> MapScripts(ScriptXmlModel[] source) 
        {
            // A null or empty array becomes an empty list, so Import still runs for an application
            // without scripts.
            if (source is null || source.Length == 0)
            {
                return new List<Script>();
            }
            return source.Select(s => new Script()
            {
                id = s.id,
                Name = s.Name,
                Code = s.Code,
                IsLibCode = s.IsLibCode,
                Codesign = s.Codesign
            }).ToList();
        }

        /// <summary>
        /// Blank JSON gives an empty list. Each setting's Value is replaced by the current value of
        /// the editable property whose DbName matches its Name, or null when none matches, so
        /// values stored in the JSON are not kept.
        /// </summary>
        public List<AdvancedSetting> MapAdvancedSettings(string advancedSettingsJson)
        {
            var lines = string.IsNullOrWhiteSpace(advancedSettingsJson)
                ? new List<AdvancedSetting>()
                : JsonConvert.DeserializeObject<List<AdvancedSetting>>(advancedSettingsJson);

            foreach (var prop in lines)
            {
                prop.Value = AdvancedModel.EditableProperties
                    .FirstOrDefault(p => p.DbName == prop.Name)?
                    .GetPropertyValue(propertyRepository);
            }

            return lines;
        }
    }
}
