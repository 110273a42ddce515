using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblNode")]
    public partial class tblNode
    {
        public virtual int? DetectProfileId { get; set; }

        [Key]
        public virtual int intNodeId { get; set; }

        public virtual bool IsActive { get; set; }

        public virtual bool IsDiscarded { get; set; }

        public virtual bool IsTemplate { get; set; }

        public virtual int lintClassId { get; set; }

        public virtual int? lintParentId { get; set; }

        public virtual string txtName { get; set; }

        public virtual string txtPath { get; set; }

        public virtual string UniqueId { get; set; }
    }
}
