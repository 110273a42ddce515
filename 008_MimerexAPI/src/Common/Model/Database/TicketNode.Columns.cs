namespace Mimerex.API.Common.Model.Database
{
    /// <summary>
    /// The columns of dbo.TicketNode (an object linked to a ticket) that the REST API reads.
    /// </summary>
    public partial class TicketNode
    {
        public virtual int TicketId { get; set; }

        public virtual int NodeId { get; set; }
    }
}
