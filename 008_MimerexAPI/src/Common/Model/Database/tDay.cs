/*
 * Maps dbo.tDay for Dapper.Contrib. dDay is an explicit key that the caller supplies, not one the
 * database generates.
 */
using Mimerex.API.Utils;
using Dapper;
using Dapper.Contrib.Extensions;
using System;
namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tDay")]
    public class tDay
    {
        
		[ExplicitKey]
		public virtual DateTime dDay { get; set; } 
	}
}
