using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TransferConfirmAlertConfig")]
    public partial class TransferConfirmAlertConfig
    {
        public virtual bool RequireUserAuthentication { get; set; }

        /// <summary>
        /// Days between the repeated team reminders (rule 4); null when they don't repeat.
        /// </summary>
        public virtual int? RepeatTeamAlertAfterDays { get; set; }
    }
}
