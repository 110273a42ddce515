/*
 * Maps a dbo.TicketTask row for Dapper.Contrib: a titled task on a ticket with a creator, an
 * optional solver, a due date and a display order. Completion and removal are each stored as a
 * nullable pair of person id and date. The id key is generated by the database.
 */
using Dapper.Contrib.Extensions;
using System;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketTask")]
    public class TicketTask
    {
        public virtual int? CompletedByPersonId { get; set; }
        public virtual DateTime? CompletedDate { get; set; }
        public virtual int CreatedByPersonId { get; set; }
        public virtual DateTime CreatedDate { get; set; }
        public virtual int? DisplayOrder { get; set; }
        public virtual DateTime? DueDate { get; set; }
        [Key]
        public virtual int id { get; set; }
        public virtual bool IsCurrent { get; set; }
        public virtual int? RemovedByPersonId { get; set; }
        public virtual DateTime? RemovedDate { get; set; }
        public virtual int? SolverPersonId { get; set; }
        public virtual int TicketId { get; set; }
        public virtual string Title { get; set; }
    }
}
