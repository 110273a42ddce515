using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblKindValue")]
    public partial class tblKindValue
    {
        public enum KindValueBehavior
        {
            Yes = 1,
            No = 2,
            // The asset status values the web app's asset lists leave out; numbers of their own,
            // clear of the ids the code and SQL give (0, 1, 2, 4).
            AssetDiscarded = 5,
            AssetDecommissioned = 6
        }

        public virtual int? KindValueBehaviorId { get; set; }

        public virtual int lintKindId { get; set; }

        public virtual string txtValue { get; set; }
    }
}
