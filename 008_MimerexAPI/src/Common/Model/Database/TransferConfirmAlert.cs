using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TransferConfirmAlert")]
    public partial class TransferConfirmAlert
    {
    }
}
