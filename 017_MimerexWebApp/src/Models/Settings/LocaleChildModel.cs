/*
 * Pairs a locale id with its name and holds one stored translation, keyed in the same pipe format
 * as the import and export models, e.g. table tEmailTemplate, record 5, attribute mSubject and
 * locale 2 give RowKey "tEmailTemplate|5|mSubject|2".
 */
namespace Mimerex.WebApp.Models.Settings
{
    public class LocaleModel
    {
        public int iLocaleId { get; set; }
        public string sLocale { get; set; }
        public LocaleModel()
        {
        }
    }

    public class LocaleChildModel
    {
        public int iLocalizationId { get; set; }
        public int iRecordId { get; set; }
        public string sTable { get; set; }
        public string sAttribute { get; set; }
        public int iLocaleId { get; set; }
        public string? mLocalization { get; set; }
        public bool NeedsUpdate { get; set; }

        public string AttributeKey { get { return $"{sTable}|{iRecordId}|{sAttribute}"; } }

        public string RowKey { get { return $"{sTable}|{iRecordId}|{sAttribute}|{iLocaleId}"; } }
    }
}
