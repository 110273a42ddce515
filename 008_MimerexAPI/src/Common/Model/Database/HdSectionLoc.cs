/*
 * Maps dbo.HdSectionLoc, the texts of a section in one locale: its short name, description, HTML
 * description, keywords and two field names. It has no key property.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.HdSectionLoc")]
    public partial class HdSectionLoc
    {
        public virtual string DescriptionFieldName { get; set; }

        public virtual string DescriptionHtml { get; set; }

        public virtual string HdSectionDesc { get; set; }

        public virtual string HdSectionKeywords { get; set; }

        public virtual string HdSectionShort { get; set; }

        public virtual int LocaleId { get; set; }

        public virtual string ObjectsFieldName { get; set; }
    }
}
