/*
 * Maps dbo.tLocale for Dapper.Contrib; iLocaleId is an explicit key, so the caller sets it before
 * Insert.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tLocale")]
    public partial class tLocale
    {
        public virtual bool bLocaleEnabled { get; set; }

        public virtual string CultureCode { get; set; }

        [ExplicitKey]
        public virtual int iLocaleId { get; set; }

        public virtual string sLangAbbr { get; set; }

        public virtual string sLocale { get; set; }
    }
}
