using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Xml.Linq;

namespace Mimerex.WebApp.Infrastructure.Custom
{
    /// <summary>
    /// The string resources of a custom form: the embedded resources of the precompiled custom
    /// forms assembly, or the .resx files of a folder ("Name.resx", "Name.de-DE.resx", ...). A
    /// name missing in a culture is looked up in its parent cultures; null when none has it.
    /// </summary>
    public class ResxResourceManager
    {
        private readonly ResourceManager embedded;
        private readonly string baseName;
        private readonly string directory;
        private readonly ConcurrentDictionary<string, Dictionary<string, string>> files = new();

        public ResxResourceManager(string resourceName, Assembly assembly)
        {
            embedded = new ResourceManager(resourceName, assembly);
        }

        public ResxResourceManager(string baseName, string directory)
        {
            this.baseName = baseName;
            this.directory = directory;
        }

        public string GetCurrentCultureString(string name, CultureInfo cultureInfo = null)
        {
            var culture = cultureInfo ?? CultureInfo.CurrentUICulture;
            if (embedded != null)
                return embedded.GetString(name, culture);

            for (; ; culture = culture.Parent)
            {
                var fileName = string.IsNullOrEmpty(culture.Name) ? baseName + ".resx" : baseName + "." + culture.Name + ".resx";
                var values = files.GetOrAdd(Path.Combine(directory, fileName), Load);
                if (values.TryGetValue(name, out var value))
                    return value;
                if (string.IsNullOrEmpty(culture.Name))
                    return null;
            }
        }

        private static Dictionary<string, string> Load(string path)
        {
            if (!File.Exists(path))
                return new Dictionary<string, string>();
            return XDocument.Load(path).Root.Elements("data")
                .GroupBy(d => (string)d.Attribute("name"))
                .ToDictionary(g => g.Key, g => (string)g.Last().Element("value"));
        }
    }
}
