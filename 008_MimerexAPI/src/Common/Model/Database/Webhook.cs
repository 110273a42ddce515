using System;
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    /// <summary>
    /// Webhook row in dbo.Webhook, keyed by id: a URL called when its topic's event happens
    /// (1 ticket moved to a state, 2 ticket fields changed, 3 object created, 4 object moved,
    /// 5 object property changed), narrowed by the optional filter columns.
    /// </summary>
    [Table("dbo.Webhook")]
    public class Webhook
    {
        [Key]
        public virtual int id { get; set; }
        public virtual string Name { get; set; }
        public virtual string Url { get; set; }
        public virtual int TopicId { get; set; }
        public virtual bool Enabled { get; set; }
        public virtual DateTime Created { get; set; }
        public virtual DateTime? LastInvoked { get; set; }
        public virtual string ErrorMessage { get; set; }
        public virtual int? SectionId { get; set; }
        public virtual int? TicketTypeId { get; set; }
        public virtual int? TicketStateId { get; set; }
        public virtual int? ColumnId { get; set; }
        public virtual int? NodeClassId { get; set; }
        public virtual int? ParentNodeId { get; set; }
        public virtual int? MovedFromNodeId { get; set; }
        public virtual int? MovedToNodeId { get; set; }
        public virtual int? NodePropertyKindId { get; set; }
        public virtual string NodePropertyNewValue { get; set; }
    }
}
