/*
 * Maps the dbo.tDb row for Dapper.Contrib, holding the database name, locale, activation and
 * version strings. The nullable iDbVersion is an explicit key, so inserts must supply it.
 */
using Mimerex.API.Utils;
using Dapper;
using Dapper.Contrib.Extensions;
using System;
namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tDb")]
    public class tDb
    {
        
        
		public virtual string MimerexVersion { get; set; } 
        
		public virtual int iDbLocaleId { get; set; } 
        
		[ExplicitKey]
		public virtual int? iDbVersion { get; set; } 
        
		public virtual string sDb { get; set; } 
        
		public virtual string sDbActivation { get; set; } 
        
		public virtual string Version { get; set; } 
	}
}
