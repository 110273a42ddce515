using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.HdSectionLoc")]
    public partial class HdSectionLoc
    {

    }
}
