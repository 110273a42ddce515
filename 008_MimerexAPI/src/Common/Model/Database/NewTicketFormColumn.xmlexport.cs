namespace Mimerex.API.Common.Model.Database
{
    /// <summary>
    /// The service a new-ticket form column belongs to, written by the service XML import.
    /// </summary>
    public partial class NewTicketFormColumn
    {
        public virtual int? SectionId { get; set; }
    }
}
