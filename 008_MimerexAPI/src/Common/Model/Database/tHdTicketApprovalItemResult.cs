/*
 * Dapper.Contrib entity for dbo.tHdTicketApprovalItemResult rows: a caller-assigned
 * iHdTicketApprovalItemResultId key and its sHdTicketApprovalItemResult text.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tHdTicketApprovalItemResult")]
    public class tHdTicketApprovalItemResult
    {
        [ExplicitKey]
        public virtual int iHdTicketApprovalItemResultId { get; set; }
        public virtual string sHdTicketApprovalItemResult { get; set; }
    }
}
