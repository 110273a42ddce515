using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    /// <summary>
    /// A row of the outgoing mail queue: the message as EML bytes, sent by the service in order of
    /// priority.
    /// </summary>
    [Table("dbo.MailMessage")]
    public partial class MailMessage
    {
        public virtual byte[] EmlMail { get; set; }

        [Key]
        public virtual int id { get; set; }

        public virtual int Priority { get; set; }

        public virtual int SendAttempts { get; set; }
    }
}
