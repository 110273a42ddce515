/*
 * Dapper.Contrib row type for dbo.IdSeqType, with an explicit int key and a text column; the
 * nested enum names the values 1, 2 and 3.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.IdSeqType")]
    public class IdSeqType
    {
        public enum IdSeqTypeId
        {
            System = 1,
            Properties = 2,
            HandoverProtocols = 3,
        }

        [ExplicitKey]
        public virtual int id { get; set; }
        public virtual string _IdSeqType { get; set; }
    }
}
