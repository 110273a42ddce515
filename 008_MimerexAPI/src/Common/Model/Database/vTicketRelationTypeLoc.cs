using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.vTicketRelationTypeLoc")]
    public partial class vTicketRelationTypeLoc
    {
    }
}
