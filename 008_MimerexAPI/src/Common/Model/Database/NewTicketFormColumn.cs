using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.NewTicketFormColumn")]
    public partial class NewTicketFormColumn
    {
        public virtual int ColumnId { get; set; }

        public virtual int Order { get; set; }

        public virtual bool Required { get; set; }

        public virtual int? Column { get; set; }

        // The service a new-ticket form column belongs to, written by the service XML import.
        public virtual int? SectionId { get; set; }

    }
}
