using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.ReceivedMessageRule")]
    public partial class ReceivedMessageRule
    {
        public virtual string RuleName { get; set; }
    }
}
