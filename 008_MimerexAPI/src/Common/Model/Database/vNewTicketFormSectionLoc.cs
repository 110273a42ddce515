using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.vNewTicketFormSectionLoc")]
    public partial class vNewTicketFormSectionLoc
    {

    }
}
