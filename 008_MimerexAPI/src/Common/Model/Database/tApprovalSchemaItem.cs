/*
 * Maps dbo.tApprovalSchemaItem for Dapper.Contrib: one item tied to a schema by
 * liApprovalSchemaItemApprovalSchemaId and placed by iApprovalSchemaItemOrder, with its type,
 * role, expiry hours and requester options.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tApprovalSchemaItem")]
    public partial class tApprovalSchemaItem
    {
        public virtual string ApprovalItemType { get; set; }

        /// <summary>
        /// AuthorityRequester is a bool?, so unlike the other flags here it can hold null as well
        /// as true and false.
        /// </summary>
        public virtual bool? AuthorityRequester { get; set; }

        public virtual bool AutoApproveByRequester { get; set; }

        [Key]
        public virtual int iApprovalSchemaItemId { get; set; }

        public virtual int iApprovalSchemaItemOrder { get; set; }

        public virtual bool IsCustomItem { get; set; }

        public virtual bool IsGroupItem { get; set; }

        public virtual int liApprovalSchemaItemApprovalSchemaId { get; set; }

        public virtual int? liApprovalSchemaItemAuthorityRoleId { get; set; }

        public virtual double? nExpirationHours { get; set; }

        public virtual bool OnlyRequesterOrHisManager { get; set; }

        public virtual string sApprovalSchemaItemCustomUrl { get; set; }

        public virtual string sCustom { get; set; }
    }
}
