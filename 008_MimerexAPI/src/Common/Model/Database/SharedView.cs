using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.SharedView")]
    public partial class SharedView
    {

    }
}
