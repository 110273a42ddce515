/*
 * Sets which objects a rule covers. Each "all" flag (FromAllObjects, ObjectsOfAllTypes) sits next
 * to nullable ids for a narrower choice.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.ObjectRuleMapping")]
    public partial class ObjectRuleMapping
    {
        public virtual bool FromAllObjects { get; set; }

        public virtual int? FromObjectId { get; set; }

        public virtual int? FromObjectTypeId { get; set; }

        public virtual int ObjectRuleId { get; set; }

        public virtual bool ObjectsOfAllTypes { get; set; }

        public virtual int? ObjectsOfTypeId { get; set; }
    }
}
