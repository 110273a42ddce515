/*
 * Maps dbo.tAddress for Dapper.Contrib: Street, City, ZIP and Country as plain strings under a
 * generated id key.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tAddress")]
    public partial class tAddress
    {
        public virtual string City { get; set; }

        public virtual string Country { get; set; }

        [Key]
        public virtual int id { get; set; }

        public virtual string Street { get; set; }

        public virtual string ZIP { get; set; }
    }
}
