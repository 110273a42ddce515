/*
 * Collects import findings grouped by PrintType and renders them as an HTML report, shown either
 * before or after a services import. A plain-text copy of the report can then go to the audit log.
 * Callers add findings with AddItem, set Valid and ErrorMessage on failure, call BuildHtml, and
 * only then call LogImport, which reads HtmlInfo. Entries with PrintType values above 19 form the
 * list of what is or was imported; values up to 19 form the warning or not-imported list.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Mimerex.API.Common;
using Mimerex.Global;
using System.Text;
using Mimerex.API.Utils;

namespace Mimerex.API.SD.Model.XmlExport
{
    public class ImportViewModel
    {
        /// <summary>
        /// Starts true. BuildHtmlBeforeImport also sets it false when no ValidSection entry was
        /// added, so read it after BuildHtml.
        /// </summary>
        public bool Valid { get; set; }

        public List<ImportPrintModel> ImportPrintModel { get; set; }
        public string HtmlInfo { get; set; }

        public int? ParentSectionId { get; set; }

        public string FileName { get; set; }

        public string XmlGuid { get; set; }

        public string ErrorMessage { get; set; }

        public int SlaSectionRightsId { get; set; }

        public ImportViewModel()
        {
            Valid = true;
            ImportPrintModel = new();
        }

        /// <summary>
        /// The first value of a type creates that type's entry with the given import flag; later
        /// values are appended and their flag is ignored. Example: adding "A" with import true and
        /// then "B" with false to the same type gives one entry with Items A, B and Import true.
        /// </summary>
        public void AddItem(string value, PrintType type, bool import)
        {   
            if (ImportPrintModel.Any(x => x.PrintType == type))
            {
                ImportPrintModel.First(x => x.PrintType == type).Items.Add(value);
                return;
            }

            ImportPrintModel printModel = new();

            printModel.Items.Add(value);
            printModel.PrintType = type;
            printModel.Import = import;

            ImportPrintModel.Add(printModel);
        }

        public void BuildHtml(bool import)
        {
            // Sorting by the enum's underlying value sets the order in which groups appear in the
            // HTML.
            ImportPrintModel = ImportPrintModel.OrderBy(x => x.PrintType).ToList();

            if (import)
            {
                BuildHtmlAfterImport();
            }
            else
            {
                BuildHtmlBeforeImport();
            }
        }

        private void BuildHtmlBeforeImport()
        {
            // A failed read stops here. With no ErrorMessage the unsupported-version text is
            // shown; with an IncompatibleLanguage entry ErrorMessage is shown alone; otherwise the
            // generic exception text is prefixed to it.
            if (!Valid)
            {
                if (String.IsNullOrEmpty(ErrorMessage))
                {
                    HtmlInfo = Resources.Localization.ImportInvalidVersion;
                }
                else
                {
                    if (ImportPrintModel.Any(x => x.PrintType == PrintType.IncompatibleLanguage))
                    {
                        HtmlInfo = this.ErrorMessage ?? "";
                    }
                    else
                    {
                        HtmlInfo = Resources.Localization.ImportException + "<br><br>" + this.ErrorMessage;
                    }
                }
                return;
            }

            // Without a ValidSection entry nothing can be imported, so the report is only the
            // invalid message and Valid is turned off.
            if (!ImportPrintModel.Any(x => x.PrintType == PrintType.ValidSection))
            {
                HtmlInfo = Resources.Localization.ImportInvalid;
                Valid = false;
                return;
            }

            StringBuilder builder = new();

            builder.Append($"<p>{Resources.Localization.BeforeImportInfo}:</p>");

            // The warning block opens only when some entry has a value of 14 or less, but
            // BuildInvalidSection lists everything up to 19. Entries valued 15 to 19 therefore
            // appear only alongside such an entry; the same holds after import.
            if (ImportPrintModel.Any(x => Convert.ToInt32(x.PrintType) <= 14))
            {
                builder.Append($"<h1>{Resources.Localization.Warning}</h1>");
                BuildInvalidSection(builder);
            }

            builder.Append($"<h1>{Resources.Localization.WillBeImported}</h1>");
            BuildValidSection(builder);

            HtmlInfo = builder.ToString();
        }

        private void BuildHtmlAfterImport()
        {
            // After import, any failure shows the generic exception text followed by ErrorMessage,
            // without the version or language cases used before import.
            if (!Valid)
            {
                HtmlInfo = Resources.Localization.ImportException + "<br><br>" + this.ErrorMessage;
                return;
            }

            if (!ImportPrintModel.Any(x => x.PrintType == PrintType.ValidSection))
            {
                HtmlInfo = Resources.Localization.ImportInvalid;
                return;
            }

            StringBuilder builder = new();

            builder.Append($"<h1>{Resources.Localization.Imported}</h1>");
            builder.Append($"<p>{Resources.Localization.AfterImportInfo}</p>");

            // After import the imported list comes first and the not-imported list second, the
            // reverse of the pre-import order.
            BuildValidSection(builder);

            if (ImportPrintModel.Any(x => Convert.ToInt32(x.PrintType) <= 14))
            {
                builder.Append($"<h1>{Resources.Localization.NotImported}</h1>");
                BuildInvalidSection(builder);
            }

            builder.Append($"<h1>{Resources.Localization.FinishSetting}</h1>");
            builder.Append(Resources.Localization.ImportFinishSettings);

            HtmlInfo = builder.ToString();
        }

        /// <summary>
        /// Item values are HTML-encoded before output. Heading and Conclusion come from resources
        /// and are inserted as they are.
        /// </summary>
        private void BuildValidSection(StringBuilder sb)
        {
            foreach (var item in ImportPrintModel.Where(x => Convert.ToInt32(x.PrintType) > 19))
            {
                sb.Append($"<p>{item.Heading}:</p>");
                sb.Append("<ul>");
                foreach (var value in item.Items)
                {
                    sb.Append($"<li>{StringLib.HtmlEncode2(value, true)}</li>");
                }
                sb.Append("</ul>");
                sb.Append($"<p>{item.Conclusion}</p>");
            }
        }

        private void BuildInvalidSection(StringBuilder sb)
        {
            foreach (var item in ImportPrintModel.Where(x => Convert.ToInt32(x.PrintType) <= 19))
            {
                sb.Append($"<p>{item.Heading}:</p>");
                sb.Append("<ul>");
                foreach (var value in item.Items)
                {
                    sb.Append($"<li>{StringLib.HtmlEncode2(value, true)}</li>");
                }
                sb.Append("</ul>");
                sb.Append($"<p>{item.Conclusion}</p>");
            }
        }

        /// <summary>
        /// Must run after BuildHtml, because it logs the tag-stripped HtmlInfo. Text longer than
        /// 31766 characters is cut to that length plus three dots, so a 40000-character report is
        /// logged as 31769 characters.
        /// </summary>
        public void LogImport()
        {
            const int MaxNoteLength = 31766;
            var importText = HtmlUtils.StripHtml(HtmlInfo);
            if (importText.Length > MaxNoteLength)
                importText = importText.Substring(0, MaxNoteLength) + "...";
            var extData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("File name", FileName),
                new KeyValuePair<string, string>("Message", importText),
            };
            AuditLog.LogAuditRecord(AuditLog.MessageType.ServicesImportedFromFile, extData, true);

        }
    }

    /// <summary>
    /// Maps a custom table name to the PrintType for its column errors, column-value errors or
    /// successful columns. Matching is exact and case-sensitive, and any other name gives
    /// PrintType.Invalid.
    /// </summary>
    public class PrintTypeHelper
    {
        public static PrintType GetPrintErrorColumns(string customTable)
        {
            switch (customTable)
            {
                case "tHdTicketCust":
                    return PrintType.InvalidTicketCustomColumn;
                case "tHdSectionCust":
                    return PrintType.InvalidSectionCustomColumn;
                case "TicketStateCust":
                    return PrintType.InvalidTicketStateCustomColumn;
                default:
                    return PrintType.Invalid;
            }
        }
        public static PrintType GetPrintErrorColumnValues(string customTable)
        {
            switch (customTable)
            {
                case "tHdTicketCust":
                    return PrintType.InvalidTicketCustomColumnsValue;
                case "tHdSectionCust":
                    return PrintType.InvalidSectionCustomColumnValue;
                case "TicketStateCust":
                    return PrintType.InvalidTicketStateCustomColumnValue;
                default:
                    return PrintType.Invalid;
            }
        }

        public static PrintType GetPrintSuccessColumns(string customTable)
        {
            switch (customTable)
            {
                case "tHdTicketCust":
                    return PrintType.ValidTicketCustomColumn;
                case "tHdSectionCust":
                    return PrintType.ValidSectionCustomColumn;
                case "TicketStateCust":
                    return PrintType.ValidTicketStateCustomColumn;
                default:
                    return PrintType.Invalid;
            }
        }
    }
    /// <summary>
    /// One group of report values sharing a PrintType; its heading and conclusion text are looked
    /// up in resources on each read.
    /// </summary>
    public class ImportPrintModel
    {
        public string Heading
        {
            get
            {
                // The key is the PrintType name plus Heading, with Imported appended when Import
                // is set. For ValidSection with Import true the key is
                // ValidSectionHeadingImported.
                return GetResourceText(this.PrintType.ToString() + "Heading", "", Import);
            }
        }
        public List<string> Items { get; set; }
        public string Conclusion
        {
            get
            {
                return GetResourceText(this.PrintType.ToString() + "Conclusion", "", Import);
            }
        }

        public PrintType PrintType { get; set; }

        public bool Import { get; set; }

        public ImportPrintModel()
        {
            Items = new();
        }

        /// <summary>
        /// Imported is appended to resourceName when isImport is true. defaultText is returned only
        /// when the lookup throws.
        /// </summary>
        public static string GetResourceText(string resourceName, string defaultText = "", bool isImport = false)
        {
            try
            {
                return Resources.Localization.ResourceManager.GetString(resourceName + (isImport ? "Imported" : ""));
            }
            catch
            {
                return defaultText;
            }
        }

    }
}
