/*
 * Holds the rule sets that map chassis type ids and hostname patterns to object class codes,
 * loaded from JSON or from built-in defaults. Each rule set keeps an internal map of integer class
 * codes but exposes a class-name dictionary to System.Text.Json. Converting in either direction
 * needs the object type list cached under AutomaticObjectTypeService.ObjectTypeListCacheName, and
 * an exception is thrown when it is absent. Input lines that cannot be resolved are skipped and
 * collected as warnings, which Settings.ReportWarnings later writes to the tenant diagnostics
 * logger.
 */
using Mimerex.API.Utils;
using Mimerex.Context;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using JsonConvert = Newtonsoft.Json.JsonConvert;

namespace Mimerex.API.AM.Service
{
    /// <summary>
    /// Groups three independently loaded rule sets; any of them may be null, which ReportWarnings
    /// tolerates.
    /// </summary>
    class Settings
    {
        public ChassisTypesSettings ChassisTypesRules { get; set; }
        public HostnameSettings HostnameRules { get; set; }
        public ModelSettings ModelRules { get; set; }

        /// <summary>
        /// Warnings are only read here, never cleared, so a second call logs the same messages
        /// again.
        /// </summary>
        public void ReportWarnings(Common.Service.Interfaces.ITenantLogService tenantLogService)
        {
            if (this.ChassisTypesRules?.Warnings != null)
            {
                foreach (string warning in ChassisTypesRules.Warnings)
                {
                    tenantLogService.GetDiagnosticsLogger().Warn(warning);
                }
            }

            if (this.HostnameRules?.Warnings != null)
            {
                foreach (string warning in HostnameRules.Warnings)
                {
                    tenantLogService.GetDiagnosticsLogger().Warn(warning);
                }
            }

            if (this.ModelRules?.Warnings != null)
            {
                foreach (string warning in ModelRules.Warnings)
                {
                    tenantLogService.GetDiagnosticsLogger().Warn(warning);
                }
            }
        }
    }

    /// <summary>
    /// Maps numeric chassis type ids to class codes; ids missing from the map resolve to Computer.
    /// </summary>
    class ChassisTypesSettings
    {
        [System.Text.Json.Serialization.JsonInclude]
        public bool Enabled { get; set; }

        /// <summary>
        /// Maps chassis type id to integer class code; JsonIgnore keeps it out of serialization, so
        /// Map is its only serialized view.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        Dictionary<int, int> InternalMap = new();

        /// <summary>
        /// Accumulates messages for skipped input lines across every load; nothing in the class
        /// clears it.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public List<string> Warnings { get; private set; } = new();

        [System.Text.Json.Serialization.JsonInclude]
        public Dictionary<string, string> Map
        {
            // Turns each stored code back into the first matching class name in the cached list;
            // for example, entry (9, ComputerNotebook) comes out as key "9" with that class's
            // Name.
            get
            {
                // Our JSON is Dictionary<MainType:string, ObjectTypes:int>, i.e. ("Chassis", 15).

                IEnumerable<Model.ObjectClass> objectTypeList;
                if (!CacheUtil.TryGetFromCache(AutomaticObjectTypeService.ObjectTypeListCacheName, out objectTypeList))
                {
                    throw new Exception("Error getting object type list from cache");
                }

                Dictionary<string, string> output = new Dictionary<string, string>();
                foreach (KeyValuePair<int, int> row in InternalMap)
                {
                    output.Add($"{row.Key}", objectTypeList.Where(x => (int)x.ClassCode == row.Value).Select(x => x.Name).First());
                }
                return output;
            }
            set
            {
                // Clearing first makes a deserialized value replace earlier entries instead of
                // merging with them, so Load's Dictionary.Add does not meet a key that is already
                // present.
                InternalMap.Clear();

                Load(value, Name);
            }
        }

        /// <summary>
        /// Option name used in warnings for certified-app input; Name labels input that arrives
        /// through the Map setter.
        /// </summary>
        public static String CertifiedAppSettingsName { get { return "AutomaticObjectTypeChange.ChassisTypesMap"; } }
        static String Name { get { return "ChassisTypesRules"; } }


        /* Used as NewImportedDeviceObjectType converter.
         * Returns true if jsonData was valid
         */
        public bool LoadFromCertifiedApp(String jsonData)
        {
            // Null, empty or the literal text null counts as no data and returns false without
            // touching the map or Enabled. The map is not cleared here, so a key already loaded,
            // for example by LoadDefault, makes Dictionary.Add throw; Enabled becomes true even
            // when every line was skipped.
            if (String.IsNullOrEmpty(jsonData) || jsonData == "null") return false;

            Dictionary<string, string> dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonData);
            Load(dict, CertifiedAppSettingsName);
            this.Enabled = true;
            return true;
        }

        // At the moment, we just log errors (canno return any error value to caller).
        internal void Load(Dictionary<string, string> dict, string optName)
        {
            // Class names are compared with ==, so they must match the cached names exactly,
            // including case.
            IEnumerable<Model.ObjectClass> objectTypeList;
            if (!CacheUtil.TryGetFromCache(AutomaticObjectTypeService.ObjectTypeListCacheName, out objectTypeList))
            {
                throw new Exception("Error getting object type list from cache");
            }

            foreach (KeyValuePair<string, string> item in dict)
            {
                // Key
                if (int.TryParse(item.Key, out int key))
                {
                    // Value
                    Common.Model.Database.tblClass.ClassCode value = objectTypeList.Where(x => x.Name == item.Value).Select(x => x.ClassCode).FirstOrDefault();
                    // FirstOrDefault yields the enum's zero value when no class has that name, so
                    // any code not above zero counts as unknown; a key such as "abc" already fails
                    // int.TryParse and only adds a warning.
                    if (value > 0)
                    {
                        this.InternalMap.Add(key, (int)value);
                    }
                    else
                    {
                        Warnings.Add($"Unknown object type '{item.Value}' in option '{optName}' in 'AM.NewImportedDeviceObjectType' setting. This line was skipped.");
                    }
                }
                else
                {
                    Warnings.Add($"Invalid key '{item.Key}' in option '{optName}'. This line was skipped.");
                }
            }
        }

        /// <summary>
        /// Adds seven fixed chassis ids without clearing the map, so it must run on an empty map or
        /// Add throws on a repeated id.
        /// </summary>
        public void LoadDefault()
        {
            var defaultMap = new Dictionary<int, Common.Model.Database.tblClass.ClassCode>();
            defaultMap.Add(8, Common.Model.Database.tblClass.ClassCode.ComputerNotebook);       //Portable
            defaultMap.Add(9, Common.Model.Database.tblClass.ClassCode.ComputerNotebook);       //Laptop
            defaultMap.Add(10, Common.Model.Database.tblClass.ClassCode.ComputerNotebook);      //Notebook
            defaultMap.Add(11, Common.Model.Database.tblClass.ClassCode.ComputerNotebook);      //Hand Held
            defaultMap.Add(31, Common.Model.Database.tblClass.ClassCode.ComputerNotebook);      //Convertible

            defaultMap.Add(17, Common.Model.Database.tblClass.ClassCode.ComputerServer);        //Main Server Chassis
            defaultMap.Add(23, Common.Model.Database.tblClass.ClassCode.ComputerServer);        //Rack Mount Chassis

            foreach (var item in defaultMap)
            {
                this.InternalMap.Add(item.Key, (int)item.Value);
            }

            this.Enabled = true;
        }

        public int GetObjectTypeId(int chassisTypesId)
        {
            if (InternalMap.TryGetValue(chassisTypesId, out int internalObjTypeId))
                return internalObjTypeId;

            // Unmapped ids fall back to Computer rather than 0, so this lookup always yields a
            // class code.
            return (int)Common.Model.Database.tblClass.ClassCode.Computer;
        }
    }

    /// <summary>
    /// Maps hostname regular expressions, matched case-insensitively, to class codes; the pattern
    /// text itself is the dictionary key.
    /// </summary>
    class HostnameSettings
    {
        [System.Text.Json.Serialization.JsonInclude]
        public bool Enabled { get; set; }

        [System.Text.Json.Serialization.JsonIgnore]
        Dictionary<string, int> InternalMap = new();

        [System.Text.Json.Serialization.JsonIgnore]
        public List<string> Warnings { get; private set; } = new();

        [System.Text.Json.Serialization.JsonInclude]
        public Dictionary<string, string> RegExMap
        {
            // Works like the chassis getter, except that the keys here are the pattern strings
            // rather than numbers.
            get
            {
                // Our JSON is Dictionary<regex:string, ObjectTypes:int>, i.e. (".*\-desktop.*", 5).

                IEnumerable<Model.ObjectClass> objectTypeList;
                if (!CacheUtil.TryGetFromCache(AutomaticObjectTypeService.ObjectTypeListCacheName, out objectTypeList))
                {
                    throw new Exception("Error getting object type list from cache");
                }

                Dictionary<string, string> output = new Dictionary<string, string>();
                foreach (KeyValuePair<string, int> row in InternalMap)
                {
                    output.Add(row.Key ?? "", objectTypeList.Where(x => (int)x.ClassCode == row.Value).Select(x => x.Name).First());
                }
                return output;
            }
            set
            {
                // Clearing first makes a deserialized value replace earlier patterns, so Load's
                // Dictionary.Add does not meet a key already present.
                InternalMap.Clear();

                Load(value, Name);
            }
        }

        public static String CertifiedAppSettingsName { get { return "AutomaticObjectTypeChange.HostnameRegExMap"; } }
        static String Name { get { return "HostnameRules"; } }


        /* Used as NewImportedDeviceObjectType converter.
         * Returns true if jsonData was valid
         */
        public bool LoadFromCertifiedApp(String jsonData)
        {
            // Same contract as the chassis loader: the map is not cleared, so a pattern already
            // present makes Add throw, and Enabled is set even if every line was skipped.
            if (String.IsNullOrEmpty(jsonData) || jsonData == "null") return false;

            Dictionary<string, string> dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonData);
            Load(dict, CertifiedAppSettingsName);
            this.Enabled = true;
            return true;
        }

        // At the moment, we just log errors (canno return any error value to caller).
        internal void Load(Dictionary<string, string> dict, string optName)
        {
            IEnumerable<Model.ObjectClass> objectTypeList;
            if (!CacheUtil.TryGetFromCache(AutomaticObjectTypeService.ObjectTypeListCacheName, out objectTypeList))
            {
                throw new Exception("Error getting object type list from cache");
            }

            // Each pattern is checked here. An invalid regex is skipped with a warning.
            foreach (KeyValuePair<string, string> item in dict)
            {
                try
                {
                    // Building the pattern with the same IgnoreCase option that GetObjectTypeId
                    // uses rejects bad syntax at load time, since the Regex constructor throws
                    // ArgumentException for it.
                    _ = new System.Text.RegularExpressions.Regex(item.Key, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                }
                catch (ArgumentException)
                {
                    Warnings.Add($"Invalid regular expression '{item.Key}' in option '{optName}'. This line was skipped.");
                    continue;
                }

                // Value
                Common.Model.Database.tblClass.ClassCode value = objectTypeList.Where(x => x.Name == item.Value).Select(x => x.ClassCode).FirstOrDefault();
                // Same zero check as the chassis loader: an unknown class name leaves the pattern
                // out of the map.
                if (value > 0)
                {
                    this.InternalMap.Add(item.Key, (int)value);
                }
                else
                {
                    Warnings.Add($"Unknown object type '{item.Value}' in option '{optName}' in 'AM.NewImportedDeviceObjectType' setting. This line was skipped.");
                }
            }
        }

        /// <summary>
        /// Five patterns anchored with ^; for example, "NTB-042" matches ^ntb under IgnoreCase and
        /// maps to ComputerNotebook, while "my-laptop" matches none of them.
        /// </summary>
        public void LoadDefault()
        {
            var defaultMap = new Dictionary<string, Common.Model.Database.tblClass.ClassCode>();
            defaultMap.Add(@"^desktop", Common.Model.Database.tblClass.ClassCode.Computer);
            defaultMap.Add(@"^laptop", Common.Model.Database.tblClass.ClassCode.ComputerNotebook);
            defaultMap.Add(@"^ntb", Common.Model.Database.tblClass.ClassCode.ComputerNotebook);

            defaultMap.Add(@"^server", Common.Model.Database.tblClass.ClassCode.ComputerServer);
            defaultMap.Add(@"^virtual", Common.Model.Database.tblClass.ClassCode.ComputerVirtual);

            foreach (var item in defaultMap)
            {
                this.InternalMap.Add(item.Key, (int)item.Value);
            }

            this.Enabled = true;
        }

        /// <summary>
        /// Tests the patterns in the dictionary's enumeration order and returns the code of the
        /// first match, building a new Regex for each pattern on every call. Unlike the chassis
        /// lookup, it returns 0 when nothing matches. A null hostname makes IsMatch throw
        /// ArgumentNullException.
        /// </summary>
        public int GetObjectTypeId(string hostname)
        {
            int objectTypeId = 0;

            foreach (string pattern in InternalMap.Keys)
            {
                System.Text.RegularExpressions.Regex regex = new(pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (regex.IsMatch(hostname))
                {
                    objectTypeId = InternalMap[pattern];
                    break;
                }
            }

            return objectTypeId;
        }
    }
}
