/*
 * Maps the localized subject and text body of dbo.vEmailTemplateLoc; no key or id column is
 * mapped.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.vEmailTemplateLoc")]
    public partial class vEmailTemplateLoc
    {
        public virtual string LocalizedSubject { get; set; }

        public virtual string LocalizedTextBody { get; set; }
    }
}
