/*
 * A named rule keyed by the generated id. ObjectRuleMapping and ObjectRuleLog rows refer to it by
 * ObjectRuleId.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.ObjectRule")]
    public partial class ObjectRule
    {
        public virtual string Condition { get; set; }

        public virtual string Description { get; set; }

        [Key]
        public virtual int id { get; set; }

        public virtual bool IsEnabled { get; set; }

        public virtual int? MimerexModuleId { get; set; }

        public virtual string Name { get; set; }

        public virtual int Order { get; set; }

        /// <summary>
        /// Both target ids are nullable, so a rule may name a target object, a target type, or
        /// neither.
        /// </summary>
        public virtual int? ToObjectId { get; set; }

        public virtual int? ToObjectTypeId { get; set; }

        /// <summary>The message of the rule's last failed validation (ObjectRuleRepository writes it); null when it passed.</summary>
        public virtual string Error { get; set; }

    }
}
