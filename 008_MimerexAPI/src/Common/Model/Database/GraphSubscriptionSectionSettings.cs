/*
 * Maps dbo.GraphSubscriptionSectionSettings, the settings of one section: a client state and an
 * optional GraphSubscriptionId, keyed by identity Id.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.GraphSubscriptionSectionSettings")]
    public partial class GraphSubscriptionSectionSettings
    {
        public virtual string ClientState { get; set; }

        public virtual int? GraphSubscriptionId { get; set; }

        [Key]
        public virtual int Id { get; set; }

        public virtual int SectionId { get; set; }
    }
}
