using Dapper.Contrib.Extensions;

namespace Mimerex.WebApp.Models.Database
{
    [Table("dbo.KindDataType")]
    public class KindDataType
    {
        /// <summary>
        /// Kind.DbType maps Date and Number to their own types. Text, User and other values map to
        /// NVarChar.
        /// </summary>
        public enum DataTypeId
        {
            Text = 1,
            Date = 2,
            Number = 3,
            User = 4,
        }

        public virtual string DataTypeName { get; set; }

        [Key]
        public virtual int KindDataTypeId { get; set; }
    }
}
