/*
 * Maps dbo.DocumentFolder: a named folder keyed by identity id, with the Objects and SwLicenses
 * flags.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.DocumentFolder")]
    public partial class DocumentFolder
    {
        [Key]
        public virtual int id { get; set; }

        public virtual string Name { get; set; }

        public virtual bool Objects { get; set; }

        public virtual bool SwLicenses { get; set; }
    }
}
