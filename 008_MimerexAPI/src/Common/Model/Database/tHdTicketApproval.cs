using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tHdTicketApproval")]
    public partial class tHdTicketApproval
    {
        public virtual int? CanceledPersonId { get; set; }

        public virtual DateTime? dHdTicketApprovalStarted { get; set; }

        [Key]
        public virtual int iHdTicketApprovalId { get; set; }

        public virtual int liHdTicketApprovalHdTicketId { get; set; }

        public virtual int? TicketStateId { get; set; }

        public virtual int? liHdTicketApprovalApprovalSchemaId { get; set; }

        public virtual int? liHdTicketApprovalStartedPersonId { get; set; }
    }
}
