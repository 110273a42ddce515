/*
 * Maps rows of dbo.tSwProfileSwProfile for Dapper.Contrib, keyed only by liSwProfileId, which the
 * caller must set.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tSwProfileSwProfile")]
    public class tSwProfileSwProfile
    {
        public virtual int liMemberSwProfileId { get; set; }
        [ExplicitKey]
        public virtual int liSwProfileId { get; set; }
    }
}
