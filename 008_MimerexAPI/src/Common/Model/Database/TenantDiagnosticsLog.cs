/*
 * Maps a dbo.TenantDiagnosticsLog row for Dapper.Contrib: one logged entry with its application,
 * call site, level, message, exception and parameters.
 */
using Mimerex.API.Utils;
using Dapper;
using Dapper.Contrib.Extensions;
using System;
namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TenantDiagnosticsLog")]
    public class TenantDiagnosticsLog
    {
        
		public virtual string Application { get; set; } 
        
		public virtual string Callsite { get; set; } 
        
		public virtual string Exception { get; set; } 
        
		public virtual int id { get; set; } 
        
		/// <summary>
		/// With [ExplicitKey], Dapper.Contrib expects the caller to set LoggedDate and uses it as
		/// part of the row's key.
		/// </summary>
		[ExplicitKey]
		public virtual DateTime LoggedDate { get; set; } 
        
		public virtual int LogLevelId { get; set; } 
        
		public virtual string Message { get; set; } 
        
		public virtual string Parameters { get; set; } 
	}
}
