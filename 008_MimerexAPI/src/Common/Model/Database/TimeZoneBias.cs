/*
 * Maps dbo.TimeZoneBias rows, each a Bias value for one time zone with nullable FromDate and
 * ToDate bounds, keyed explicitly by TimeZoneId.
 */
using System;

using Dapper;
using Dapper.Contrib.Extensions;


namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TimeZoneBias")]
    public class TimeZoneBias
	{
		public virtual int Bias { get; set; }

		public virtual DateTime? FromDate { get; set; }

		[ExplicitKey]
		public virtual int TimeZoneId { get; set; }

		public virtual DateTime? ToDate { get; set; }
	}
}
