/*
 * Maps dbo.TeamsShift rows for Dapper.Contrib. Each row is one shift's start and end, its Graph
 * identifier and owning schedule id, keyed by a database-generated Id.
 */
using Mimerex.API.Utils;
using Dapper;
using Dapper.Contrib.Extensions;
using System;
namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TeamsShift")]
    public class TeamsShift
    {
        
		public virtual DateTime End { get; set; } 
        
		public virtual string GraphShiftId { get; set; } 
        
		[Key]
		public virtual long Id { get; set; } 
        
		public virtual DateTime Start { get; set; } 
        
		public virtual int TeamsScheduleId { get; set; } 
	}
}
