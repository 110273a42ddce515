/*
 * Builds SQL text for a temp table; with UseTemplate off, FillTable and DropTable return their raw
 * assigned text.
 */
namespace Mimerex.RestApi.Models.Common
{
    public class TempTable
    {
        public const string DefaultTableName = "ids";
        public string TableName { get; set; } = DefaultTableName;
        public bool UseTemplate { get; set; } = true;
        public string OrderColumnName { get; set; } = "TmpOrder";
        public string IdColumnName { get; set; } = "TmpId";

        private string fillTable = string.Empty;
        public string FillTable
        {
            // Empty fill text gives an empty string even when templated; with defaults, "select 1,
            // 2" becomes create table #ids(TmpId int primary key, TmpOrder int) then insert into
            // #ids(TmpId, TmpOrder) select 1, 2;.
            get => !string.IsNullOrEmpty(fillTable)
                    ? UseTemplate
                     ? $@"create table #{TableName}({IdColumnName} int primary key, {OrderColumnName} int)
                            insert into #{TableName}({IdColumnName}, {OrderColumnName}) {fillTable};"
                     : fillTable
                    : string.Empty;
            set => fillTable = value;
        }

        private string dropTable = string.Empty;
        public string DropTable
        {
            // Templated output ignores any assigned drop text.
            get => UseTemplate ? "drop table #" + TableName + ";" : dropTable;
            set => dropTable = value;
        }

        public bool KeepOrder { get; set; } = false;
    }
}
