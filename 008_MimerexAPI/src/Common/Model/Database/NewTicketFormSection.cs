/*
 * Maps one new-ticket form section row, keyed by the generated id. Dapper.Contrib's Insert leaves
 * that id out and returns the new one.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.NewTicketFormSection")]
    public partial class NewTicketFormSection
    {
        /// <summary>
        /// Write(false) keeps Columns out of Dapper.Contrib's insert and update, so nothing set
        /// here reaches the table.
        /// </summary>
        [Write(false)]
        public virtual List<object> Columns { get; set; }

        public virtual bool Expand { get; set; }

        [Key]
        public virtual int id { get; set; }

        public virtual string Name { get; set; }

        public virtual int Order { get; set; }

        public virtual int SectionId { get; set; }

        public virtual bool StaticColumns { get; set; }
    }
}
