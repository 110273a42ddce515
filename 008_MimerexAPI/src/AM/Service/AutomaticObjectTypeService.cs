/*
 * Picks an object type (class code) for an imported device from its chassis type, hostname or
 * model, using rule sets that are built once and kept in a cache. AutomaticObjectTypeService
 * builds a Settings object. When the stored property is empty, it loads each rule set from the
 * certified-app settings or falls back to defaults, then disables that app and saves the result
 * back to the property. Otherwise it deserializes the stored JSON. ModelSettings converts between
 * object type names and class codes through the cached object type list, so that list must already
 * be cached before its setter, getter or Load run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.AM.Service;

/// <summary>
/// Model rules stored as regex pattern to numeric class code, exposed to JSON as pattern to object
/// type name.
/// </summary>
internal class ModelSettings
{
    [JsonInclude]
    public bool Enabled { get; set; }

    [JsonIgnore]
    private Dictionary<string, int> InternalMap = [];
    
    [JsonIgnore]
    public List<string> Warnings { get; private set; } = [];

    [JsonInclude]
    public Dictionary<string, string> RegExMap
    {
        get
        {
            // Throws when the shared list is not in the cache, so reading this property needs
            // CachedObjectTypeList to have run first.
            if (!CacheUtil.TryGetFromCache(AutomaticObjectTypeService.ObjectTypeListCacheName, out IEnumerable<ObjectClass> cachedObjectTypes))
                throw new Exception("Error getting object type list from cache");

            var frontendMap = new Dictionary<string, string>();
            
            // Maps the stored class code back to the object type name
            foreach (var row in InternalMap)
            {
                frontendMap.Add(row.Key ?? "", 
                    cachedObjectTypes
                        .Where(x => (int)x.ClassCode == row.Value)
                        .Select(x => x.Name)
                        .FirstOrDefault()
                );
            }
            return frontendMap;
        }
        set 
        {
            InternalMap.Clear();
            Load(value, Name);
        }
    }

    public static string CertifiedAppSettingsName => "AutomaticObjectTypeChange.ModelRegExMap";
    private static string Name => "ModelRules";

    /// <summary>
    /// Returns false on empty input or the literal "null", so the caller falls back to LoadDefault.
    /// Otherwise it enables the rules even if every entry was skipped.
    /// </summary>
    public bool LoadFromCertifiedApp(string jsonData)
    {
        if (string.IsNullOrEmpty(jsonData) || jsonData == "null")
            return false;

        var customMap = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonData);
        
        Load(customMap, CertifiedAppSettingsName); 
        
        Enabled = true;
        return true;
    }

    internal void Load(Dictionary<string, string> dict, string optName)
    {
        if (!CacheUtil.TryGetFromCache(AutomaticObjectTypeService.ObjectTypeListCacheName, out IEnumerable<ObjectClass> cachedObjectTypes))
            throw new Exception("Error getting object type list from cache");

        foreach (var item in dict)
        {
            // With no name match, FirstOrDefault gives the enum's default, which casts to 0.
            var classCode = cachedObjectTypes
                .Where(x => x.Name == item.Value)
                .Select(x => x.ClassCode)
                .FirstOrDefault();
            
            // Rejects unmatched names and any non-positive code, so a stored 0 never means a real
            // type.
            if ((int)classCode > 0)
            {
                InternalMap.Add(item.Key, (int)classCode);
            }
            else
            {
                // Skipped entries are only collected here; ReportWarnings on the owning Settings
                // writes them out.
                Warnings.Add($"Unknown object type '{item.Value}' in option '{optName}' in 'AM.NewImportedDeviceObjectType' setting. This line was skipped.");
            }
        }
    }

    /// <summary>
    /// Keys act as case-insensitive regex patterns, so a plain word matches anywhere in the model
    /// string. For example, "HP EliteBook 840" matches "elitebook".
    /// </summary>
    public void LoadDefault()
    {
        var internalDefault = new Dictionary<string, tblClass.ClassCode>()
        {
            { "elitebook", tblClass.ClassCode.ComputerNotebook },
            { "elitedesk", tblClass.ClassCode.ComputerNotebook },
            { "ipad", tblClass.ClassCode.Tablet },
            { "latitude", tblClass.ClassCode.ComputerNotebook },
            { "macbook", tblClass.ClassCode.ComputerNotebook },
            { "optiplex", tblClass.ClassCode.Computer },
            { "poweredge", tblClass.ClassCode.ComputerServer },
            { "precision", tblClass.ClassCode.ComputerNotebook },
            { "probook", tblClass.ClassCode.ComputerNotebook },
            { "prodesk", tblClass.ClassCode.ComputerServer },
            { "proliant", tblClass.ClassCode.ComputerServer },
            { "thinkpad", tblClass.ClassCode.ComputerNotebook },
            { "vmware", tblClass.ClassCode.ComputerVirtual },
            { "virtual", tblClass.ClassCode.ComputerVirtual },
            { "workstation", tblClass.ClassCode.Computer },
            { "xps", tblClass.ClassCode.ComputerNotebook },
            { "zbook", tblClass.ClassCode.ComputerNotebook }
        };

        foreach (var item in internalDefault)
            InternalMap.Add(item.Key, (int)item.Value);

        Enabled = true;
    }

    /// <summary>
    /// Tries the patterns in dictionary enumeration order and returns the first match's code, or 0
    /// when none match. "VMware Virtual Platform" matches both "vmware" and "virtual", which map to
    /// the same code. A malformed pattern throws when the Regex is constructed.
    /// </summary>
    public int GetObjectTypeId(string model)
    {
        int id = 0;
        foreach (string ruleKey in InternalMap.Keys)
        {
            Regex regex = new(ruleKey, RegexOptions.IgnoreCase);
            if (regex.IsMatch(model))
            {
                id = InternalMap[ruleKey];
                break;
            }
        }
        return id;
    }
}
    
    internal class AutomaticObjectTypeService : ServiceBase, IAutomaticObjectTypeService
    {
        private readonly IPropertyRepository propertyRepository;
        private readonly IComputerRepository computerRepository;
        private readonly IObjectClassRepository objectClassRepository;
        private readonly ITenantLogService tenantLogService;
        /// <summary>
        /// Shared cache key, so ModelSettings reads the same list this service caches.
        /// </summary>
        public static string ObjectTypeListCacheName = "ObjectTypeList";
        
        public AutomaticObjectTypeService(IPropertyRepository propertyRepository, IComputerRepository computerRepository, IObjectClassRepository objectClassRepository, ITenantLogService tenantLogService)
        {
            this.propertyRepository = propertyRepository;
            this.computerRepository = computerRepository;
            this.objectClassRepository = objectClassRepository;
            this.tenantLogService = tenantLogService;
        }

        /// <summary>
        /// Loads the object types from the repository only when the cache lacks them.
        /// </summary>
        private IEnumerable<ObjectClass> CachedObjectTypeList()
        {
            return CacheUtil.GetOrCreateCachedItem(ObjectTypeListCacheName, delegate
            {
                return objectClassRepository.GetTypes();
            }, 30);
        }
        
        /// <summary>
        /// Rebuilds the settings only when the cache entry is missing. A null result, caused by an
        /// empty type list, becomes an exception in GetAutomaticDeviceTypeId.
        /// </summary>
        private Settings CachedSettings
        {
            get
            {
                return CacheUtil.GetOrCreateCachedItem("AutomaticObjectTypeSettings", delegate
                {
                    // This call also fills the object-type cache that ModelSettings.Load and
                    // RegExMap depend on.
                    if (!CachedObjectTypeList().Any())
                        return null;

                    string json = propertyRepository.AM_NewImportedDeviceObjectType.Value;
                    Settings rules = null;

                    // No stored settings yet: each rule set comes from the certified app's JSON,
                    // or from built-in defaults when that JSON is missing.
                    if (string.IsNullOrEmpty(json))
                    {
                        rules = new Settings
                        {
                            ChassisTypesRules = new ChassisTypesSettings(),
                            HostnameRules = new HostnameSettings(),
                            ModelRules = new ModelSettings()
                        };
                        
                        json = computerRepository.GetAutomaticObjectTypeChangePropertySettings(ChassisTypesSettings.CertifiedAppSettingsName);
                        if (!rules.ChassisTypesRules.LoadFromCertifiedApp(json))
                            rules.ChassisTypesRules.LoadDefault();

                        json = computerRepository.GetAutomaticObjectTypeChangePropertySettings(HostnameSettings.CertifiedAppSettingsName);
                        if (!rules.HostnameRules.LoadFromCertifiedApp(json))
                            rules.HostnameRules.LoadDefault();

                        json = computerRepository.GetAutomaticObjectTypeChangePropertySettings(ModelSettings.CertifiedAppSettingsName);
                        if (!rules.ModelRules.LoadFromCertifiedApp(json))
                            rules.ModelRules.LoadDefault();
                        
                        // The certified app is disabled only after its settings have been copied
                        // into the rules.
                        int id = computerRepository.GetIdOfAutomaticObjectTypeChangeApp();
                        if (id > 0)
                            computerRepository.DisableAutomaticObjectTypeChangeApp(id);
                        
                        // Persisting the rules means later rebuilds take the deserialize branch
                        // instead.
                        propertyRepository.AM_NewImportedDeviceObjectType.Value = Newtonsoft.Json.JsonConvert.SerializeObject(rules);
                    }
                    else
                    {
                        var options = new JsonSerializerOptions
                        {
                            PropertyNameCaseInsensitive = true, 
                        };
                        // Deserializing ModelSettings runs the RegExMap setter, which converts
                        // type names to class codes.
                        rules = JsonSerializer.Deserialize<Settings>(json, options);
                    }

                    // Runs on every rebuild, so warnings repeat each time the cached settings
                    // expire.
                    rules.ReportWarnings(tenantLogService);
                    return rules;

                }, 5);
            }
        }
        
        /// <summary>
        /// Checks the rules in priority order and keeps the first non-zero id. Chassis type runs
        /// only when its id is above 0; hostname and model run only when non-empty and that rule
        /// set is enabled. With default model rules, chassisTypesId 0, and a hostname with no
        /// match, model "Latitude 5420" yields the ComputerNotebook code. Returns 0 when nothing
        /// matches.
        /// </summary>
        public int GetAutomaticDeviceTypeId(string hostname, string model, int chassisTypesId)
        {
            var rules = CachedSettings;
            if (rules == null)
                throw new Exception("Unable to load automatic object type settings");

            int id = 0;
            if (chassisTypesId > 0 && rules.ChassisTypesRules != null && rules.ChassisTypesRules.Enabled)
                id = rules.ChassisTypesRules.GetObjectTypeId(chassisTypesId);
            
            if (id == 0 && !string.IsNullOrEmpty(hostname) && rules.HostnameRules != null && rules.HostnameRules.Enabled)
                id = rules.HostnameRules.GetObjectTypeId(hostname);
            
            if (id == 0 && !string.IsNullOrEmpty(model) && rules.ModelRules != null && rules.ModelRules.Enabled)
                id = rules.ModelRules.GetObjectTypeId(model);

            return id;
        }
    }
