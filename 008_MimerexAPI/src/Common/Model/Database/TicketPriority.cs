using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketPriority")]
    public partial class TicketPriority
    {
    }
}
