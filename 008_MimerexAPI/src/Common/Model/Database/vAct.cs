using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.vAct")]
    public partial class vAct
    {
    }
}
