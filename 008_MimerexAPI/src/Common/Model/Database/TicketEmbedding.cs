/*
 * Dapper.Contrib entity for dbo.TicketEmbedding rows. Each row has four parts (communication,
 * description, fields and objects), and each part has a string vector and a nullable time.
 */
using Dapper.Contrib.Extensions;
using System;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketEmbedding")]
    public class TicketEmbedding
    {
        public virtual DateTime? CommunicationTime { get; set; }
        public virtual string CommunicationVector { get; set; }
        public virtual DateTime? DescriptionTime { get; set; }
        public virtual string DescriptionVector { get; set; }
        /// <summary>
        /// Together with Id this forms a composite key, both parts set by the caller, so one Id can
        /// hold one row for each EmbeddingModelId.
        /// </summary>
        [ExplicitKey]
        public virtual int EmbeddingModelId { get; set; }
        public virtual DateTime? FieldsTime { get; set; }
        public virtual string FieldsVector { get; set; }
        [ExplicitKey]
        public virtual int Id { get; set; }
        public virtual DateTime? ObjectsTime { get; set; }
        public virtual string ObjectsVector { get; set; }
        public virtual int PresentFlag { get; set; }
    }
}
