/*
 * Holds one translated value read for import; AttributeKey names the source attribute as
 * table|record|attribute, and RowKey appends the locale id so each locale's row has its own key.
 */
namespace Mimerex.WebApp.Models.Settings
{
    public class ImportLocaleModel
    {
        public int iRecordId { get; set; }
        public string sTable { get; set; }
        public string sAttribute { get; set; }
        public string sValue { get; set; }
        public int iLocaleId { get; set; }
        public string? mLocalization { get; set; }

        public string AttributeKey { get { return $"{sTable}|{iRecordId}|{sAttribute}"; } }

        public string RowKey { get { return $"{sTable}|{iRecordId}|{sAttribute}|{iLocaleId}"; } }
    }
}
