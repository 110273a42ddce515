using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.vTicketStatusTransitionFormTextBlockLoc")]
    public partial class vTicketStatusTransitionFormTextBlockLoc
    {
    }
}
