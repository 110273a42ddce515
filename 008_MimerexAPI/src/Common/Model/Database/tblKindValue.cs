using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblKindValue")]
    public partial class tblKindValue
    {
        public enum KindValueBehavior
        {
            Yes = 1,
            No = 2
        }

        public virtual int? KindValueBehaviorId { get; set; }

        public virtual int lintKindId { get; set; }

        public virtual string txtValue { get; set; }
    }
}
