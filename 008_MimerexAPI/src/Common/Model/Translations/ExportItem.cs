/*
 * Describes one translatable column for export: the Table.Column to read, its key column, a SQL
 * condition text, an output alias and a length limit.
 */
namespace Mimerex.API.Common.Model.Translations
{
    public class ExportItem
    {
        public string TableColumn { get; set; }
        public string KeyColumn { get; set; }
        public string Condition { get; set; }
        public string AliasTableColumn { get; set; }
        public int MaxColumnLenght { get; set; }

        /// <summary>
        /// maxColumnLenght defaults to int.MaxValue, so entries given no limit are not capped.
        /// </summary>
        public ExportItem(string tableColumn, string keyColumn, string condition, string aliasTableColumn = null, int maxColumnLenght = int.MaxValue)
        {
            TableColumn = tableColumn;
            KeyColumn = keyColumn;
            Condition = condition;
            // A null alias falls back to the column itself, e.g. tHdSection.sHdSectionShort
            // exports under its own name.
            AliasTableColumn = aliasTableColumn ?? tableColumn;
            MaxColumnLenght = maxColumnLenght;
        }
    }
}
