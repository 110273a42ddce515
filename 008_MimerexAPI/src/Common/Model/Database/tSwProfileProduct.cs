/*
 * Maps rows of dbo.tSwProfileProduct for Dapper.Contrib, keyed by liProductId plus liSwProfileId;
 * ExplicitKey means the caller must set both values.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tSwProfileProduct")]
    public class tSwProfileProduct
    {
        public virtual int? liMemberSwProfileId { get; set; }
        [ExplicitKey]
        public virtual int liProductId { get; set; }
        public virtual int liSwPresenceId { get; set; }
        [ExplicitKey]
        public virtual int liSwProfileId { get; set; }
    }
}
