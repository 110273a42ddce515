using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.ReceivedMessageRule")]
    public partial class ReceivedMessageRule
    {
        [Key]
        public virtual int id { get; set; }

        public virtual int? MoveToSectionId { get; set; }

        public virtual int? ModifiedByPersonId { get; set; }

        public virtual string RuleName { get; set; }

        public virtual int? OrderNum { get; set; }

        public virtual string SubjectCondition { get; set; }

        public virtual string BodyCondition { get; set; }

        public virtual string SenderCondition { get; set; }

        public virtual string ReceiverCondition { get; set; }

        public virtual bool SendMessage { get; set; }

        public virtual string MailTo { get; set; }

        public virtual string MailSubject { get; set; }

        public virtual string MailText { get; set; }

        public virtual bool MoveRequestToService { get; set; }

        public virtual bool ResolveRequest { get; set; }

        public virtual bool DeleteRequest { get; set; }
    }
}
