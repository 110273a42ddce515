/*
 * Maps dbo.tNodeProduct rows; liNodeId is the caller-supplied key, and both liNodeId and
 * liProductId may be null.
 */
using Dapper;
using Dapper.Contrib.Extensions;


namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tNodeProduct")]
    public class tNodeProduct
	{
		[ExplicitKey]
		public virtual int? liNodeId { get; set; }

		public virtual int? liProductId { get; set; }

		public virtual int liSwPresenceId { get; set; }
	}
}
