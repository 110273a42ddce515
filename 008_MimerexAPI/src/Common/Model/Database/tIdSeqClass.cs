/*
 * Maps dbo.tIdSeqClass rows, pairing the explicit key liIdSeqId with a nullable liClassId.
 */
using Dapper;
using Dapper.Contrib.Extensions;


namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tIdSeqClass")]
    public class tIdSeqClass
	{
		public virtual int? liClassId { get; set; }

		[ExplicitKey]
		public virtual int liIdSeqId { get; set; }
	}
}
