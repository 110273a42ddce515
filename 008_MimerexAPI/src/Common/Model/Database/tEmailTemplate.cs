using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tEmailTemplate")]
    public partial class tEmailTemplate
    {
        public virtual string mSubject { get; set; }

        public virtual string mTextBody { get; set; }

        public virtual int SamAlertRuleId { get; set; }

        public virtual int? TransferConfirmAlertRuleId { get; set; }
    }
}
