/*
 * Maps only the LocalizedSection column of the dbo.vHdSectionLoc view.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.vHdSectionLoc")]
    public partial class vHdSectionLoc
    {
        public virtual string LocalizedSection { get; set; }
    }
}
