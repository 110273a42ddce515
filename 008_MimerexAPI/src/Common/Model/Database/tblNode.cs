/*
 * Holds a dbo.tblNode row for Dapper.Contrib, keyed by the generated intNodeId. The five
 * [Computed] properties are filled when a query's result has columns of those names, and Insert
 * leaves them out just as Update does.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblNode")]
    public partial class tblNode
    {
        public virtual int? DetectProfileId { get; set; }

        // Read by the web app; [Computed] keeps them out of the columns an Update writes.
        [Computed]
        public virtual int? lintIconId { get; set; }

        [Computed]
        public virtual bool IsRemoved { get; set; }

        [Computed]
        public virtual DateTime? Created { get; set; }

        [Computed]
        public virtual bool bSwAllAllowed { get; set; }

        [Computed]
        public virtual int? liSwProfileId { get; set; }

        [Key]
        public virtual int intNodeId { get; set; }

        public virtual bool IsActive { get; set; }

        public virtual bool IsDiscarded { get; set; }

        public virtual bool IsTemplate { get; set; }

        public virtual int lintClassId { get; set; }

        /// <summary>
        /// lintParentId is nullable, so a node can be stored with no parent. IsActive, IsDiscarded
        /// and IsTemplate go in as false when unset.
        /// </summary>
        public virtual int? lintParentId { get; set; }

        public virtual string txtName { get; set; }

        public virtual string txtPath { get; set; }

        public virtual string UniqueId { get; set; }
    }
}
