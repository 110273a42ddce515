/*
 * Gathers import report lines into one ImportPrintModel group per PrintType through AddItem, then
 * BuildHtml turns the groups into the HTML summary in HtmlInfo. Groups whose PrintType is at or
 * above ValidProperty count as importable and those below as rejected, and that split decides both
 * validity and the sections written. BuildHtml reads IsValid and ErrorMessage as set beforehand
 * and may itself clear IsValid, so items are added before it runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mimerex.API.Resources;
using Mimerex.Global;

namespace Mimerex.API.AM.Model.XmlExport
{
    /// <summary>
    /// Result of validating or importing an object export: the report groups (one per print type)
    /// and the HTML summary built from them.
    /// </summary>
    public class ImportViewModel
    {
        public bool IsValid { get; set; } = true;

        public bool IsTemplates { get; set; }

        public ImportAction Action { get; set; }

        public int? ParentTemplateId { get; set; }

        public List<ImportPrintModel> ImportPrintModel { get; set; } = new();

        public string HtmlInfo { get; set; }

        public string FileName { get; set; }

        public string XmlGuid { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// Keeps one group per print type: a repeated type only appends the value.
        /// </summary>
        public void AddItem(string value, PrintType type)
        {
            ImportPrintModel printModel = ImportPrintModel.FirstOrDefault(x => x.PrintType == type);
            if (printModel == null)
            {
                // The group's Import flag copies Action when the group is first made; groups
                // already present keep their flag if Action changes later.
                printModel = new() { PrintType = type, Import = Action == ImportAction.Import };
                ImportPrintModel.Add(printModel);
            }
            printModel.Items.Add(value);
        }

        public void BuildHtml(bool import)
        {
            // Sorting by the enum value fixes the order of sections in the output, within both the
            // importable and the rejected part.
            ImportPrintModel = ImportPrintModel.OrderBy(x => x.PrintType).ToList();

            if (!IsValid)
            {
                // An invalid result shows one message only: the version text when no error was
                // recorded, the bare error when a language mismatch group exists, otherwise the
                // exception text followed by the error.
                if (string.IsNullOrEmpty(ErrorMessage))
                    HtmlInfo = Localization.ImportInvalidVersion;
                else if (ImportPrintModel.Any(x => x.PrintType == PrintType.IncompatibleLanguage))
                    HtmlInfo = ErrorMessage;
                else
                    HtmlInfo = Localization.ImportException + "<br><br>" + ErrorMessage;
                return;
            }

            // With no group at or above ValidProperty nothing can be imported, so the result turns
            // invalid even though IsValid was true; a report holding only rejected groups ends
            // here with the ImportInvalid text.
            if (!ImportPrintModel.Any(x => x.PrintType >= PrintType.ValidProperty))
            {
                HtmlInfo = Localization.ImportInvalid;
                IsValid = false;
                return;
            }

            StringBuilder builder = new();
            bool anyInvalid = ImportPrintModel.Any(x => x.PrintType < PrintType.ValidProperty);
            // After an import the imported groups come first and the rejected ones after; in the
            // preview the warnings precede what will be imported.
            if (import)
            {
                builder.Append($"<h1>{Localization.Imported}</h1>");
                builder.Append($"<p>{Localization.AfterImportInfo}</p>");
                BuildSection(builder, true);
                if (anyInvalid)
                {
                    builder.Append($"<h1>{Localization.NotImported}</h1>");
                    BuildSection(builder, false);
                }
                builder.Append($"<h1>{Localization.FinishSetting}</h1>");
                builder.Append(Localization.ImportFinishSettings);
            }
            else
            {
                builder.Append($"<p>{Localization.BeforeImportInfo}:</p>");
                if (anyInvalid)
                {
                    builder.Append($"<h1>{Localization.Warning}</h1>");
                    BuildSection(builder, false);
                }
                builder.Append($"<h1>{Localization.WillBeImported}</h1>");
                BuildSection(builder, true);
            }

            HtmlInfo = builder.ToString();
        }

        private void BuildSection(StringBuilder sb, bool valid)
        {
            // The comparison picks the importable groups when valid is true and the rejected ones
            // when false, so the two calls together cover every group once.
            foreach (var item in ImportPrintModel.Where(x => (x.PrintType >= PrintType.ValidProperty) == valid))
            {
                sb.Append($"<p>{item.Heading}:</p>");
                sb.Append("<ul>");
                foreach (var value in item.Items)
                {
                    // Item values come from the imported file, so they are HTML-encoded.
                    sb.Append($"<li>{StringLib.HtmlEncode2(value, true)}</li>");
                }
                sb.Append("</ul>");
                sb.Append($"<p>{item.Conclusion}</p>");
            }
        }
    }
}
