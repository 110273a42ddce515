/*
 * Carries one source text to export for translation, identified by table, record id and attribute,
 * together with its existing translations and a sort order.
 */
namespace Mimerex.WebApp.Models.Settings
{
    public class ExportLocaleModel
    {
        public int iRecordId { get; set; }
        public string sTable { get; set; }
        public string sAttribute { get; set; }
        public string sValue { get; set; }
        public int iOrder { get; set; }
        public List<LocaleChildModel> translations { get; set; }

        public string AttributeKey { get { return $"{sTable}|{iRecordId}|{sAttribute}"; } }
        public ExportLocaleModel()
        {
            sValue = string.Empty;
        }

        /// <summary>
        /// Normalizes every line break to CRLF, e.g. "a\nb\r\nc" becomes "a\r\nb\r\nc", then
        /// removes tab-space pairs and turns U+F02D into '-'; the constructor's empty sValue keeps
        /// this from failing on an unset value.
        /// </summary>
        public string GetCleanedValue()
        {
            return this.sValue
                .Replace("\r\n", "\n")
                .Replace("\n", "\r\n")
                .Replace("\t ", "")
                .Replace('\uF02D', '-');
        }
    }
}
