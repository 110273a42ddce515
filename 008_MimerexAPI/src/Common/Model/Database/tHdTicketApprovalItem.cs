/*
 * Maps dbo.tHdTicketApprovalItem for Dapper.Contrib, with a generated key, and defines the
 * approval outcome codes.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tHdTicketApprovalItem")]
    public partial class tHdTicketApprovalItem
    {
        /// <summary>
        /// The values start at 1, so 0, the default of an int, matches no member. ApprovalCanceled
        /// is an alias of Canceled (5), and NoResult is an alias of NA (1). Because two names share
        /// each of those values, ToString may give either name, so compare values rather than
        /// names.
        /// </summary>
        public enum ApprovalResult
        {
            NA = 1,
            Accepted = 2,
            Rejected = 3,
            Expired = 4,
            Canceled = 5,
            ApprovalCanceled = Canceled,
            NoResult = NA
        }

        public virtual string ApprovalItemNotesHtml { get; set; }

        public virtual int DeputyApproverPersonId { get; set; }

        public virtual DateTime? dExpiration { get; set; }

        public virtual DateTime? dHdTicketApprovalItem { get; set; }

        [Key]
        public virtual int iHdTicketApprovalItemId { get; set; }

        public virtual int? liHdTicketApprovalItemApprovalSchemaItemId { get; set; }

        public virtual int liHdTicketApprovalItemHdTicketApprovalId { get; set; }

        public virtual int liHdTicketApprovalItemHdTicketApprovalItemResultId { get; set; }

        public virtual int? liHdTicketApprovalItemPersonId { get; set; }

        public virtual int MessageForApproverActId { get; set; }

        public virtual string mHdTicketApprovalItemNotes { get; set; }

        public virtual DateTime Started { get; set; }
    }
}
