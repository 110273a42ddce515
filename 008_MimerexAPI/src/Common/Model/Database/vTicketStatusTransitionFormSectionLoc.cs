using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.vTicketStatusTransitionFormSectionLoc")]
    public partial class vTicketStatusTransitionFormSectionLoc
    {
    }
}
