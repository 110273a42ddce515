/*
 * Supplies text for a printed import or export report. Heading and Conclusion look up resources
 * named after PrintType, with Imported appended when Import is set. Items gathers distinct lines.
 */
using Mimerex.API.Resources;
using System.Collections.Generic;

namespace Mimerex.API.AM.Model.XmlExport
{
    public class ImportPrintModel
    {
        public string Heading
        {
            get
            {
                return GetResourceText(PrintType.ToString() + "Heading", "", Import);
            }
        }
        public HashSet<string> Items { get; set; } = new HashSet<string>();
        public string Conclusion
        {
            get
            {
                return GetResourceText(PrintType.ToString() + "Conclusion", "", Import);
            }
        }
        public PrintType PrintType { get; set; }

        public bool Import { get; set; }


        /// <summary>
        /// Returns defaultText only if the lookup throws. For example, a PrintType named X with
        /// isImport true looks up XHeadingImported.
        /// </summary>
        public static string GetResourceText(string resourceName, string defaultText = "", bool isImport = false)
        {
            try
            {
                return Localization.ResourceManager.GetString(resourceName + (isImport ? "Imported" : ""));
            }
            catch
            {
                return defaultText;
            }
        }
    }
}
