/*
 * Holds a dbo.tblIcon row whose Svg is a byte array. IconUid gives names to the values 1 to 3,
 * which convert to int by a cast.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblIcon")]
    public partial class tblIcon
    {
        public enum IconUid
        {
            Folder = 1,
            HwCard = 2,
            ConfigurationItem = 3
        }

        [Key]
        public virtual int intIconId { get; set; }

        public virtual byte[] Svg { get; set; }

        public virtual string txtDesc { get; set; }
    }
}
