/*
 * Maps dbo.LibraryIcon: an icon's name and raw content bytes, keyed by identity Id, with a
 * SystemIcon flag.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.LibraryIcon")]
    public partial class LibraryIcon
    {
        public virtual byte[] Content { get; set; }

        [Key]
        public virtual int Id { get; set; }

        public virtual string Name { get; set; }

        public virtual bool SystemIcon { get; set; }
    }
}
