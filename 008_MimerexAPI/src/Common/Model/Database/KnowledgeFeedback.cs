/*
 * Maps dbo.KnowledgeFeedback, one person's rating of a knowledge item. The nullable Rating allows
 * true, false or none, and the class has no key property.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.KnowledgeFeedback")]
    public partial class KnowledgeFeedback
    {
        public virtual int KnowledgeId { get; set; }

        public virtual int PersonId { get; set; }

        public virtual bool? Rating { get; set; }
    }
}
