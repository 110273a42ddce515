/*
 * Maps dbo.Webhook for Dapper.Contrib and derives from DbEntity: a named Url with an Enabled flag,
 * creation and last invocation times, the last error message, who modified it, and the topic,
 * state, type, section, node class, property and node ids it carries.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.Webhook")]
    public partial class Webhook : DbEntity
    {
        public virtual int ColumnId { get; set; }

        public virtual DateTime Created { get; set; }

        public virtual bool Enabled { get; set; }

        public virtual string ErrorMessage { get; set; }

        [Key]
        public virtual int id { get; set; }

        public virtual DateTime? LastInvoked { get; set; }

        public virtual string ModifiedBy { get; set; }

        public virtual int? MovedFromNodeId { get; set; }

        public virtual int? MovedToNodeId { get; set; }

        public virtual string Name { get; set; }

        public virtual int? NodeClassId { get; set; }

        public virtual int? NodePropertyKindId { get; set; }

        public virtual string NodePropertyNewValue { get; set; }

        public virtual int? ParentNodeId { get; set; }

        public virtual int? SectionId { get; set; }

        /// <summary>
        /// TicketStateId and TopicId are non-nullable, so every row carries a value in both, while
        /// the other ids here may be null.
        /// </summary>
        public virtual int TicketStateId { get; set; }

        public virtual int? TicketTypeId { get; set; }

        public virtual int TopicId { get; set; }

        public virtual string Url { get; set; }
    }
}
