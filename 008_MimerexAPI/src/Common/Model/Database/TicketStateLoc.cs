using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketStateLoc")]
    public partial class TicketStateLoc
    {

    }
}
