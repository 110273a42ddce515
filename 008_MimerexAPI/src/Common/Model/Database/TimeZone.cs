/*
 * Maps dbo.TimeZone rows with display name and uid; Dapper.Contrib treats id as database-generated
 * on insert.
 */
using System;

using Dapper;
using Dapper.Contrib.Extensions;


namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TimeZone")]
    public class TimeZone
	{
		public virtual string DisplayName { get; set; }

		[Key]
		public virtual int id { get; set; }

		public virtual string uid { get; set; }
	}
}
