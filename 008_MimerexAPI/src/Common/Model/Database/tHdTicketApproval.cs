using Dapper.Contrib.Extensions;
using System.Linq;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.Utils;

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

        // The look-up the web app's approve command makes, through ITicketApprovalItemRepository.
        /// <summary>
        /// The first approval item of the ticket the person may decide now; null when there is none.
        /// </summary>
        public static int? GetApprovalItemToApprove(int ticketId, int personId)
        {
            return ActionInvoker<ITicketApprovalItemRepository>.InvokeAction(repository => repository.GetItemsToApprove(ticketId, personId).FirstOrDefault()?.iHdTicketApprovalItemId);
        }

    }
}
