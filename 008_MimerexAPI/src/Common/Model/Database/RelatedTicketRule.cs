/*
 * A rule for related tickets, keyed by the generated id. It holds source and target ticket
 * templates, a relation type, a state, a direction flag, a SQL condition, and templates for the
 * new ticket's name and description.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.RelatedTicketRule")]
    public partial class RelatedTicketRule
    {
        [Key]
        public virtual int id { get; set; }

        public virtual bool InDirection { get; set; }

        /// <summary>
        /// The requester mode id is a byte. RequesterColumnId and RequesterPersonId are both
        /// nullable.
        /// </summary>
        public virtual byte RelatedTicketRuleRequesterModeId { get; set; }

        public virtual int? RequesterColumnId { get; set; }

        public virtual int? RequesterPersonId { get; set; }

        public virtual int SourceTicketTemplateId { get; set; }

        /// <summary>
        /// The SQL condition and both templates are stored as strings.
        /// </summary>
        public virtual string SqlCondition { get; set; }

        public virtual string TicketDescriptionTemplate { get; set; }

        public virtual string TicketNameTemplate { get; set; }

        public virtual int TicketRelationTypeId { get; set; }

        public virtual int TicketStateId { get; set; }

        public virtual int TicketTemplateId { get; set; }
    }
}
