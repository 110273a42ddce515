/*
 * Maps dbo.tSmtp. It has no key property and none named Id, so Dapper.Contrib can Insert a row but
 * cannot Get, Update or Delete one. nSmtpPort is nullable.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tSmtp")]
    public partial class tSmtp
    {
        public virtual bool bSmtpSsl { get; set; }

        public virtual string ClientId { get; set; }

        public virtual string ClientSecret { get; set; }

        public virtual int? nSmtpPort { get; set; }

        public virtual int SendEmailMethodTypeId { get; set; }

        public virtual string sSmtpAddress { get; set; }

        public virtual string sSmtpLogin { get; set; }

        public virtual string sSmtpPswd { get; set; }

        public virtual string TenantId { get; set; }
    }
}
