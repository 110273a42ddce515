/*
 * Maps dbo.EmailSignatureHdSection, linking an email signature to a section that may be null; it
 * has no key property.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.EmailSignatureHdSection")]
    public partial class EmailSignatureHdSection
    {
        public virtual int EmailSignatureId { get; set; }

        public virtual int? HdSectionId { get; set; }
    }
}
