/*
 * Maps dbo.ExternalServiceMetric: a metric name for one external service, with its feature and
 * group names, keyed by identity Id.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.ExternalServiceMetric")]
    public partial class ExternalServiceMetric
    {
        [Key]
        public virtual int Id { get; set; }

        public virtual int ExternalServiceId { get; set; }

        public virtual string MetricName { get; set; }

        public virtual string Feature { get; set; }

        public virtual string GroupName { get; set; }
    }
}
