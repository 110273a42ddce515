using Dapper.Contrib.Extensions;

namespace Mimerex.WebApp.Models.Database
{
    // 008's table class of the same table; its nested KindDataTypeIdEnum is what 017's callers name.
    [Table("dbo.KindDataType")]
    public class KindDataType : Mimerex.API.Common.Model.Database.KindDataType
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
    }
}
