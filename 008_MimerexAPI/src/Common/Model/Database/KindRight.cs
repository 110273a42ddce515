/*
 * Maps dbo.KindRight, a wide row keyed by identity id that describes one property kind: its data
 * type, value list and order, the rights to read or modify it, and the role, class, global role
 * and rule settings that govern it. Many settings come as an id with a text column and a name
 * column beside it, such as RequiredKindId, RequiredKind and RequiredKindName.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.KindRight")]
    public partial class KindRight
    {
        public virtual string ADGroupName { get; set; }

        /// <summary>
        /// The bol-, int- and txt- prefixed names keep the column names exactly, because
        /// Dapper.Contrib maps each property to the column with the same name.
        /// </summary>
        public virtual bool bolApproveReserveResolve { get; set; }

        public virtual bool bolMyRequestsWithPriorityCanSelect { get; set; }

        /// <summary>
        /// CanModify and CanRead are integers, not flags, so they can hold more than yes or no.
        /// </summary>
        public virtual int CanModify { get; set; }

        public virtual int CanRead { get; set; }

        /// <summary>
        /// Nullable, so a row may have no class.
        /// </summary>
        public virtual int? ClassId { get; set; }

        [Key]
        public virtual int id { get; set; }

        public virtual int intWorkGroupType { get; set; }

        public virtual string KindDataType { get; set; }

        public virtual int KindId { get; set; }

        public virtual int KindRightId { get; set; }

        public virtual int Order { get; set; }

        public virtual string PrecisionOrEditorHeight { get; set; }

        public virtual bool ReadOnlyInForm { get; set; }

        public virtual string RequiredGlobalRole { get; set; }

        public virtual int RequiredGlobalRoleId { get; set; }

        public virtual string RequiredGlobalRoleName { get; set; }

        public virtual string RequiredKind { get; set; }

        public virtual int RequiredKindId { get; set; }

        public virtual string RequiredKindName { get; set; }

        public virtual string RequiredRoleClass { get; set; }

        public virtual int RequiredRoleClassId { get; set; }

        public virtual string RequiredRoleClassName { get; set; }

        public virtual string RequiredRoleInClass { get; set; }

        public virtual int RequiredRoleInClassId { get; set; }

        public virtual string RequiredRoleInClassName { get; set; }

        public virtual string RequiredRoleOption { get; set; }

        public virtual string RoleAccessLevel { get; set; }

        public virtual int RoleId { get; set; }

        public virtual string RoleType { get; set; }

        public virtual string RuleActionLog { get; set; }

        public virtual string RuleApplyFrom { get; set; }

        public virtual string RuleDescription { get; set; }

        public virtual int RuleId { get; set; }

        public virtual bool SelectOnly { get; set; }

        public virtual string SortText { get; set; }

        public virtual string SystemCodeIdentifier { get; set; }

        public virtual int TextTypeSearchOperatorId { get; set; }

        public virtual string txtRoleName { get; set; }

        public virtual string TypeSearchCountChars { get; set; }

        public virtual string ValueKindIdMimerexWorkGroup { get; set; }

        public virtual string ValueList { get; set; }
    }
}
