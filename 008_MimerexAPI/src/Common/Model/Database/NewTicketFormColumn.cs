using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.NewTicketFormColumn")]
    public partial class NewTicketFormColumn
    {

    }
}
