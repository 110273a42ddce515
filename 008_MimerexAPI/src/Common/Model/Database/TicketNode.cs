using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketNode")]
    public partial class TicketNode
    {
    }
}
