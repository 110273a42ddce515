using Dapper.Contrib.Extensions;
using System;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketAlert")]
    public class TicketAlert
    {
        public enum AlertType
        {
            Deadline = 1
        }

        /// <summary>
        /// Identity column, filled in by the database on insert.
        /// </summary>
        [Key]
        public virtual int id { get; set; }
        /// <summary>
        /// Nullable; alert types keep separate templates for alerts with and without a parameter.
        /// </summary>
        public virtual Double? Param1 { get; set; }
        public virtual DateTime Raised { get; set; }
        public virtual int SeverityId { get; set; }
        public virtual int TicketAlertTypeId { get; set; }
        public virtual int TicketId { get; set; }
    }
}
