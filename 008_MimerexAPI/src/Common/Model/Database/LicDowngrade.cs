/*
 * Maps dbo.LicDowngrade: a description for a product id, with no key property.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.LicDowngrade")]
    public partial class LicDowngrade
    {
        public virtual string Desc { get; set; }

        public virtual int ProductId { get; set; }
    }
}
