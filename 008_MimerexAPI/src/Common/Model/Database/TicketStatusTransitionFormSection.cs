/*
 * Maps dbo.TicketStatusTransitionFormSection for Dapper.Contrib. Any row for a state's StatusId
 * makes HaveAnyRequiredOrIsFormDefinedColumns report that the state has a form.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketStatusTransitionFormSection")]
    public class TicketStatusTransitionFormSection
    {
        public virtual bool Expand { get; set; }
        [Key]
        public virtual int Id { get; set; }
        public virtual string Name { get; set; }
        public virtual int Order { get; set; }
        public virtual int StatusId { get; set; }
    }
}
