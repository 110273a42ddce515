namespace Mimerex.API.Common.Model.Database
{
    /// <summary>
    /// The removal columns of dbo.TicketTemplate: a removed template keeps its row with the time
    /// and the person who removed it.
    /// </summary>
    public partial class TicketTemplate
    {
        public virtual DateTime? RemovedDate { get; set; }

        public virtual int? RemovedByPersonId { get; set; }
    }
}
