using Dapper;
using Dapper.Contrib.Extensions;


namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tLocalization")]
    public class tLocalization
	{
        /// <summary>The table a localization belongs to (tLocalization.sTable holds the name).</summary>
        public enum Table
        {
            tblClass,
            tblKind
        }

        /// <summary>The column a localization belongs to (tLocalization.sAttribute holds the name).</summary>
        public enum Column
        {
            ClassName,
            txtName
        }

		public tLocalization() { }

		/// <summary>
		/// A localization of one column (sAttribute) of one record of a table.
		/// </summary>
		public tLocalization(int localeId, int recordId, Table table, Column column, string localization)
		{
			iLocaleId = localeId;
			iRecordId = recordId;
			sTable = table.ToString();
			sAttribute = column.ToString();
			mLocalization = localization;
		}

		public virtual int iLocaleId { get; set; }

		[Key]
		public virtual int iLocalizationId { get; set; }

		public virtual int iRecordId { get; set; }

		public virtual string mLocalization { get; set; }

		public virtual bool NeedsUpdate { get; set; }

		public virtual string sAttribute { get; set; }

		public virtual string sTable { get; set; }
	}
}
