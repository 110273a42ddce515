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

        // The columns that tie a notification template to its service, read and written by the
        // service XML export and import.
        public virtual int? liHdSectionId { get; set; }

        public virtual string sNotificationKind { get; set; }

        public virtual bool bActive { get; set; }

    }
}
