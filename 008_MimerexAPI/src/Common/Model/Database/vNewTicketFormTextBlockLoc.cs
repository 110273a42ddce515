using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.vNewTicketFormTextBlockLoc")]
    public partial class vNewTicketFormTextBlockLoc
    {

    }
}
