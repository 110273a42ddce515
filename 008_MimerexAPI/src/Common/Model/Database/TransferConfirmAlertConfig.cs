using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TransferConfirmAlertConfig")]
    public partial class TransferConfirmAlertConfig
    {
        public virtual bool RequireUserAuthentication { get; set; }
    }
}
